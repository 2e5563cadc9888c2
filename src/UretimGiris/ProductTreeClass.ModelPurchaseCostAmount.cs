/*
 * Computes the purchase cost of a cutting model as of a date in two forms: one at the invoice
 * price and one at the price net of the line's discount. Each method builds a single Firebird
 * query that gathers the model's material consumption from four sources. It prices every material
 * by its latest purchase invoice line before the date, converts that price with the date's
 * exchange rate and totals it per product. The loop over the result adds those totals, but a
 * type-2 product with no positive total is costed through its own cutting model, scaled by its
 * consumed quantity. Each method ends by adding GetCoastAdamxCuttingModulProductTree for the model
 * itself. No state is shared between calls, because every call creates its own sqlFirebird.
 */
using System;
using System.Data;

namespace Mobile_Socket.UretimGiris
{
    public static partial class ProductTreeClass
    {
        /// <summary>
        /// Returns the cost using the undiscounted invoice price. Provider selects the connection
        /// passed to sqlFirebird and ModulOid is the cutting model. d1 is both the cut-off for
        /// invoice prices and the day of the exchange rate. VariantOid picks which variant rows the
        /// fourth source keeps; when it is left empty, the default variant is used. If the query
        /// returns null or no rows, the result is just the GetCoastAdamx amount for the model.
        /// </summary>
        public static double GetCoastPurchaseCuttingModulProductTreeAmount(string Provider, string ModulOid, DateTime d1, string VariantOid = "")
        {
            // A fresh helper for each call; the main query and any per-product lookups below all
            // go through it with the same Provider.
            sqlFirebird sqlFirebird = new sqlFirebird();
            double tutar = 0;
            // The query has three levels. MALZEMELER is the union of consumption rows. The middle
            // level t groups them and attaches a price and a currency. The outer level multiplies
            // by the exchange rate and groups by product and type. PRICE comes from the most
            // recent InvoiceLine with FicheType 16 dated strictly before midnight of d1, so lines
            // on d1 itself are excluded. It is Quantity divided by BaseUnitQuantity times Price,
            // with a zero or null count read as 1; for example, Quantity 4, BaseUnitQuantity 2 and
            // Price 3 give 6.
            string sqlCommand = "select T.\"POID\",T.\"PrdoductType\", COALESCE(sum(t.\"HOMEQUANTITY\"* t.\"PRICE\"*cl.\"Rate\"),0) AS TOTAL, COALESCE(sum(t.\"HOMEQUANTITY\"),0) AS HOMEQUANTITY from " +
                "( select MALZEMELER.\"Oid\" as POID" +
                "	,MALZEMELER.\"PrdoductType\"" +
                "	,MALZEMELER.\"Name\" as PNAME " +
                "	,MALZEMELER.\"ProductGroup\" AS GOID " +
                "	,MALZEMELER.\"ProductSubGroup\" AS SGOID " +
                "	,pg.\"Name\" AS GNAME " +
                "	,pgs.\"Name\" AS SGNAME " +
                "	,MALZEMELER.\"UNITSET\" " +
                "	,MALZEMELER.\"UNITSETNAME\" " +
                "	,MALZEMELER.\"UNITSET2\" " +
                "	,MALZEMELER.\"UNITSETNAME2\" " +
                "	,sum(MALZEMELER.\"ANABIRIMSARFIYAT\") as HOMEQUANTITY " +
                "    , sum(MALZEMELER.\"SARFIYAT\") as QUANTITY " +
                "    , COALESCE((" +
                "                select first 1"+
                "                        (COALESCE(iif(bl.\"Quantity\" = 0, 1, bl.\"Quantity\"), 1) / COALESCE(iif(bl.\"BaseUnitQuantity\" = 0, 1, bl.\"BaseUnitQuantity\"), 1)) * COALESCE(bl.\"Price\", 0)"+
                "                from \"InvoiceLine\" as bl" +
                "                where bl.\"GCRecord\" is null" +
                "                    and bl.\"FicheType\" = 16" +
                "                    and bl.\"Product\" = MALZEMELER.\"Oid\"" +
                "                    and bl.\"Date\" < cast('"+d1.ToString("yyyy-MM-dd")+ "' as timestamp)" +
                "                order by bl.\"Date\" desc" +
                "			), 0) AS PRICE " +
                "       ,( " +
                "		select first 1 bl.\"Currency\"" +
                "            from \"InvoiceLine\" as bl" +
                "            where bl.\"GCRecord\" is null" +
                "                and bl.\"FicheType\" = 16" +
                "                and bl.\"Product\" = MALZEMELER.\"Oid\"" +
                "                and bl.\"Date\" < cast('" + d1.ToString("yyyy-MM-dd") + "' as timestamp)" +
                "            order by bl.\"Date\" desc" +
                "			) AS CURRENCY " +
                 " from " +
                "( select p.\"Oid\",p.\"PrdoductType\" ,p.\"ProductGroup\" ,p.\"ProductSubGroup\" " +
                ",p.\"Name\" " +
                ",ptd.\"UnitSet\" AS UNITSET " +
                ",( " +
                "select \"Code\" from \"UnitSet\" where \"Oid\" = ptd.\"UnitSet\" ) as UNITSETNAME" +
                ",ptd.\"UnitSet2\" AS UNITSET2 " +
                ",( " +
                "select \"Code\" from \"UnitSet\" where \"Oid\" = ptd.\"UnitSet2\" ) as UNITSETNAME2" +
                ",cpt.\"Carpan\" * cpt.\"Quantity\" * ptd.\"BaseUnitQuantity\" * " +
                "( case COALESCE(p.\"SarfOrani\", 0) when 0 then 1 when null then 1 else (p.\"SarfOrani\" / 100) + 1 end ) as ANABIRIMSARFIYAT" +
                ",cpt.\"Carpan\" * cpt.\"Quantity\" * ptd.\"Quantity\" * " +
                "( case COALESCE(p.\"SarfOrani\", 0) when 0 then 1 when null then 1 else (p.\"SarfOrani\" / 100) + 1 end ) as SARFIYAT" +
                " from \"CuttingProductTree\" as cpt" +
                " RIGHT JOIN \"CuttingPackage\" as cp" +
                " on cp.\"Oid\" = cpt.\"CuttingPackage\" " +
                "LEFT JOIN \"ProductTreeDetail\" as ptd " +
                "on ptd.\"ProductTree\" = cpt.\"ProductTree\" and ptd.\"GCRecord\" is null" +
                " LEFT JOIN \"Product\" as p " +
                "on p.\"Oid\" = ptd.\"Product\"" +
                " where cpt.\"GCRecord\" is null" +
                " and cp.\"CuttingModel\" = '" + ModulOid?.Replace("'", "''") + "'  UNION ALL  ";
            // This is the second source. Product-tree materials are reached through cutting pieces
            // rather than packages; as there, deleted tree details (GCRecord set) are excluded in the
            // join.
            sqlCommand += "select p.\"Oid\",p.\"PrdoductType\" ,p.\"ProductGroup\" ,p.\"ProductSubGroup\" ,p.\"Name\" " +
                ",ptd.\"UnitSet\" AS UNITSET ,( select \"Code\" from \"UnitSet\" where \"Oid\" = ptd.\"UnitSet\" )" +
                " as UNITSETNAME ,ptd.\"UnitSet2\" AS UNITSET2 " +
                ",( select \"Code\" from \"UnitSet\" where \"Oid\" = ptd.\"UnitSet2\" ) " +
                "as UNITSETNAME2 ,cpt.\"Carpan\" * cpt.\"Quantity\" * ptd.\"BaseUnitQuantity\" *" +
                " ( case COALESCE(p.\"SarfOrani\", 0) when 0 then 1 when null then 1 else (p.\"SarfOrani\" / 100) + 1 end ) " +
                "as ANABIRIMSARFIYAT ,cpt.\"Carpan\" * cpt.\"Quantity\" * ptd.\"Quantity\" * " +
                "( case COALESCE(p.\"SarfOrani\", 0) when 0 then 1 when null then 1 else (p.\"SarfOrani\" / 100) + 1 end ) " +
                "as SARFIYAT from \"CuttingProductTree\" as cpt " +
                "RIGHT JOIN \"CuttingPieces\" as cp on cp.\"Oid\" = cpt.\"CuttingPieces\" " +
                "LEFT JOIN \"ProductTreeDetail\" as ptd on ptd.\"ProductTree\" = cpt.\"ProductTree\" and ptd.\"GCRecord\" is null " +
                "LEFT JOIN \"Product\" " +
                "as p on p.\"Oid\" = ptd.\"Product\" where cpt.\"GCRecord\" is null and cp.\"CuttingModel\" = '" + ModulOid?.Replace("'", "''") + "'  " +
                "UNION ALL  select p.\"Oid\",p.\"PrdoductType\" ,p.\"ProductGroup\" ,p.\"ProductSubGroup\" ,p.\"Name\" " +
                " ,cp.\"UnitSet\" AS UNITSET ,( select \"Code\" from \"UnitSet\" where \"Oid\" = cp.\"UnitSet\" ) as UNITSETNAME " +
                ",cp.\"UnitSet2\" AS UNITSET2 ,( select \"Code\" from \"UnitSet\" where \"Oid\" = cp.\"UnitSet2\" ) as UNITSETNAME2 ," +
                " COALESCE(cpt.\"PackageQuantity\" , 1) " +
                "*  cp.\"BaseUnitQuantity\" * COALESCE(c.\"Quantity\" , 1) * ( case COALESCE(p.\"SarfOrani\", 0) when 0 then 1 when null then 1 else (p.\"SarfOrani\" / 100) + 1 end ) as ANABIRIMSARFIYAT , " +
                "COALESCE(cpt.\"PackageQuantity\" , 1) *  cp.\"Quantity\" * COALESCE(c.\"Quantity\" , 1) * ( case COALESCE(p.\"SarfOrani\", 0) when 0 " +
                "then 1 when null then 1 else (p.\"SarfOrani\" / 100) + 1 end ) AS SARFIYAT from \"CuttingProduct\" as cp " +
                "LEFT JOIN \"Product\" as p on p.\"Oid\" = cp.\"Product\" LEFT JOIN \"CuttingPieces\" as c on c.\"Oid\" = cp.\"CuttingPieces\" " +
                "LEFT JOIN \"CuttingPackage\" as cpt on cpt.\"Oid\" = cp.\"CuttingPackage\" " +
                "where cp.\"GCRecord\" is null and cp.\"CuttingModel\" = '" + ModulOid?.Replace("'", "''") + "' ";
            // The fourth source takes CuttingProductVaryant rows of the model, limited to one
            // variant by the condition appended next. Its base-unit consumption is
            // BaseUnitQuantity times the package's PackageQuantity, or times 1 when the row has no
            // package. The first two sources use Carpan × Quantity × the tree detail's
            // BaseUnitQuantity (2 × 3 × 0.5 = 3, for example). The third multiplies
            // PackageQuantity, BaseUnitQuantity and the piece's Quantity, with a missing package
            // or piece counting as 1. Every source scales by SarfOrani/100 + 1, or by 1 when
            // SarfOrani is 0 or null.
            sqlCommand += " \tUNION ALL\t" +
                "select p.\"Oid\" ,p.\"PrdoductType\"" +
                "	,p.\"ProductGroup\" " +
                "	,p.\"ProductSubGroup\" " +
                "	,p.\"Name\" " +
                "	,cp.\"UnitSet\" AS UNITSET " +
                "	,( " +
                "            select \"Code\"" +
                "            from \"UnitSet\" " +
                "            where \"Oid\" = cp.\"UnitSet\" " +
                "			) as UNITSETNAME " +
                "	,cp.\"UnitSet2\" AS UNITSET2 " +
                "	,( " +
                "            select \"Code\" " +
                "            from \"UnitSet\" " +
                "            where \"Oid\" = cp.\"UnitSet2\" " +
                "			) as UNITSETNAME2 " +
                "	,cp.\"BaseUnitQuantity\" * COALESCE(cps.\"PackageQuantity\" , 1) * ( " +
                "			case COALESCE(p.\"SarfOrani\", 0) " +
                "                when 0" +
                "                    then 1" +
                "                when null" +
                "                    then 1" +
                "                else (p.\"SarfOrani\" / 100) + 1" +
                "                end " +
                "		) as ANABIRIMSARFIYAT " +
                "	,cp.\"Quantity\" * COALESCE(cps.\"PackageQuantity\" , 1) * ( " +
                "			case COALESCE(p.\"SarfOrani\", 0) " +
                "                 when 0" +
                "                    then 1" +
                "                when null" +
                "                    then 1" +
                "                else (p.\"SarfOrani\" / 100) + 1" +
                "                end " +
                "		) AS SARFIYAT " +
                "    from \"CuttingProductVaryant\" as cp " +
                "    LEFT JOIN \"CuttingPackage\" as cps on cps.\"Oid\" = cp.\"CuttingPackage\" " +
                "    LEFT JOIN \"Product\" as p on p.\"Oid\" = cp.\"Product\" " +
                "    left join \"Variant\" as v on  v.\"Oid\"=cp.\"Variant\" " +
                "    where cp.\"GCRecord\" is null and ";
            // Only an exact empty string selects the default variant; any other value, null
            // included, is matched against the variant Oid. Either branch completes the "and" left
            // open above, so something must always be appended here.
            if (VariantOid != "")
            {
                // Single quotes are doubled so the value stays inside the SQL literal; every
                // interpolated id in this method is escaped the same way.
                sqlCommand += " v.\"Oid\" ='" + VariantOid?.Replace("'", "''") + "' ";
            }
            else
            {
                // Keeps rows whose variant has Default = 1. A CuttingProductVaryant row with no
                // matching Variant is dropped, because the left-joined v.Default is null and fails
                // the test.
                sqlCommand += " v.\"Default\" =1 ";
            }

            // Restricts the variant rows to this model; the union is closed right after.
            sqlCommand += "        and cp.\"CuttingModel\" = '" + ModulOid?.Replace("'", "''") + "'\t";
            // Rows with no joined product have a null Oid and are dropped here, for example a
            // package or piece with no tree that the RIGHT JOIN still kept. The t level groups by
            // product, group, subgroup and unit sets, so one product can give several t rows,
            // which the outer GROUP BY sums again. The rate comes from the invoice currency's
            // CurrencyLine with CurrencyStatu 0 dated exactly d1. If that line, the currency or
            // the invoice is missing, TOTAL falls back to 0 through COALESCE, while HOMEQUANTITY
            // is still filled.
            sqlCommand += " ) as MALZEMELER " +
                "LEFT JOIN \"ProductGroup\" as pg on pg.\"Oid\" = MALZEMELER.\"ProductGroup\"" +
                " LEFT JOIN \"ProductSubGroup\" as pgs on pgs.\"Oid\" = MALZEMELER.\"ProductSubGroup\" " +
                "where MALZEMELER.\"Oid\" is not null " +
                "group by MALZEMELER.\"Oid\",MALZEMELER.\"PrdoductType\" ,MALZEMELER.\"ProductGroup\" ,MALZEMELER.\"ProductSubGroup\" ,MALZEMELER.\"Name\" " +
                ",pg.\"Oid\" ,pgs.\"Oid\" ,pg.\"Name\" ,pgs.\"Name\",pgs.\"WarehouseEntryWillBeConsumable\"" +
                ",pgs.\"ProcessTobeReserved\",pgs.\"ProcessNameTobeReserved\" ,pgs.\"ProcessConsumablesActive\" " +
                " ,MALZEMELER.\"UNITSET\" ,MALZEMELER.\"UNITSETNAME\" ,MALZEMELER.\"UNITSET2\" ,MALZEMELER.\"UNITSETNAME2\" ) as t" +
                "     left join \"Currency\" as cur on cur.\"Oid\"=t.\"CURRENCY\" " +
                "    left join \"CurrencyLine\" as cl on cl.\"Currency\"=cur.\"Oid\" and cl.\"CurrencyStatu\"=0 and cl.\"Date\"= cast('" + d1.ToString("yyyy-MM-dd") + "' as timestamp)  GROUP BY T.\"POID\",T.\"PrdoductType\"";

            // Gives one row per product and product type, with TOTAL as the converted cost and
            // HOMEQUANTITY as the summed base-unit consumption.
            DataTable dtMalzemeler = sqlFirebird.TabloCek(sqlCommand, Provider);
            // A null table leaves only the GetCoastAdamx amount added below.
            if (dtMalzemeler is not null)
            {
                for (int i = 0; i < dtMalzemeler.Rows.Count; i++)
                {
                    // A type-2 product is costed from its own purchase price when that price
                    // yields a positive total; otherwise it is costed through the cutting model it
                    // is made from.
                    if (dtMalzemeler.Rows[i]["PrdoductType"].ToString() == "2")
                    {
                        // A TOTAL that is not positive, which covers every unpriced case (no
                        // earlier invoice, no currency, no rate on d1), is the only case that
                        // expands the product into its cutting model.
                        if(Convert.ToDouble(dtMalzemeler.Rows[i]["TOTAL"])>0)
                        {
                            tutar += Convert.ToDouble(dtMalzemeler.Rows[i]["TOTAL"]);
                        }
                        else
                        {
                            // Looks up the product's cutting model for active products only. An
                            // inactive or missing product yields no row, and that product then
                            // adds nothing to the total even though it was consumed.
                            string sqlCommand2 = "select \"CuttingModel\" from \"Product\" where \"Oid\"='" + dtMalzemeler.Rows[i]["POID"].ToString().Replace("'", "''") + "' and \"IsActive\"=1";
                            DataRow dataRowModul = sqlFirebird.Satir(sqlCommand2, Provider);
                            if (dataRowModul != null)
                            {
                                if(dataRowModul["CuttingModel"] is not null)
                                {
                                    // The nested model is costed with the same date and variant as
                                    // the caller, so every level uses the same invoice cut-off and
                                    // exchange-rate day. Each nested model's labour is added once
                                    // on the line below; both count per base unit consumed.
                                    tutar += Convert.ToDouble(dtMalzemeler.Rows[i]["HOMEQUANTITY"]) * GetCoastPurchaseCuttingModulProductTree(Provider, dataRowModul["CuttingModel"].ToString(), d1, VariantOid);
                                    tutar += Convert.ToDouble(dtMalzemeler.Rows[i]["HOMEQUANTITY"]) * GetCoastAdamxCuttingModulProductTree(Provider, dataRowModul["CuttingModel"].ToString());
                                }
                            }

                        }
                        
                    }
                    else
                    {
                        // Every other product type adds its TOTAL directly, which is 0 when
                        // unpriced; such products are never expanded.
                        tutar += Convert.ToDouble(dtMalzemeler.Rows[i]["TOTAL"]);
                    }
                }
            }
            // Added once for the top-level model, after all materials, whether or not the query
            // returned rows.
            tutar += GetCoastAdamxCuttingModulProductTree(Provider, ModulOid);
            return tutar;
        }
        /// <summary>
        /// Same computation as the method above, except that the invoice price is taken net of the
        /// line's Discount percentage and nested models are costed through
        /// GetCoastPurchaseDiscountCuttingModulProductTree. The parameters and the empty-variant
        /// default behave the same way.
        /// </summary>
        public static double GetCoastPurchaseDiscountCuttingModulProductTreeAmount(string Provider, string ModulOid, DateTime d1, string VariantOid = "")
        {
            sqlFirebird sqlFirebird = new sqlFirebird();
            double tutar = 0;
            // PRICE here is Quantity / BaseUnitQuantity times (Price less Price × Discount / 100).
            // For example, Price 100 with Discount 10 nets 90, and with Quantity 4 and
            // BaseUnitQuantity 2 the price becomes 180. A null Discount makes the net expression
            // null, so COALESCE turns that line's price into 0. The currency subquery uses the
            // same filter and order as the price.
            string sqlCommand = "select T.\"POID\",T.\"PrdoductType\", COALESCE(sum(t.\"HOMEQUANTITY\"* t.\"PRICE\"*cl.\"Rate\"),0) AS TOTAL, COALESCE(sum(t.\"HOMEQUANTITY\"),0) AS HOMEQUANTITY from " +
                "( select MALZEMELER.\"Oid\" as POID" +
                "	 ,MALZEMELER.\"PrdoductType\"" +
                "	,MALZEMELER.\"Name\" as PNAME " +
                "	,MALZEMELER.\"ProductGroup\" AS GOID " +
                "	,MALZEMELER.\"ProductSubGroup\" AS SGOID " +
                "	,pg.\"Name\" AS GNAME " +
                "	,pgs.\"Name\" AS SGNAME " +
                "	,MALZEMELER.\"UNITSET\" " +
                "	,MALZEMELER.\"UNITSETNAME\" " +
                "	,MALZEMELER.\"UNITSET2\" " +
                "	,MALZEMELER.\"UNITSETNAME2\" " +
                "	,sum(MALZEMELER.\"ANABIRIMSARFIYAT\") as HOMEQUANTITY " +
                "    , sum(MALZEMELER.\"SARFIYAT\") as QUANTITY " +
                "    , COALESCE((" +
                 "   select first 1("+
                    "  (COALESCE(iif(bl.\"Quantity\" = 0, 1, bl.\"Quantity\"), 1) / COALESCE(iif(bl.\"BaseUnitQuantity\" = 0, 1, bl.\"BaseUnitQuantity\"), 1)) * COALESCE(iif(" +
                    "(bl.\"Price\" - (bl.\"Price\" * bl.\"Discount\" / 100)) = 0, 0, (bl.\"Price\" - (bl.\"Price\" * bl.\"Discount\" / 100))), 0)"+
                    "  )"+
                    "            from \"InvoiceLine\" as bl" +
                "                where bl.\"GCRecord\" is null" +
                 "               and bl.\"FicheType\" = 16" +
                  "              and bl.\"Product\" = MALZEMELER.\"Oid\"" +
                   "             and bl.\"Date\" < cast('" + d1.ToString("yyyy-MM-dd") + "' as timestamp)" +
                    "        order by bl.\"Date\" desc" +
                "			), 0) AS PRICE " +
                "       ,( " +
                "		select first 1 bl.\"Currency\"" +
                "            from \"InvoiceLine\" as bl" +
                "            where bl.\"GCRecord\" is null" +
                "                and bl.\"FicheType\" = 16" +
                "                and bl.\"Product\" = MALZEMELER.\"Oid\"" +
                "                and bl.\"Date\" < cast('" + d1.ToString("yyyy-MM-dd") + "' as timestamp)" +
                "            order by bl.\"Date\" desc" +
                "		) AS CURRENCY " +
                " from " +
                "( select p.\"Oid\",p.\"PrdoductType\" ,p.\"ProductGroup\" ,p.\"ProductSubGroup\" " +
                ",p.\"Name\" " +
                ",ptd.\"UnitSet\" AS UNITSET " +
                ",( " +
                "select \"Code\" from \"UnitSet\" where \"Oid\" = ptd.\"UnitSet\" ) as UNITSETNAME" +
                ",ptd.\"UnitSet2\" AS UNITSET2 " +
                ",( " +
                "select \"Code\" from \"UnitSet\" where \"Oid\" = ptd.\"UnitSet2\" ) as UNITSETNAME2" +
                ",cpt.\"Carpan\" * cpt.\"Quantity\" * ptd.\"BaseUnitQuantity\" * " +
                "( case COALESCE(p.\"SarfOrani\", 0) when 0 then 1 when null then 1 else (p.\"SarfOrani\" / 100) + 1 end ) as ANABIRIMSARFIYAT" +
                ",cpt.\"Carpan\" * cpt.\"Quantity\" * ptd.\"Quantity\" * " +
                "( case COALESCE(p.\"SarfOrani\", 0) when 0 then 1 when null then 1 else (p.\"SarfOrani\" / 100) + 1 end ) as SARFIYAT" +
                " from \"CuttingProductTree\" as cpt" +
                " RIGHT JOIN \"CuttingPackage\" as cp" +
                " on cp.\"Oid\" = cpt.\"CuttingPackage\" " +
                "LEFT JOIN \"ProductTreeDetail\" as ptd " +
                "on ptd.\"ProductTree\" = cpt.\"ProductTree\" and ptd.\"GCRecord\" is null" +
                " LEFT JOIN \"Product\" as p " +
                "on p.\"Oid\" = ptd.\"Product\"" +
                " where cpt.\"GCRecord\" is null" +
                " and cp.\"CuttingModel\" = '" + ModulOid?.Replace("'", "''") + "'  UNION ALL  ";
            // The second and third sources are built exactly as in the undiscounted method. First
            // come tree materials reached through cutting pieces. Then come CuttingProduct rows
            // attached directly to the model, whose consumption multiplies the package's
            // PackageQuantity and the piece's Quantity, each defaulting to 1 when absent.
            sqlCommand += "select p.\"Oid\",p.\"PrdoductType\" ,p.\"ProductGroup\" ,p.\"ProductSubGroup\" ,p.\"Name\" " +
                ",ptd.\"UnitSet\" AS UNITSET ,( select \"Code\" from \"UnitSet\" where \"Oid\" = ptd.\"UnitSet\" )" +
                " as UNITSETNAME ,ptd.\"UnitSet2\" AS UNITSET2 " +
                ",( select \"Code\" from \"UnitSet\" where \"Oid\" = ptd.\"UnitSet2\" ) " +
                "as UNITSETNAME2 ,cpt.\"Carpan\" * cpt.\"Quantity\" * ptd.\"BaseUnitQuantity\" *" +
                " ( case COALESCE(p.\"SarfOrani\", 0) when 0 then 1 when null then 1 else (p.\"SarfOrani\" / 100) + 1 end ) " +
                "as ANABIRIMSARFIYAT ,cpt.\"Carpan\" * cpt.\"Quantity\" * ptd.\"Quantity\" * " +
                "( case COALESCE(p.\"SarfOrani\", 0) when 0 then 1 when null then 1 else (p.\"SarfOrani\" / 100) + 1 end ) " +
                "as SARFIYAT from \"CuttingProductTree\" as cpt " +
                "RIGHT JOIN \"CuttingPieces\" as cp on cp.\"Oid\" = cpt.\"CuttingPieces\" " +
                "LEFT JOIN \"ProductTreeDetail\" as ptd on ptd.\"ProductTree\" = cpt.\"ProductTree\" and ptd.\"GCRecord\" is null " +
                "LEFT JOIN \"Product\" " +
                "as p on p.\"Oid\" = ptd.\"Product\" where cpt.\"GCRecord\" is null and cp.\"CuttingModel\" = '" + ModulOid?.Replace("'", "''") + "'  " +
                "UNION ALL  select p.\"Oid\",p.\"PrdoductType\" ,p.\"ProductGroup\" ,p.\"ProductSubGroup\" ,p.\"Name\" " +
                " ,cp.\"UnitSet\" AS UNITSET ,( select \"Code\" from \"UnitSet\" where \"Oid\" = cp.\"UnitSet\" ) as UNITSETNAME " +
                ",cp.\"UnitSet2\" AS UNITSET2 ,( select \"Code\" from \"UnitSet\" where \"Oid\" = cp.\"UnitSet2\" ) as UNITSETNAME2 ," +
                " COALESCE(cpt.\"PackageQuantity\" , 1) " +
                "*  cp.\"BaseUnitQuantity\" * COALESCE(c.\"Quantity\" , 1) * ( case COALESCE(p.\"SarfOrani\", 0) when 0 then 1 when null then 1 else (p.\"SarfOrani\" / 100) + 1 end ) as ANABIRIMSARFIYAT , " +
                "COALESCE(cpt.\"PackageQuantity\" , 1) *  cp.\"Quantity\" * COALESCE(c.\"Quantity\" , 1) * ( case COALESCE(p.\"SarfOrani\", 0) when 0 " +
                "then 1 when null then 1 else (p.\"SarfOrani\" / 100) + 1 end ) AS SARFIYAT from \"CuttingProduct\" as cp " +
                "LEFT JOIN \"Product\" as p on p.\"Oid\" = cp.\"Product\" LEFT JOIN \"CuttingPieces\" as c on c.\"Oid\" = cp.\"CuttingPieces\" " +
                "LEFT JOIN \"CuttingPackage\" as cpt on cpt.\"Oid\" = cp.\"CuttingPackage\" " +
                "where cp.\"GCRecord\" is null and cp.\"CuttingModel\" = '" + ModulOid?.Replace("'", "''") + "' ";
            // The fourth source, the CuttingProductVaryant rows; the trailing "and" is completed
            // by the variant condition below.
            sqlCommand += " \tUNION ALL\t" +
                "select p.\"Oid\",p.\"PrdoductType\" " +
                "	,p.\"ProductGroup\" " +
                "	,p.\"ProductSubGroup\" " +
                "	,p.\"Name\" " +
                "	,cp.\"UnitSet\" AS UNITSET " +
                "	,( " +
                "            select \"Code\"" +
                "            from \"UnitSet\" " +
                "            where \"Oid\" = cp.\"UnitSet\" " +
                "			) as UNITSETNAME " +
                "	,cp.\"UnitSet2\" AS UNITSET2 " +
                "	,( " +
                "            select \"Code\" " +
                "            from \"UnitSet\" " +
                "            where \"Oid\" = cp.\"UnitSet2\" " +
                "			) as UNITSETNAME2 " +
                "	,cp.\"BaseUnitQuantity\" * COALESCE(cps.\"PackageQuantity\" , 1) * ( " +
                "			case COALESCE(p.\"SarfOrani\", 0) " +
                "                when 0" +
                "                    then 1" +
                "                when null" +
                "                    then 1" +
                "                else (p.\"SarfOrani\" / 100) + 1" +
                "                end " +
                "		) as ANABIRIMSARFIYAT " +
                "	,cp.\"Quantity\" * COALESCE(cps.\"PackageQuantity\" , 1) * ( " +
                "			case COALESCE(p.\"SarfOrani\", 0) " +
                "                 when 0" +
                "                    then 1" +
                "                when null" +
                "                    then 1" +
                "                else (p.\"SarfOrani\" / 100) + 1" +
                "                end " +
                "		) AS SARFIYAT " +
                "    from \"CuttingProductVaryant\" as cp " +
                "    LEFT JOIN \"CuttingPackage\" as cps on cps.\"Oid\" = cp.\"CuttingPackage\" " +
                "    LEFT JOIN \"Product\" as p on p.\"Oid\" = cp.\"Product\" " +
                "    left join \"Variant\" as v on  v.\"Oid\"=cp.\"Variant\" " +
                "    where cp.\"GCRecord\" is null and ";
            // As in the first method, only an exact empty string falls back to the default
            // variant.
            if (VariantOid != "")
            {
                sqlCommand += " v.\"Oid\" ='" + VariantOid?.Replace("'", "''") + "' ";
            }
            else
            {
                    sqlCommand += " v.\"Default\" =1 ";
            }
            sqlCommand += "        and cp.\"CuttingModel\" = '" + ModulOid?.Replace("'", "''") + "'\t";
            // The closing levels match the first method: rows without a product are dropped, and
            // conversion uses the d1 rate with CurrencyStatu 0, giving a TOTAL of 0 when any link
            // is missing.
            sqlCommand += " ) as MALZEMELER " +
                "LEFT JOIN \"ProductGroup\" as pg on pg.\"Oid\" = MALZEMELER.\"ProductGroup\"" +
                " LEFT JOIN \"ProductSubGroup\" as pgs on pgs.\"Oid\" = MALZEMELER.\"ProductSubGroup\" " +
                "where MALZEMELER.\"Oid\" is not null " +
                "group by MALZEMELER.\"Oid\",MALZEMELER.\"PrdoductType\" ,MALZEMELER.\"ProductGroup\" ,MALZEMELER.\"ProductSubGroup\" ,MALZEMELER.\"Name\" " +
                ",pg.\"Oid\" ,pgs.\"Oid\" ,pg.\"Name\" ,pgs.\"Name\",pgs.\"WarehouseEntryWillBeConsumable\"" +
                ",pgs.\"ProcessTobeReserved\",pgs.\"ProcessNameTobeReserved\" ,pgs.\"ProcessConsumablesActive\" " +
                " ,MALZEMELER.\"UNITSET\" ,MALZEMELER.\"UNITSETNAME\" ,MALZEMELER.\"UNITSET2\" ,MALZEMELER.\"UNITSETNAME2\" ) as t" +
                "     left join \"Currency\" as cur on cur.\"Oid\"=t.\"CURRENCY\" " +
                "    left join \"CurrencyLine\" as cl on cl.\"Currency\"=cur.\"Oid\" and cl.\"CurrencyStatu\"=0 and cl.\"Date\"= cast('" + d1.ToString("yyyy-MM-dd") + "' as timestamp)  GROUP BY T.\"POID\",T.\"PrdoductType\"";

            // Each row carries the discounted TOTAL per product; HOMEQUANTITY is not affected by
            // the discount.
            DataTable dtMalzemeler = sqlFirebird.TabloCek(sqlCommand, Provider);
            if (dtMalzemeler is not null)
            {
                for (int i = 0; i < dtMalzemeler.Rows.Count; i++)
                {
                    if (dtMalzemeler.Rows[i]["PrdoductType"].ToString() == "2")
                    {
                        // A type-2 product with a positive discounted total uses it. A
                        // non-positive total, including the null-Discount case, sends the product
                        // to its cutting model instead.
                        if (Convert.ToDouble(dtMalzemeler.Rows[i]["TOTAL"]) > 0)
                        {
                            tutar += Convert.ToDouble(dtMalzemeler.Rows[i]["TOTAL"]);
                        }
                        else
                        {
                            // The same active-product lookup of the cutting model as in the first
                            // method.
                            string sqlCommand2 = "select \"CuttingModel\" from \"Product\" where \"Oid\"='" + dtMalzemeler.Rows[i]["POID"].ToString().Replace("'", "''") + "' and \"IsActive\"=1";
                            DataRow dataRowModul = sqlFirebird.Satir(sqlCommand2, Provider);
                            if (dataRowModul != null)
                            {
                                if (dataRowModul["CuttingModel"] is not null)
                                {
                                    // Recursion stays on the discounted path, so nested parts are
                                    // also priced net of discount. Labour for the nested model is
                                    // added once on the next line.
                                    tutar += Convert.ToDouble(dtMalzemeler.Rows[i]["HOMEQUANTITY"]) * GetCoastPurchaseDiscountCuttingModulProductTree(Provider, dataRowModul["CuttingModel"].ToString(), d1, VariantOid);
                                    tutar += Convert.ToDouble(dtMalzemeler.Rows[i]["HOMEQUANTITY"]) * GetCoastAdamxCuttingModulProductTree(Provider, dataRowModul["CuttingModel"].ToString());
                                }
                            }

                        }
                    }
                    else
                    {
                        // Other product types add their discounted TOTAL directly.
                        tutar += Convert.ToDouble(dtMalzemeler.Rows[i]["TOTAL"]);
                    }
                }
            }
            // GetCoastAdamx takes no date, variant or discount, so this amount is identical in
            // both methods for a given model.
            tutar += GetCoastAdamxCuttingModulProductTree(Provider, ModulOid);
            return tutar;
        }
    }
}
