/*
 * Computes costs for cutting models and cutting packages by building Firebird SQL text, running it
 * through sqlFirebird and folding the returned rows into a single double. The model cost method
 * multiplies material quantity by buy price and by the exchange rate on date d1. For product type
 * "2" rows with no priced total, it looks up that product's own cutting model and recurses, adding
 * that model's material cost and its labour cost, each scaled by the quantity used. The labour
 * method multiplies summed man-minutes by an employee cost figure from the active budget. The
 * package method prices materials from the newest matching bidding line instead of the buy price
 * and returns one summed total.
 */
using System;
using System.Data;
using System.Linq;


namespace Mobile_Socket.UretimGiris
{
    public static partial class ProductTreeClass
    {

        /// <summary>
        /// Returns the material cost of one cutting model at the exchange rates of day d1. The SQL
        /// unions four material sources filtered by ModulOid. Product trees on the model's packages
        /// and on its pieces each give Carpan times Quantity times the tree detail quantity, so 2,
        /// 3 and 0.5 with SarfOrani 0 give 3. Direct cutting products are scaled by the package
        /// PackageQuantity and the piece Quantity, each 1 when absent. Variant products form the
        /// fourth source. The loop then sums per-product totals and descends into nested cutting
        /// models for type "2" rows with no priced total.
        /// </summary>
        public static double GetCoastProductPriceCuttingModulProductTree(string Provider,string ModulOid, DateTime d1, string VariantOid = "")
        {
            // Each call, including every recursive one below, creates its own sqlFirebird
            // instance.
            sqlFirebird sqlFirebirdDb = new sqlFirebird();

            // Running sum returned at the end; it stays 0 when the table is null or has no rows.
            double value = 0;

            // Consumption is multiplied by the waste ratio SarfOrani. A value of 0 gives factor 1,
            // and otherwise the factor is SarfOrani/100 + 1, so 5 gives 1.05. A NULL SarfOrani is
            // read as 0 and also gives factor 1.
            string sorgu = "select t.\"POID\" ,t.\"PrdoductType\", COALESCE(sum(t.\"HOMEQUANTITY\"* t.\"BuyPrice\"*cl.\"Rate\"),0) AS TOTAL, COALESCE(sum(t.\"HOMEQUANTITY\"),0) AS HOMEQUANTITY " +
                 "  from (select MALZEMELER.\"Oid\" as POID ,MALZEMELER.\"PrdoductType\", '' PRODUCTPRICE,0.0 AS PRODUCTTOTAL,'' as AVERAGEPRICE , 0.0 as AVERAGETOTAL,'' as THEBIDDINGPRICE  , '' as THEENDPURCHASEPRICE, 0.0 as LASTPURCHASETOTAL, 0.0 as BIDDINGTOTAL,  " +
"  MALZEMELER.\"Name\" as PNAME ,MALZEMELER.\"ProductGroup\" AS GOID ,MALZEMELER.\"ProductSubGroup\" AS SGOID ,pg.\"Name\" AS GNAME ,pgs.\"Name\" AS SGNAME" +
",pgs.\"WarehouseEntryWillBeConsumable\",pgs.\"ProcessTobeReserved\",pgs.\"ProcessNameTobeReserved\" ,pgs.\"ProcessConsumablesActive\"   ,MALZEMELER.\"UNITSET\" " +
",MALZEMELER.\"UNITSETNAME\" ,MALZEMELER.\"UNITSET2\" ,MALZEMELER.\"UNITSETNAME2\" ,sum(MALZEMELER.\"ANABIRIMSARFIYAT\") as HOMEQUANTITY ,sum(MALZEMELER.\"SARFIYAT\") as QUANTITY " +
",  p.\"BuyPrice\" ,p.\"BuyPriceCurrency\" " +
"from " +
"(	" +
" select p.\"Oid\",p.\"PrdoductType\" " +
" ,p.\"ProductGroup\" " +
" ,p.\"ProductSubGroup\" " +
" ,p.\"Name\" " +
" ,ptd.\"UnitSet\" AS UNITSET " +
" ,(" +
"  select \"Code\"" +
"   from \"UnitSet\"" +
"  where \"Oid\" = ptd.\"UnitSet\"" +
" ) as UNITSETNAME" +
" ,ptd.\"UnitSet2\" AS UNITSET2 " +
" ,(" +
"  select \"Code\"" +
"   from \"UnitSet\"" +
"  where \"Oid\" = ptd.\"UnitSet2\"" +
" ) as UNITSETNAME2 " +
" ,cpt.\"Carpan\" * cpt.\"Quantity\" * ptd.\"BaseUnitQuantity\" * (" +
"  case COALESCE(p.\"SarfOrani\", 0)" +
"     when 0" +
"         then 1" +
"     when null" +
"         then 1" +
"     else (p.\"SarfOrani\" / 100) + 1" +
"     end" +
" ) as ANABIRIMSARFIYAT" +
" ,cpt.\"Carpan\" * cpt.\"Quantity\" * ptd.\"Quantity\" * (" +
"  case COALESCE(p.\"SarfOrani\", 0)" +
"     when 0" +
"         then 1" +
"     when null" +
"         then 1" +
"     else (p.\"SarfOrani\" / 100) + 1" +
"     end" +
" ) as SARFIYAT" +
" from \"CuttingProductTree\" as cpt" +
" RIGHT JOIN \"CuttingPackage\" as cp" +
"  on cp.\"Oid\" = cpt.\"CuttingPackage\"" +
" LEFT JOIN \"ProductTreeDetail\" as ptd" +
"  on ptd.\"ProductTree\" = cpt.\"ProductTree\" and ptd.\"GCRecord\" is null" +
" LEFT JOIN \"Product\" as p" +
"  on p.\"Oid\" = ptd.\"Product\"" +
" where cpt.\"GCRecord\" is null" +
"     and cp.\"CuttingModel\" = '" + EscapeSql(ModulOid) + "' " +
" UNION ALL" +
" select p.\"Oid\",p.\"PrdoductType\" " +
" ,p.\"ProductGroup\" " +
" ,p.\"ProductSubGroup\" " +
" ,p.\"Name\" " +
" ,ptd.\"UnitSet\" AS UNITSET " +
" ,(" +
"  select \"Code\"" +
"   from \"UnitSet\"" +
"  where \"Oid\" = ptd.\"UnitSet\"" +
" ) as UNITSETNAME" +
" ,ptd.\"UnitSet2\" AS UNITSET2 " +
" ,(" +
"  select \"Code\"" +
"   from \"UnitSet\"" +
"  where \"Oid\" = ptd.\"UnitSet2\"" +
" ) as UNITSETNAME2 " +
" ,cpt.\"Carpan\" * cpt.\"Quantity\" * ptd.\"BaseUnitQuantity\" * (" +
"  case COALESCE(p.\"SarfOrani\", 0)" +
"     when 0" +
"         then 1" +
"     when null" +
"         then 1" +
"     else (p.\"SarfOrani\" / 100) + 1" +
"     end" +
" ) as ANABIRIMSARFIYAT" +
" ,cpt.\"Carpan\" * cpt.\"Quantity\" * ptd.\"Quantity\" * (" +
"  case COALESCE(p.\"SarfOrani\", 0)" +
"     when 0" +
"         then 1" +
"     when null" +
"         then 1" +
"     else (p.\"SarfOrani\" / 100) + 1" +
"     end" +
" ) as SARFIYAT" +
" from \"CuttingProductTree\" as cpt" +
" RIGHT JOIN \"CuttingPieces\" as cp" +
"  on cp.\"Oid\" = cpt.\"CuttingPieces\"" +
" LEFT JOIN \"ProductTreeDetail\" as ptd" +
"  on ptd.\"ProductTree\" = cpt.\"ProductTree\" and ptd.\"GCRecord\" is null" +
" LEFT JOIN \"Product\" as p" +
"  on p.\"Oid\" = ptd.\"Product\"" +
" where cpt.\"GCRecord\" is null" +
"     and cp.\"CuttingModel\" = '" + EscapeSql(ModulOid) + "' " +
" UNION ALL" +
" select p.\"Oid\",p.\"PrdoductType\" " +
" ,p.\"ProductGroup\" " +
" ,p.\"ProductSubGroup\" " +
" ,p.\"Name\" " +
" ,cp.\"UnitSet\" AS UNITSET " +
" ,(" +
"  select \"Code\"" +
"   from \"UnitSet\"" +
"  where \"Oid\" = cp.\"UnitSet\"" +
" ) as UNITSETNAME" +
" ,cp.\"UnitSet2\" AS UNITSET2 " +
" ,(" +
"  select \"Code\"" +
"   from \"UnitSet\"" +
"  where \"Oid\" = cp.\"UnitSet2\"" +
" ) as UNITSETNAME2 " +
" , COALESCE(cpt.\"PackageQuantity\" , 1) *  cp.\"BaseUnitQuantity\" * COALESCE(c.\"Quantity\" , 1) * (" +
"  case COALESCE(p.\"SarfOrani\", 0)" +
"     when 0" +
"         then 1" +
"     when null" +
"         then 1" +
"     else (p.\"SarfOrani\" / 100) + 1" +
"     end" +
" ) as ANABIRIMSARFIYAT" +
" , COALESCE(cpt.\"PackageQuantity\" , 1) *  cp.\"Quantity\" * COALESCE(c.\"Quantity\" , 1) * (" +
"  case COALESCE(p.\"SarfOrani\", 0)" +
"     when 0" +
"         then 1" +
"     when null" +
"         then 1" +
"     else (p.\"SarfOrani\" / 100) + 1" +
"     end" +
" ) AS SARFIYAT" +
" from \"CuttingProduct\" as cp" +
" LEFT JOIN \"Product\" as p" +
"  on p.\"Oid\" = cp.\"Product\"" +
" LEFT JOIN \"CuttingPieces\" as c" +
"  on c.\"Oid\" = cp.\"CuttingPieces\"" +
" LEFT JOIN \"CuttingPackage\" as cpt" +
"  on cpt.\"Oid\" = cp.\"CuttingPackage\"" +
" where cp.\"GCRecord\" is null" +
"     and cp.\"CuttingModel\" = '" + EscapeSql(ModulOid) + "' ";

            // Fourth branch, the variant-specific materials: base-unit consumption is the row's
            // BaseUnitQuantity times the package's PackageQuantity (1 without a package) times the
            // waste factor, so BaseUnitQuantity 2 and PackageQuantity 3 with SarfOrani 0 give 6.
            // The text ends in "and", so the variant test appended next completes the WHERE
            // clause.
            sorgu += " 	UNION ALL"+
"	"+
"	select p.\"Oid\",p.\"PrdoductType\" "+
"	,p.\"ProductGroup\" "+
"		,p.\"ProductSubGroup\" "+
"		,p.\"Name\" "+
"		,cp.\"UnitSet\" AS UNITSET "+
"		,("+
"			select \"Code\""+
"			from \"UnitSet\""+
"			where \"Oid\" = cp.\"UnitSet\" "+
"		) as UNITSETNAME "+
"		,cp.\"UnitSet2\" AS UNITSET2 "+
"		,("+
"			select \"Code\""+
"			from \"UnitSet\""+
"			where \"Oid\" = cp.\"UnitSet2\" "+
"		) as UNITSETNAME2 "+
"		,cp.\"BaseUnitQuantity\" * COALESCE(cps.\"PackageQuantity\" , 1) * ("+
"			case COALESCE(p.\"SarfOrani\", 0)"+
"                when 0"+
"                    then 1"+
"                when null"+
"                    then 1"+
"                else (p.\"SarfOrani\" / 100) + 1"+
"                end"+
"		) as ANABIRIMSARFIYAT "+
"		,cp.\"Quantity\" * COALESCE(cps.\"PackageQuantity\" , 1) * ("+
"			case COALESCE(p.\"SarfOrani\", 0) "+
"                when 0"+
"                    then 1"+
"                when null"+
"                    then 1"+
"                else (p.\"SarfOrani\" / 100) + 1"+
"                end"+
"		) AS SARFIYAT"+
"    from \"CuttingProductVaryant\" as cp"+
"    LEFT JOIN \"CuttingPackage\" as cps"+
"        on cps.\"Oid\" = cp.\"CuttingPackage\""+
"    LEFT JOIN \"Product\" as p"+
"        on p.\"Oid\" = cp.\"Product\""+
		"    left join \"Variant\" as v "+
"        on  v.\"Oid\"=cp.\"Variant\""+
"    where cp.\"GCRecord\" is null"+
"        and";
            // A non-empty VariantOid selects only that variant's rows, while "" selects variants
            // flagged Default = 1; exactly one of the two conditions is always appended.
            if (VariantOid != "")
            {
                sorgu += " v.\"Oid\" ='" + EscapeSql(VariantOid) + "' ";
            }
            else
            {
                sorgu += " v.\"Default\" =1 ";
            }
            // The model filter also applies to the variant branch; as in the other branches,
            // ModulOid goes through EscapeSql before being placed inside the quotes.
            sorgu += "        and cp.\"CuttingModel\" = '" + EscapeSql(ModulOid) + "'	";

            // Closes the union as MALZEMELER and groups it per product and unit sets, summing both
            // consumptions, while the outer Product join supplies BuyPrice and its currency. A
            // package or piece with no tree rows comes out of the RIGHT JOINs with a NULL product
            // Oid and is dropped by the not-null filter. The outer query regroups per POID and
            // PrdoductType, merging a product listed under two unit sets. The rate needs a
            // CurrencyLine with CurrencyStatu 0 dated exactly d1's day; without one the product is
            // NULL, the sum skips it, and COALESCE turns an empty sum into 0. HOMEQUANTITY 4,
            // BuyPrice 2.5 and Rate 30 give TOTAL 300.
            sorgu += "  ) as MALZEMELER "+
"LEFT JOIN \"ProductGroup\" as pg on pg.\"Oid\" = MALZEMELER.\"ProductGroup\" "+
"LEFT JOIN \"ProductSubGroup\" as pgs on pgs.\"Oid\" = MALZEMELER.\"ProductSubGroup\" "+
"     left join \"Product\" as p on p.\"Oid\"=MALZEMELER.\"Oid\""+
"where MALZEMELER.\"Oid\" is not null "+
" "+
"group by MALZEMELER.\"Oid\",MALZEMELER.\"PrdoductType\" ,MALZEMELER.\"ProductGroup\" ,MALZEMELER.\"ProductSubGroup\" ,MALZEMELER.\"Name\" ,pg.\"Oid\" ,pgs.\"Oid\" ,pg.\"Name\" ,pgs.\"Name\"" +
",pgs.\"WarehouseEntryWillBeConsumable\" " +
",pgs.\"ProcessTobeReserved\" " +
",pgs.\"ProcessNameTobeReserved\"  ,pgs.\"ProcessConsumablesActive\"  ,MALZEMELER.\"UNITSET\" ,MALZEMELER.\"UNITSETNAME\" ,MALZEMELER.\"UNITSET2\" " +
",MALZEMELER.\"UNITSETNAME2\",p.\"BuyPrice\" " +
"		,p.\"BuyPriceCurrency\" "+
") as t " +
"     left join \"Currency\" as cur on cur.\"Oid\"=t.\"BuyPriceCurrency\"" +
"     left join \"CurrencyLine\" as cl on cl.\"Currency\"=cur.\"Oid\" and cl.\"CurrencyStatu\"=0 and cl.\"Date\"= cast('"+d1.ToString("yyyy-MM-dd") +"' as timestamp)" +
" group by t.\"POID\" ,t.\"PrdoductType\""; 

            // When the returned table is null the loop is skipped and the method returns 0.
            DataTable dtMalzeme = sqlFirebirdDb.TabloCek(sorgu,Provider );
            if (dtMalzeme!=null)
            {
                 // Each row carries one product with its summed TOTAL and HOMEQUANTITY.
                 for (int i = 0; i < dtMalzeme.Rows.Count; i++)
                 {
                    // Only rows whose PrdoductType reads "2" can be rebuilt from a nested cutting
                    // model; every other type adds TOTAL as it is, even when it is 0.
                    if (dtMalzeme.Rows[i]["PrdoductType"].ToString()=="2")
                    {
                      
                        // A TOTAL of 0 can come from a missing BuyPrice, a missing rate on d1 or a
                        // zero quantity, since the SQL collapses all of these to 0; zero and
                        // negative totals both take the else branch.
                        if(Convert.ToDouble( dtMalzeme.Rows[i]["TOTAL"])>0)
                        {
                            value= value + Convert.ToDouble(dtMalzeme.Rows[i]["TOTAL"]); 
                        }
                        else
                        {
                            // The IsActive = 1 filter means an inactive product yields no row from
                            // this query, so it adds nothing.
                            string cuttingModelQuery = "select \"CuttingModel\" from \"Product\" where \"Oid\"='"+EscapeSql(dtMalzeme.Rows[i]["POID"].ToString()) +"' and \"IsActive\"=1";
                            DataRow cuttinModelDtr=sqlFirebirdDb.Satir(cuttingModelQuery, Provider);
                            if (cuttinModelDtr!=null)
                            {
                                if (cuttinModelDtr["CuttingModel"]!=null)
                                {
                                    // The nested model's per-unit material cost comes from a
                                    // recursive call with the same date and VariantOid, times the
                                    // HOMEQUANTITY used here. HOMEQUANTITY 4 and a nested cost of
                                    // 10 add 40. Each nesting level runs its own queries.
                                    value = value + Convert.ToDouble(dtMalzeme.Rows[i]["HOMEQUANTITY"]) * GetCoastProductPriceCuttingModulProductTree(Provider,
                                        cuttinModelDtr["CuttingModel"].ToString(),d1,VariantOid);
                                    // Adds the nested model's labour cost, also scaled by
                                    // HOMEQUANTITY: with labour 3 per unit the example above grows
                                    // to 40 + 12 = 52. Labour is added only for nested models, not
                                    // for ModulOid itself.
                                    value = value + Convert.ToDouble(dtMalzeme.Rows[i]["HOMEQUANTITY"]) * GetCoastAdamxCuttingModulProductTree(Provider, cuttinModelDtr["CuttingModel"].ToString());
                                }
                            }

                        }
                        
                    }
                    else
                    {
                        // No HOMEQUANTITY scaling here, because the SQL TOTAL already multiplies
                        // quantity by price and rate.
                        value = value + Convert.ToDouble(dtMalzeme.Rows[i]["TOTAL"]);
                    }
                }
            }


            return value;
        }


        /// <summary>
        /// Labour cost of one cutting model: total man-minutes of the model's piece processes times
        /// EmployeeMinTotal from the active budget. Any exception in the body yields 0 instead of
        /// reaching the caller.
        /// </summary>
        public static double GetCoastAdamxCuttingModulProductTree(string Provider,string ModulOid)
        {
            try
            {
             
                //Personel Aylık Gideri
                sqlFirebird sqlFirebirdDb = new sqlFirebird();
                string budgetQuery = "select * from \"Budget\" where \"GCRecord\" is null and \"Active\"=1";
                DataRow budgetRow = sqlFirebirdDb.Satir(budgetQuery, Provider);
                // Stays 0 when no active budget row is found, which makes the whole labour cost 0.
                double EmployeeMonatGideri = 0;
                if (budgetRow != null)
                {
                    EmployeeMonatGideri =Convert.ToDouble(budgetRow["EmployeeMinTotal"].ToString());
                }

                // Sums AdamDakika for ModulOid. The GCRecord tests sit in the WHERE clause after
                // LEFT JOINs, so a process line whose piece, process or operation row is missing
                // still counts, because its NULL GCRecord passes the test, while a deleted joined
                // row excludes the line. The result is one row, or none when the model has no
                // lines.
                string minutesQuery = "SELECT  " +
                    " kpp.\"CuttingModel\"" +
                    "	as MODEL " +
                    "	,SUM(kpp.\"AdamDakika\") AS ADAMDAKIKA"+
                    "	 FROM \"CuttingPiecesProses\" as kpp" +
                    "	LEFT JOIN \"CuttingPieces\" as cp on kpp.\"CuttingPieces\" = cp.\"Oid\"" +
                    "	LEFT JOIN \"Process\" as p on kpp.\"Process\" = p.\"Oid\"" +
                    "	LEFT JOIN \"Operations\" as op on p.\"Operations\" = op.\"Oid\"" +
                    "	left join \"CuttingModel\" as m on m.\"Oid\"=kpp.\"CuttingModel\""+
                    "	where " +
                    "kpp.\"GCRecord\" is null and "+
                    "	m.\"GCRecord\" is null and" +
                    "	p.\"GCRecord\" is null" +
                    "	and op.\"GCRecord\" is null" +
                    "	and cp.\"GCRecord\" is null and "+
                    "	kpp.\"CuttingModel\"='"+EscapeSql(ModulOid)+ "' GROUP BY kpp.\"CuttingModel\"";
                DataTable dt = sqlFirebirdDb.TabloCek(minutesQuery, Provider);
                // Kept as text and converted at the return; "0" is the fallback when the sum below
                // fails.
                String AdamXDakika = "0";
                try
                {
                    // Filters the rows again by MODEL equal to ModulOid and adds their minutes; an
                    // empty table sums to 0. Field<string> and Field<double> need the columns to
                    // arrive as those types. Any exception here, including a null table, is
                    // swallowed and leaves "0".
                    AdamXDakika = (dt.AsEnumerable()
                      .Where(y => y.Field<string>("MODEL") == ModulOid)
                      .Sum(x => x.Field<double>("ADAMDAKIKA"))).ToString();
                }
                catch (Exception)
                {
                }

                // 12 man-minutes and EmployeeMinTotal 0.8 give 9.6; the text made by ToString
                // above is parsed back in the same culture.
                return Convert.ToDouble(AdamXDakika) * EmployeeMonatGideri;
            }
            catch (Exception)
            {

                // Any failure in the budget query, the minutes query or the conversions yields a
                // labour cost of 0.
                return 0;
            }
        }



        /// <summary>
        /// Material cost of one cutting package, priced from bidding lines and converted at d1's
        /// rates. Five UNION ALL branches collect materials: product trees on the package, product
        /// trees on its pieces, cutting products on those pieces (both scaled by the package's
        /// InpackQuantity, 1 when absent), cutting products on the package, and variant products.
        /// PRICE comes from the newest BiddingLine for the product with BiddingStatus 2 and
        /// BiddingType 0, as Price times Quantity over BaseUnitQuantity, with zero or NULL
        /// quantities read as 1. Quantity 20, BaseUnitQuantity 10 and Price 8 give 16; without such
        /// a line PRICE is 0.
        /// </summary>
        public static double GetCoastBiddingCuttingCuttingPackageProductTree(string Provider, string PaketOids, DateTime d1, string VariantOid = "")
        {
            sqlFirebird sqlFirebirdDb = new sqlFirebird();

            // Receives the single TOTAL read from the one-row aggregate below.
            double value = 0;
            //Bu Kesimdeki Stoğ Malzemelerin Fiatını Alıyor.
            string PriveSt = " select COALESCE(sum(t.\"ANABIRIMSARFIYAT\"* t.\"PRICE\"*cl.\"Rate\"),0) AS TOTAL from (  " +
"select MALZEMELER.\"Oid\" as POID    " +
" ,'' PRODUCTPRICE " +
"	,0.0 AS PRODUCTTOTAL    " +
" ,'' as AVERAGEPRICE " +
"	,0.0 as AVERAGETOTAL " +
"	,'' as THEBIDDINGPRICE " +
"	,'' as THEENDPURCHASEPRICE " +
"	,0.0 as LASTPURCHASETOTAL " +
"	,0.0 as BIDDINGTOTAL " +
"	,MALZEMELER.\"Name\" as PNAME " +
"	,MALZEMELER.\"ProductGroup\" AS GOID " +
"	,MALZEMELER.\"ProductSubGroup\" AS SGOID " +
"	,pg.\"Name\" AS GNAME " +
"	,pgs.\"Name\" AS SGNAME " +
"	,pgs.\"WarehouseEntryWillBeConsumable\" " +
"	,pgs.\"ProcessTobeReserved\" " +
"	,pgs.\"ProcessNameTobeReserved\" " +
"	,pgs.\"ProcessConsumablesActive\" " +
"	,MALZEMELER.\"UNITSET\" " +
"	,MALZEMELER.\"UNITSETNAME\" " +
"	,MALZEMELER.\"UNITSET2\" " +
"	,MALZEMELER.\"UNITSETNAME2\" " +
"	,MALZEMELER.\"ANABIRIMSARFIYAT\"     " +
"  , MALZEMELER.\"SARFIYAT\", " +
" COALESCE((select first 1((COALESCE(iif(bl.\"Quantity\" = 0, 1, bl.\"Quantity\"), 1) / COALESCE(iif(bl.\"BaseUnitQuantity\" = 0, 1, bl.\"BaseUnitQuantity\"), 1)) * COALESCE(iif(bl.\"Price\" = 0, 0, bl.\"Price\"), 0))	" +
				 "from \"BiddingLine\" as bl" +
 			 " LEFT JOIN \"Bidding\" as b" +
                 " on bl.\"Bidding\" = b.\"Oid\"" +
             " where bl.\"GCRecord\" is null " +

             "    and b.\"BiddingStatus\" = 2" +
	"	and b.\"BiddingType\" = 0" +
				" and bl.\"Product\" =MALZEMELER.\"Oid\"" +
				" order by b.\"Date\" desc), 0) AS PRICE " +
              "	, (select first 1 bl.\"Currency\"" +
	"	from \"BiddingLine\" as bl" +
             " LEFT JOIN \"Bidding\" as b" +
                 " on bl.\"Bidding\" = b.\"Oid\"" +
             " where bl.\"GCRecord\" is null " +
             "    and b.\"BiddingStatus\" = 2" +
	"	and b.\"BiddingType\" = 0" +
				" and bl.\"Product\" =MALZEMELER.\"Oid\"" +
				" order by b.\"Date\" desc) AS CURRENCY " +
"from( " +
"    select p.\"Oid\"    " +
"        , p.\"ProductGroup\" " +
"        , p.\"ProductSubGroup\" " +
"        , p.\"Name\" " +
"        , ptd.\"UnitSet\" AS UNITSET " +
"        , (    " +
"            select \"Code\"     " +
"            from \"UnitSet\"     " +
"            where \"Oid\" = ptd.\"UnitSet\"    " +
"            ) as UNITSETNAME " +
"        , ptd.\"UnitSet2\" AS UNITSET2 " +
"        , (    " +
"            select \"Code\"     " +
"            from \"UnitSet\"     " +
"            where \"Oid\" = ptd.\"UnitSet2\"    " +
"            ) as UNITSETNAME2 " +
"        , cpt.\"Carpan\" * cpt.\"Quantity\" * ptd.\"BaseUnitQuantity\" * (" +
"			case COALESCE(p.\"SarfOrani\", 0)"+
"                when 0"+
"                    then 1"+
"                when null"+
"                    then 1"+
"                else (p.\"SarfOrani\" / 100) + 1"+
"                end"+
"		) as ANABIRIMSARFIYAT"+
"		,cpt.\"Carpan\" * cpt.\"Quantity\" * ptd.\"Quantity\" * (" +
"		case COALESCE(p.\"SarfOrani\", 0)"+
"                when 0"+
"                    then 1"+
"                when null"+
"                    then 1"+
"                else (p.\"SarfOrani\" / 100) + 1"+
"                end"+
"		) as SARFIYAT "+
"    from \"CuttingProductTree\" as cpt "+
"    RIGHT JOIN \"CuttingPackage\" as cp "+
"        on cp.\"Oid\" = cpt.\"CuttingPackage\" "+
"    LEFT JOIN \"ProductTreeDetail\" as ptd "+
"        on ptd.\"ProductTree\" = cpt.\"ProductTree\" and ptd.\"GCRecord\" is null "+
"    LEFT JOIN \"Product\" as p " +
"        on p.\"Oid\" = ptd.\"Product\" " +
"    where cpt.\"GCRecord\" is null " +
"        and cp.\"Oid\" = '" + EscapeSql(PaketOids) + "'" +
"    UNION ALL " +
"    select p.\"Oid\" " +
"		,p.\"ProductGroup\" " +
"		,p.\"ProductSubGroup\" "+
"	,p.\"Name\" " +
"		,ptd.\"UnitSet\" AS UNITSET " +
"		,(" +
"            select \"Code\"" +
"            from \"UnitSet\"" +
"            where \"Oid\" = ptd.\"UnitSet\" " +
"		) as UNITSETNAME " +
"		,ptd.\"UnitSet2\" AS UNITSET2 " +
"		,(" +
"            select \"Code\"" +
"            from \"UnitSet\"" +
"            where \"Oid\" = ptd.\"UnitSet2\" " +
"		) as UNITSETNAME2 " +
"		,cpt.\"Carpan\" * cpt.\"Quantity\" * ptd.\"BaseUnitQuantity\" * COALESCE(cps.\"InpackQuantity\",1) * (" +
"			case COALESCE(p.\"SarfOrani\", 0)"+
"                when 0"+
"                    then 1"+
"                when null"+
"                    then 1"+
"                else (p.\"SarfOrani\" / 100) + 1"+
"                end"+
"			) as ANABIRIMSARFIYAT" +
"		,cpt.\"Carpan\" * cpt.\"Quantity\" * ptd.\"Quantity\" * COALESCE(cps.\"InpackQuantity\",1) * (" +
"		case COALESCE(p.\"SarfOrani\", 0)"+
"                when 0"+
"                    then 1"+
"                when null"+
"                    then 1"+
"                else (p.\"SarfOrani\" / 100) + 1"+
"                end"+
"		) as SARFIYAT " +
"    from \"CuttingProductTree\" as cpt " +
"    RIGHT JOIN \"CuttingPieces\" as cp " +
"        on cp.\"Oid\" = cpt.\"CuttingPieces\" " +
"    LEFT JOIN \"CuttingPackage\" as cps" +
"        on cps.\"Oid\" = cp.\"CuttingPackage\"" +
"    LEFT JOIN \"ProductTreeDetail\" as ptd " +
"        on ptd.\"ProductTree\" = cpt.\"ProductTree\" and ptd.\"GCRecord\" is null " +
"    LEFT JOIN \"Product\" as p " +
"        on p.\"Oid\" = ptd.\"Product\" " +
"    where cpt.\"GCRecord\" is null " +
"        and cp.\"CuttingPackage\" = '" + EscapeSql(PaketOids) + "' " +
"    UNION ALL " +
"    select p.\"Oid\" " +
"		,p.\"ProductGroup\" " +
"		,p.\"ProductSubGroup\" " +
"		,p.\"Name\" " +
"		,cp.\"UnitSet\" AS UNITSET " +
"		,(" +
"            select \"Code\"" +
"            from \"UnitSet\"" +
"            where \"Oid\" = cp.\"UnitSet\" " +
"			) as UNITSETNAME " +
"		,cp.\"UnitSet2\" AS UNITSET2 " +
"		,(" +
"            select \"Code\"" +
"             from \"UnitSet\"" +
"            where \"Oid\" = cp.\"UnitSet2\" " +
"			) as UNITSETNAME2 " +
"		,c.\"Quantity\" * COALESCE(cps.\"InpackQuantity\",1) * cp.\"BaseUnitQuantity\" * (" +
"			case COALESCE(p.\"SarfOrani\", 0)"+
"                when 0"+
"                    then 1"+
"                when null"+
"                    then 1"+
"                else (p.\"SarfOrani\" / 100) + 1"+
"                end"+
"			) as ANABIRIMSARFIYAT" +
"		,c.\"Quantity\" * COALESCE(cps.\"InpackQuantity\",1) * cp.\"Quantity\" * (" +
"			case COALESCE(p.\"SarfOrani\", 0)"+
"                when 0"+
"                    then 1"+
"                when null"+
"                    then 1"+
"                else (p.\"SarfOrani\" / 100) + 1"+
"                end"+
"			) AS SARFIYAT "+
"    from \"CuttingProduct\" as cp "+
"    LEFT JOIN \"Product\" as p "+
"        on p.\"Oid\" = cp.\"Product\""+
"    RIGHT JOIN \"CuttingPieces\" as c "+
"        on c.\"Oid\" = cp.\"CuttingPieces\" "+
"    LEFT JOIN \"CuttingPackage\" as cps "+
"        on cps.\"Oid\" = c.\"CuttingPackage\" "+
"    where cp.\"GCRecord\" is null "+
"        and c.\"CuttingPackage\" = '" + EscapeSql(PaketOids) + "' " +
"    UNION ALL " +
"    select p.\"Oid\" " +
"		,p.\"ProductGroup\" " +
"		,p.\"ProductSubGroup\" " +
"		,p.\"Name\" " +
"		,cp.\"UnitSet\" AS UNITSET " +
"		,(" +
"            select \"Code\"" +
"            from \"UnitSet\"" +
"            where \"Oid\" = cp.\"UnitSet\" " +
"			) as UNITSETNAME " +
"		,cp.\"UnitSet2\" AS UNITSET2 " +
"		,(" +
"            select \"Code\"" +
"            from \"UnitSet\"" +
"            where \"Oid\" = cp.\"UnitSet2\" " +
"			) as UNITSETNAME2 " +
"		,cp.\"BaseUnitQuantity\"  * (" +
"			case COALESCE(p.\"SarfOrani\", 0)"+
"                when 0"+
"                    then 1"+
"                when null"+
"                    then 1"+
"                else (p.\"SarfOrani\" / 100) + 1"+
"                end"+
"			) as ANABIRIMSARFIYAT" +
"		,cp.\"Quantity\"  * (" +
"			case COALESCE(p.\"SarfOrani\", 0)"+
"                when 0"+
"                    then 1"+
"                when null"+
"                    then 1"+
"                else (p.\"SarfOrani\" / 100) + 1"+
"                end"+
"			) AS SARFIYAT "+
"    from \"CuttingProduct\" as cp "+
"    LEFT JOIN \"CuttingPackage\" as cps "+
"        on cps.\"Oid\" = cp.\"CuttingPackage\""+
"    LEFT JOIN \"Product\" as p "+
"        on p.\"Oid\" = cp.\"Product\""+
"    where cp.\"GCRecord\" is null "+
"        and cp.\"CuttingPackage\" = '" + EscapeSql(PaketOids) + "' " +
"    UNION ALL " +
"    select p.\"Oid\" " +
"		,p.\"ProductGroup\" " +
"		,p.\"ProductSubGroup\" " +
"		,p.\"Name\" " +
"		,cp.\"UnitSet\" AS UNITSET " +
"		,(" +
"            select \"Code\"" +
"            from \"UnitSet\"" +
"            where \"Oid\" = cp.\"UnitSet\" " +
"			) as UNITSETNAME " +
"		,cp.\"UnitSet2\" AS UNITSET2 " +
"		,(" +
"            select \"Code\"" +
"            from \"UnitSet\"" +
"            where \"Oid\" = cp.\"UnitSet2\" " +
"			) as UNITSETNAME2 " +
"		,cp.\"BaseUnitQuantity\"  * (" +
"			case COALESCE(p.\"SarfOrani\", 0)"+
"                when 0"+
"                    then 1"+
"                when null"+
"                    then 1"+
"                else (p.\"SarfOrani\" / 100) + 1"+
"                end"+
"			) as ANABIRIMSARFIYAT" +
"		,cp.\"Quantity\"  * (" +
"			case COALESCE(p.\"SarfOrani\", 0)"+
"                when 0"+
"                    then 1"+
"                when null"+
"                    then 1"+
"                else (p.\"SarfOrani\" / 100) + 1"+
"                end"+
"			) AS SARFIYAT "+
"    from \"CuttingProductVaryant\" as cp"+
"    LEFT JOIN \"CuttingPackage\" as cps on cps.\"Oid\" = cp.\"CuttingPackage\""+
"	LEFT JOIN \"Product\" as p on p.\"Oid\" = cp.\"Product\""+
" LEFT JOIN \"Variant\" as v"+
"        on v.\"Oid\" = cp.\"Variant\""+
"	where cp.\"GCRecord\" is null"+
"		and";
            // One of these two conditions must always be appended, because the text ends in "and";
            // a given VariantOid selects that variant, and "" selects variants with Default = 1.
            if (VariantOid != "")
            {
                PriveSt += " v.\"Oid\" = '" + EscapeSql(VariantOid) + "'";
            }
            else
            {
                PriveSt += " v.\"Default\" = 1";
            }
            // Restricts the variant rows to this package and closes the union; rows without a
            // product Oid are dropped, and the rows are summed without grouping. CURRENCY is the
            // currency of the same newest bidding line that gave PRICE. The rate needs a
            // CurrencyLine with CurrencyStatu 0 dated d1's day. A missing currency or rate makes
            // that row's product NULL, which the sum skips, and COALESCE returns 0 when no row is
            // left. ANABIRIMSARFIYAT 3, PRICE 16 and Rate 2 add 96.
            PriveSt += "	and cp.\"CuttingPackage\" = '" + EscapeSql(PaketOids) + "' " +
            "	) as MALZEMELER "+
"	LEFT JOIN \"ProductGroup\" as pg on pg.\"Oid\" = MALZEMELER.\"ProductGroup\" "+
"	LEFT JOIN \"ProductSubGroup\" as pgs on pgs.\"Oid\" = MALZEMELER.\"ProductSubGroup\" "+
"where MALZEMELER.\"Oid\" is not null " +
") as t " +

"  left join \"Currency\" as cur on cur.\"Oid\"=t.\"CURRENCY\"" +
"  left join \"CurrencyLine\" as cl on cl.\"Currency\"=cur.\"Oid\" and cl.\"CurrencyStatu\"=0 and cl.\"Date\"= cast('"+d1.ToString("yyyy-MM-dd") +"' as timestamp)";
            // An aggregate without GROUP BY yields exactly one row, so the total is read from that
            // row.
            DataRow dr=sqlFirebirdDb.Satir(PriveSt, Provider);
            // Because of the COALESCE in the SQL, TOTAL holds a number even when no material
            // matched.
            value = Convert.ToDouble(dr["TOTAL"]);
            // Unlike the model cost method, this method adds no nested cutting models and no
            // labour cost.
            return value;
        }
    }
}
