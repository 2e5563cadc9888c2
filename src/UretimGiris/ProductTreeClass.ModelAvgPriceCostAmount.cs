/*
 * Computes a cost total for a cutting model from the products linked to it through cutting
 * packages, cutting pieces, cutting products and variant rows, each priced at the average of
 * InvoiceLine rows of FicheType 16 in the year ending on d1. Both methods build the same
 * four-branch UNION ALL query, run it through sqlFirebird.TabloCek, then walk one row per product
 * and type. A row adds its TOTAL unless it has PrdoductType "2" and no positive TOTAL; then the
 * product's own CuttingModel is priced by a further call, scaled by the summed base quantity. Each
 * method ends by adding GetCoastAdamxCuttingModulProductTree for the model itself, and the second
 * differs only in pricing lines net of Discount.
 */
using System;
using System.Data;

namespace Mobile_Socket.UretimGiris { 
  public static partial class ProductTreeClass
  {
  /// <summary>
  /// Provider is passed unchanged to every query and nested call. d1 fixes the end of the price
  /// window and goes, with VariantOid, to the nested pricing call, while the
  /// GetCoastAdamxCuttingModulProductTree calls receive only Provider and a model Oid.
  /// </summary>
  public static  double GetCoastAvgPriceCuttingModulProductTreeAmount(string Provider,string ModulOid,DateTime d1,string VariantOid="")
        {
            // The price window covers the year ending on d1; both ends are inclusive in the
            // BETWEEN filter. The dates are written as yyyy-MM-dd, which the server reads as
            // timestamps in any culture.
            DateTime d2 = d1.AddYears(-1);
            // One sqlFirebird instance serves both the main query and the per-row product lookups
            // in the loop below.
            sqlFirebird mySqlFirebird = new sqlFirebird();
            // Accumulator for the result; if the query returns null or no rows it stays 0, and the
            // method returns only the model's own GetCoastAdamxCuttingModulProductTree value.
            double totalAVGPrice = 0.0;
               // The query has three levels. MALZEMELER unions four row sources for ModulOid, each
               // giving a product with its unit sets and two scaled quantities. The middle select
               // groups them and attaches PRICE, the average over matching InvoiceLine rows of
               // (Quantity / BaseUnitQuantity) * Price * Rate, where a zero Quantity or
               // BaseUnitQuantity becomes 1 and no matching line gives 0. The outer select
               // collapses to one row per product and type. Example: one line with Quantity 12,
               // BaseUnitQuantity 4, Price 5 and Rate 1 gives PRICE (12 / 4) * 5 * 1 = 15.
               string Sql = "select " +
 "   t.\"POID\"," +
 "  t.\"PrdoductType\", " +
 " COALESCE(sum(t.\"HOMEQUANTITY\"* t.\"PRICE\"),0) AS TOTAL, COALESCE(sum(t.\"HOMEQUANTITY\"),0) AS HOMEQUANTITY from ( select " +
 " MALZEMELER.\"Oid\" as POID,MALZEMELER.\"PrdoductType\"	 " +
 "      ,MALZEMELER.\"Name\" as PNAME " +
 " 	,MALZEMELER.\"ProductGroup\" AS GOID " +
 " 	,MALZEMELER.\"ProductSubGroup\" AS SGOID " +
 " 	,pg.\"Name\" AS GNAME " +
 " 	,pgs.\"Name\" AS SGNAME " +
 " 	,MALZEMELER.\"UNITSET\" " +
 " 	,MALZEMELER.\"UNITSETNAME\" " +
 " 	,MALZEMELER.\"UNITSET2\" " +
 " 	,MALZEMELER.\"UNITSETNAME2\" " +
 " 	,sum(MALZEMELER.\"ANABIRIMSARFIYAT\") as HOMEQUANTITY " +
 "     , sum(MALZEMELER.\"SARFIYAT\") as QUANTITY " +
 "     , COALESCE((" +
 "                 select first 1(" +
 "                         (COALESCE(AVG(((COALESCE(iif(bl.\"Quantity\" = 0, 1, bl.\"Quantity\"), 1) / COALESCE(iif(bl.\"BaseUnitQuantity\" = 0, 1, bl.\"BaseUnitQuantity\"), 1)) * COALESCE(iif(bl.\"Price\" = 0, 0, bl.\"Price\"), 0)) * bl.\"Rate\"), 0))" +
 "             )" +
 "                 from \"InvoiceLine\" as bl" +
 "                 where bl.\"GCRecord\" is null" +
 "                     and bl.\"FicheType\" = 16" +
 "                     and bl.\"Product\" = MALZEMELER.\"Oid\"" +
 "                     and bl.\"Date\" between cast('" + d2.ToString("yyyy-MM-dd") + "' as timestamp) and cast('" + d1.ToString("yyyy-MM-dd")+ "' as timestamp)" + 
 "	), 0) AS PRICE " +
 " from ( select p.\"Oid\",p.\"PrdoductType\" ,p.\"ProductGroup\" ,p.\"ProductSubGroup\" ,p.\"Name\" ,ptd.\"UnitSet\" AS UNITSET ,( select \"Code\" from \"UnitSet\" where \"Oid\" = ptd.\"UnitSet\" ) as UNITSETNAME ,ptd.\"UnitSet2\" AS UNITSET2 ,( select \"Code\" from \"UnitSet\" where \"Oid\" = ptd.\"UnitSet2\" ) as UNITSETNAME2 ,cpt.\"Carpan\" * cpt.\"Quantity\" * ptd.\"BaseUnitQuantity\" * ( case COALESCE(p.\"SarfOrani\", 0) when 0 then 1 when null then 1 else (p.\"SarfOrani\" / 100) + 1 end ) as ANABIRIMSARFIYAT ,cpt.\"Carpan\" * cpt.\"Quantity\" * ptd.\"Quantity\" * ( case COALESCE(p.\"SarfOrani\", 0) when 0 then 1 when null then 1 else (p.\"SarfOrani\" / 100) + 1 end ) as SARFIYAT from \"CuttingProductTree\" as cpt" +
 " RIGHT JOIN \"CuttingPackage\" as cp on cp.\"Oid\" = cpt.\"CuttingPackage\"" +
 " LEFT JOIN \"ProductTreeDetail\" as ptd on ptd.\"ProductTree\" = cpt.\"ProductTree\" and ptd.\"GCRecord\" is null" +
 " LEFT JOIN \"Product\" as p on p.\"Oid\" = ptd.\"Product\"" +
 " where cpt.\"GCRecord\" is null" +
 " and cp.\"CuttingModel\" = '"+ EscapeSql(ModulOid) + "' " +
 " UNION ALL" +
 " select p.\"Oid\",p.\"PrdoductType\" ,p.\"ProductGroup\" ,p.\"ProductSubGroup\" ,p.\"Name\" ,ptd.\"UnitSet\" AS UNITSET ,( select \"Code\" from \"UnitSet\" where \"Oid\" = ptd.\"UnitSet\" ) as UNITSETNAME ,ptd.\"UnitSet2\" AS UNITSET2 ,( select \"Code\" from \"UnitSet\" where \"Oid\" = ptd.\"UnitSet2\" ) as UNITSETNAME2 ,cpt.\"Carpan\" * cpt.\"Quantity\" * ptd.\"BaseUnitQuantity\" * ( case COALESCE(p.\"SarfOrani\", 0) when 0 then 1 when null then 1 else (p.\"SarfOrani\" / 100) + 1 end ) as ANABIRIMSARFIYAT ,cpt.\"Carpan\" * cpt.\"Quantity\" * ptd.\"Quantity\" * ( case COALESCE(p.\"SarfOrani\", 0) when 0 then 1 when null then 1 else (p.\"SarfOrani\" / 100) + 1 end ) as SARFIYAT from \"CuttingProductTree\" as cpt" +
 " RIGHT JOIN \"CuttingPieces\" as cp on cp.\"Oid\" = cpt.\"CuttingPieces\"" +
 " LEFT JOIN \"ProductTreeDetail\" as ptd on ptd.\"ProductTree\" = cpt.\"ProductTree\" and ptd.\"GCRecord\" is null" +
 " LEFT JOIN \"Product\" as p on p.\"Oid\" = ptd.\"Product\"" +
 " where cpt.\"GCRecord\" is null" +
 " and cp.\"CuttingModel\" = '" + EscapeSql(ModulOid) + "' " +
 " UNION ALL" +
 " select p.\"Oid\",p.\"PrdoductType\" ,p.\"ProductGroup\" ,p.\"ProductSubGroup\" ,p.\"Name\" " +
 " ,cp.\"UnitSet\" AS UNITSET " +
 " ,( select \"Code\" from \"UnitSet\" where \"Oid\" = cp.\"UnitSet\" ) as UNITSETNAME " +
 " ,cp.\"UnitSet2\" AS UNITSET2 " +
 " ,( select \"Code\" from \"UnitSet\" where \"Oid\" = cp.\"UnitSet2\" ) as UNITSETNAME2 " +
 "  , COALESCE(cpt.\"PackageQuantity\" , 1) *  cp.\"BaseUnitQuantity\" * COALESCE(c.\"Quantity\" , 1) * ( case COALESCE(p.\"SarfOrani\", 0) when 0 then 1 when null then 1 else (p.\"SarfOrani\" / 100) + 1 end ) as ANABIRIMSARFIYAT " +
 " , COALESCE(cpt.\"PackageQuantity\" , 1) *  cp.\"Quantity\" * COALESCE(c.\"Quantity\" , 1) * ( case COALESCE(p.\"SarfOrani\", 0) when 0 then 1 when null then 1 else (p.\"SarfOrani\" / 100) + 1 end ) AS SARFIYAT from \"CuttingProduct\" as cp" +
 " LEFT JOIN \"Product\" as p on p.\"Oid\" = cp.\"Product\"" +
 " LEFT JOIN \"CuttingPieces\" as c on c.\"Oid\" = cp.\"CuttingPieces\"" +
 " LEFT JOIN \"CuttingPackage\" as cpt on cpt.\"Oid\" = cp.\"CuttingPackage\"" +
 " where cp.\"GCRecord\" is null" +
 " and cp.\"CuttingModel\" = '" + EscapeSql(ModulOid) +"' ";
            // Fourth source: per-variant products, scaled by the package quantity of their cutting
            // package. As in the third branch, a row with no package counts once.
            Sql = Sql + " 	UNION ALL";
            // This branch lists the same columns in the same order as the three before it, since
            // UNION ALL pairs columns by position; changing one branch's column list means
            // changing all four.
            Sql = Sql + " select p.\"Oid\"";
            Sql = Sql + " ,p.\"PrdoductType\"";
            Sql = Sql + "	,p.\"ProductGroup\" ";
            Sql = Sql + "		,p.\"ProductSubGroup\" ";
            Sql = Sql + "		,p.\"Name\" ";
            Sql = Sql + "		,cp.\"UnitSet\" AS UNITSET ";
            Sql = Sql + "		,( ";
            Sql = Sql + "			select \"Code\"";
            Sql = Sql + "			from \"UnitSet\"";
            Sql = Sql + "			where \"Oid\" = cp.\"UnitSet\"	";
            Sql = Sql + "			) as UNITSETNAME ";
            Sql = Sql + "		,cp.\"UnitSet2\" AS UNITSET2 ";
            Sql = Sql + "		,( ";
            Sql = Sql + "			select \"Code\"";
            Sql = Sql + "			from \"UnitSet\"";
            Sql = Sql + "			where \"Oid\" = cp.\"UnitSet2\"	";
            Sql = Sql + "			) as UNITSETNAME2 ";
            // Base quantity for a variant row is its BaseUnitQuantity times the package's
            // PackageQuantity; e.g. BaseUnitQuantity 2 and PackageQuantity 5 with SarfOrani 0 give
            // 10.
            Sql = Sql + "		,cp.\"BaseUnitQuantity\" * COALESCE(cps.\"PackageQuantity\" , 1) * ( ";
            // COALESCE turns a null SarfOrani into 0, so null and 0 both leave the quantity
            // unscaled (factor 1); any other value multiplies it by SarfOrani / 100 + 1, the same
            // factor every branch applies.
            Sql = Sql + "			case COALESCE(p.\"SarfOrani\", 0) ";
            Sql = Sql + "                when 0";
            Sql = Sql + "                    then 1";
            Sql = Sql + "                when null";
            Sql = Sql + "                    then 1";
            Sql = Sql + "                else (p.\"SarfOrani\" / 100) + 1";
            Sql = Sql + "                end";
            Sql = Sql + "			) as ANABIRIMSARFIYAT ";
            // The same scaling applied to Quantity instead of BaseUnitQuantity; this SARFIYAT is
            // summed as QUANTITY, while only the base-unit figure enters TOTAL.
            Sql = Sql + "		,cp.\"Quantity\" * COALESCE(cps.\"PackageQuantity\" , 1) * ( ";
            Sql = Sql + "			case COALESCE(p.\"SarfOrani\", 0) ";
            Sql = Sql + "             when 0";
            Sql = Sql + "                    then 1";
            Sql = Sql + "                when null";
            Sql = Sql + "                    then 1";
            Sql = Sql + "                else (p.\"SarfOrani\" / 100) + 1";
            Sql = Sql + "                end";
            Sql = Sql + "			) AS SARFIYAT ";
            Sql = Sql + "    from \"CuttingProductVaryant\" as cp";
            Sql = Sql + "    LEFT JOIN \"CuttingPackage\" as cps on cps.\"Oid\" = cp.\"CuttingPackage\"";
            Sql = Sql + "    LEFT JOIN \"Product\" as p on p.\"Oid\" = cp.\"Product\"";
            // Because the variant tests below sit in the WHERE clause, a row whose Variant finds
            // no match fails both of them and is left out despite the LEFT JOIN.
            Sql = Sql + "    left join \"Variant\" as v on  v.\"Oid\"=cp.\"Variant\"";
            // The clause ends in "and", so exactly one of the two variant conditions below must
            // follow before the model filter is appended.
            Sql = Sql + "    where cp.\"GCRecord\" is null and ";

            // An empty VariantOid keeps rows of variants flagged Default = 1; any other value
            // keeps only rows of the variant with that Oid.
            if (VariantOid != "")
            {
                Sql = Sql + " v.\"Oid\" ='" + EscapeSql(VariantOid) + "' ";
            }
            else
            {
                Sql = Sql + " v.\"Default\" =1 ";
            }
            // Every branch filters on the same ModulOid, each time passed through EscapeSql before
            // being quoted.
            Sql = Sql + "         and cp.\"CuttingModel\" = '" + EscapeSql(ModulOid) + "'	";

            // Closes the union. In the first two branches the base quantity is Carpan * Quantity
            // of the cutting product tree times the tree detail's BaseUnitQuantity, e.g. 2 * 3 *
            // 0.5 = 3 before the factor; in the third it is PackageQuantity and the cutting piece
            // Quantity, each defaulting to 1, times the row's BaseUnitQuantity.
            Sql = Sql + " ) as MALZEMELER";
            Sql = Sql + " LEFT JOIN \"ProductGroup\" as pg on pg.\"Oid\" = MALZEMELER.\"ProductGroup\"";
            Sql = Sql + " LEFT JOIN \"ProductSubGroup\" as pgs on pgs.\"Oid\" = MALZEMELER.\"ProductSubGroup\"";
            // Drops union rows where the Product join found nothing, such as rows whose tree
            // detail or product is missing, so they are neither summed nor priced.
            Sql = Sql + " where MALZEMELER.\"Oid\" is not null ";
            // The middle grouping also includes subgroup flag columns and both unit sets, so one
            // product can come out in several rows here; HOMEQUANTITY is summed within each, and
            // PRICE depends only on the product Oid and the window.
            Sql = Sql + " group by MALZEMELER.\"Oid\",MALZEMELER.\"PrdoductType\"";
            Sql = Sql + " ,MALZEMELER.\"ProductGroup\"";
            Sql = Sql + " ,MALZEMELER.\"ProductSubGroup\"";
            Sql = Sql + " ,MALZEMELER.\"Name\"";
            Sql = Sql + " ,pg.\"Oid\"";
            Sql = Sql + " ,pgs.\"Oid\"";
            Sql = Sql + " ,pg.\"Name\"";
            Sql = Sql + " ,pgs.\"Name\"";
            Sql = Sql + ",pgs.\"WarehouseEntryWillBeConsumable\"";
            Sql = Sql + ",pgs.\"ProcessTobeReserved\"";
            Sql = Sql + ",pgs.\"ProcessNameTobeReserved\"";
            Sql = Sql + " ,pgs.\"ProcessConsumablesActive\" ";
            Sql = Sql + " ,MALZEMELER.\"UNITSET\"";
            Sql = Sql + " ,MALZEMELER.\"UNITSETNAME\"";
            Sql = Sql + " ,MALZEMELER.\"UNITSET2\"";
            Sql = Sql + " ,MALZEMELER.\"UNITSETNAME2\"";
            // Closes the middle select; its rows feed the outer sums as t.
            Sql = Sql + " ) as t";

            // Collapses to one row per product and type: TOTAL sums HOMEQUANTITY * PRICE over the
            // middle rows and HOMEQUANTITY sums the quantities, both 0 instead of null. Example:
            // rows with 3 and 2 base units at PRICE 15 give TOTAL 75 and HOMEQUANTITY 5.
            Sql = Sql + " GROUP BY t.\"POID\",T.\"PrdoductType\"";
            // TabloCek runs the finished query on Provider; the loop reads only POID,
            // PrdoductType, TOTAL and HOMEQUANTITY from the result.
            DataTable dt = mySqlFirebird.TabloCek(Sql, Provider);
            if (dt != null)
            {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        // PrdoductType is compared as text, so only a value whose string form is
                        // exactly "2" can take the cutting-model path; every other type, null
                        // included, adds its TOTAL directly.
                        if (dt.Rows[i]["PrdoductType"].ToString() == "2")
                        {
                              // A type "2" product with a positive TOTAL is priced from its own
                              // invoice lines like any other; only a TOTAL of 0 or less, as when
                              // no invoice line in the window gives a price, sends it to its
                              // cutting model instead.
                              if(Convert.ToDouble(dt.Rows[i]["TOTAL"]) > 0)
                        {

                            totalAVGPrice = totalAVGPrice + Convert.ToDouble(dt.Rows[i]["TOTAL"]);

                        } else { 
                        // Looks up the product's cutting model; the IsActive = 1 condition means
                        // an inactive product returns no row.
                        string modulesql = "select \"CuttingModel\" from \"Product\" where \"Oid\"='" + EscapeSql(dt.Rows[i]["POID"].ToString()) + "' and \"IsActive\"=1";
                        DataRow row_modul = mySqlFirebird.Satir(modulesql, Provider);
                        // Without a row the product adds nothing at all to the total.
                        if (row_modul != null)
                        {
                            if (row_modul["CuttingModel"] != null)
                            {
                                // The recursion passes the same end date and variant down, so a
                                // nested model is priced over the same one-year window. A product
                                // whose cutting model leads back to an ancestor model would
                                // recurse without end.
                                // The nested labour is added once on the next line; both count
                                // per base unit consumed.
                                totalAVGPrice = totalAVGPrice + Convert.ToDouble(dt.Rows[i]["HOMEQUANTITY"]) * GetCoastAvgPriceCuttingModulProductTree(Provider, row_modul["CuttingModel"].ToString(), d1, VariantOid);
                                // Example: HOMEQUANTITY 3, a nested price of 10 and a nested
                                // GetCoastAdamxCuttingModulProductTree value of 2 add 3 * 10 + 3 *
                                // 2 = 36 for this product.
                                totalAVGPrice = totalAVGPrice + Convert.ToDouble(dt.Rows[i]["HOMEQUANTITY"]) * GetCoastAdamxCuttingModulProductTree(Provider, row_modul["CuttingModel"].ToString()); //- ilave adam giderleri


                            }
                        }
                            }

                    }
                        else
                        {

                            // Products of other types add TOTAL even when it is 0, so a product
                            // with no priced invoice line in the window contributes nothing.
                            totalAVGPrice = totalAVGPrice + Convert.ToDouble(dt.Rows[i]["TOTAL"]);

                        }

                    }

            }

            //- ilave adam giderleri
            totalAVGPrice = totalAVGPrice + GetCoastAdamxCuttingModulProductTree(Provider, ModulOid);

            // The result is the sum over product rows plus the model's own
            // GetCoastAdamxCuttingModulProductTree value, added once however many rows there were.
            return totalAVGPrice;
        }
        /// <summary>
        /// Computes the same total as GetCoastAvgPriceCuttingModulProductTreeAmount with the same
        /// query shape and loop, except that each invoice line is priced after its Discount
        /// percentage and type "2" products without a positive TOTAL are priced through
        /// GetCoastAvgPriceDiscountCuttingModulProductTree. A change to the query shape must be
        /// made in both methods to keep their results comparable.
        /// </summary>
        public static double GetCoastAvgPriceDiscountCuttingModulProductTreeAmount(string Provider, string ModulOid, DateTime d1, string VariantOid = "")
        {
            // AddYears keeps the window one calendar year long and moves a leap day to the last
            // day of February in the earlier year.
            DateTime d2 = d1.AddYears(-1);
            sqlFirebird mySqlFirebird = new sqlFirebird();
            double totalAVGPrice = 0.0;
           // PRICE here averages (Quantity / BaseUnitQuantity) * (Price - Price * Discount / 100)
           // * Rate. Example: Quantity 12, BaseUnitQuantity 4, Price 100, Discount 20 and Rate 1
           // give 3 * 80 = 240. A null Discount makes the net price null, which the inner COALESCE
           // turns into 0, so that line enters the average at 0.
           string Sql = "select " +
 "   t.\"POID\"," +
 "  t.\"PrdoductType\", " +
 " COALESCE(sum(t.\"HOMEQUANTITY\"* t.\"PRICE\"),0) AS TOTAL, COALESCE(sum(t.\"HOMEQUANTITY\"),0) AS HOMEQUANTITY from ( select " +
 " MALZEMELER.\"Oid\" as POID,MALZEMELER.\"PrdoductType\"	 " +
 "      ,MALZEMELER.\"Name\" as PNAME " +
 " 	,MALZEMELER.\"ProductGroup\" AS GOID " +
 " 	,MALZEMELER.\"ProductSubGroup\" AS SGOID " +
 " 	,pg.\"Name\" AS GNAME " +
 " 	,pgs.\"Name\" AS SGNAME " +
 " 	,MALZEMELER.\"UNITSET\" " +
 " 	,MALZEMELER.\"UNITSETNAME\" " +
 " 	,MALZEMELER.\"UNITSET2\" " +
 " 	,MALZEMELER.\"UNITSETNAME2\" " +
 " 	,sum(MALZEMELER.\"ANABIRIMSARFIYAT\") as HOMEQUANTITY " +
 "     , sum(MALZEMELER.\"SARFIYAT\") as QUANTITY " +
 "     , COALESCE((" +
 "                 select first 1(" +
 "                         (COALESCE(AVG(((COALESCE(iif(bl.\"Quantity\" = 0, 1, bl.\"Quantity\"), 1) / COALESCE(iif(bl.\"BaseUnitQuantity\" = 0, 1, bl.\"BaseUnitQuantity\"), 1)) * COALESCE(iif(  (bl.\"Price\" - (bl.\"Price\" * bl.\"Discount\" / 100))  = 0, 0, (bl.\"Price\" - (bl.\"Price\" * bl.\"Discount\" / 100))), 0)) * bl.\"Rate\"), 0))" +
 "             )" +
 "                 from \"InvoiceLine\" as bl" +
 "                 where bl.\"GCRecord\" is null" +
 "                     and bl.\"FicheType\" = 16" +
 "                     and bl.\"Product\" = MALZEMELER.\"Oid\"" +
 "                     and bl.\"Date\" between cast('" + d2.ToString("yyyy-MM-dd") + "' as timestamp) and cast('" + d1.ToString("yyyy-MM-dd") + "' as timestamp)" +
 "	), 0) AS PRICE " +
 " from ( select p.\"Oid\",p.\"PrdoductType\" ,p.\"ProductGroup\" ,p.\"ProductSubGroup\" ,p.\"Name\" ,ptd.\"UnitSet\" AS UNITSET ,( select \"Code\" from \"UnitSet\" where \"Oid\" = ptd.\"UnitSet\" ) as UNITSETNAME ,ptd.\"UnitSet2\" AS UNITSET2 ,( select \"Code\" from \"UnitSet\" where \"Oid\" = ptd.\"UnitSet2\" ) as UNITSETNAME2 ,cpt.\"Carpan\" * cpt.\"Quantity\" * ptd.\"BaseUnitQuantity\" * ( case COALESCE(p.\"SarfOrani\", 0) when 0 then 1 when null then 1 else (p.\"SarfOrani\" / 100) + 1 end ) as ANABIRIMSARFIYAT ,cpt.\"Carpan\" * cpt.\"Quantity\" * ptd.\"Quantity\" * ( case COALESCE(p.\"SarfOrani\", 0) when 0 then 1 when null then 1 else (p.\"SarfOrani\" / 100) + 1 end ) as SARFIYAT from \"CuttingProductTree\" as cpt" +
 " RIGHT JOIN \"CuttingPackage\" as cp on cp.\"Oid\" = cpt.\"CuttingPackage\"" +
 " LEFT JOIN \"ProductTreeDetail\" as ptd on ptd.\"ProductTree\" = cpt.\"ProductTree\" and ptd.\"GCRecord\" is null" +
 " LEFT JOIN \"Product\" as p on p.\"Oid\" = ptd.\"Product\"" +
 " where cpt.\"GCRecord\" is null" +
 " and cp.\"CuttingModel\" = '" + EscapeSql(ModulOid) + "' " +
 " UNION ALL" +
 " select p.\"Oid\",p.\"PrdoductType\" ,p.\"ProductGroup\" ,p.\"ProductSubGroup\" ,p.\"Name\" ,ptd.\"UnitSet\" AS UNITSET ,( select \"Code\" from \"UnitSet\" where \"Oid\" = ptd.\"UnitSet\" ) as UNITSETNAME ,ptd.\"UnitSet2\" AS UNITSET2 ,( select \"Code\" from \"UnitSet\" where \"Oid\" = ptd.\"UnitSet2\" ) as UNITSETNAME2 ,cpt.\"Carpan\" * cpt.\"Quantity\" * ptd.\"BaseUnitQuantity\" * ( case COALESCE(p.\"SarfOrani\", 0) when 0 then 1 when null then 1 else (p.\"SarfOrani\" / 100) + 1 end ) as ANABIRIMSARFIYAT ,cpt.\"Carpan\" * cpt.\"Quantity\" * ptd.\"Quantity\" * ( case COALESCE(p.\"SarfOrani\", 0) when 0 then 1 when null then 1 else (p.\"SarfOrani\" / 100) + 1 end ) as SARFIYAT from \"CuttingProductTree\" as cpt" +
 " RIGHT JOIN \"CuttingPieces\" as cp on cp.\"Oid\" = cpt.\"CuttingPieces\"" +
 " LEFT JOIN \"ProductTreeDetail\" as ptd on ptd.\"ProductTree\" = cpt.\"ProductTree\" and ptd.\"GCRecord\" is null" +
 " LEFT JOIN \"Product\" as p on p.\"Oid\" = ptd.\"Product\"" +
 " where cpt.\"GCRecord\" is null" +
 " and cp.\"CuttingModel\" = '" + EscapeSql(ModulOid) + "' " +
 " UNION ALL" +
 " select p.\"Oid\",p.\"PrdoductType\" ,p.\"ProductGroup\" ,p.\"ProductSubGroup\" ,p.\"Name\" " +
 " ,cp.\"UnitSet\" AS UNITSET " +
 " ,( select \"Code\" from \"UnitSet\" where \"Oid\" = cp.\"UnitSet\" ) as UNITSETNAME " +
 " ,cp.\"UnitSet2\" AS UNITSET2 " +
 " ,( select \"Code\" from \"UnitSet\" where \"Oid\" = cp.\"UnitSet2\" ) as UNITSETNAME2 " +
 "  , COALESCE(cpt.\"PackageQuantity\" , 1) *  cp.\"BaseUnitQuantity\" * COALESCE(c.\"Quantity\" , 1) * ( case COALESCE(p.\"SarfOrani\", 0) when 0 then 1 when null then 1 else (p.\"SarfOrani\" / 100) + 1 end ) as ANABIRIMSARFIYAT " +
 " , COALESCE(cpt.\"PackageQuantity\" , 1) *  cp.\"Quantity\" * COALESCE(c.\"Quantity\" , 1) * ( case COALESCE(p.\"SarfOrani\", 0) when 0 then 1 when null then 1 else (p.\"SarfOrani\" / 100) + 1 end ) AS SARFIYAT from \"CuttingProduct\" as cp" +
 " LEFT JOIN \"Product\" as p on p.\"Oid\" = cp.\"Product\"" +
 " LEFT JOIN \"CuttingPieces\" as c on c.\"Oid\" = cp.\"CuttingPieces\"" +
 " LEFT JOIN \"CuttingPackage\" as cpt on cpt.\"Oid\" = cp.\"CuttingPackage\"" +
 " where cp.\"GCRecord\" is null" +
 " and cp.\"CuttingModel\" = '" + EscapeSql(ModulOid) + "' ";
            // Fourth union branch for variant rows, identical to the one in the method above; it
            // must keep the same column order as the three branches before it.
            Sql = Sql + " 	UNION ALL";
            Sql = Sql + " select p.\"Oid\"";
            Sql = Sql + " ,p.\"PrdoductType\"";
            Sql = Sql + "	,p.\"ProductGroup\" ";
            Sql = Sql + "		,p.\"ProductSubGroup\" ";
            Sql = Sql + "		,p.\"Name\" ";
            Sql = Sql + "		,cp.\"UnitSet\" AS UNITSET ";
            Sql = Sql + "		,( ";
            Sql = Sql + "			select \"Code\"";
            Sql = Sql + "			from \"UnitSet\"";
            Sql = Sql + "			where \"Oid\" = cp.\"UnitSet\"	";
            Sql = Sql + "			) as UNITSETNAME ";
            Sql = Sql + "		,cp.\"UnitSet2\" AS UNITSET2 ";
            Sql = Sql + "		,( ";
            Sql = Sql + "			select \"Code\"";
            Sql = Sql + "			from \"UnitSet\"";
            Sql = Sql + "			where \"Oid\" = cp.\"UnitSet2\"	";
            Sql = Sql + "			) as UNITSETNAME2 ";
            Sql = Sql + "		,cp.\"BaseUnitQuantity\" * COALESCE(cps.\"PackageQuantity\" , 1) * ( ";
            Sql = Sql + "			case COALESCE(p.\"SarfOrani\", 0) ";
            Sql = Sql + "                when 0";
            Sql = Sql + "                    then 1";
            Sql = Sql + "                when null";
            Sql = Sql + "                    then 1";
            Sql = Sql + "                else (p.\"SarfOrani\" / 100) + 1";
            Sql = Sql + "                end";
            Sql = Sql + "			) as ANABIRIMSARFIYAT ";
            Sql = Sql + "		,cp.\"Quantity\" * COALESCE(cps.\"PackageQuantity\" , 1) * ( ";
            Sql = Sql + "			case COALESCE(p.\"SarfOrani\", 0) ";
            Sql = Sql + "             when 0";
            Sql = Sql + "                    then 1";
            Sql = Sql + "                when null";
            Sql = Sql + "                    then 1";
            Sql = Sql + "                else (p.\"SarfOrani\" / 100) + 1";
            Sql = Sql + "                end";
            Sql = Sql + "			) AS SARFIYAT ";
            Sql = Sql + "    from \"CuttingProductVaryant\" as cp";
            Sql = Sql + "    LEFT JOIN \"CuttingPackage\" as cps on cps.\"Oid\" = cp.\"CuttingPackage\"";
            Sql = Sql + "    LEFT JOIN \"Product\" as p on p.\"Oid\" = cp.\"Product\"";
            Sql = Sql + "    left join \"Variant\" as v on  v.\"Oid\"=cp.\"Variant\"";
            // As above, the trailing "and" requires one of the two variant conditions next.
            Sql = Sql + "    where cp.\"GCRecord\" is null and ";

            // An empty VariantOid selects default variants, otherwise the given variant; the same
            // value is passed on to the nested discounted call.
            if (VariantOid != "")
            {
                Sql = Sql + " v.\"Oid\" ='" + EscapeSql(VariantOid) + "' ";
            }
            else
            {
                Sql = Sql + " v.\"Default\" =1 ";
            }
            Sql = Sql + "         and cp.\"CuttingModel\" = '" + EscapeSql(ModulOid) + "'	";

            Sql = Sql + " ) as MALZEMELER";
            Sql = Sql + " LEFT JOIN \"ProductGroup\" as pg on pg.\"Oid\" = MALZEMELER.\"ProductGroup\"";
            Sql = Sql + " LEFT JOIN \"ProductSubGroup\" as pgs on pgs.\"Oid\" = MALZEMELER.\"ProductSubGroup\"";
            // Rows without a product are excluded here as in the other method.
            Sql = Sql + " where MALZEMELER.\"Oid\" is not null ";
            Sql = Sql + " group by MALZEMELER.\"Oid\",MALZEMELER.\"PrdoductType\"";
            Sql = Sql + " ,MALZEMELER.\"ProductGroup\"";
            Sql = Sql + " ,MALZEMELER.\"ProductSubGroup\"";
            Sql = Sql + " ,MALZEMELER.\"Name\"";
            Sql = Sql + " ,pg.\"Oid\"";
            Sql = Sql + " ,pgs.\"Oid\"";
            Sql = Sql + " ,pg.\"Name\"";
            Sql = Sql + " ,pgs.\"Name\"";
            Sql = Sql + ",pgs.\"WarehouseEntryWillBeConsumable\"";
            Sql = Sql + ",pgs.\"ProcessTobeReserved\"";
            Sql = Sql + ",pgs.\"ProcessNameTobeReserved\"";
            Sql = Sql + " ,pgs.\"ProcessConsumablesActive\" ";
            Sql = Sql + " ,MALZEMELER.\"UNITSET\"";
            Sql = Sql + " ,MALZEMELER.\"UNITSETNAME\"";
            Sql = Sql + " ,MALZEMELER.\"UNITSET2\"";
            Sql = Sql + " ,MALZEMELER.\"UNITSETNAME2\"";

            Sql = Sql + " ) as t";

            // One row per product and type, with TOTAL now built from discounted prices.
            Sql = Sql + " GROUP BY t.\"POID\",t.\"PrdoductType\"";
            DataTable dt = mySqlFirebird.TabloCek(Sql, Provider);
            if (dt != null)
            {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        if (dt.Rows[i]["PrdoductType"].ToString() == "2")
                        {
                            // A positive discounted TOTAL is used as is; 0 or less sends the
                            // product to its cutting model, so a product whose lines are fully
                            // discounted also takes that path.
                            if(Convert.ToDouble(dt.Rows[i]["TOTAL"]) > 0)
                        {

                            totalAVGPrice = totalAVGPrice + Convert.ToDouble(dt.Rows[i]["TOTAL"]);

                        } else
{
                        // Same active-product lookup as above; the POID value is passed through
                        // EscapeSql before quoting.
                        string modulesql = "select \"CuttingModel\" from \"Product\" where \"Oid\"='" + EscapeSql(dt.Rows[i]["POID"].ToString()) + "' and \"IsActive\"=1";
                        DataRow row_modul = mySqlFirebird.Satir(modulesql, Provider);
                        // No row means no contribution from this product.
                        if (row_modul != null)
                        {
                            if (row_modul["CuttingModel"] != null)
                            {
                                // Recursion stays on the discounted method so nested
                                // sub-assemblies are priced net of discount as well. The
                                // nested labour is added once on the next line.
                                totalAVGPrice = totalAVGPrice + Convert.ToDouble(dt.Rows[i]["HOMEQUANTITY"]) * GetCoastAvgPriceDiscountCuttingModulProductTree(Provider, row_modul["CuttingModel"].ToString(), d1, VariantOid);
                                // The nested GetCoastAdamxCuttingModulProductTree call has the
                                // same arguments as in the undiscounted method; only the nested
                                // price differs.
                                totalAVGPrice = totalAVGPrice + Convert.ToDouble(dt.Rows[i]["HOMEQUANTITY"]) * GetCoastAdamxCuttingModulProductTree(Provider, row_modul["CuttingModel"].ToString()); //- ilave adam giderleri


                            }
                        }
                            }

                    }
                        else
                        {

                            // Other product types add their discounted TOTAL, 0 when nothing in
                            // the window was priced.
                            totalAVGPrice = totalAVGPrice + Convert.ToDouble(dt.Rows[i]["TOTAL"]);

                        }
                    }

            }

            //- ilave adam giderleri
            totalAVGPrice = totalAVGPrice + GetCoastAdamxCuttingModulProductTree(Provider, ModulOid);

            // Returns the discounted row sum plus the model's own
            // GetCoastAdamxCuttingModulProductTree value, added once.
            return totalAVGPrice;
        }
   
}
}
