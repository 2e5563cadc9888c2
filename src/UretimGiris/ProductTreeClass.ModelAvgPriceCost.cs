/*
 * Computes the material cost of a cutting model by building one Firebird SQL query and summing its
 * per-product totals. The query collects consumption rows from four sources: product trees reached
 * through CuttingPackage, product trees reached through CuttingPieces, CuttingProduct rows and
 * CuttingProductVaryant rows. It multiplies each product's base-unit quantity by that product's
 * average purchase price over the year ending at a given date. The two methods differ only in the
 * price: one uses the invoice line price, the other the price left after the line's Discount
 * percentage. After the query, products of type "2" that got no priced total are costed by calling
 * the same method on their own cutting model and adding GetCoastAdamxCuttingModulProductTree for
 * it, with the date and variant passed on unchanged.
 */
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Windows.Forms;

namespace Mobile_Socket.UretimGiris
{
    public static partial class ProductTreeClass
    {
        /// <summary>
        /// ModulOid selects the cutting model and d1 ends the one-year price window. VariantOid
        /// picks the variant rows; the default empty string means the variant marked Default = 1.
        /// The result is the summed cost as a double, and it is 0 when the query returns no rows or
        /// TabloCek returns null.
        /// </summary>
        public static double GetCoastAvgPriceCuttingModulProductTree(string Provider, string ModulOid, DateTime d1,string VariantOid="")
        {

            // AddYears keeps the month and day, so the window covers the twelve months up to d1.
            // Both bounds reach the SQL as yyyy-MM-dd text cast to timestamp, which makes them
            // midnight values, and BETWEEN includes both ends.
            DateTime d1_12 = d1.AddYears(-1);
            // A fresh sqlFirebird is created on each call, including each recursive call for a
            // nested cutting model.
            sqlFirebird fb = new sqlFirebird();

            // Accumulates the per-product totals returned by the query, plus any nested model
            // costs. It stays 0 if there are no rows.
            double total = 0;

            // The statement nests three levels. The innermost UNION ALL yields consumption rows:
            // tree rows use Carpan × Quantity × detail quantity, and CuttingProduct rows default a
            // missing PackageQuantity or piece Quantity to 1. MALZEMELER sums base-unit
            // consumption per product and unit sets and attaches PRICE. PRICE is the average, over
            // FicheType 16 invoice lines in the window, of (Quantity / BaseUnitQuantity) × Price ×
            // Rate, where zero quantities are read as 1. For example, Quantity 2, BaseUnitQuantity
            // 24, Price 12 and Rate 1 give 1. A zero Price still counts in the average. The outer
            // level sums HOMEQUANTITY × PRICE per product.
            string sorgu = $"select t.\"POID\",t.\"PrdoductType\", COALESCE(sum(t.\"HOMEQUANTITY\"* t.\"PRICE\"),0) AS TOTAL, COALESCE(sum(t.\"HOMEQUANTITY\"),0) AS HOMEQUANTITY from (" +
                $" select MALZEMELER.\"Oid\" as POID,MALZEMELER.\"PrdoductType\"	" +

                $" ,MALZEMELER.\"Name\" as PNAME " +
                $" ,MALZEMELER.\"ProductGroup\" AS GOID " +
                $" ,MALZEMELER.\"ProductSubGroup\" AS SGOID " +
                $" ,pg.\"Name\" AS GNAME " +
                $" ,pgs.\"Name\" AS SGNAME " +


                $" ,MALZEMELER.\"UNITSET\" " +
                $" ,MALZEMELER.\"UNITSETNAME\" " +
                $" ,MALZEMELER.\"UNITSET2\" " +
                $" ,MALZEMELER.\"UNITSETNAME2\" " +

                $" ,sum(MALZEMELER.\"ANABIRIMSARFIYAT\") as HOMEQUANTITY " +
                $"    , sum(MALZEMELER.\"SARFIYAT\") as QUANTITY " +
                $"    , COALESCE((" +
                $"                select first 1(" +
                $"                        (COALESCE(AVG(((COALESCE(iif(bl.\"Quantity\" = 0, 1, bl.\"Quantity\"), 1) / COALESCE(iif(bl.\"BaseUnitQuantity\" = 0, 1, bl.\"BaseUnitQuantity\"), 1)) * COALESCE(iif(bl.\"Price\" = 0, 0, bl.\"Price\"), 0)) * bl.\"Rate\"), 0))" +
                $"            )" +
                $"                from \"InvoiceLine\" as bl" +
                $"                where bl.\"GCRecord\" is null" +
                $"                    and bl.\"FicheType\" = 16" +
                $"                    and bl.\"Product\" = MALZEMELER.\"Oid\"" +
                $"                    and bl.\"Date\" between cast('{d1_12.ToString("yyyy-MM-dd")}' as timestamp) and cast('{d1.ToString("yyyy-MM-dd")}' as timestamp)" +
                $"	), 0) AS PRICE " +
                $" from (" +
                $" select p.\"Oid\",p.\"PrdoductType\" " +
                $" ,p.\"ProductGroup\" " +
                $" ,p.\"ProductSubGroup\" " +
                $" ,p.\"Name\" " +
                $" ,ptd.\"UnitSet\" AS UNITSET " +
                 $" ,( " +
                $"  select \"Code\" " +
                $"  from \"UnitSet\" " +
                $"  where \"Oid\" = ptd.\"UnitSet\" " +
                $" ) as UNITSETNAME " +
                $" ,ptd.\"UnitSet2\" AS UNITSET2 " +
                 $" ,( " +
                $"  select \"Code\" " +
                $"  from \"UnitSet\" " +
                $"  where \"Oid\" = ptd.\"UnitSet2\" " +
                $" ) as UNITSETNAME2 " +
                $" ,cpt.\"Carpan\" * cpt.\"Quantity\" * ptd.\"BaseUnitQuantity\" * " +
                $" ( " +
                $"  case COALESCE(p.\"SarfOrani\", 0) " +
                $"   when 0 " +
                $"    then 1 " +
                $"   when null " +
                $"    then 1 " +
                $"     else (p.\"SarfOrani\" / 100)+1 " +
                $"  end " +
                $" ) as ANABIRIMSARFIYAT " +
                $" ,cpt.\"Carpan\" * cpt.\"Quantity\" * ptd.\"Quantity\" * " +
                $" ( " +
                $"  case COALESCE(p.\"SarfOrani\", 0) " +
                $"   when 0 " +
                $"    then 1 " +
                $"   when null " +
                $"    then 1 " +
                $"     else (p.\"SarfOrani\" / 100)+1 " +
                $"  end " +
                $" ) as SARFIYAT " +
                $" from \"CuttingProductTree\" as cpt " +
                $" RIGHT JOIN \"CuttingPackage\"  as cp on cp.\"Oid\" = cpt.\"CuttingPackage\" " +
                $" LEFT JOIN \"ProductTreeDetail\" as ptd on ptd.\"ProductTree\" = cpt.\"ProductTree\" and ptd.\"GCRecord\" is null " +
                $" LEFT JOIN \"Product\" as p on p.\"Oid\" = ptd.\"Product\" " +
                $"  where cpt.\"GCRecord\" is null " +
                $" and cp.\"CuttingModel\" = '{EscapeSql(ModulOid)}' " +
                $" " +
                $" UNION ALL " +
                $" " +
                $" select p.\"Oid\",p.\"PrdoductType\" " +
                $" ,p.\"ProductGroup\" " +
                $" ,p.\"ProductSubGroup\" " +
                $" ,p.\"Name\" " +
                $" ,ptd.\"UnitSet\" AS UNITSET " +
                 $" ,( " +
                $"  select \"Code\" " +
                $"  from \"UnitSet\" " +
                $"  where \"Oid\" = ptd.\"UnitSet\" " +
                $" ) as UNITSETNAME " +
                $" ,ptd.\"UnitSet2\" AS UNITSET2 " +
                 $" ,( " +
                $"  select \"Code\" " +
                $"  from \"UnitSet\" " +
                $"  where \"Oid\" = ptd.\"UnitSet2\" " +
                $" ) as UNITSETNAME2 " +
                $" ,cpt.\"Carpan\" * cpt.\"Quantity\" * ptd.\"BaseUnitQuantity\" * " +
                $" ( " +
                $"  case COALESCE(p.\"SarfOrani\", 0) " +
                $"   when 0 " +
                $"    then 1 " +
                $"   when null " +
                $"    then 1 " +
                $"     else (p.\"SarfOrani\" / 100)+1 " +
                $"  end " +
                $" ) as ANABIRIMSARFIYAT " +
                $" ,cpt.\"Carpan\" * cpt.\"Quantity\" * ptd.\"Quantity\" * " +
                $" ( " +
                $"  case COALESCE(p.\"SarfOrani\", 0) " +
                $"   when 0 " +
                $"    then 1 " +
                $"   when null " +
                $"    then 1 " +
                $"     else (p.\"SarfOrani\" / 100)+1 " +
                $"  end " +
                $" ) as SARFIYAT " +
                $" from \"CuttingProductTree\" as cpt " +
                $" RIGHT JOIN \"CuttingPieces\"  as cp on cp.\"Oid\" = cpt.\"CuttingPieces\" " +
                $" LEFT JOIN \"ProductTreeDetail\" as ptd on ptd.\"ProductTree\" = cpt.\"ProductTree\" and ptd.\"GCRecord\" is null " +
                $" LEFT JOIN \"Product\" as p on p.\"Oid\" = ptd.\"Product\" " +
                $"  where cpt.\"GCRecord\" is null" +
                $" and cp.\"CuttingModel\" = '{EscapeSql(ModulOid)}' " +
                $" " +
                $" UNION ALL " +
                $"" +
                $" select p.\"Oid\",p.\"PrdoductType\" " +
                $" ,p.\"ProductGroup\" " +
                $" ,p.\"ProductSubGroup\" " +
                $" ,p.\"Name\" " +
                $" ,cp.\"UnitSet\" AS UNITSET " +
                $" ,( " +
                $"  select \"Code\" " +
                $"  from \"UnitSet\" " +
                $"  where \"Oid\" = cp.\"UnitSet\" " +
                $" ) as UNITSETNAME " +
                $" ,cp.\"UnitSet2\" AS UNITSET2 " +
                $" ,( " +
                $"  select \"Code\" " +
                $"  from \"UnitSet\" " +
                $"  where \"Oid\" = cp.\"UnitSet2\" " +
                $" ) as UNITSETNAME2 " +
                $" ," +
                $" COALESCE(cpt.\"PackageQuantity\" , 1) * " +
                $" cp.\"BaseUnitQuantity\" *" +
                $" COALESCE(c.\"Quantity\" , 1) * " +
                $" ( " +
                $"  case COALESCE(p.\"SarfOrani\", 0) " +
                $"   when 0 " +
                $"    then 1 " +
                $"   when null " +
                $"    then 1 " +
                $"     else (p.\"SarfOrani\" / 100)+1 " +
                $"  end " +
                $" ) as ANABIRIMSARFIYAT " +
                $" ," +
                $" COALESCE(cpt.\"PackageQuantity\" , 1) * " +
                $" cp.\"Quantity\" * " +
                $" COALESCE(c.\"Quantity\" , 1) * " +
                $" ( " +
                $"  case COALESCE(p.\"SarfOrani\", 0) " +
                $"   when 0 " +
                $"    then 1 " +
                $"   when null " +
                $"    then 1 " +
                $"     else (p.\"SarfOrani\" / 100)+1 " +
                $"  end " +
                $" ) AS SARFIYAT " +
                $" " +
                $" " +
                $" from \"CuttingProduct\" as cp" +
                $" LEFT JOIN \"Product\" as p on p.\"Oid\" = cp.\"Product\" " +
                $" LEFT JOIN \"CuttingPieces\" as c on c.\"Oid\" = cp.\"CuttingPieces\" " +
                $" LEFT JOIN \"CuttingPackage\" as cpt on cpt.\"Oid\" = cp.\"CuttingPackage\" " +
                $"  where cp.\"GCRecord\" is null" +
                $" and cp.\"CuttingModel\" = '{EscapeSql(ModulOid)}' ";

            // Variant branch: quantities are per package; a row without a matching package
            // counts once.
            sorgu += $" " +
                $" 	UNION ALL" +
                $"	select p.\"Oid\" ,p.\"PrdoductType\"	" +
                $"		,p.\"ProductGroup\" " +
                $"		,p.\"ProductSubGroup\" " +
                $"		,p.\"Name\" " +
                $"		,cp.\"UnitSet\" AS UNITSET " +
                $"		,( " +
                $"            select \"Code\" " +
                $"            from \"UnitSet\" " +
                $"            where \"Oid\" = cp.\"UnitSet\" " +
                $"			) as UNITSETNAME " +
                $"		,cp.\"UnitSet2\" AS UNITSET2 " +
                $"		,( " +
                $"            select \"Code\" " +
                $"            from \"UnitSet\" " +
                $"            where \"Oid\" = cp.\"UnitSet2\" " +
                $"			) as UNITSETNAME2 " +
                $"		,cp.\"BaseUnitQuantity\" * COALESCE(cps.\"PackageQuantity\" , 1) *  ( " +
                $"			case COALESCE(p.\"SarfOrani\", 0) " +
                $"                when 0 " +
                $"                    then 1 " +
                $"                when null " +
                $"                    then 1 " +
                $"                else (p.\"SarfOrani\" / 100)+1 " +
                $"                end " +
                $"		) as ANABIRIMSARFIYAT " +
                $"		,cp.\"Quantity\" * COALESCE(cps.\"PackageQuantity\" , 1) * ( " +
                $"			case COALESCE(p.\"SarfOrani\", 0) " +
                $"                 when 0 " +
                $"                    then 1 " +
                $"                when null " +
                $"                    then 1 " +
                $"                else (p.\"SarfOrani\" / 100)+1 " +
                $"                end " +
                $"		) AS SARFIYAT" +
                $"    from \"CuttingProductVaryant\" as cp" +
                $"    LEFT JOIN \"CuttingPackage\" as cps on cps.\"Oid\" = cp.\"CuttingPackage\" " +
                $"    LEFT JOIN \"Product\" as p on p.\"Oid\" = cp.\"Product\" " +
                $"    left join \"Variant\" as v on  v.\"Oid\"=cp.\"Variant\" " +
                 $"    where cp.\"GCRecord\" is null" +
                $" and ";
                // Every branch, this one included, multiplies its quantities by (SarfOrani / 100)
                // + 1 unless SarfOrani is 0 or missing, in which case the factor is 1. The variant
                // condition tests columns of the left-joined Variant row. So variant rows whose
                // Variant is not found match neither choice and add nothing.
                if (VariantOid!="")
                    {

                    // The caller's variant key goes through EscapeSql before being quoted into the
                    // text, like every other key in this query.
                    sorgu += $" v.\"Oid\" ='{EscapeSql(VariantOid)}' ";
                }
                else
                {
                    // With no variant given, rows of every variant of this model whose Default
                    // column is 1 are included. If more than one variant is marked that way, all
                    // of them add consumption.
                    sorgu += $" v.\"Default\" =1 ";
                }
                // The model filter is appended after the variant condition with "and". So this
                // branch, like the other three, reads only rows of ModulOid.
                sorgu += $"         and cp.\"CuttingModel\" = '{EscapeSql(ModulOid)}'	";



            // Closes the union as MALZEMELER. Rows whose Product join found nothing carry a null
            // Oid and are removed by the not-null filter before grouping. The middle GROUP BY also
            // splits on subgroup columns and unit sets, so one product can produce several rows.
            // The final GROUP BY on POID and PrdoductType folds these into a single TOTAL and
            // HOMEQUANTITY per product.
            sorgu += $"  ) as MALZEMELER " +
                $" LEFT JOIN \"ProductGroup\" as pg on pg.\"Oid\" = MALZEMELER.\"ProductGroup\" " +
                $" LEFT JOIN \"ProductSubGroup\" as pgs on pgs.\"Oid\" = MALZEMELER.\"ProductSubGroup\" " +
                $" where MALZEMELER.\"Oid\" is not null" +
                $" group by MALZEMELER.\"Oid\",MALZEMELER.\"PrdoductType\" " +
                $" ,MALZEMELER.\"ProductGroup\" " +
                $" ,MALZEMELER.\"ProductSubGroup\" " +
                $" ,MALZEMELER.\"Name\" " +
                $" ,pg.\"Oid\" " +
                $" ,pgs.\"Oid\" " +
                $" ,pg.\"Name\" " +
                $" ,pgs.\"Name\"," +
                "pgs.\"WarehouseEntryWillBeConsumable\"," +
                "pgs.\"ProcessTobeReserved\"," +
                "pgs.\"ProcessNameTobeReserved\" " +
                $" ,pgs.\"ProcessConsumablesActive\" " +
                $" ,MALZEMELER.\"UNITSET\" " +
                $" ,MALZEMELER.\"UNITSETNAME\" " +
                $" ,MALZEMELER.\"UNITSET2\" " +
                $" ,MALZEMELER.\"UNITSETNAME2\" " +
                $" ) as t GROUP BY t.\"POID\",T.\"PrdoductType\" ";

            // The date literals above are written as yyyy-MM-dd, which the database reads as a
            // timestamp in any culture.
            System.Data.DataTable dtMalzeme = fb.TabloCek(sorgu, Provider);
            // If TabloCek returns null, no further queries run and the method returns 0.
            if (dtMalzeme != null)
            {

                for (int i = 0; i < dtMalzeme.Rows.Count; i++)
                {
                    // The type is compared as text, so a numeric 2 matches after ToString. Any
                    // other type adds its TOTAL as it is, even a TOTAL of 0 from a product with no
                    // invoice line in the window.
                    if (dtMalzeme.Rows[i]["PrdoductType"].ToString() == "2")
                    {
                        // A type-2 product with a positive priced TOTAL is costed like any other
                        // product. Only a zero or negative TOTAL sends it to the nested-model
                        // lookup below.
                        if (Convert.ToDouble(dtMalzeme.Rows[i]["TOTAL"]) > 0)
                        {
                            total += Convert.ToDouble(dtMalzeme.Rows[i]["TOTAL"]);
                        }
                        else
                        {
                            // Looks up the cutting model attached to this product, but only while
                            // the product has IsActive = 1. The POID comes from the query result
                            // and is passed through EscapeSql like the other keys.
                            sorgu = $"select \"CuttingModel\" from \"Product\" where \"Oid\"='{EscapeSql(dtMalzeme.Rows[i]["POID"].ToString())}' and \"IsActive\"=1" ;
                            // Satir yields one row for the lookup. A null result, for an unknown
                            // or inactive product, leaves this product adding nothing to the
                            // total.
                            System.Data.DataRow dr = fb.Satir(sorgu, Provider);
                            if (dr!=null)
                            {
                                if (dr["CuttingModel"]!=null)
                                {
                                    // Costs the nested model with the same d1 and VariantOid, so
                                    // it uses the same price window and variant choice, and scales
                                    // that cost by this product's HOMEQUANTITY. For example,
                                    // HOMEQUANTITY 3 and a nested cost of 10 add 30. Recursion
                                    // goes one level deeper for each type-2 product without a
                                    // priced total.
                                    total += Convert.ToDouble(dtMalzeme.Rows[i]["HOMEQUANTITY"]) * GetCoastAvgPriceCuttingModulProductTree(Provider, dr["CuttingModel"].ToString(), d1,VariantOid);
                                    // Adds the nested model's GetCoastAdamxCuttingModulProductTree
                                    // value, scaled by the same HOMEQUANTITY. Continuing the
                                    // example, a value of 2 adds 6 more, for 36 in all. This value
                                    // is added only for nested models, not for ModulOid itself.
                                    total += Convert.ToDouble(dtMalzeme.Rows[i]["HOMEQUANTITY"]) * GetCoastAdamxCuttingModulProductTree(Provider, dr["CuttingModel"].ToString());
                                }
                            }

                        }
                    }
                    else
                        total += Convert.ToDouble(dtMalzeme.Rows[i]["TOTAL"]);
                }
            }

            // The sum is returned unrounded, in the same units as the invoice Price × Rate figures
            // it is built from.
            return total;
        }

        /// <summary>
        /// Follows the same query shape, variant rule and recursion as
        /// GetCoastAvgPriceCuttingModulProductTree. The difference is that each invoice line's
        /// Price is first reduced by its Discount percentage. Nested models are costed through this
        /// discounted method, so the discount applies at every level.
        /// </summary>
        public static double GetCoastAvgPriceDiscountCuttingModulProductTree(string Provider, string ModulOid, DateTime d1,string VariantOid="")
        {

            // The price window is the twelve months up to d1, with both ends written as midnight
            // timestamps and both included by BETWEEN.
            DateTime d1_12 = d1.AddYears(-1);
            // A new sqlFirebird is created per call, as in the undiscounted method.
            sqlFirebird fb = new sqlFirebird();

            // Starts at 0 and stays 0 when the query returns nothing.
            double total = 0;

            // The net price per line is Price − Price × Discount / 100, so Price 100 with Discount
            // 10 gives 90. A net price of 0 still counts as 0 in the average. A null Discount
            // makes the net price null, and COALESCE turns it into 0 for that line. Everything
            // else matches the undiscounted query, including the Quantity / BaseUnitQuantity
            // scaling with zeros read as 1, the multiplication by Rate, and the FicheType 16
            // filter.
            string sorgu = $"select t.\"POID\",t.\"PrdoductType\", COALESCE(sum(t.\"HOMEQUANTITY\"* t.\"PRICE\"),0) AS TOTAL, COALESCE(sum(t.\"HOMEQUANTITY\"),0) AS HOMEQUANTITY from (" +
                $" select MALZEMELER.\"Oid\" as POID,MALZEMELER.\"PrdoductType\"	" +

                $" ,MALZEMELER.\"Name\" as PNAME " +
                $" ,MALZEMELER.\"ProductGroup\" AS GOID " +
                $" ,MALZEMELER.\"ProductSubGroup\" AS SGOID " +
                $" ,pg.\"Name\" AS GNAME " +
                $" ,pgs.\"Name\" AS SGNAME " +


                $" ,MALZEMELER.\"UNITSET\" " +
                $" ,MALZEMELER.\"UNITSETNAME\" " +
                $" ,MALZEMELER.\"UNITSET2\" " +
                $" ,MALZEMELER.\"UNITSETNAME2\" " +

                $" ,sum(MALZEMELER.\"ANABIRIMSARFIYAT\") as HOMEQUANTITY " +
                $"    , sum(MALZEMELER.\"SARFIYAT\") as QUANTITY " +
                $"    , COALESCE((" +
                $"                select first 1(" +
                $"                        (COALESCE(AVG(((COALESCE(iif(bl.\"Quantity\" = 0, 1, bl.\"Quantity\"), 1) / COALESCE(iif(bl.\"BaseUnitQuantity\" = 0, 1, bl.\"BaseUnitQuantity\"), 1)) * COALESCE(iif(  (bl.\"Price\" - (bl.\"Price\" * bl.\"Discount\" / 100)) " +
                $"   = 0, 0, (bl.\"Price\" - (bl.\"Price\" * bl.\"Discount\" / 100))), 0)) * bl.\"Rate\"), 0))" +
                $"            )" +
                $"                from \"InvoiceLine\" as bl" +
                $"                where bl.\"GCRecord\" is null" +
                $"                    and bl.\"FicheType\" = 16" +
                $"                    and bl.\"Product\" = MALZEMELER.\"Oid\"" +
                $"                    and bl.\"Date\" between cast('{d1_12.ToString("yyyy-MM-dd")}' as timestamp) and cast('{d1.ToString("yyyy-MM-dd")}' as timestamp)" +
                $"	), 0) AS PRICE " +
                $" from (" +
                $" select p.\"Oid\",p.\"PrdoductType\" " +
                $" ,p.\"ProductGroup\" " +
                $" ,p.\"ProductSubGroup\" " +
                $" ,p.\"Name\" " +
                $" ,ptd.\"UnitSet\" AS UNITSET " +
                 $" ,( " +
                $"  select \"Code\" " +
                $"  from \"UnitSet\" " +
                $"  where \"Oid\" = ptd.\"UnitSet\" " +
                $" ) as UNITSETNAME " +
                $" ,ptd.\"UnitSet2\" AS UNITSET2 " +
                 $" ,( " +
                $"  select \"Code\" " +
                $"  from \"UnitSet\" " +
                $"  where \"Oid\" = ptd.\"UnitSet2\" " +
                $" ) as UNITSETNAME2 " +
                $" ,cpt.\"Carpan\" * cpt.\"Quantity\" * ptd.\"BaseUnitQuantity\" * " +
                $" ( " +
                $"  case COALESCE(p.\"SarfOrani\", 0) " +
                $"   when 0 " +
                $"    then 1 " +
                $"   when null " +
                $"    then 1 " +
                $"     else (p.\"SarfOrani\" / 100)+1 " +
                $"  end " +
                $" ) as ANABIRIMSARFIYAT " +
                $" ,cpt.\"Carpan\" * cpt.\"Quantity\" * ptd.\"Quantity\" * " +
                $" ( " +
                $"  case COALESCE(p.\"SarfOrani\", 0) " +
                $"   when 0 " +
                $"    then 1 " +
                $"   when null " +
                $"    then 1 " +
                $"     else (p.\"SarfOrani\" / 100)+1 " +
                $"  end " +
                $" ) as SARFIYAT " +
                $" from \"CuttingProductTree\" as cpt " +
                $" RIGHT JOIN \"CuttingPackage\"  as cp on cp.\"Oid\" = cpt.\"CuttingPackage\" " +
                $" LEFT JOIN \"ProductTreeDetail\" as ptd on ptd.\"ProductTree\" = cpt.\"ProductTree\" and ptd.\"GCRecord\" is null " +
                $" LEFT JOIN \"Product\" as p on p.\"Oid\" = ptd.\"Product\" " +
                $"  where cpt.\"GCRecord\" is null " +
                $" and cp.\"CuttingModel\" = '{EscapeSql(ModulOid)}' " +
                $" " +
                $" UNION ALL " +
                $" " +
                $" select p.\"Oid\",p.\"PrdoductType\" " +
                $" ,p.\"ProductGroup\" " +
                $" ,p.\"ProductSubGroup\" " +
                $" ,p.\"Name\" " +
                $" ,ptd.\"UnitSet\" AS UNITSET " +
                 $" ,( " +
                $"  select \"Code\" " +
                $"  from \"UnitSet\" " +
                $"  where \"Oid\" = ptd.\"UnitSet\" " +
                $" ) as UNITSETNAME " +
                $" ,ptd.\"UnitSet2\" AS UNITSET2 " +
                 $" ,( " +
                $"  select \"Code\" " +
                $"  from \"UnitSet\" " +
                $"  where \"Oid\" = ptd.\"UnitSet2\" " +
                $" ) as UNITSETNAME2 " +
                $" ,cpt.\"Carpan\" * cpt.\"Quantity\" * ptd.\"BaseUnitQuantity\" * " +
                $" ( " +
                $"  case COALESCE(p.\"SarfOrani\", 0) " +
                $"   when 0 " +
                $"    then 1 " +
                $"   when null " +
                $"    then 1 " +
                $"     else (p.\"SarfOrani\" / 100)+1 " +
                $"  end " +
                $" ) as ANABIRIMSARFIYAT " +
                $" ,cpt.\"Carpan\" * cpt.\"Quantity\" * ptd.\"Quantity\" * " +
                $" ( " +
                $"  case COALESCE(p.\"SarfOrani\", 0) " +
                $"   when 0 " +
                $"    then 1 " +
                $"   when null " +
                $"    then 1 " +
                $"     else (p.\"SarfOrani\" / 100)+1 " +
                $"  end " +
                $" ) as SARFIYAT " +
                $" from \"CuttingProductTree\" as cpt " +
                $" RIGHT JOIN \"CuttingPieces\"  as cp on cp.\"Oid\" = cpt.\"CuttingPieces\" " +
                $" LEFT JOIN \"ProductTreeDetail\" as ptd on ptd.\"ProductTree\" = cpt.\"ProductTree\" and ptd.\"GCRecord\" is null " +
                $" LEFT JOIN \"Product\" as p on p.\"Oid\" = ptd.\"Product\" " +
                $"  where cpt.\"GCRecord\" is null" +
                $" and cp.\"CuttingModel\" = '{EscapeSql(ModulOid)}' " +
                $" " +
                $" UNION ALL " +
                $"" +
                $" select p.\"Oid\",p.\"PrdoductType\" " +
                $" ,p.\"ProductGroup\" " +
                $" ,p.\"ProductSubGroup\" " +
                $" ,p.\"Name\" " +
                $" ,cp.\"UnitSet\" AS UNITSET " +
                $" ,( " +
                $"  select \"Code\" " +
                $"  from \"UnitSet\" " +
                $"  where \"Oid\" = cp.\"UnitSet\" " +
                $" ) as UNITSETNAME " +
                $" ,cp.\"UnitSet2\" AS UNITSET2 " +
                $" ,( " +
                $"  select \"Code\" " +
                $"  from \"UnitSet\" " +
                $"  where \"Oid\" = cp.\"UnitSet2\" " +
                $" ) as UNITSETNAME2 " +
                $" ," +
                $" COALESCE(cpt.\"PackageQuantity\" , 1) * " +
                $" cp.\"BaseUnitQuantity\" *" +
                $" COALESCE(c.\"Quantity\" , 1) * " +
                $" ( " +
                $"  case COALESCE(p.\"SarfOrani\", 0) " +
                $"   when 0 " +
                $"    then 1 " +
                $"   when null " +
                $"    then 1 " +
                $"     else (p.\"SarfOrani\" / 100)+1 " +
                $"  end " +
                $" ) as ANABIRIMSARFIYAT " +
                $" ," +
                $" COALESCE(cpt.\"PackageQuantity\" , 1) * " +
                $" cp.\"Quantity\" * " +
                $" COALESCE(c.\"Quantity\" , 1) * " +
                $" ( " +
                $"  case COALESCE(p.\"SarfOrani\", 0) " +
                $"   when 0 " +
                $"    then 1 " +
                $"   when null " +
                $"    then 1 " +
                $"     else (p.\"SarfOrani\" / 100)+1 " +
                $"  end " +
                $" ) AS SARFIYAT " +
                $" " +
                $" " +
                $" from \"CuttingProduct\" as cp" +
                $" LEFT JOIN \"Product\" as p on p.\"Oid\" = cp.\"Product\" " +
                $" LEFT JOIN \"CuttingPieces\" as c on c.\"Oid\" = cp.\"CuttingPieces\" " +
                $" LEFT JOIN \"CuttingPackage\" as cpt on cpt.\"Oid\" = cp.\"CuttingPackage\" " +
                $"  where cp.\"GCRecord\" is null" +
                $" and cp.\"CuttingModel\" = '{EscapeSql(ModulOid)}' ";

            // Variant branch: quantities are per package; a row without a matching package
            // counts once.
            sorgu += $" " +
                $" 	UNION ALL" +
                $"	select p.\"Oid\",p.\"PrdoductType\"	" +
                $"		,p.\"ProductGroup\" " +
                $"		,p.\"ProductSubGroup\" " +
                $"		,p.\"Name\" " +
                $"		,cp.\"UnitSet\" AS UNITSET " +
                $"		,( " +
                $"            select \"Code\" " +
                $"            from \"UnitSet\" " +
                $"            where \"Oid\" = cp.\"UnitSet\" " +
                $"			) as UNITSETNAME " +
                $"		,cp.\"UnitSet2\" AS UNITSET2 " +
                $"		,( " +
                $"            select \"Code\" " +
                $"            from \"UnitSet\" " +
                $"            where \"Oid\" = cp.\"UnitSet2\" " +
                $"			) as UNITSETNAME2 " +
                $"		,cp.\"BaseUnitQuantity\" * COALESCE(cps.\"PackageQuantity\" , 1) *  ( " +
                $"			case COALESCE(p.\"SarfOrani\", 0) " +
                $"                when 0 " +
                $"                    then 1 " +
                $"                when null " +
                $"                    then 1 " +
                $"                else (p.\"SarfOrani\" / 100)+1 " +
                $"                end " +
                $"		) as ANABIRIMSARFIYAT " +
                $"		,cp.\"Quantity\" * COALESCE(cps.\"PackageQuantity\" , 1) * ( " +
                $"			case COALESCE(p.\"SarfOrani\", 0) " +
                $"                 when 0 " +
                $"                    then 1 " +
                $"                when null " +
                $"                    then 1 " +
                $"                else (p.\"SarfOrani\" / 100)+1 " +
                $"                end " +
                $"		) AS SARFIYAT" +
                $"    from \"CuttingProductVaryant\" as cp" +
                $"    LEFT JOIN \"CuttingPackage\" as cps on cps.\"Oid\" = cp.\"CuttingPackage\" " +
                $"    LEFT JOIN \"Product\" as p on p.\"Oid\" = cp.\"Product\" " +
                $"    left join \"Variant\" as v on  v.\"Oid\"=cp.\"Variant\" " +
                 $"    where cp.\"GCRecord\" is null" +
                $" and ";
            // Picks the caller's variant when VariantOid is non-empty, or otherwise every variant
            // of the model whose Default column is 1. Variant rows without a matching Variant drop
            // out either way.
            if (VariantOid!="")
            {

                // The variant key is passed through EscapeSql before being quoted, as elsewhere.
                sorgu += $" v.\"Oid\" ='{EscapeSql(VariantOid)}' ";
            }
            else
            {
                sorgu += $" v.\"Default\" =1 ";
            }
            // Limits the variant branch to ModulOid, matching the other three branches.
            sorgu += $"         and cp.\"CuttingModel\" = '{EscapeSql(ModulOid)}'	";



            // Drops rows with no matching Product and folds the unit-set and subgroup splits into
            // one discounted TOTAL per product and type.
            sorgu += $"  ) as MALZEMELER " +
                $" LEFT JOIN \"ProductGroup\" as pg on pg.\"Oid\" = MALZEMELER.\"ProductGroup\" " +
                $" LEFT JOIN \"ProductSubGroup\" as pgs on pgs.\"Oid\" = MALZEMELER.\"ProductSubGroup\" " +
                $" where MALZEMELER.\"Oid\" is not null" +
                $" group by MALZEMELER.\"Oid\",MALZEMELER.\"PrdoductType\" " +
                $" ,MALZEMELER.\"ProductGroup\" " +
                $" ,MALZEMELER.\"ProductSubGroup\" " +
                $" ,MALZEMELER.\"Name\" " +
                $" ,pg.\"Oid\" " +
                $" ,pgs.\"Oid\" " +
                $" ,pg.\"Name\" " +
                $" ,pgs.\"Name\"," +
                "pgs.\"WarehouseEntryWillBeConsumable\"," +
                "pgs.\"ProcessTobeReserved\"," +
                "pgs.\"ProcessNameTobeReserved\" " +
                $" ,pgs.\"ProcessConsumablesActive\" " +
                $" ,MALZEMELER.\"UNITSET\" " +
                $" ,MALZEMELER.\"UNITSETNAME\" " +
                $" ,MALZEMELER.\"UNITSET2\" " +
                $" ,MALZEMELER.\"UNITSETNAME2\" " +
                $" ) as t GROUP BY t.\"POID\",t.\"PrdoductType\" ";

            // The whole statement runs as a single TabloCek call. The nested-model lookups below
            // each issue their own queries.
            System.Data.DataTable dtMalzeme = fb.TabloCek(sorgu, Provider);
            // A null table skips the loop, and 0 is returned.
            if (dtMalzeme != null)
            {

                // Each row holds one product's discounted TOTAL and summed base-unit HOMEQUANTITY.
                for (int i = 0; i < dtMalzeme.Rows.Count; i++)
                {
                    // Only type "2" products can fall back to their own cutting model; every other
                    // type adds its TOTAL directly.
                    if (dtMalzeme.Rows[i]["PrdoductType"].ToString() == "2")
                    {
                        // A positive discounted total is used as it is, while zero or less leads
                        // to the nested-model lookup.
                        if (Convert.ToDouble(dtMalzeme.Rows[i]["TOTAL"]) > 0)
                        {
                            total += Convert.ToDouble(dtMalzeme.Rows[i]["TOTAL"]);
                        }
                        else
                        {
                            // Finds the product's cutting model only if the product is active.
                            // Otherwise the lookup returns no row and the product adds nothing.
                            sorgu = $"select \"CuttingModel\" from \"Product\" where \"Oid\"='{EscapeSql(dtMalzeme.Rows[i]["POID"].ToString())}' and \"IsActive\"=1";
                            // A null row from Satir ends handling for this product with nothing
                            // added.
                            System.Data.DataRow dr = fb.Satir(sorgu, Provider);
                            if (dr!=null)
                            {
                                if (dr["CuttingModel"]!=null)
                                {
                                    // The recursion stays in the discounted method and passes the
                                    // same d1 and VariantOid. The nested cost is multiplied by
                                    // this product's HOMEQUANTITY, so 3 units at a nested cost of
                                    // 10 add 30.
                                    total += Convert.ToDouble(dtMalzeme.Rows[i]["HOMEQUANTITY"]) * GetCoastAvgPriceDiscountCuttingModulProductTree(Provider, dr["CuttingModel"].ToString(), d1,VariantOid);
                                    // The nested model's GetCoastAdamxCuttingModulProductTree
                                    // value gets the same HOMEQUANTITY scaling as in the
                                    // undiscounted method. As there, it is added only for nested
                                    // models.
                                    total += Convert.ToDouble(dtMalzeme.Rows[i]["HOMEQUANTITY"]) * GetCoastAdamxCuttingModulProductTree(Provider, dr["CuttingModel"].ToString());
                                }
                            }

                        }
                    }
                    else
                        total += Convert.ToDouble(dtMalzeme.Rows[i]["TOTAL"]);
                }
            }

            // Returns the discounted material cost sum without rounding.
            return total;
        }
    }
}
