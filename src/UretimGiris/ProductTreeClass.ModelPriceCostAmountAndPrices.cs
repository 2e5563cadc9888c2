/*
 * Computes material costs and unit purchase prices for products by building Firebird SQL strings,
 * with text values passed through EscapeSql, and reading the results through sqlFirebird's
 * TabloCek (tables) and Satir (single rows). The cutting-model cost method gathers a model's
 * materials from four sources, prices each one at its buy price and that day's currency rate, and
 * for product type "2" can price the material through its own cutting model. The single-product
 * lookups take the latest or average purchase invoice price, the latest accepted bid price, or the
 * product's own buy price, with or without discounts. Some of them convert through
 * GetDayCurrencyRate, which refills the shared DayTableCurrencyLine on every call. The
 * single-product lookups return 0 when no row is found or an exception is thrown.
 */
using FirebirdSql.Data.FirebirdClient;
using System;
using System.ComponentModel.Design.Serialization;
using System.Data;
using System.Linq;


namespace Mobile_Socket.UretimGiris
{
    public static partial class ProductTreeClass
    {
        /// <summary>
        /// Returns the summed material cost of cutting model ModulOid at date d1, plus the model's
        /// Adamx cost. VariantOid chooses which variant rows are included, and an empty string
        /// means the variant marked Default. The result can be 0 when no material rows exist or no
        /// currency rate matches.
        /// </summary>
        public static double GetCoastProductPriceCuttingModulProductTreeAmount(string Provider, string ModulOid, DateTime d1, string VariantOid = "")
        {
            sqlFirebird sqlFirebirdDb = new sqlFirebird();
            double ItemCoastPrice = 0;

            // The inner derived table MALZEMELER is a UNION ALL of material rows; the first three
            // branches come from product trees linked through CuttingPackage, from product trees
            // linked through CuttingPieces, and from direct CuttingProduct rows. Each branch
            // computes a base-unit quantity (ANABIRIMSARFIYAT) and a unit-set quantity (SARFIYAT),
            // scaled by (SarfOrani / 100) + 1 when SarfOrani is non-zero and by 1 when it is 0 or
            // null. For example, Carpan 2, Quantity 3, BaseUnitQuantity 4 and SarfOrani 0 give a
            // base quantity of 2 * 3 * 4 * 1 = 24.
            string ssSQL = "select t.\"POID\" ,t.\"PrdoductType\", COALESCE(sum(t.\"HOMEQUANTITY\"* t.\"BuyPrice\"*cl.\"Rate\"),0) AS TOTAL, COALESCE(sum(t.\"HOMEQUANTITY\"),0) AS HOMEQUANTITY " +
                                "  from (select MALZEMELER.\"Oid\" as POID ,MALZEMELER.\"PrdoductType\", '' PRODUCTPRICE,0.0 AS PRODUCTTOTAL,'' as AVERAGEPRICE , 0.0 as AVERAGETOTAL,'' as THEBIDDINGPRICE  , '' as THEENDPURCHASEPRICE, 0.0 as LASTPURCHASETOTAL, 0.0 as BIDDINGTOTAL," +
                                            " MALZEMELER.\"Name\" as PNAME ,MALZEMELER.\"ProductGroup\" AS GOID ,MALZEMELER.\"ProductSubGroup\" AS SGOID ,pg.\"Name\" AS GNAME ,pgs.\"Name\" AS SGNAME," +
                                            " pgs.\"WarehouseEntryWillBeConsumable\"," +
                                            " pgs.\"ProcessTobeReserved\",pgs.\"ProcessNameTobeReserved\" " +
                                            " ,pgs.\"ProcessConsumablesActive\" " +
                                            "  ,MALZEMELER.\"UNITSET\" ,MALZEMELER.\"UNITSETNAME\" ,MALZEMELER.\"UNITSET2\" ,MALZEMELER.\"UNITSETNAME2\" " +
                                            " ,sum(MALZEMELER.\"ANABIRIMSARFIYAT\") as HOMEQUANTITY ,sum(MALZEMELER.\"SARFIYAT\") as QUANTITY , p.\"BuyPrice\" ,p.\"BuyPriceCurrency\" " +
                                            " from ( " +
                                            " select p.\"Oid\",p.\"PrdoductType\" ,p.\"ProductGroup\" ,p.\"ProductSubGroup\" ,p.\"Name\" ,ptd.\"UnitSet\" AS UNITSET " +
                                            " ,( select \"Code\" from \"UnitSet\" where \"Oid\" = ptd.\"UnitSet\" ) as UNITSETNAME " +
                                            " ,ptd.\"UnitSet2\" AS UNITSET2 " +
                                            " ,( select \"Code\" from \"UnitSet\" where \"Oid\" = ptd.\"UnitSet2\" ) as UNITSETNAME2 " +
                                            " ,cpt.\"Carpan\" * cpt.\"Quantity\" * ptd.\"BaseUnitQuantity\" * ( case COALESCE(p.\"SarfOrani\", 0) when 0 then 1 when null then 1 else (p.\"SarfOrani\" / 100) + 1 end ) as ANABIRIMSARFIYAT" +
                                            " ,cpt.\"Carpan\" * cpt.\"Quantity\" * ptd.\"Quantity\" * ( case COALESCE(p.\"SarfOrani\", 0) when 0 then 1 when null then 1 else (p.\"SarfOrani\" / 100) + 1 end ) as SARFIYAT" +
                                            " from \"CuttingProductTree\" as cpt " +
                                            " RIGHT JOIN \"CuttingPackage\" as cp on cp.\"Oid\" = cpt.\"CuttingPackage\" " +
                                            " LEFT JOIN \"ProductTreeDetail\" as ptd on ptd.\"ProductTree\" = cpt.\"ProductTree\" and ptd.\"GCRecord\" is null " +
                                            " LEFT JOIN \"Product\" as p on p.\"Oid\" = ptd.\"Product\" " +
                                            " where cpt.\"GCRecord\" is null and cp.\"CuttingModel\" = '" + EscapeSql(ModulOid) + "' " +

                                            "  UNION ALL " +

                                            " select p.\"Oid\",p.\"PrdoductType\" ,p.\"ProductGroup\" ,p.\"ProductSubGroup\" ,p.\"Name\" ,ptd.\"UnitSet\" AS UNITSET " +
                                            " ,( select \"Code\" from \"UnitSet\" where \"Oid\" = ptd.\"UnitSet\" ) as UNITSETNAME " +
                                            " ,ptd.\"UnitSet2\" AS UNITSET2 " +
                                            " ,( select \"Code\" from \"UnitSet\" where \"Oid\" = ptd.\"UnitSet2\" ) as UNITSETNAME2 " +
                                            " ,cpt.\"Carpan\" * cpt.\"Quantity\" * ptd.\"BaseUnitQuantity\" * ( case COALESCE(p.\"SarfOrani\", 0) when 0 then 1 when null then 1 else (p.\"SarfOrani\" / 100) + 1 end ) as ANABIRIMSARFIYAT " +
                                            " ,cpt.\"Carpan\" * cpt.\"Quantity\" * ptd.\"Quantity\" * ( case COALESCE(p.\"SarfOrani\", 0) when 0 then 1 when null then 1 else (p.\"SarfOrani\" / 100) + 1 end ) as SARFIYAT" +
                                            " from \"CuttingProductTree\" as cpt " +
                                            " RIGHT JOIN \"CuttingPieces\" as cp on cp.\"Oid\" = cpt.\"CuttingPieces\" " +
                                            " LEFT JOIN \"ProductTreeDetail\" as ptd on ptd.\"ProductTree\" = cpt.\"ProductTree\" and ptd.\"GCRecord\" is null " +
                                            " LEFT JOIN \"Product\" as p on p.\"Oid\" = ptd.\"Product\" " +
                                            " where cpt.\"GCRecord\" is null and cp.\"CuttingModel\" = '" + EscapeSql(ModulOid) + "' " +
                                            "  UNION ALL " +
                                            " select p.\"Oid\",p.\"PrdoductType\" ,p.\"ProductGroup\" ,p.\"ProductSubGroup\" ,p.\"Name\" " +
                                            "  ,cp.\"UnitSet\" AS UNITSET " +
                                            " ,( select \"Code\" from \"UnitSet\" where \"Oid\" = cp.\"UnitSet\" ) as UNITSETNAME " +
                                            " ,cp.\"UnitSet2\" AS UNITSET2 " +
                                            " ,( select \"Code\" from \"UnitSet\" where \"Oid\" = cp.\"UnitSet2\" ) as UNITSETNAME2 " +
                                            " , COALESCE(cpt.\"PackageQuantity\" , 1) *  cp.\"BaseUnitQuantity\" * COALESCE(c.\"Quantity\" , 1) * ( case COALESCE(p.\"SarfOrani\", 0) when 0 then 1 when null then 1 else (p.\"SarfOrani\" / 100) + 1 end ) as ANABIRIMSARFIYAT" +
                                            " , COALESCE(cpt.\"PackageQuantity\" , 1) *  cp.\"Quantity\" * COALESCE(c.\"Quantity\" , 1) * ( case COALESCE(p.\"SarfOrani\", 0) when 0 then 1 when null then 1 else (p.\"SarfOrani\" / 100) + 1 end )  AS SARFIYAT" +
                                            " from \"CuttingProduct\" as cp " +
                                            " LEFT JOIN \"Product\" as p on p.\"Oid\" = cp.\"Product\" " +
                                            " LEFT JOIN \"CuttingPieces\" as c on c.\"Oid\" = cp.\"CuttingPieces\" " +
                                            " LEFT JOIN \"CuttingPackage\" as cpt on cpt.\"Oid\" = cp.\"CuttingPackage\" " +
                                            " where cp.\"GCRecord\" is null and cp.\"CuttingModel\" = '" + EscapeSql(ModulOid) + "' ";


            // The fourth branch adds CuttingProductVaryant rows, scaled by the package's
            // PackageQuantity or by 1 when no package is linked. The WHERE clause is left open
            // here so that the variant condition can be appended next.
            ssSQL += " 	UNION ALL" +
            "	select p.\"Oid\",p.\"PrdoductType\" " +
            "	,p.\"ProductGroup\" " +
            "		,p.\"ProductSubGroup\" " +
            "		,p.\"Name\" " +
            "		,cp.\"UnitSet\" AS UNITSET " +
            "		,(" +
            "			select \"Code\"" +
            "			from \"UnitSet\"" +
            "			where \"Oid\" = cp.\"UnitSet\"" +
            "		) as UNITSETNAME " +
            "		,cp.\"UnitSet2\" AS UNITSET2 " +
            "		,(" +
            "			select \"Code\"" +
            "			from \"UnitSet\"" +
            "			where \"Oid\" = cp.\"UnitSet2\"" +
            "		) as UNITSETNAME2 " +
            "		,cp.\"BaseUnitQuantity\" * COALESCE(cps.\"PackageQuantity\" , 1) * (" +
            "			case COALESCE(p.\"SarfOrani\", 0)" +
            "                when 0" +
            "                    then 1" +
            "                when null" +
            "                    then 1" +
            "                else (p.\"SarfOrani\" / 100) + 1" +
            "                end" +
            "		) as ANABIRIMSARFIYAT " +
            "		,cp.\"Quantity\" * COALESCE(cps.\"PackageQuantity\" , 1) * (" +
            "			case COALESCE(p.\"SarfOrani\", 0) " +
            "                when 0" +
            "                    then 1" +
            "                when null" +
            "                    then 1" +
            "                else (p.\"SarfOrani\" / 100) + 1" +
            "                end" +
            "		) AS SARFIYAT " +
            "    from \"CuttingProductVaryant\" as cp" +
            "    LEFT JOIN \"CuttingPackage\" as cps on cps.\"Oid\" = cp.\"CuttingPackage\"" +
            "    LEFT JOIN \"Product\" as p on p.\"Oid\" = cp.\"Product\"" +
            "    left join \"Variant\" as v on  v.\"Oid\"=cp.\"Variant\"" +
            "    where cp.\"GCRecord\" is null and " ;

            // A non-empty VariantOid restricts the rows to that variant. Because the condition is
            // on v, rows whose Variant does not join are dropped in both cases.
            if (VariantOid != "")
            {
                ssSQL +=" v.\"Oid\" ='" + EscapeSql(VariantOid) + "' ";
            }else
            {
                // With no variant given, only rows whose variant has Default = 1 are kept.
                ssSQL += " v.\"Default\" =1 ";
            }
            // This closes the variant branch by limiting it to the same cutting model as the other
            // three branches.
            ssSQL += "        and cp.\"CuttingModel\" = '" + EscapeSql(ModulOid) + "'\t";



            // The query closes MALZEMELER and groups it per product, unit sets, groups and
            // BuyPrice, summing the quantities. The condition MALZEMELER.Oid is not null drops
            // rows where a left or right join found no product. The outer query then regroups per
            // product and type. TOTAL is the sum of HOMEQUANTITY * BuyPrice * Rate, using the
            // CurrencyLine with CurrencyStatu 0 whose Date equals d1's date cast to a timestamp.
            // If no rate matches, the products are null, SUM gives null and COALESCE turns it into
            // 0. For example, HOMEQUANTITY 24, BuyPrice 2 and Rate 3 give a TOTAL of 144.
            ssSQL += "  ) as MALZEMELER LEFT JOIN \"ProductGroup\" as pg on pg.\"Oid\" = MALZEMELER.\"ProductGroup\" " +
                                            " LEFT JOIN \"ProductSubGroup\" as pgs on pgs.\"Oid\" = MALZEMELER.\"ProductSubGroup\" " +
                                             " left join \"Product\" as p on p.\"Oid\"=MALZEMELER.\"Oid\"" +
                                            " where MALZEMELER.\"Oid\" is not null " +
                                            " group by MALZEMELER.\"Oid\",MALZEMELER.\"PrdoductType\" ,MALZEMELER.\"ProductGroup\" ,MALZEMELER.\"ProductSubGroup\" ,MALZEMELER.\"Name\" " +
                                            " ,pg.\"Oid\" ,pgs.\"Oid\" ,pg.\"Name\" ,pgs.\"Name\"" +
                                            "  ,pgs.\"WarehouseEntryWillBeConsumable\"" +
                                            " ,pgs.\"ProcessTobeReserved\",pgs.\"ProcessNameTobeReserved\" " +
                                            " ,pgs.\"ProcessConsumablesActive\" " +
                                            "  ,MALZEMELER.\"UNITSET\" ,MALZEMELER.\"UNITSETNAME\" ,MALZEMELER.\"UNITSET2\" ,MALZEMELER.\"UNITSETNAME2\"" +
                                             ",p.\"BuyPrice\" " +
            "		,p.\"BuyPriceCurrency\" " +
                                            " ) as t " +
                                            "	    left join \"Currency\" as cur on cur.\"Oid\"=t.\"BuyPriceCurrency\"" +
            "    left join \"CurrencyLine\" as cl on cl.\"Currency\"=cur.\"Oid\" and cl.\"CurrencyStatu\"=0 and cl.\"Date\"= cast('" + d1.ToString("yyyy-MM-dd") + "' as timestamp)" +
            " group by t.\"POID\" ,t.\"PrdoductType\"";

            // There is one result row per product and product type, with TOTAL and the summed base
            // quantity HOMEQUANTITY.
            System.Data.DataTable dt = sqlFirebirdDb.TabloCek(ssSQL, Provider);
            if (dt != null)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    // A product of type "2" is priced from its own cutting model when its direct
                    // total is not positive. It recurses with the same date and variant, then adds
                    // that model's Adamx cost; both count per base unit consumed. A
                    // positive total is used as it is, with no recursion.
                    if (dt.Rows[i]["PrdoductType"].ToString() == "2")
                    {
                        // A positive TOTAL means a buy price and rate were found, so the direct
                        // cost is used and the product's own cutting model is not consulted.
                        if (Convert.ToDouble(dt.Rows[i]["TOTAL"]) > 0)
                        {
                            ItemCoastPrice += Convert.ToDouble(dt.Rows[i]["TOTAL"]);
                        }
                        else
                        {
                            // The cutting model is looked up only for an active product; a missing
                            // or inactive product adds nothing for this row.
                            string ssSQL2 = "select \"CuttingModel\" from \"Product\" where \"Oid\"='" + EscapeSql(dt.Rows[i]["POID"].ToString()) + "' and \"IsActive\"=1";
                            System.Data.DataRow dr2 = sqlFirebirdDb.Satir(ssSQL2, Provider);
                            if (dr2 != null)
                            {

                                if (dr2["CuttingModel"] != null)
                                {

                                    // The other model's cost is per base unit, so it is multiplied
                                    // by this row's HOMEQUANTITY. For example, HOMEQUANTITY 5 and
                                    // a model cost of 12 add 60. The same d1 and VariantOid are
                                    // passed on.
                                    ItemCoastPrice += Convert.ToDouble(dt.Rows[i]["HOMEQUANTITY"]) * GetCoastProductPriceCuttingModulProductTree(Provider, dr2["CuttingModel"].ToString(), d1, VariantOid);
                                    // The other model's Adamx cost is added with the same
                                    // HOMEQUANTITY scaling, separately from its material cost.
                                    ItemCoastPrice += Convert.ToDouble(dt.Rows[i]["HOMEQUANTITY"]) * GetCoastAdamxCuttingModulProductTree(Provider, dr2["CuttingModel"].ToString());
                                }
                            }
                        }
                    }
                    else
                    {
                        // Products of any type other than "2" always use TOTAL, even when it is 0.
                        ItemCoastPrice += Convert.ToDouble(dt.Rows[i]["TOTAL"]);
                    }
                }

            }

            // This model's own Adamx cost is added once, after all material rows and whether or
            // not any rows were found.
            ItemCoastPrice += GetCoastAdamxCuttingModulProductTree(Provider, ModulOid);
            return ItemCoastPrice;
        }



        /// <summary>
        /// Returns the most recent purchase invoice line price for StokOid dated strictly before
        /// valDate. The line is the newest with FicheType 16 that is not deleted (GCRecord null).
        /// It is returned as a per-base-unit price already multiplied by that line's Rate.
        /// </summary>
        public static double GetProductPurchasePrice(string Provider, string StokOid, DateTime valDate)
        {
            sqlFirebird sqlFirebirdDb = new sqlFirebird();
            double DReturn = 0;
            try
            {
                // The unit price is (Quantity / BaseUnitQuantity) * Price, where a zero or null
                // Quantity or BaseUnitQuantity counts as 1 and a null Price counts as 0. For
                // example, Quantity 10, BaseUnitQuantity 5, Price 4 and Rate 2 give (10 / 5) * 4 *
                // 2 = 16.
                string ssSQL = "select first 1 \"Currency\",(  (COALESCE(iif(\"Quantity\"=0,1,\"Quantity\") ,1) /  COALESCE(iif(\"BaseUnitQuantity\"=0,1,\"BaseUnitQuantity\") ,1)) * COALESCE(iif(\"Price\"=0,0,\"Price\") ,0)  )  as LASTPRICE" +
                                    ",((COALESCE(iif(\"Quantity\" = 0, 1, \"Quantity\"), 1) / COALESCE(iif(\"BaseUnitQuantity\" = 0, 1, \"BaseUnitQuantity\"), 1)) * COALESCE(iif(\"Price\" = 0, 0, \"Price\"), 0)) * \"Rate\" as PRICE " +
                                   "   from \"InvoiceLine\" where \"GCRecord\" is null and \"FicheType\"=16 and \"Product\"='" + EscapeSql(StokOid)
                                     + "' and \"Date\" < '" + valDate.ToString("yyyy-MM-dd HH:mm:ss") + "' order by \"Date\" desc  ";

                System.Data.DataRow dr = sqlFirebirdDb.Satir(ssSQL, Provider);
                if (dr != null)
                {
                    DReturn = Convert.ToDouble(dr["PRICE"]);
                }
                else
                {
                    return DReturn;
                }
            }
            catch (Exception)
            {
                return DReturn;
            }
            return DReturn;

        }
        /// <summary>
        /// Averages the rate-converted unit price over every purchase invoice line for StokOid
        /// before valDate, using the same formula and filters as GetProductPurchasePrice.
        /// </summary>
        public static double GetProductPurchaseAveragePrice(string Provider, string StokOid, DateTime valDate)
        {
            sqlFirebird sqlFirebirdDb = new sqlFirebird();
            double DReturn = 0;
            try
            {
                // AVG over no matching lines yields a single row holding null. The conversion
                // below then throws on DBNull and the catch returns 0.
                string ssSQL = "select AVG( ((COALESCE(iif(\"Quantity\" = 0, 1, \"Quantity\"), 1) / COALESCE(iif(\"BaseUnitQuantity\" = 0, 1, \"BaseUnitQuantity\"), 1)) * COALESCE(iif(\"Price\" = 0, 0, \"Price\"), 0)) * \"Rate\" ) as PRICE " +
                                   " from \"InvoiceLine\" where \"GCRecord\" is null and \"FicheType\"=16 and \"Product\"='" + EscapeSql(StokOid)
                                   + "' and \"Date\" < '" + valDate.ToString("yyyy-MM-dd HH:mm:ss") + "' ";
                System.Data.DataRow dr = sqlFirebirdDb.Satir(ssSQL, Provider);
                if (dr != null)
                {
                    DReturn = Convert.ToDouble(dr["PRICE"]);
                }
                else
                {
                    return DReturn;
                }
            }
            catch (Exception)
            {
                return DReturn;
            }
            return DReturn;
        }
        /// <summary>
        /// Returns the latest accepted bid price for StokOid before valDate, taken from bids with
        /// BiddingStatus 2 and BiddingType 0 and ordered by the bid's Date.
        /// </summary>
        public static double GetProductBiddingPrice(string Provider, string StokOid, DateTime valDate)
        {
            sqlFirebird sqlFirebirdDb = new sqlFirebird();
            double DReturn = 0;
            try
            {
                // PRICE uses the same quantity and base-unit formula as the invoice lookups,
                // multiplied by the bid header's Rate. Deleted lines are excluded through
                // bl.GCRecord only.
                string ssSQL = "select first 1 bl.\"Currency\",  (  (COALESCE(iif(bl.\"Quantity\"=0,1,bl.\"Quantity\") ,1) /  COALESCE(iif(bl.\"BaseUnitQuantity\"=0,1,bl.\"BaseUnitQuantity\") ,1)) * COALESCE(iif(bl.\"Price\"=0,0,bl.\"Price\") ,0)  )  as LASTPRICE" +
                    ",  (  (COALESCE(iif(bl.\"Quantity\"=0,1,bl.\"Quantity\") ,1) /  COALESCE(iif(bl.\"BaseUnitQuantity\"=0,1,bl.\"BaseUnitQuantity\") ,1)) * COALESCE(iif(bl.\"Price\"=0,0,bl.\"Price\") ,0)  ) * b.\"Rate\"  as PRICE " +
                                    " from \"BiddingLine\" as bl left join \"Bidding\" as b on bl.\"Bidding\" = b.\"Oid\" where bl.\"GCRecord\" is null and b.\"BiddingStatus\"=2 and b.\"BiddingType\"= 0 " +
                                    " and bl.\"Product\"='" + EscapeSql(StokOid) + "' and b.\"Date\" < '" + valDate.ToString("yyyy-MM-dd HH:mm:ss") + "' order by b.\"Date\" desc";

                System.Data.DataRow dr = sqlFirebirdDb.Satir(ssSQL, Provider);
                if (dr != null)
                {
                    // PRICE is multiplied again by the rate of the line's Currency for valDate's
                    // day with CurrencyStatu 0. If no such rate exists, the factor is 0 and so is
                    // the result.
                    DReturn = Convert.ToDouble(dr["PRICE"]) * GetDayCurrencyRate(Provider, dr["Currency"].ToString(), 0, valDate);
                }
                else
                {
                    return DReturn;
                }
            }
            catch (Exception)
            {

                return DReturn;
            }
            return DReturn;

        }
        /// <summary>
        /// Returns the product's own BuyPrice converted with its BuyPriceCurrency rate for
        /// valDate's day. A missing product, a deleted product or a missing rate all give 0.
        /// </summary>
        public static double GetProductPrice(string Provider, string StokOid, DateTime valDate)
        {
            sqlFirebird sqlFirebirdDb = new sqlFirebird();
            double DReturn = 0;
            try
            {
                string ssSQL = "SELECT \"BuyPrice\", \"BuyPriceCurrency\" FROM \"Product\"  " +
                                    " where \"GCRecord\" is null and \"Oid\"='" + EscapeSql(StokOid) + "'";

                System.Data.DataRow dr = sqlFirebirdDb.Satir(ssSQL, Provider);
                if (dr != null)
                {
                    DReturn = Convert.ToDouble(dr["BuyPrice"]) * GetDayCurrencyRate(Provider, dr["BuyPriceCurrency"].ToString(), 0, valDate);
                }
                else
                {
                    return DReturn;
                }
            }
            catch (Exception)
            {
                return DReturn;
            }
            return DReturn;

        }
        /// <summary>
        /// Returns the Rate of the first row of the day table matching Currency and CurrencyStatu,
        /// or 0 when none matches. Every call first reloads the whole day's CurrencyLine rows from
        /// the database.
        /// </summary>
        public static double GetDayCurrencyRate(string Provider, string Currency, int CurrencyStatu, DateTime valDate)
        {
            // The shared table is rebuilt for valDate on every call, so after the call it holds
            // only this day's rows, whatever day was loaded before.
            SetDayTableCurrencyLine(Provider, valDate);
            double DReturn = 0;
            for (int i = 0; i < DayTableCurrencyLine.Rows.Count; i++)
            {
                // The Currency match is an exact, case-sensitive string comparison against the
                // stored value's ToString.
                if (DayTableCurrencyLine.Rows[i]["Currency"].ToString() == Currency && Convert.ToInt32(DayTableCurrencyLine.Rows[i]["CurrencyStatu"]) == CurrencyStatu)
                {
                    DReturn = Convert.ToDouble(DayTableCurrencyLine.Rows[i]["Rate"]);
                    break;
                }
            }
            return DReturn;

        }

        /// <summary>
        /// Works like GetProductPurchasePrice, but first reduces Price by the line's Discount
        /// percentage before the quantity scaling and Rate are applied.
        /// </summary>
        public static double GetProductPurchasePriceDiscount(string Provider, string StokOid, DateTime valDate)
        {
            sqlFirebird sqlFirebirdDb = new sqlFirebird();
            double DReturn = 0;
            try
            {
                // The discounted price is Price - Price * Discount / 100, and a null result counts
                // as 0. For example, Price 100, Discount 10, Quantity 1, BaseUnitQuantity 1 and
                // Rate 1 give 90.
                string ssSQL = "select first 1 bl.\"Currency\" " +
                       ",((COALESCE(iif(bl.\"Quantity\" = 0, 1, bl.\"Quantity\"), 1) / COALESCE(iif(bl.\"BaseUnitQuantity\" = 0, 1, bl.\"BaseUnitQuantity\"), 1)) * COALESCE(iif((bl.\"Price\" - (bl.\"Price\" * bl.\"Discount\" / 100)) = 0, 0, (bl.\"Price\" - (bl.\"Price\" * bl.\"Discount\" / 100))), 0)) as LASTPRICE " +
                       ",((COALESCE(iif(bl.\"Quantity\" = 0, 1, bl.\"Quantity\"), 1) / COALESCE(iif(bl.\"BaseUnitQuantity\" = 0, 1, bl.\"BaseUnitQuantity\"), 1)) * COALESCE(iif((bl.\"Price\" - (bl.\"Price\" * bl.\"Discount\" / 100)) = 0, 0, (bl.\"Price\" - (bl.\"Price\" * bl.\"Discount\" / 100))), 0)) * bl.\"Rate\" as PRICE " +
                       " from \"InvoiceLine\" as bl where bl.\"GCRecord\" is null and bl.\"FicheType\" = 16 and bl.\"Product\" = '" + EscapeSql(StokOid) + "' and bl.\"Date\" < '" + valDate.ToString("yyyy-MM-dd HH:mm:ss") + "' order by bl.\"Date\" desc";

                System.Data.DataRow dr = sqlFirebirdDb.Satir(ssSQL, Provider);
                if (dr != null)
                {
                    DReturn = Convert.ToDouble(dr["PRICE"]);
                }
                else
                {
                    return DReturn;
                }
            }
            catch (Exception)
            {
                return DReturn;
            }
            return DReturn;

        }
        /// <summary>
        /// Averages the discounted, rate-converted unit price over all qualifying purchase invoice
        /// lines before valDate.
        /// </summary>
        public static double GetProductPurchaseAveragePriceDiscount(string Provider, string StokOid, DateTime valDate)
        {
            sqlFirebird sqlFirebirdDb = new sqlFirebird();
            double DReturn = 0;
            try
            {
                // The outer COALESCE turns the null that AVG returns over no rows into 0. An empty
                // history therefore returns 0 without going through the exception path.
                string ssSQL = "select ((COALESCE(AVG(((COALESCE(iif(bl.\"Quantity\" = 0, 1, bl.\"Quantity\"), 1) / COALESCE(iif(bl.\"BaseUnitQuantity\" = 0, 1, bl.\"BaseUnitQuantity\"), 1)) * COALESCE(iif((bl.\"Price\" - (bl.\"Price\" * bl.\"Discount\" / 100)) = 0, 0, (bl.\"Price\" - (bl.\"Price\" * bl.\"Discount\" / 100))), 0)) * bl.\"Rate\"), 0))) as PRICE " +
                       " from \"InvoiceLine\" as bl where bl.\"GCRecord\" is null and bl.\"FicheType\" = 16 and bl.\"Product\" = '" + EscapeSql(StokOid) + "' and bl.\"Date\" < '" + valDate.ToString("yyyy-MM-dd HH:mm:ss") + "'";

                System.Data.DataRow dr = sqlFirebirdDb.Satir(ssSQL, Provider);
                if (dr != null)
                {
                    DReturn = Convert.ToDouble(dr["PRICE"]);
                }
                else
                {
                    return DReturn;
                }
            }
            catch (Exception)
            {
                return DReturn;
            }
            return DReturn;
        }
        /// <summary>
        /// Works like GetProductBiddingPrice, but the discount is the sum of the bid line's
        /// DisCount and the bidding customer's Discount, with null treated as 0 for each.
        /// </summary>
        public static double GetProductBiddingPriceDiscount(string Provider, string StokOid, DateTime valDate)
        {
            sqlFirebird sqlFirebirdDb = new sqlFirebird();
            double DReturn = 0;
            try
            {
                // For example, Price 100, line DisCount 5 and customer Discount 10 give 100 - 100
                // * 15 / 100 = 85 per unit, before the Rate is applied. A zero Price stays 0.
                string ssSQL = "select first 1 bl.\"Currency\" " +
                       ",((COALESCE(iif(bl.\"Quantity\" = 0, 1, bl.\"Quantity\"), 1) / COALESCE(iif(bl.\"BaseUnitQuantity\" = 0, 1, bl.\"BaseUnitQuantity\"), 1)) * COALESCE(iif(bl.\"Price\" = 0, 0, bl.\"Price\" - bl.\"Price\" * (COALESCE(bl.\"DisCount\",0) +COALESCE(c.\"Discount\",0)) / 100 ), 0)) as LASTPRICE " +
                       ",((COALESCE(iif(bl.\"Quantity\" = 0, 1, bl.\"Quantity\"), 1) / COALESCE(iif(bl.\"BaseUnitQuantity\" = 0, 1, bl.\"BaseUnitQuantity\"), 1)) * COALESCE(iif(bl.\"Price\" = 0, 0, bl.\"Price\" - bl.\"Price\" * (COALESCE(bl.\"DisCount\",0) +COALESCE(c.\"Discount\",0)) / 100 ), 0)) * b.\"Rate\" as PRICE " +
                       " from \"BiddingLine\" as bl LEFT JOIN \"Bidding\" as b on bl.\"Bidding\" = b.\"Oid\" left join \"Customer\" as c on c.\"Oid\"=b.\"Customer\"  where bl.\"GCRecord\" is null and b.\"BiddingStatus\" = 2 and b.\"BiddingType\" = 0 and bl.\"Product\" = '" + EscapeSql(StokOid) + "' and b.\"Date\" < '" + valDate.ToString("yyyy-MM-dd HH:mm:ss") + "'order by b.\"Date\" desc";

                System.Data.DataRow dr = sqlFirebirdDb.Satir(ssSQL, Provider);
                if (dr != null)
                {
                    // As in the undiscounted bid lookup, the result is also multiplied by the day
                    // rate of the line's Currency, so a missing rate gives 0.
                    DReturn = Convert.ToDouble(dr["PRICE"]) * GetDayCurrencyRate(Provider, dr["Currency"].ToString(), 0, valDate);
                }
                else
                {
                    return DReturn;
                }
            }
            catch (Exception)
            {

                return DReturn;
            }
            return DReturn;

        }
        /// <summary>
        /// Replaces the shared DayTableCurrencyLine with every CurrencyLine row of valDate's
        /// day. Day, month and year are compared separately, so rows at any time of that day match.
        /// </summary>
        private static void SetDayTableCurrencyLine(string Provider, DateTime valDate)
        {
            sqlFirebird sqlFirebirdDb = new sqlFirebird();
            // A new table is assigned instead of clearing the old one, so rows from the previously
            // loaded day never remain.
            DayTableCurrencyLine = new System.Data.DataTable();
            DayTableCurrencyLine.Columns.Add("Currency", typeof(string));
            DayTableCurrencyLine.Columns.Add("Rate", typeof(System.Double));
            DayTableCurrencyLine.Columns.Add("CurrencyStatu", typeof(int));
            DayTableCurrencyLine.Columns.Add("Date", typeof(System.DateTime));

            // The comparison casts both sides to dates before extracting the day, month and year.
            // For example, any CurrencyLine stamped during the day of valDate matches when valDate
            // is that day at 15:30.
            string ssSQL = "SELECT " +
                     "     \"Currency\" " +
                     "\t,\"Date\" " +
                     "\t,\"Rate\" " +
                     "\t,\"CurrencyStatu\"\t" +
                     "FROM \"CurrencyLine\" where Extract(DAY FROM cast(\"Date\" as date)) = Extract(DAY FROM cast('" + valDate.ToString("yyyy-MM-dd") + "' as date)) and Extract(month FROM cast(\"Date\" as date)) = Extract(month FROM cast('" + valDate.ToString("yyyy-MM-dd") + "' as date)) and  Extract(year FROM cast(\"Date\" as date)) = Extract(year FROM cast('" + valDate.ToString("yyyy-MM-dd") + "' as date))";

            System.Data.DataTable dt = sqlFirebirdDb.TabloCek(ssSQL, Provider);
            // Rows are copied into typed columns. A null Rate or Date throws in Convert, and the
            // exception goes up to the caller.
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                System.Data.DataRow dr = DayTableCurrencyLine.NewRow();
                dr["Currency"] = dt.Rows[i]["Currency"];
                dr["Rate"] = Convert.ToDouble(dt.Rows[i]["Rate"]);
                dr["CurrencyStatu"] = dt.Rows[i]["CurrencyStatu"];
                dr["Date"] = Convert.ToDateTime(dt.Rows[i]["Date"]);
                DayTableCurrencyLine.Rows.Add(dr);
            }
        }
    }
}
