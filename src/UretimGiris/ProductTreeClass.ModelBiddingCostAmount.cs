/*
 * Computes a purchase cost for a cutting model from approved bids. One Firebird query collects
 * every material the model consumes and prices each one by its newest qualifying bidding line. It
 * converts that price with the currency rate of a given day and sums the result per product. The
 * two methods differ only in the unit price, which the second one lowers by the bidding line's
 * discount plus the bidding customer's discount. The C# loop then adds each product's total,
 * except that a type-2 product with no positive total is costed through the cutting model on its
 * own Product row, scaled by the quantity consumed. Both methods end by adding
 * GetCoastAdamxCuttingModulProductTree for the model itself.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;

namespace Mobile_Socket.UretimGiris
{
    public static partial class ProductTreeClass
    {
        /// <summary>
        /// Returns the bid-priced cost of the model ModulOid on day d1, using the database named by
        /// Provider. VariantOid picks which variant rows count, and the empty default picks
        /// variants flagged Default = 1. When TabloCek returns null, the result is only the model's
        /// Adamx cost.
        /// </summary>
        public static double GetCoastBiddingCuttingModulProductTreeAmount( string Provider, string ModulOid,DateTime d1, string VariantOid = "")
        {
            // A single sqlFirebird instance serves both the main query and any sub-model lookups
            // made in the loop below.
            sqlFirebird sqlFirebirdDb = new sqlFirebird();
            // Running sum: each result row and the final Adamx cost add into it, and nothing is
            // subtracted.
            double TotalAmount = 0;
            // A product's PRICE comes from its newest bidding line, by Bidding Date, whose bidding
            // has status 2 and type 0. It is (Quantity / BaseUnitQuantity) × Price, with a zero
            // quantity or base taken as 1, so quantity 10, base 5 and price 3 give 6. With no such
            // line PRICE is 0. CURRENCY is read by a separate subquery with the same filter and
            // ordering. The first union branch takes product-tree detail lines under the model's
            // cutting packages: Carpan × Quantity × detail BaseUnitQuantity (HOMEQUANTITY side) or
            // detail Quantity (QUANTITY side), times a waste factor.
            var queryText = "select T.\"POID\",T.\"PrdoductType\", COALESCE(sum(t.\"HOMEQUANTITY\"* t.\"PRICE\"*cl.\"Rate\"),0) AS TOTAL, COALESCE(sum(t.\"HOMEQUANTITY\"),0) AS HOMEQUANTITY" +
                  "   from (" +
                  "select MALZEMELER.\"Oid\" as POID " +
                  ",MALZEMELER.\"PrdoductType\", '' PRODUCTPRICE,0.0 AS PRODUCTTOTAL,'' as AVERAGEPRICE , 0.0 as AVERAGETOTAL,'' as THEBIDDINGPRICE " +
                  " , '' as THEENDPURCHASEPRICE, 0.0 as LASTPURCHASETOTAL, 0.0 as BIDDINGTOTAL, " +
                  " MALZEMELER.\"Name\" as PNAME " +
                  ",MALZEMELER.\"ProductGroup\" AS GOID " +
                  ",MALZEMELER.\"ProductSubGroup\" AS SGOID " +
                  ",pg.\"Name\" AS GNAME " +
                  ",pgs.\"Name\" AS SGNAME" +
                  ",pgs.\"WarehouseEntryWillBeConsumable\",pgs.\"ProcessTobeReserved\",pgs.\"ProcessNameTobeReserved\" ,pgs.\"ProcessConsumablesActive\" " +
                  "  ,MALZEMELER.\"UNITSET\" " +
                  ",MALZEMELER.\"UNITSETNAME\" " +
                  ",MALZEMELER.\"UNITSET2\" " +
                  ",MALZEMELER.\"UNITSETNAME2\" " +
                  ",sum(MALZEMELER.\"ANABIRIMSARFIYAT\") as HOMEQUANTITY ,sum(MALZEMELER.\"SARFIYAT\") as QUANTITY, COALESCE((select first 1((COALESCE(iif(bl.\"Quantity\" = 0, 1, bl.\"Quantity\"), 1) / COALESCE(iif(bl.\"BaseUnitQuantity\" = 0, 1, bl.\"BaseUnitQuantity\"), 1)) * COALESCE(iif(bl.\"Price\" = 0, 0, bl.\"Price\"), 0))" +
                  "	from \"BiddingLine\" as bl" +
                  " LEFT JOIN \"Bidding\" as b on bl.\"Bidding\" = b.\"Oid\"" +
                  " where bl.\"GCRecord\" is null " +
                  "    and b.\"BiddingStatus\" = 2 " +
                  "	and b.\"BiddingType\" = 0" +
                  " and bl.\"Product\" =MALZEMELER.\"Oid\" order by b.\"Date\" desc), 0) AS PRICE " +
                  "    , (select first 1 bl.\"Currency\" " +
                  "	from \"BiddingLine\" as bl" +
                  " LEFT JOIN \"Bidding\" as b on bl.\"Bidding\" = b.\"Oid\"" +
                  " where bl.\"GCRecord\" is null " +
                  "    and b.\"BiddingStatus\" = 2 " +
                  "	and b.\"BiddingType\" = 0" +
                  " and bl.\"Product\" =MALZEMELER.\"Oid\" order by b.\"Date\" desc) AS CURRENCY" +
                  " from (" +
                  " select " +
                  " p.\"Oid\" " +
                  ", p.\"PrdoductType\"" +
                  ",p.\"ProductGroup\" " +
                  ",p.\"ProductSubGroup\" " +
                  ",p.\"Name\" " +
                  ",ptd.\"UnitSet\" AS UNITSET " +
                  ",( " +
                  "select \"Code\"" +
                  " from \"UnitSet\"" +
                  " where \"Oid\" = ptd.\"UnitSet\" " +
                  ") as UNITSETNAME " +
                  ",ptd.\"UnitSet2\" AS UNITSET2 " +
                  ",( " +
                  "select \"Code\"" +
                  "  from \"UnitSet\"" +
                  " where \"Oid\" = ptd.\"UnitSet2\" " +
                  ") as UNITSETNAME2 " +
                  ",cpt.\"Carpan\" * cpt.\"Quantity\" * ptd.\"BaseUnitQuantity\" * ( " +
                  "	case COALESCE(p.\"SarfOrani\", 0)" +
                  "          when 0" +
                  "              then 1" +
                  "          when null" +
                  "              then 1" +
                  "          else (p.\"SarfOrani\" / 100) + 1" +
                  "          end " +
                  ") as ANABIRIMSARFIYAT " +
                  ",cpt.\"Carpan\" * cpt.\"Quantity\" * ptd.\"Quantity\" * ( " +
                  "	case COALESCE(p.\"SarfOrani\", 0) " +
                  "          when 0" +
                  "              then 1" +
                  "          when null" +
                  "              then 1" +
                  "          else (p.\"SarfOrani\" / 100) + 1" +
                  "          end " +
                  ") as SARFIYAT " +
                  "from \"CuttingProductTree\" as cpt " +
                  "RIGHT JOIN \"CuttingPackage\" as cp on cp.\"Oid\" = cpt.\"CuttingPackage\" " +
                  "LEFT JOIN \"ProductTreeDetail\" as ptd on ptd.\"ProductTree\" = cpt.\"ProductTree\" and ptd.\"GCRecord\" is null " +
                  "LEFT JOIN \"Product\" as p on p.\"Oid\" = ptd.\"Product\" " +
                  "where cpt.\"GCRecord\" is null " +
                  "and cp.\"CuttingModel\" = '" + EscapeSql(ModulOid) + "' ";

            // The second branch repeats that computation for trees hung under the model's cutting
            // pieces instead of packages. In every branch the waste factor is 1 when SarfOrani is
            // 0 or null, since COALESCE turns null into 0, and SarfOrani/100 + 1 otherwise. The
            // third branch reads cutting products directly: package PackageQuantity ×
            // BaseUnitQuantity × piece Quantity × factor, where a missing package or piece counts
            // as 1. For example, package quantity 4, base 2 and no piece give 8 before waste.
            queryText += " UNION ALL" +
                " select p.\"Oid\",p.\"PrdoductType\" " +
                ",p.\"ProductGroup\" " +
                ",p.\"ProductSubGroup\" " +
                ",p.\"Name\" " +
                ",ptd.\"UnitSet\" AS UNITSET " +
                ",( " +
                "          select \"Code\"" +
                "          from \"UnitSet\"" +
                "          where \"Oid\" = ptd.\"UnitSet\" " +
                "			) as UNITSETNAME " +
                ",ptd.\"UnitSet2\" AS UNITSET2 " +
                ",( " +
                "          select \"Code\"" +
                "          from \"UnitSet\"" +
                "          where \"Oid\" = ptd.\"UnitSet2\" " +
                "			) as UNITSETNAME2 " +
                ",cpt.\"Carpan\" * cpt.\"Quantity\" * ptd.\"BaseUnitQuantity\" * ( " +
                "			case COALESCE(p.\"SarfOrani\", 0)" +
                "                when 0" +
                "                    then 1" +
                "                when null" +
                "                    then 1" +
                "                else (p.\"SarfOrani\" / 100) + 1" +
                "                end " +
                "		) as ANABIRIMSARFIYAT " +
                ",cpt.\"Carpan\" * cpt.\"Quantity\" * ptd.\"Quantity\" * ( " +
                "			case COALESCE(p.\"SarfOrani\", 0) " +
                "                when 0" +
                "                    then 1" +
                "                when null" +
                "                    then 1" +
                "                else (p.\"SarfOrani\" / 100) + 1" +
                "                end " +
                "		) as SARFIYAT " +
                "    from \"CuttingProductTree\" as cpt" +
                "    RIGHT JOIN \"CuttingPieces\" as cp on cp.\"Oid\" = cpt.\"CuttingPieces\" " +
                "    LEFT JOIN \"ProductTreeDetail\" as ptd on ptd.\"ProductTree\" = cpt.\"ProductTree\" " +
                "		and ptd.\"GCRecord\" is null" +
                "    LEFT JOIN \"Product\" as p on p.\"Oid\" = ptd.\"Product\" " +
                "    where cpt.\"GCRecord\" is null  " +
                "        and cp.\"CuttingModel\" = '" + EscapeSql(ModulOid) + "' " +
                " UNION ALL" +
                " select p.\"Oid\",p.\"PrdoductType\" " +
                ",p.\"ProductGroup\" " +
                ",p.\"ProductSubGroup\" " +
                ",p.\"Name\" " +
                " ,cp.\"UnitSet\" AS UNITSET " +
                " ,(" +
                " select \"Code\" " +
                "   from \"UnitSet\" " +
                "   where \"Oid\" = cp.\"UnitSet\" " +
                " ) as UNITSETNAME " +
                " ,cp.\"UnitSet2\" AS UNITSET2 " +
                " ,(" +
                " select \"Code\" " +
                " from \"UnitSet\" " +
                "   where \"Oid\" = cp.\"UnitSet2\" " +
                " ) as UNITSETNAME2 " +
                " , COALESCE(cpt.\"PackageQuantity\" , 1) *  cp.\"BaseUnitQuantity\" " +
                "* COALESCE(c.\"Quantity\" , 1) * (" +
                " case COALESCE(p.\"SarfOrani\", 0) " +
                " when 0 " +
                " then 1 " +
                " when null " +
                "    then 1 " +
                " else (p.\"SarfOrani\" / 100) + 1 " +
                " end " +
                ") as ANABIRIMSARFIYAT " +
                " , COALESCE(cpt.\"PackageQuantity\" , 1) *  cp.\"Quantity\" " +
                " * COALESCE(c.\"Quantity\" , 1) * ( " +
                " case COALESCE(p.\"SarfOrani\", 0) " +
                "    when 0 " +
                "    then 1 " +
                " when null " +
                "    then 1 " +
                " else (p.\"SarfOrani\" / 100) + 1 " +
                " end " +
                ") AS SARFIYAT " +
                " from \"CuttingProduct\" as cp " +
                " LEFT JOIN \"Product\" as p on p.\"Oid\" = cp.\"Product\" " +
                " LEFT JOIN \"CuttingPieces\" as c on c.\"Oid\" = cp.\"CuttingPieces\" " +
                " LEFT JOIN \"CuttingPackage\" as cpt on cpt.\"Oid\" = cp.\"CuttingPackage\" " +
                "    where cp.\"GCRecord\" is null   " +
                "	    and cp.\"CuttingModel\" = '" + EscapeSql(ModulOid) + "' ";
            // The variant branch multiplies by the package's PackageQuantity. When a row has no
            // package, it counts once, as in the direct-product branch.
            queryText += " 	UNION ALL" +
                "	select p.\"Oid\" " +
                "	,p.\"PrdoductType\"" +
                "	,p.\"ProductGroup\" " +
                "		,p.\"ProductSubGroup\" " +
                "		,p.\"Name\" " +
                "		,cp.\"UnitSet\" AS UNITSET " +
                "		,( " +
                "            select \"Code\" " +
                "            from \"UnitSet\" " +
                "            where \"Oid\" = cp.\"UnitSet\" " +
                "			) as UNITSETNAME " +
                "		,cp.\"UnitSet2\" AS UNITSET2 " +
                "		,( " +
                "            select \"Code\"" +
                "            from \"UnitSet\"" +
                "            where \"Oid\" = cp.\"UnitSet2\" " +
                "			) as UNITSETNAME2 " +
                "		,cp.\"BaseUnitQuantity\" * COALESCE(cps.\"PackageQuantity\" , 1) * ( " +
                "			case COALESCE(p.\"SarfOrani\", 0)" +
                "                when 0" +
                "                    then 1" +
                "                when null" +
                "                    then 1" +
                "                else (p.\"SarfOrani\" / 100) + 1" +
                "                end " +
                "		) as ANABIRIMSARFIYAT " +
                "		,cp.\"Quantity\" * COALESCE(cps.\"PackageQuantity\" , 1) * ( " +
                "			case COALESCE(p.\"SarfOrani\", 0) " +
                "                 when 0" +
                "                    then 1" +
                "                when null" +
                "                    then 1" +
                "                else (p.\"SarfOrani\" / 100) + 1" +
                "                end " +
                "		) AS SARFIYAT" +
                "    from \"CuttingProductVaryant\" as cp" +
                "    LEFT JOIN \"CuttingPackage\" as cps on cps.\"Oid\" = cp.\"CuttingPackage\"" +
                "    LEFT JOIN \"Product\" as p on p.\"Oid\" = cp.\"Product\"" +
                "    left join \"Variant\" as v on  v.\"Oid\"=cp.\"Variant\"" +
                "    where cp.\"GCRecord\" is null and";

            // Only the variant branch is filtered by variant, and the other three branches always
            // count. A variant row whose Variant does not resolve through the left join is dropped
            // either way, because comparing a null v column never matches.
            if (VariantOid != "")
            {
                // The caller's variant is quoted into the text after EscapeSql, the same treatment
                // every caller-supplied value in this query gets.
                queryText += " v.\"Oid\" ='" + EscapeSql(VariantOid) + "' ";
            }
            else
            {
                // With no variant given, every variant of the model flagged Default = 1 counts. If
                // several carry the flag, their lines are all summed.
                queryText += " v.\"Default\" =1 ";
            }

            // This model filter must come after the variant condition, because the branch text
            // ends on a dangling "and" that one of the two conditions above completes.
            queryText += "         and cp.\"CuttingModel\" = '" + EscapeSql(ModulOid) + "'	";
            // Closes MALZEMELER and drops rows whose product Oid is null, such as detail lines
            // without a product or packages without a tree. The middle level sums ANABIRIMSARFIYAT
            // into HOMEQUANTITY and SARFIYAT into QUANTITY per product, group, subgroup and
            // unit-set combination. The outer level joins the CurrencyLine with CurrencyStatu 0
            // dated exactly d1, cast from yyyy-MM-dd to a midnight timestamp. It regroups per POID
            // and type, so a product listed under several unit sets yields one row. HOMEQUANTITY
            // 8, PRICE 6 and Rate 2 give TOTAL 96. Without a matching rate the product is null and
            // TOTAL falls to 0.
            queryText += "  ) as MALZEMELER " +
                " LEFT JOIN \"ProductGroup\" as pg on pg.\"Oid\" = MALZEMELER.\"ProductGroup\" " +
                " LEFT JOIN \"ProductSubGroup\" as pgs on pgs.\"Oid\" = MALZEMELER.\"ProductSubGroup\" " +
                " where MALZEMELER.\"Oid\" is not null " +
                " group by " +
                " MALZEMELER.\"Oid\",MALZEMELER.\"PrdoductType\" ,MALZEMELER.\"ProductGroup\" " +
                " ,MALZEMELER.\"ProductSubGroup\" " +
                " ,MALZEMELER.\"Name\" " +
                " ,pg.\"Oid\" ,pgs.\"Oid\" ,pg.\"Name\" " +
                " ,pgs.\"Name\"" +
                ",pgs.\"WarehouseEntryWillBeConsumable\",pgs.\"ProcessTobeReserved\",pgs.\"ProcessNameTobeReserved\" ,pgs.\"ProcessConsumablesActive\" " +
                " ,MALZEMELER.\"UNITSET\" " +
                " ,MALZEMELER.\"UNITSETNAME\" " +
                " ,MALZEMELER.\"UNITSET2\" " +
                " ,MALZEMELER.\"UNITSETNAME2\"  " +
                " ) as t" +
                "  left join \"Currency\" as cur on cur.\"Oid\"=t.\"CURRENCY\"" +
                "  left join \"CurrencyLine\" as cl on cl.\"Currency\"=cur.\"Oid\" and cl.\"CurrencyStatu\"=0 and cl.\"Date\"= cast('"+d1.ToString("yyyy-MM-dd")+"' as timestamp) " +
                "GROUP BY T.\"POID\",T.\"PrdoductType\"" +
                " ";

            // TabloCek runs the text against the database named by Provider. A null result skips
            // the whole loop.
            DataTable tbl = sqlFirebirdDb.TabloCek(queryText, Provider);
            if (tbl != null)
            {
                // Each row is one product and type after the outer grouping, carrying its
                // converted TOTAL and summed HOMEQUANTITY.
                for (var i = 0; i < tbl.Rows.Count; i++)
                {
                    // Type "2" is compared as text. Only these products can fall back to their own
                    // cutting model, and every other type simply adds its TOTAL.
                    if (tbl.Rows[i]["PrdoductType"].ToString() == "2")
                    {
                        // TOTAL is not above zero when there is no qualifying bid, no rate for d1,
                        // or no consumption. Only then is the product's sub-model consulted.
                        if(Convert.ToDouble(tbl.Rows[i]["TOTAL"])>0)
                        {
                            // A positive bid-based total wins, and the sub-model is then not
                            // costed for this product.
                            TotalAmount += Convert.ToDouble(tbl.Rows[i]["TOTAL"]);
                        }
                        else
                        {
                            // Looks up the product's own cutting model, only when the product is
                            // active (IsActive = 1). POID is escaped like every other value placed
                            // in the text.
                            var subModelQuery = "select \"CuttingModel\" from \"Product\" where \"Oid\"='"+ EscapeSql(tbl.Rows[i]["POID"].ToString()) + "' and \"IsActive\"=1";
                            // Satir returns a single row. When it is null, for example for an
                            // inactive product, this product adds nothing at all.
                            var subModelRow = sqlFirebirdDb.Satir(subModelQuery, Provider);
                            // Without a row, neither the zero TOTAL nor any sub-model cost is
                            // added, so the product contributes nothing.
                            if (subModelRow != null)
                            {
                                // Costs that are added here come from
                                // GetCoastBiddingCuttingModulProductTree, a different method from
                                // this one, plus the sub-model's Adamx cost. With HOMEQUANTITY 3,
                                // a sub-model cost of 10 and Adamx 2, this adds 3 × 10 + 3 × 2 =
                                // 36.
                                if (subModelRow["CuttingModel"] != null)
                                {
                                    // The sub-model's material is costed with the same date and
                                    // variant, and its Adamx cost is added once; both count per
                                    // base unit consumed.
                                    TotalAmount += Convert.ToDouble(tbl.Rows[i]["HOMEQUANTITY"]) * GetCoastBiddingCuttingModulProductTree(Provider,subModelRow["CuttingModel"].ToString(), d1, VariantOid);
                                    TotalAmount += Convert.ToDouble(tbl.Rows[i]["HOMEQUANTITY"]) * GetCoastAdamxCuttingModulProductTree(Provider, subModelRow["CuttingModel"].ToString());
                                }
                            }
                        }
                       
                    }
                    else
                    {
                        // Any other product type adds its TOTAL as is, including 0 when no bid or
                        // rate matched.
                        TotalAmount += Convert.ToDouble(tbl.Rows[i]["TOTAL"]);
                    }
                }
            }
            // The model's own Adamx cost is added once and not scaled by any quantity. It is added
            // even when the query returned no table.
            TotalAmount += GetCoastAdamxCuttingModulProductTree(Provider, ModulOid);
            // Returned as a plain double with no rounding. It includes bid costs, sub-model costs
            // and the Adamx cost.
            return TotalAmount;
        }

        /// <summary>
        /// Same result shape as the undiscounted method, with d1 and VariantOid meaning the same.
        /// Only the per-unit bid price differs, and so does the recursion target for type-2
        /// products.
        /// </summary>
        public static double GetCoastBiddingDiscountCuttingModulProductTreeAmount(string Provider, string ModulOid, DateTime d1, string VariantOid = "")
        {
            // A fresh connection helper is used per call, shared by the main query and sub-model
            // lookups.
            sqlFirebird sqlFirebirdDb = new sqlFirebird();
            double TotalAmount = 0;
            // The discounted PRICE is (Quantity / BaseUnitQuantity) × (Price − Price × (line
            // DisCount + customer Discount) / 100), where the customer comes from the bidding and
            // a missing customer discount counts as 0. For example, price 100 with line discount
            // 10 and customer discount 5 gives 85, and with quantity 10 and base 5 it gives 170.
            // The customer join appears only in the price subquery, and the currency subquery
            // picks the newest line without it. The package branch that follows matches the
            // undiscounted method.
            var queryText = "select T.\"POID\",T.\"PrdoductType\", COALESCE(sum(t.\"HOMEQUANTITY\"* t.\"PRICE\"*cl.\"Rate\"),0) AS TOTAL, COALESCE(sum(t.\"HOMEQUANTITY\"),0) AS HOMEQUANTITY" +
                  "   from (" +
                  "select MALZEMELER.\"Oid\" as POID " +
                  ",MALZEMELER.\"PrdoductType\", '' PRODUCTPRICE,0.0 AS PRODUCTTOTAL,'' as AVERAGEPRICE , 0.0 as AVERAGETOTAL,'' as THEBIDDINGPRICE " +
                  " , '' as THEENDPURCHASEPRICE, 0.0 as LASTPURCHASETOTAL, 0.0 as BIDDINGTOTAL, " +
                  " MALZEMELER.\"Name\" as PNAME " +
                  ",MALZEMELER.\"ProductGroup\" AS GOID " +
                  ",MALZEMELER.\"ProductSubGroup\" AS SGOID " +
                  ",pg.\"Name\" AS GNAME " +
                  ",pgs.\"Name\" AS SGNAME" +
                  ",pgs.\"WarehouseEntryWillBeConsumable\",pgs.\"ProcessTobeReserved\",pgs.\"ProcessNameTobeReserved\" ,pgs.\"ProcessConsumablesActive\" " +
                  "  ,MALZEMELER.\"UNITSET\" " +
                  ",MALZEMELER.\"UNITSETNAME\" " +
                  ",MALZEMELER.\"UNITSET2\" " +
                  ",MALZEMELER.\"UNITSETNAME2\" " +
                  ",sum(MALZEMELER.\"ANABIRIMSARFIYAT\") as HOMEQUANTITY ,sum(MALZEMELER.\"SARFIYAT\") as QUANTITY, COALESCE((select first 1((COALESCE(iif(bl.\"Quantity\" = 0, 1, bl.\"Quantity\"), 1) / COALESCE(iif(bl.\"BaseUnitQuantity\" = 0, 1, bl.\"BaseUnitQuantity\"), 1)) * COALESCE(iif((bl.\"Price\" - (bl.\"Price\" * (bl.\"DisCount\"+COALESCE(c.\"Discount\",0) ) / 100))  = 0, 0, (bl.\"Price\" - (bl.\"Price\" * (bl.\"DisCount\"+COALESCE(c.\"Discount\",0) ) / 100))), 0))" +
                  "	from \"BiddingLine\" as bl" +
                  " LEFT JOIN \"Bidding\" as b on bl.\"Bidding\" = b.\"Oid\"" +
                  " left join \"Customer\" as c on c.\"Oid\"=b.\"Customer\""+
                  " where bl.\"GCRecord\" is null " +
                  "    and b.\"BiddingStatus\" = 2 " +
                  "	and b.\"BiddingType\" = 0" +
                  " and bl.\"Product\" =MALZEMELER.\"Oid\" order by b.\"Date\" desc), 0) AS PRICE " +
                  "    , (select first 1 bl.\"Currency\" " +
                  "	from \"BiddingLine\" as bl" +
                  " LEFT JOIN \"Bidding\" as b on bl.\"Bidding\" = b.\"Oid\"" +
                  " where bl.\"GCRecord\" is null " +
                  "    and b.\"BiddingStatus\" = 2 " +
                  "	and b.\"BiddingType\" = 0" +
                  " and bl.\"Product\" =MALZEMELER.\"Oid\" order by b.\"Date\" desc) AS CURRENCY" +
                  " from (" +
                  " select " +
                  " p.\"Oid\" " +
                  ", p.\"PrdoductType\"" +
                  ",p.\"ProductGroup\" " +
                  ",p.\"ProductSubGroup\" " +
                  ",p.\"Name\" " +
                  ",ptd.\"UnitSet\" AS UNITSET " +
                  ",( " +
                  "select \"Code\"" +
                  " from \"UnitSet\"" +
                  " where \"Oid\" = ptd.\"UnitSet\" " +
                  ") as UNITSETNAME " +
                  ",ptd.\"UnitSet2\" AS UNITSET2 " +
                  ",( " +
                  "select \"Code\"" +
                  "  from \"UnitSet\"" +
                  " where \"Oid\" = ptd.\"UnitSet2\" " +
                  ") as UNITSETNAME2 " +
                  ",cpt.\"Carpan\" * cpt.\"Quantity\" * ptd.\"BaseUnitQuantity\" * ( " +
                  "	case COALESCE(p.\"SarfOrani\", 0)" +
                  "          when 0" +
                  "              then 1" +
                  "          when null" +
                  "              then 1" +
                  "          else (p.\"SarfOrani\" / 100) + 1" +
                  "          end " +
                  ") as ANABIRIMSARFIYAT " +
                  ",cpt.\"Carpan\" * cpt.\"Quantity\" * ptd.\"Quantity\" * ( " +
                  "	case COALESCE(p.\"SarfOrani\", 0) " +
                  "          when 0" +
                  "              then 1" +
                  "          when null" +
                  "              then 1" +
                  "          else (p.\"SarfOrani\" / 100) + 1" +
                  "          end " +
                  ") as SARFIYAT " +
                  "from \"CuttingProductTree\" as cpt " +
                  "RIGHT JOIN \"CuttingPackage\" as cp on cp.\"Oid\" = cpt.\"CuttingPackage\" " +
                  "LEFT JOIN \"ProductTreeDetail\" as ptd on ptd.\"ProductTree\" = cpt.\"ProductTree\" and ptd.\"GCRecord\" is null " +
                  "LEFT JOIN \"Product\" as p on p.\"Oid\" = ptd.\"Product\" " +
                  "where cpt.\"GCRecord\" is null " +
                  "and cp.\"CuttingModel\" = '" + EscapeSql(ModulOid) + "' ";

            // The cutting-piece tree branch and the direct cutting-product branch are identical to
            // those in the undiscounted method, including the waste factor and the default of 1
            // for a missing package or piece.
            queryText += " UNION ALL" +
                " select p.\"Oid\",p.\"PrdoductType\" " +
                ",p.\"ProductGroup\" " +
                ",p.\"ProductSubGroup\" " +
                ",p.\"Name\" " +
                ",ptd.\"UnitSet\" AS UNITSET " +
                ",( " +
                "          select \"Code\"" +
                "          from \"UnitSet\"" +
                "          where \"Oid\" = ptd.\"UnitSet\" " +
                "			) as UNITSETNAME " +
                ",ptd.\"UnitSet2\" AS UNITSET2 " +
                ",( " +
                "          select \"Code\"" +
                "          from \"UnitSet\"" +
                "          where \"Oid\" = ptd.\"UnitSet2\" " +
                "			) as UNITSETNAME2 " +
                ",cpt.\"Carpan\" * cpt.\"Quantity\" * ptd.\"BaseUnitQuantity\" * ( " +
                "			case COALESCE(p.\"SarfOrani\", 0)" +
                "                when 0" +
                "                    then 1" +
                "                when null" +
                "                    then 1" +
                "                else (p.\"SarfOrani\" / 100) + 1" +
                "                end " +
                "		) as ANABIRIMSARFIYAT " +
                ",cpt.\"Carpan\" * cpt.\"Quantity\" * ptd.\"Quantity\" * ( " +
                "			case COALESCE(p.\"SarfOrani\", 0) " +
                "                when 0" +
                "                    then 1" +
                "                when null" +
                "                    then 1" +
                "                else (p.\"SarfOrani\" / 100) + 1" +
                "                end " +
                "		) as SARFIYAT " +
                "    from \"CuttingProductTree\" as cpt" +
                "    RIGHT JOIN \"CuttingPieces\" as cp on cp.\"Oid\" = cpt.\"CuttingPieces\" " +
                "    LEFT JOIN \"ProductTreeDetail\" as ptd on ptd.\"ProductTree\" = cpt.\"ProductTree\" " +
                "		and ptd.\"GCRecord\" is null" +
                "    LEFT JOIN \"Product\" as p on p.\"Oid\" = ptd.\"Product\" " +
                "    where cpt.\"GCRecord\" is null  " +
                "        and cp.\"CuttingModel\" = '" + EscapeSql(ModulOid) + "' " +
                " UNION ALL" +
                " select p.\"Oid\",p.\"PrdoductType\" " +
                ",p.\"ProductGroup\" " +
                ",p.\"ProductSubGroup\" " +
                ",p.\"Name\" " +
                " ,cp.\"UnitSet\" AS UNITSET " +
                " ,(" +
                " select \"Code\" " +
                "   from \"UnitSet\" " +
                "   where \"Oid\" = cp.\"UnitSet\" " +
                " ) as UNITSETNAME " +
                " ,cp.\"UnitSet2\" AS UNITSET2 " +
                " ,(" +
                " select \"Code\" " +
                " from \"UnitSet\" " +
                "   where \"Oid\" = cp.\"UnitSet2\" " +
                " ) as UNITSETNAME2 " +
                " , COALESCE(cpt.\"PackageQuantity\" , 1) *  cp.\"BaseUnitQuantity\" " +
                "* COALESCE(c.\"Quantity\" , 1) * (" +
                " case COALESCE(p.\"SarfOrani\", 0) " +
                " when 0 " +
                " then 1 " +
                " when null " +
                "    then 1 " +
                " else (p.\"SarfOrani\" / 100) + 1 " +
                " end " +
                ") as ANABIRIMSARFIYAT " +
                " , COALESCE(cpt.\"PackageQuantity\" , 1) *  cp.\"Quantity\" " +
                " * COALESCE(c.\"Quantity\" , 1) * ( " +
                " case COALESCE(p.\"SarfOrani\", 0) " +
                "    when 0 " +
                "    then 1 " +
                " when null " +
                "    then 1 " +
                " else (p.\"SarfOrani\" / 100) + 1 " +
                " end " +
                ") AS SARFIYAT " +
                " from \"CuttingProduct\" as cp " +
                " LEFT JOIN \"Product\" as p on p.\"Oid\" = cp.\"Product\" " +
                " LEFT JOIN \"CuttingPieces\" as c on c.\"Oid\" = cp.\"CuttingPieces\" " +
                " LEFT JOIN \"CuttingPackage\" as cpt on cpt.\"Oid\" = cp.\"CuttingPackage\" " +
                "    where cp.\"GCRecord\" is null   " +
                "	    and cp.\"CuttingModel\" = '" + EscapeSql(ModulOid) + "' ";
            // The variant branch again multiplies by the package's PackageQuantity, with 1 when no
            // package is linked. Its WHERE clause is completed by the variant condition below.
            queryText += " 	UNION ALL" +
                "	select p.\"Oid\" " +
                "	,p.\"PrdoductType\"" +
                "	,p.\"ProductGroup\" " +
                "		,p.\"ProductSubGroup\" " +
                "		,p.\"Name\" " +
                "		,cp.\"UnitSet\" AS UNITSET " +
                "		,( " +
                "            select \"Code\" " +
                "            from \"UnitSet\" " +
                "            where \"Oid\" = cp.\"UnitSet\" " +
                "			) as UNITSETNAME " +
                "		,cp.\"UnitSet2\" AS UNITSET2 " +
                "		,( " +
                "            select \"Code\"" +
                "            from \"UnitSet\"" +
                "            where \"Oid\" = cp.\"UnitSet2\" " +
                "			) as UNITSETNAME2 " +
                "		,cp.\"BaseUnitQuantity\" * COALESCE(cps.\"PackageQuantity\" , 1) * ( " +
                "			case COALESCE(p.\"SarfOrani\", 0)" +
                "                when 0" +
                "                    then 1" +
                "                when null" +
                "                    then 1" +
                "                else (p.\"SarfOrani\" / 100) + 1" +
                "                end " +
                "		) as ANABIRIMSARFIYAT " +
                "		,cp.\"Quantity\" * COALESCE(cps.\"PackageQuantity\" , 1) * ( " +
                "			case COALESCE(p.\"SarfOrani\", 0) " +
                "                 when 0" +
                "                    then 1" +
                "                when null" +
                "                    then 1" +
                "                else (p.\"SarfOrani\" / 100) + 1" +
                "                end " +
                "		) AS SARFIYAT" +
                "    from \"CuttingProductVaryant\" as cp" +
                "    LEFT JOIN \"CuttingPackage\" as cps on cps.\"Oid\" = cp.\"CuttingPackage\"" +
                "    LEFT JOIN \"Product\" as p on p.\"Oid\" = cp.\"Product\"" +
                "    left join \"Variant\" as v on  v.\"Oid\"=cp.\"Variant\"" +
                "    where cp.\"GCRecord\" is null and";

            // A given VariantOid restricts variant rows to that variant, and an empty one selects
            // all Default = 1 variants. Unresolved variants are excluded in both cases.
            if (VariantOid != "")
            {
                queryText += " v.\"Oid\" ='" + EscapeSql(VariantOid) + "' ";
            }
            else
            {
                // With no variant given, lines of every default-flagged variant of the model are
                // summed together.
                queryText += " v.\"Default\" =1 ";
            }

            // Must follow the variant condition to close the dangling "and" left at the end of the
            // branch text.
            queryText += "         and cp.\"CuttingModel\" = '" + EscapeSql(ModulOid) + "'	";
            // Grouping and currency conversion match the undiscounted method. The rate line must
            // be dated exactly d1 with CurrencyStatu 0, or the product's TOTAL becomes 0.
            queryText += "  ) as MALZEMELER " +
                " LEFT JOIN \"ProductGroup\" as pg on pg.\"Oid\" = MALZEMELER.\"ProductGroup\" " +
                " LEFT JOIN \"ProductSubGroup\" as pgs on pgs.\"Oid\" = MALZEMELER.\"ProductSubGroup\" " +
                " where MALZEMELER.\"Oid\" is not null " +
                " group by " +
                " MALZEMELER.\"Oid\",MALZEMELER.\"PrdoductType\" ,MALZEMELER.\"ProductGroup\" " +
                " ,MALZEMELER.\"ProductSubGroup\" " +
                " ,MALZEMELER.\"Name\" " +
                " ,pg.\"Oid\" ,pgs.\"Oid\" ,pg.\"Name\" " +
                " ,pgs.\"Name\"" +
                ",pgs.\"WarehouseEntryWillBeConsumable\",pgs.\"ProcessTobeReserved\",pgs.\"ProcessNameTobeReserved\" ,pgs.\"ProcessConsumablesActive\" " +
                " ,MALZEMELER.\"UNITSET\" " +
                " ,MALZEMELER.\"UNITSETNAME\" " +
                " ,MALZEMELER.\"UNITSET2\" " +
                " ,MALZEMELER.\"UNITSETNAME2\"  " +
                " ) as t" +
                "  left join \"Currency\" as cur on cur.\"Oid\"=t.\"CURRENCY\"" +
                "  left join \"CurrencyLine\" as cl on cl.\"Currency\"=cur.\"Oid\" and cl.\"CurrencyStatu\"=0 and cl.\"Date\"= cast('" + d1.ToString("yyyy-MM-dd") + "' as timestamp) " +
                "GROUP BY T.\"POID\",T.\"PrdoductType\"" +
                " ";

            // A null table skips the loop, leaving only the model's Adamx cost to be added.
            DataTable tbl = sqlFirebirdDb.TabloCek(queryText, Provider);
            if (tbl != null)
            {
                for (var i = 0; i < tbl.Rows.Count; i++)
                {
                    // Only type "2" products may be costed through their own cutting model, and
                    // other types add TOTAL directly.
                    if (tbl.Rows[i]["PrdoductType"].ToString() == "2")
                    {
                        // A positive discounted total is used as is. Zero or below sends the
                        // product to its sub-model.
                        if (Convert.ToDouble(tbl.Rows[i]["TOTAL"]) > 0)
                        {
                            TotalAmount += Convert.ToDouble(tbl.Rows[i]["TOTAL"]);
                        }
                        else
                        {
                            // The sub-model lookup is the same as in the undiscounted method,
                            // limited to active products.
                            var subModelQuery = "select \"CuttingModel\" from \"Product\" where \"Oid\"='" + EscapeSql(tbl.Rows[i]["POID"].ToString()) + "' and \"IsActive\"=1";
                            var subModelRow = sqlFirebirdDb.Satir(subModelQuery, Provider);
                            if (subModelRow != null)
                            {
                                // With HOMEQUANTITY 2, a discounted sub-model cost of 50 and Adamx
                                // 5, this adds 2 × 50 + 2 × 5 = 110.
                                if (subModelRow["CuttingModel"] != null)
                                {
                                    // Recursion keeps the discounted pricing and the caller's date
                                    // and variant. The sub-model's Adamx cost is added once; both
                                    // count per base unit consumed.
                                    TotalAmount += Convert.ToDouble(tbl.Rows[i]["HOMEQUANTITY"]) * GetCoastBiddingDiscountCuttingModulProductTree(Provider, subModelRow["CuttingModel"].ToString(), d1, VariantOid);
                                    TotalAmount += Convert.ToDouble(tbl.Rows[i]["HOMEQUANTITY"]) * GetCoastAdamxCuttingModulProductTree(Provider, subModelRow["CuttingModel"].ToString());
                                }
                            }
                        }
                    }
                    else
                    {
                        // Other types add their discounted TOTAL, which is 0 when no bid or rate
                        // matched.
                        TotalAmount += Convert.ToDouble(tbl.Rows[i]["TOTAL"]);
                    }
                }
            }
            // The Adamx cost takes no discount. It is the same value the undiscounted method adds,
            // added once for the model itself.
            TotalAmount += GetCoastAdamxCuttingModulProductTree(Provider, ModulOid);
            return TotalAmount;
        }

    }
}
