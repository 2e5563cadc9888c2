/*
 * Computes one cost figure for a cutting package by adding up, over every material the package
 * consumes, the base-unit consumption times a unit price times an exchange rate for date d1. The
 * two static methods build the same material-gathering SQL. They differ only in where the unit
 * price and its currency come from: the bidding method reads the newest bidding line with status 2
 * and type 0, and the purchase method reads the newest purchase invoice line dated before d1. Each
 * method builds one Firebird SQL string by concatenation, inserting the package key and an
 * optional variant key after passing them through EscapeSql. It runs the string through a new
 * sqlFirebird via Satir and converts the single TOTAL column to double. Nothing is shared between
 * calls, so the methods can be called in any order.
 */
using System;
using System.Linq;

namespace Mobile_Socket.UretimGiris
{
    public static partial class ProductTreeClass
    {
        /// <summary>
        /// Returns the package material cost priced from bidding lines. For each product, PRICE is
        /// taken from the newest BiddingLine, ordered by Bidding Date, whose Bidding has
        /// BiddingStatus 2 and BiddingType 0. It is Quantity/BaseUnitQuantity, each taken as 1 when
        /// 0 or null, times Price less the line DisCount plus the customer Discount, in percent. In
        /// decimal arithmetic, Price 240 with discounts 10 and 5, Quantity 1 and BaseUnitQuantity
        /// 12 gives 204 / 12 = 17. With no such line, PRICE falls back to 0.
        /// </summary>
        public static double GetCoastBiddingDiscountCuttingCuttingPackageProductTree(string Provider, string PaketOids, DateTime d1,string VariantOid="")
        {
            // A new sqlFirebird is made for each call; the query goes through it together with the
            // caller's Provider.
            sqlFirebird fb = new sqlFirebird();

            // PaketOids is spliced between single quotes into five WHERE clauses and compared by
            // equality as one value, so it goes through EscapeSql before any concatenation.
            PaketOids = EscapeSql(PaketOids);
            // VariantOid is escaped the same way, and the empty-variant test further down compares
            // the value returned here.
            VariantOid = EscapeSql(VariantOid);

            // Each row of t is multiplied by cl.Rate from the CurrencyLine join appended at the
            // end. A row with a null CURRENCY, or with no CurrencyLine of status 0 for d1, gives a
            // null product that SUM skips. COALESCE turns an empty or all-null sum into 0, so
            // TOTAL is never null. For example, 3.15 base units at PRICE 17 with rate 1 add 53.55.
            string sSQL = @" select COALESCE(sum(t.""ANABIRIMSARFIYAT""* t.""PRICE""*cl.""Rate""),0) AS TOTAL from (" ;

            // Builds t over MALZEMELER, a UNION ALL of five sources keyed by the package: tree
            // details of trees attached to the package; tree details of trees on its
            // CuttingPieces, also times InpackQuantity (1 when null); CuttingProduct rows under
            // its pieces; CuttingProduct rows on the package itself; and CuttingProductVaryant
            // rows filtered by variant. Each quantity is scaled by 1 when SarfOrani is 0 or null,
            // otherwise by SarfOrani/100 + 1, so a decimal 5 gives 1.05. ANABIRIMSARFIYAT, built
            // from BaseUnitQuantity, is the amount that is summed. UNION ALL keeps a product
            // listed by several sources once per source.
            sSQL += @"
 select MALZEMELER.""Oid"" as POID
     ,'' PRODUCTPRICE
	,0.0 AS PRODUCTTOTAL
     ,'' as AVERAGEPRICE
	,0.0 as AVERAGETOTAL
	,'' as THEBIDDINGPRICE
	,'' as THEENDPURCHASEPRICE
	,0.0 as LASTPURCHASETOTAL
	,0.0 as BIDDINGTOTAL
	,MALZEMELER.""Name"" as PNAME
	,MALZEMELER.""ProductGroup"" AS GOID
	,MALZEMELER.""ProductSubGroup"" AS SGOID
	,pg.""Name"" AS GNAME
	,pgs.""Name"" AS SGNAME
	,pgs.""WarehouseEntryWillBeConsumable""
	,pgs.""ProcessTobeReserved""
	,pgs.""ProcessNameTobeReserved""
	,pgs.""ProcessConsumablesActive""
	,MALZEMELER.""UNITSET""
	,MALZEMELER.""UNITSETNAME""
	,MALZEMELER.""UNITSET2""
	,MALZEMELER.""UNITSETNAME2""
	,MALZEMELER.""ANABIRIMSARFIYAT""
      , MALZEMELER.""SARFIYAT"", COALESCE((select first 1((COALESCE(iif(bl.""Quantity"" = 0, 1, bl.""Quantity""), 1) / COALESCE(iif(bl.""BaseUnitQuantity"" = 0, 1, bl.""BaseUnitQuantity""), 1)) * COALESCE(iif((bl.""Price"" - (bl.""Price"" * (bl.""DisCount""+COALESCE(c.""Discount"",0) ) / 100))  = 0, 0, (bl.""Price"" - (bl.""Price"" *(bl.""DisCount""+COALESCE(c.""Discount"",0) ) / 100))), 0))
	from ""BiddingLine"" as bl LEFT JOIN ""Bidding"" as b on bl.""Bidding"" = b.""Oid"" left join ""Customer"" as c on c.""Oid""= b.""Customer"" where bl.""GCRecord"" is null
     and b.""BiddingStatus"" = 2
	and b.""BiddingType"" = 0 and bl.""Product"" =MALZEMELER.""Oid"" order by b.""Date"" desc), 0) AS PRICE
     , (select first 1 bl.""Currency""
	from ""BiddingLine"" as bl LEFT JOIN ""Bidding"" as b on bl.""Bidding"" = b.""Oid"" 
where bl.""GCRecord"" is null
     and b.""BiddingStatus"" = 2
	and b.""BiddingType"" = 0 and bl.""Product"" =MALZEMELER.""Oid"" order by b.""Date"" desc) AS CURRENCY
 from( 
     select p.""Oid""
         , p.""ProductGroup""
         , p.""ProductSubGroup""
         , p.""Name""
         , ptd.""UnitSet"" AS UNITSET
         , (
             select ""Code""
             from ""UnitSet""
             where ""Oid"" = ptd.""UnitSet""
             ) as UNITSETNAME
         , ptd.""UnitSet2"" AS UNITSET2
         , (
             select ""Code""
             from ""UnitSet""
             where ""Oid"" = ptd.""UnitSet2""
             ) as UNITSETNAME2
         , cpt.""Carpan"" * cpt.""Quantity"" * ptd.""BaseUnitQuantity"" * ( 
			case COALESCE(p.""SarfOrani"", 0)
                 when 0
                     then 1
                 when null
                     then 1
                 else (p.""SarfOrani"" / 100) + 1
                 end 
		) as ANABIRIMSARFIYAT 
		,cpt.""Carpan"" * cpt.""Quantity"" * ptd.""Quantity"" * ( 
		case COALESCE(p.""SarfOrani"", 0)
                 when 0
                     then 1
                 when null
                     then 1
                 else (p.""SarfOrani"" / 100) + 1
                 end 
		) as SARFIYAT
     from ""CuttingProductTree"" as cpt
     RIGHT JOIN ""CuttingPackage"" as cp on cp.""Oid"" = cpt.""CuttingPackage""
     LEFT JOIN ""ProductTreeDetail"" as ptd on ptd.""ProductTree"" = cpt.""ProductTree"" and ptd.""GCRecord"" is null
     LEFT JOIN ""Product"" as p on p.""Oid"" = ptd.""Product""
     where cpt.""GCRecord"" is null
         and cp.""Oid"" = '" + PaketOids + @"'
     UNION ALL
     select p.""Oid"" 
		,p.""ProductGroup"" 
		,p.""ProductSubGroup"" 
		,p.""Name"" 
		,ptd.""UnitSet"" AS UNITSET 
		,(
             select ""Code""
             from ""UnitSet""
             where ""Oid"" = ptd.""UnitSet"" 
		) as UNITSETNAME 
		,ptd.""UnitSet2"" AS UNITSET2 
		,(
             select ""Code""
             from ""UnitSet""
             where ""Oid"" = ptd.""UnitSet2"" 
		) as UNITSETNAME2 
		,cpt.""Carpan"" * cpt.""Quantity"" * ptd.""BaseUnitQuantity"" * COALESCE(cps.""InpackQuantity"",1) * ( 
			case COALESCE(p.""SarfOrani"", 0)
                 when 0
                     then 1
                 when null
                     then 1
                 else (p.""SarfOrani"" / 100) + 1
                 end 
			) as ANABIRIMSARFIYAT 
		,cpt.""Carpan"" * cpt.""Quantity"" * ptd.""Quantity"" * COALESCE(cps.""InpackQuantity"",1) * ( 
		case COALESCE(p.""SarfOrani"", 0)
                 when 0
                     then 1
                 when null
                     then 1
                 else (p.""SarfOrani"" / 100) + 1
                 end 
		) as SARFIYAT
     from ""CuttingProductTree"" as cpt
     RIGHT JOIN ""CuttingPieces"" as cp on cp.""Oid"" = cpt.""CuttingPieces""
     LEFT JOIN ""CuttingPackage"" as cps on cps.""Oid"" = cp.""CuttingPackage""
     LEFT JOIN ""ProductTreeDetail"" as ptd on ptd.""ProductTree"" = cpt.""ProductTree"" and ptd.""GCRecord"" is null
     LEFT JOIN ""Product"" as p on p.""Oid"" = ptd.""Product""
     where cpt.""GCRecord"" is null
         and cp.""CuttingPackage"" = '" + PaketOids + @"'
     UNION ALL
     select p.""Oid"" 
		,p.""ProductGroup"" 
		,p.""ProductSubGroup"" 
		,p.""Name"" 
		,cp.""UnitSet"" AS UNITSET 
		,(
             select ""Code""
             from ""UnitSet""
             where ""Oid"" = cp.""UnitSet"" 
			) as UNITSETNAME 
		,cp.""UnitSet2"" AS UNITSET2 
		,(
             select ""Code"" 
             from ""UnitSet""
             where ""Oid"" = cp.""UnitSet2"" 
			) as UNITSETNAME2 
		,c.""Quantity"" * COALESCE(cps.""InpackQuantity"",1) * cp.""BaseUnitQuantity"" * ( 
		case COALESCE(p.""SarfOrani"", 0)
                 when 0
                     then 1
                 when null
                     then 1
                 else (p.""SarfOrani"" / 100) + 1
                 end 
			) as ANABIRIMSARFIYAT 
		,c.""Quantity"" * COALESCE(cps.""InpackQuantity"",1) * cp.""Quantity"" * ( 
			case COALESCE(p.""SarfOrani"", 0)
                 when 0
                     then 1
                 when null
                     then 1
                 else (p.""SarfOrani"" / 100) + 1
                 end 
			) AS SARFIYAT
     from ""CuttingProduct"" as cp
     LEFT JOIN ""Product"" as p on p.""Oid"" = cp.""Product""
	     RIGHT JOIN ""CuttingPieces"" as c on c.""Oid"" = cp.""CuttingPieces""
     LEFT JOIN ""CuttingPackage"" as cps on cps.""Oid"" = c.""CuttingPackage""
     where cp.""GCRecord"" is null
         and c.""CuttingPackage"" = '" + PaketOids + @"'
     UNION ALL
     select p.""Oid"" 
		,p.""ProductGroup"" 
		,p.""ProductSubGroup"" 
		,p.""Name"" 
		,cp.""UnitSet"" AS UNITSET 
		,(
             select ""Code""
             from ""UnitSet""
             where ""Oid"" = cp.""UnitSet"" 
			) as UNITSETNAME 
		,cp.""UnitSet2"" AS UNITSET2 
		,(
            select ""Code"" 
             from ""UnitSet""
             where ""Oid"" = cp.""UnitSet2"" 
			) as UNITSETNAME2 
		,cp.""BaseUnitQuantity""  * ( 
			case COALESCE(p.""SarfOrani"", 0)
                 when 0
                     then 1
                 when null
                     then 1
                 else (p.""SarfOrani"" / 100) + 1
                 end 
			) as ANABIRIMSARFIYAT 
		,cp.""Quantity""  * ( 
			case COALESCE(p.""SarfOrani"", 0)
                 when 0
                     then 1
                 when null
                     then 1
                 else (p.""SarfOrani"" / 100) + 1
                 end 
			) AS SARFIYAT
     from ""CuttingProduct"" as cp
     LEFT JOIN ""CuttingPackage"" as cps on cps.""Oid"" = cp.""CuttingPackage""
     LEFT JOIN ""Product"" as p on p.""Oid"" = cp.""Product""
     where cp.""GCRecord"" is null
         and cp.""CuttingPackage"" = '" + PaketOids + @"'
     UNION ALL
     select p.""Oid"" 
		,p.""ProductGroup"" 
		,p.""ProductSubGroup"" 
		,p.""Name"" 
		,cp.""UnitSet"" AS UNITSET 
		,(
             select ""Code""
             from ""UnitSet""
             where ""Oid"" = cp.""UnitSet"" 
			) as UNITSETNAME 
		,cp.""UnitSet2"" AS UNITSET2 
		,(
             select ""Code""
             from ""UnitSet""
             where ""Oid"" = cp.""UnitSet2"" 
			) as UNITSETNAME2 
		,cp.""BaseUnitQuantity""  * ( 
			case COALESCE(p.""SarfOrani"", 0)
                 when 0
                     then 1
                 when null
                     then 1
                 else (p.""SarfOrani"" / 100) + 1
                 end 
			) as ANABIRIMSARFIYAT 
		,cp.""Quantity""  * ( 
			case COALESCE(p.""SarfOrani"", 0)
                 when 0
                     then 1
                 when null
                     then 1
                 else (p.""SarfOrani"" / 100) + 1
                 end 
			) AS SARFIYAT
     from ""CuttingProductVaryant"" as cp
     LEFT JOIN ""CuttingPackage"" as cps on cps.""Oid"" = cp.""CuttingPackage"" 
	LEFT JOIN ""Product"" as p on p.""Oid"" = cp.""Product""
LEFT JOIN ""Variant"" as v on v.""Oid"" = cp.""Variant""
	where cp.""GCRecord"" is null
		and";

            // The text so far ends in "and", so exactly one condition must be appended here.
            // Without a variant, only rows whose Variant has Default = 1 are kept; otherwise only
            // rows of the given variant are kept. A row whose Variant does not resolve fails both
            // tests, because the LEFT JOIN leaves v null.
            if(VariantOid == "")
            {
                // Every variant row flagged Default = 1 for this package passes, so each such row
                // adds to the sum.
                sSQL += @" v.""Default"" = 1";
            }else
                sSQL +=  @" v.""Oid"" = '" + VariantOid + "'";

            // Closes MALZEMELER and drops rows with a null product Oid, which the RIGHT JOINs
            // yield when a package or piece has no tree or product rows. It then appends the rate
            // lookup. d1 is written as yyyy-MM-dd and cast to timestamp, so its time of day is
            // ignored and only CurrencyLine rows dated exactly midnight of that day match. Each
            // matching CurrencyLine repeats the row of t in the sum.
            sSQL +=@"	and cp.""CuttingPackage"" = '" + PaketOids + @"'
 ) as MALZEMELER
LEFT JOIN ""ProductGroup"" as pg on pg.""Oid"" = MALZEMELER.""ProductGroup""
LEFT JOIN ""ProductSubGroup"" as pgs on pgs.""Oid"" = MALZEMELER.""ProductSubGroup""
 where MALZEMELER.""Oid"" is not null
) as t 

left join ""Currency"" as cur on cur.""Oid""=t.""CURRENCY""
 left join ""CurrencyLine"" as cl on cl.""Currency""=cur.""Oid"" and cl.""CurrencyStatu""=0 and cl.""Date""= cast('" + d1.ToString("yyyy-MM-dd") + "' as timestamp)";
      

            // The aggregate has no GROUP BY, so the query yields a single row; its TOTAL column is
            // read from the DataRow that Satir returns.
            System.Data.DataRow dr = fb.Satir(sSQL, Provider);

            // TOTAL is already coalesced to 0, so the conversion receives a number even for a
            // package whose materials have no price or rate.
            return Convert.ToDouble(dr["TOTAL"]);
        }

        /// <summary>
        /// Same material sum as the bidding method, but PRICE comes from purchase invoices: the
        /// newest InvoiceLine with FicheType 16 for the product dated strictly before d1. It is
        /// Quantity/BaseUnitQuantity, each taken as 1 when 0 or null, times Price, with no
        /// discount. In decimal arithmetic, Price 60, Quantity 1 and BaseUnitQuantity 4 give 15 per
        /// base unit. An invoice dated on d1 itself is excluded, while the exchange rate is still
        /// read for d1.
        /// </summary>
        public static double GetCoastPurchaseCuttingCuttingPackageProductTree(string Provider, string PaketOids, DateTime d1, string VariantOid = "")
        {
            // A new sqlFirebird is made for each call, as in the bidding method.
            sqlFirebird fb = new sqlFirebird();

            // PaketOids goes through EscapeSql before it is spliced into the five quoted package
            // filters.
            PaketOids = EscapeSql(PaketOids);
            // The empty-variant branch below tests the value returned by EscapeSql.
            VariantOid = EscapeSql(VariantOid);

            // The outer sum, rate multiplication and COALESCE to 0 match the bidding method; only
            // the PRICE and CURRENCY subqueries inside t differ.
            string sSQL = @" select COALESCE(sum(t.""ANABIRIMSARFIYAT""* t.""PRICE""*cl.""Rate""),0) AS TOTAL from (";

            // PRICE and CURRENCY are two independent subqueries with the same invoice filters,
            // each taking the newest matching line by Date. A null invoice Price gives PRICE 0. A
            // product without a qualifying invoice gets PRICE 0 and a null CURRENCY, so it adds
            // nothing. d1 is written into both subqueries as well as into the rate join. The five
            // MALZEMELER branches that follow match those of the bidding method.
            sSQL += @"
 select MALZEMELER.""Oid"" as POID
     ,'' PRODUCTPRICE
	,0.0 AS PRODUCTTOTAL
     ,'' as AVERAGEPRICE
	,0.0 as AVERAGETOTAL
	,'' as THEBIDDINGPRICE
	,'' as THEENDPURCHASEPRICE
	,0.0 as LASTPURCHASETOTAL
	,0.0 as BIDDINGTOTAL
	,MALZEMELER.""Name"" as PNAME
	,MALZEMELER.""ProductGroup"" AS GOID
	,MALZEMELER.""ProductSubGroup"" AS SGOID
	,pg.""Name"" AS GNAME
	,pgs.""Name"" AS SGNAME
	,pgs.""WarehouseEntryWillBeConsumable""
	,pgs.""ProcessTobeReserved""
	,pgs.""ProcessNameTobeReserved""
	,pgs.""ProcessConsumablesActive""
	,MALZEMELER.""UNITSET""
	,MALZEMELER.""UNITSETNAME""
	,MALZEMELER.""UNITSET2""
	,MALZEMELER.""UNITSETNAME2""
	,MALZEMELER.""ANABIRIMSARFIYAT""
      , MALZEMELER.""SARFIYAT"",  COALESCE((
                 select first 1(
                         (COALESCE(iif(bl.""Quantity"" = 0, 1, bl.""Quantity""), 1) / COALESCE(iif(bl.""BaseUnitQuantity"" = 0, 1, bl.""BaseUnitQuantity""), 1)) * COALESCE(bl.""Price"", 0))
                 from ""InvoiceLine"" as bl
                 where bl.""GCRecord"" is null
                     and bl.""FicheType"" = 16
                     and bl.""Product"" = MALZEMELER.""Oid""
                     and bl.""Date"" < cast('"+ d1.ToString("yyyy-MM-dd")+ @"' as timestamp)
                 order by bl.""Date"" desc 
			), 0) AS PRICE
        ,( 
		select first 1 bl.""Currency""
            from ""InvoiceLine"" as bl
            where bl.""GCRecord"" is null
                and bl.""FicheType"" = 16
                and bl.""Product"" = MALZEMELER.""Oid""
                and bl.""Date"" < cast('" + d1.ToString("yyyy-MM-dd") + @"' as timestamp)
            order by bl.""Date"" desc 
			) AS CURRENCY
 from( 
     select p.""Oid""
         , p.""ProductGroup""
         , p.""ProductSubGroup""
         , p.""Name""
         , ptd.""UnitSet"" AS UNITSET
         , (
             select ""Code""
             from ""UnitSet""
             where ""Oid"" = ptd.""UnitSet""
             ) as UNITSETNAME
         , ptd.""UnitSet2"" AS UNITSET2
         , (
             select ""Code""
             from ""UnitSet""
             where ""Oid"" = ptd.""UnitSet2""
             ) as UNITSETNAME2
         , cpt.""Carpan"" * cpt.""Quantity"" * ptd.""BaseUnitQuantity"" * ( 
			case COALESCE(p.""SarfOrani"", 0)
                 when 0
                     then 1
                 when null
                     then 1
                 else (p.""SarfOrani"" / 100) + 1
                 end 
		) as ANABIRIMSARFIYAT 
		,cpt.""Carpan"" * cpt.""Quantity"" * ptd.""Quantity"" * ( 
		case COALESCE(p.""SarfOrani"", 0)
                 when 0
                     then 1
                 when null
                     then 1
                 else (p.""SarfOrani"" / 100) + 1
                 end 
		) as SARFIYAT
     from ""CuttingProductTree"" as cpt
     RIGHT JOIN ""CuttingPackage"" as cp on cp.""Oid"" = cpt.""CuttingPackage""
     LEFT JOIN ""ProductTreeDetail"" as ptd on ptd.""ProductTree"" = cpt.""ProductTree"" and ptd.""GCRecord"" is null
     LEFT JOIN ""Product"" as p on p.""Oid"" = ptd.""Product""
     where cpt.""GCRecord"" is null
         and cp.""Oid"" = '" + PaketOids + @"'
     UNION ALL
     select p.""Oid"" 
		,p.""ProductGroup"" 
		,p.""ProductSubGroup"" 
		,p.""Name"" 
		,ptd.""UnitSet"" AS UNITSET 
		,(
             select ""Code""
             from ""UnitSet""
             where ""Oid"" = ptd.""UnitSet"" 
		) as UNITSETNAME 
		,ptd.""UnitSet2"" AS UNITSET2 
		,(
             select ""Code""
             from ""UnitSet""
             where ""Oid"" = ptd.""UnitSet2"" 
		) as UNITSETNAME2 
		,cpt.""Carpan"" * cpt.""Quantity"" * ptd.""BaseUnitQuantity"" * COALESCE(cps.""InpackQuantity"",1) * ( 
			case COALESCE(p.""SarfOrani"", 0)
                 when 0
                     then 1
                 when null
                     then 1
                 else (p.""SarfOrani"" / 100) + 1
                 end 
			) as ANABIRIMSARFIYAT 
		,cpt.""Carpan"" * cpt.""Quantity"" * ptd.""Quantity"" * COALESCE(cps.""InpackQuantity"",1) * ( 
		case COALESCE(p.""SarfOrani"", 0)
                 when 0
                     then 1
                 when null
                     then 1
                 else (p.""SarfOrani"" / 100) + 1
                 end 
		) as SARFIYAT
     from ""CuttingProductTree"" as cpt
     RIGHT JOIN ""CuttingPieces"" as cp on cp.""Oid"" = cpt.""CuttingPieces""
     LEFT JOIN ""CuttingPackage"" as cps on cps.""Oid"" = cp.""CuttingPackage""
     LEFT JOIN ""ProductTreeDetail"" as ptd on ptd.""ProductTree"" = cpt.""ProductTree"" and ptd.""GCRecord"" is null
     LEFT JOIN ""Product"" as p on p.""Oid"" = ptd.""Product""
     where cpt.""GCRecord"" is null
         and cp.""CuttingPackage"" = '" + PaketOids + @"'
     UNION ALL
     select p.""Oid"" 
		,p.""ProductGroup"" 
		,p.""ProductSubGroup"" 
		,p.""Name"" 
		,cp.""UnitSet"" AS UNITSET 
		,(
             select ""Code""
             from ""UnitSet""
             where ""Oid"" = cp.""UnitSet"" 
			) as UNITSETNAME 
		,cp.""UnitSet2"" AS UNITSET2 
		,(
             select ""Code"" 
             from ""UnitSet""
             where ""Oid"" = cp.""UnitSet2"" 
			) as UNITSETNAME2 
		,c.""Quantity"" * COALESCE(cps.""InpackQuantity"",1) * cp.""BaseUnitQuantity"" * ( 
		case COALESCE(p.""SarfOrani"", 0)
                 when 0
                     then 1
                 when null
                     then 1
                 else (p.""SarfOrani"" / 100) + 1
                 end 
			) as ANABIRIMSARFIYAT 
		,c.""Quantity"" * COALESCE(cps.""InpackQuantity"",1) * cp.""Quantity"" * ( 
			case COALESCE(p.""SarfOrani"", 0)
                 when 0
                     then 1
                 when null
                     then 1
                 else (p.""SarfOrani"" / 100) + 1
                 end 
			) AS SARFIYAT
     from ""CuttingProduct"" as cp
     LEFT JOIN ""Product"" as p on p.""Oid"" = cp.""Product""
	     RIGHT JOIN ""CuttingPieces"" as c on c.""Oid"" = cp.""CuttingPieces""
     LEFT JOIN ""CuttingPackage"" as cps on cps.""Oid"" = c.""CuttingPackage""
     where cp.""GCRecord"" is null
         and c.""CuttingPackage"" = '" + PaketOids + @"'
     UNION ALL
     select p.""Oid"" 
		,p.""ProductGroup"" 
		,p.""ProductSubGroup"" 
		,p.""Name"" 
		,cp.""UnitSet"" AS UNITSET 
		,(
             select ""Code""
             from ""UnitSet""
             where ""Oid"" = cp.""UnitSet"" 
			) as UNITSETNAME 
		,cp.""UnitSet2"" AS UNITSET2 
		,(
            select ""Code"" 
             from ""UnitSet""
             where ""Oid"" = cp.""UnitSet2"" 
			) as UNITSETNAME2 
		,cp.""BaseUnitQuantity""  * ( 
			case COALESCE(p.""SarfOrani"", 0)
                 when 0
                     then 1
                 when null
                     then 1
                 else (p.""SarfOrani"" / 100) + 1
                 end 
			) as ANABIRIMSARFIYAT 
		,cp.""Quantity""  * ( 
			case COALESCE(p.""SarfOrani"", 0)
                 when 0
                     then 1
                 when null
                     then 1
                 else (p.""SarfOrani"" / 100) + 1
                 end 
			) AS SARFIYAT
     from ""CuttingProduct"" as cp
     LEFT JOIN ""CuttingPackage"" as cps on cps.""Oid"" = cp.""CuttingPackage""
     LEFT JOIN ""Product"" as p on p.""Oid"" = cp.""Product""
     where cp.""GCRecord"" is null
         and cp.""CuttingPackage"" = '" + PaketOids + @"'
     UNION ALL
     select p.""Oid"" 
		,p.""ProductGroup"" 
		,p.""ProductSubGroup"" 
		,p.""Name"" 
		,cp.""UnitSet"" AS UNITSET 
		,(
             select ""Code""
             from ""UnitSet""
             where ""Oid"" = cp.""UnitSet"" 
			) as UNITSETNAME 
		,cp.""UnitSet2"" AS UNITSET2 
		,(
             select ""Code""
             from ""UnitSet""
             where ""Oid"" = cp.""UnitSet2"" 
			) as UNITSETNAME2 
		,cp.""BaseUnitQuantity""  * ( 
			case COALESCE(p.""SarfOrani"", 0)
                 when 0
                     then 1
                 when null
                     then 1
                 else (p.""SarfOrani"" / 100) + 1
                 end 
			) as ANABIRIMSARFIYAT 
		,cp.""Quantity""  * ( 
			case COALESCE(p.""SarfOrani"", 0)
                 when 0
                     then 1
                 when null
                     then 1
                 else (p.""SarfOrani"" / 100) + 1
                 end 
			) AS SARFIYAT
     from ""CuttingProductVaryant"" as cp
     LEFT JOIN ""CuttingPackage"" as cps on cps.""Oid"" = cp.""CuttingPackage"" 
	LEFT JOIN ""Product"" as p on p.""Oid"" = cp.""Product""
LEFT JOIN ""Variant"" as v on v.""Oid"" = cp.""Variant""
	where cp.""GCRecord"" is null
		and";

            // As in the bidding method, an empty VariantOid keeps only default-variant rows;
            // otherwise only rows of the given variant are kept.
            if (VariantOid == "")
            {
                sSQL += @" v.""Default"" = 1";
            }
            else
                sSQL += @" v.""Oid"" = '" + VariantOid + "'";

            // Drops rows without a product Oid and joins the rate for d1. d1's time of day is
            // ignored, so only CurrencyLine rows dated at midnight of that day supply a Rate.
            sSQL += @"	and cp.""CuttingPackage"" = '" + PaketOids + @"'
 ) as MALZEMELER
LEFT JOIN ""ProductGroup"" as pg on pg.""Oid"" = MALZEMELER.""ProductGroup""
LEFT JOIN ""ProductSubGroup"" as pgs on pgs.""Oid"" = MALZEMELER.""ProductSubGroup""
 where MALZEMELER.""Oid"" is not null
) as t
left join ""Currency"" as cur on cur.""Oid""=t.""CURRENCY""
 left join ""CurrencyLine"" as cl on cl.""Currency""=cur.""Oid"" and cl.""CurrencyStatu""=0 and cl.""Date""= cast('" + d1.ToString("yyyy-MM-dd") + "' as timestamp)";


            // The query yields one aggregate row, and its TOTAL is read from the DataRow returned
            // by Satir.
            System.Data.DataRow dr = fb.Satir(sSQL, Provider);

            // The coalesced TOTAL converts to 0 when no material has both a purchase price and a
            // rate for d1.
            return Convert.ToDouble(dr["TOTAL"]);
        }

    }
}
