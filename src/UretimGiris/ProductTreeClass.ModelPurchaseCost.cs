/*
 * Computes a purchase-based material cost for a cutting model as of a date, using one Firebird
 * query per model. The query gathers every material of the model from four sources: package
 * product trees, piece product trees, direct cutting products, and variant-specific cutting
 * products. For each material it sums the base-unit consumption and multiplies it by the latest
 * purchase invoice price before the date and by that date's currency rate. In C#, rows of product
 * type 2 that have no priced total are costed by recursing into their own cutting model. The two
 * methods differ only in whether the invoice price is taken before or after its line discount.
 */
using System;
using System.Data;
namespace Mobile_Socket.UretimGiris
{
    public static partial class ProductTreeClass
    {
		
        /// <summary>
        /// Returns the summed cost of all materials of cutting model ModulOid, priced from invoice
        /// lines dated before d1. VariantOid picks which variant rows count; an empty string means
        /// the default variant. Materials of type 2 with no positive total are costed by calling
        /// this method again on their own cutting model, passing the same d1 and VariantOid. That
        /// result is added together with the GetCoastAdamxCuttingModulProductTree value for the
        /// model. Returns 0 when the query yields no table or no rows.
        /// </summary>
        public static double GetCoastPurchaseCuttingModulProductTree(string Provider, string ModulOid, DateTime d1, string VariantOid = "")

        {
            sqlFirebird fb = new sqlFirebird();
            // Running total across every result row and every recursive sub-model cost.
            double toplammaliyet = 0;
            string WQ = "";
            // TOTAL sums HOMEQUANTITY * PRICE * Rate over all rows of one product. A row with no
            // matching currency rate has a null product, which SUM skips, so such a product can
            // end up with TOTAL 0 instead of null.
            WQ += "select T.\"POID\",T.\"PrdoductType\", COALESCE(sum(t.\"HOMEQUANTITY\"* t.\"PRICE\"*cl.\"Rate\"),0) AS TOTAL, COALESCE(sum(t.\"HOMEQUANTITY\"),0) AS HOMEQUANTITY from ";
            // The middle level groups the unioned material rows per product and per unit-set pair.
            // It attaches one purchase price and one currency to each group.
            WQ += "( select MALZEMELER.\"Oid\" as POID	";
            WQ += ",MALZEMELER.\"PrdoductType\" 	";
            WQ += ",MALZEMELER.\"Name\" as PNAME ";
            WQ += ",MALZEMELER.\"ProductGroup\" AS GOID ";
            WQ += ",MALZEMELER.\"ProductSubGroup\" AS SGOID ";
            WQ += ",pg.\"Name\" AS GNAME ";
            WQ += ",pgs.\"Name\" AS SGNAME ";
            WQ += ",MALZEMELER.\"UNITSET\" ";
            WQ += ",MALZEMELER.\"UNITSETNAME\" ";
            WQ += ",MALZEMELER.\"UNITSET2\" ";
            WQ += ",MALZEMELER.\"UNITSETNAME2\" ";
            // HOMEQUANTITY sums the base-unit consumption (ANABIRIMSARFIYAT), and QUANTITY sums
            // the consumption in the tree's own unit. Only HOMEQUANTITY is used in the cost and in
            // the recursive scaling.
            WQ += ",sum(MALZEMELER.\"ANABIRIMSARFIYAT\") as HOMEQUANTITY ";
            WQ += "    , sum(MALZEMELER.\"SARFIYAT\") as QUANTITY ";
            // PRICE is the price per base unit from the most recent matching invoice line, and it
            // falls back to 0 when there is none. For example, Quantity 12, BaseUnitQuantity 4 and
            // Price 3 give (12 / 4) * 3 = 9.
            WQ += "    , COALESCE(( ";
            WQ += "                select first 1(";
            WQ += "                        (COALESCE(";
            // A zero or null Quantity or BaseUnitQuantity is treated as 1, so the ratio never
            // divides by zero. A missing Price gives 0.
            WQ += "                            iif(bl.\"Quantity\" = 0";
            WQ += "                                , 1";
            WQ += "                                , bl.\"Quantity\"), 1) / COALESCE(";
            WQ += "                            iif(bl.\"BaseUnitQuantity\" = 0";
            WQ += "                                , 1";
            WQ += "                                , bl.\"BaseUnitQuantity\"), 1)) * COALESCE(bl.\"Price\", 0))";
            WQ += "                from \"InvoiceLine\" as bl";
            WQ += "                where bl.\"GCRecord\" is null";
            // Only undeleted invoice lines of FicheType 16 for this material are considered.
            WQ += "                    and bl.\"FicheType\" = 16";
            WQ += "                    and bl.\"Product\" = MALZEMELER.\"Oid\"";
            // The date is written as yyyy-MM-dd, which the database cast reads in any culture.
            WQ += "                    and bl.\"Date\" < cast('" + d1.ToString("yyyy-MM-dd") + "' as timestamp)";
            // Ordering newest first with "first 1" takes the latest line before the cutoff. A line
            // dated exactly on d1 is excluded.
            WQ += "                order by bl.\"Date\" desc ";
            WQ += "			), 0) AS PRICE ";
            // CURRENCY is read with the same filter and order as PRICE, so both normally come from
            // the same latest invoice line. It stays null when no line exists, and the currency
            // join then gives no rate.
            WQ += "       ,( ";
            WQ += "		select first 1 bl.\"Currency\" ";
            WQ += "            from \"InvoiceLine\" as bl ";
            WQ += "            where bl.\"GCRecord\" is null ";
            WQ += "                and bl.\"FicheType\" = 16 ";
            WQ += "                and bl.\"Product\" = MALZEMELER.\"Oid\" ";
            WQ += "                and bl.\"Date\" < cast('" + d1.ToString("yyyy-MM-dd") + "' as timestamp) ";
            WQ += "            order by bl.\"Date\" desc ";
            WQ += "			) AS CURRENCY ";
            WQ += " from ";
            // First branch: materials reached through the product trees attached to the model's
            // cutting packages.
            WQ += "( select p.\"Oid\",p.\"PrdoductType\" ,p.\"ProductGroup\" ,p.\"ProductSubGroup\"  ,p.\"Name\"  ";
            WQ += ",ptd.\"UnitSet\" AS UNITSET ";
            WQ += ",( select \"Code\" from \"UnitSet\" where \"Oid\" = ptd.\"UnitSet\" ) as UNITSETNAME  ";
            WQ += ",ptd.\"UnitSet2\" AS UNITSET2 ";
            WQ += ",( select \"Code\" from \"UnitSet\" where \"Oid\" = ptd.\"UnitSet2\" ) as UNITSETNAME2  ";
            // Base-unit consumption equals Carpan * tree Quantity * detail BaseUnitQuantity *
            // waste factor. A null in any factor makes the whole value null.
            WQ += ",cpt.\"Carpan\" * cpt.\"Quantity\" * ptd.\"BaseUnitQuantity\" * ";
            WQ += "( ";
            // Waste factor: SarfOrani is read as a percentage added on top. A value of 10 gives
            // (10 / 100) + 1, and a null or 0 is turned into 0 by COALESCE and then gives 1.
            WQ += "case COALESCE(p.\"SarfOrani\", 0) ";
            WQ += "when 0 then 1 ";
            WQ += "when null then 1 ";
            WQ += "else (p.\"SarfOrani\" / 100) + 1 ";
            WQ += "end ";
            WQ += ") as ANABIRIMSARFIYAT ";
            WQ += ",cpt.\"Carpan\" * cpt.\"Quantity\" * ptd.\"Quantity\" * ";
            WQ += "( ";
            WQ += "case COALESCE(p.\"SarfOrani\", 0)  ";
            WQ += "when 0 then 1 ";
            WQ += "when null then 1 ";
            WQ += "else (p.\"SarfOrani\" / 100) + 1 ";
            WQ += "end ";
            WQ += ") as SARFIYAT ";
            // The RIGHT JOIN keeps every package of the model. The GCRecord filter then drops
            // deleted tree rows, and rows with no product are removed later by the "Oid is not
            // null" filter.
            WQ += "from \"CuttingProductTree\" as cpt ";
            WQ += "RIGHT JOIN \"CuttingPackage\" as cp ";
            WQ += "on cp.\"Oid\" = cpt.\"CuttingPackage\" ";
            WQ += "LEFT JOIN \"ProductTreeDetail\" as ptd ";
            WQ += "on ptd.\"ProductTree\" = cpt.\"ProductTree\" and ptd.\"GCRecord\" is null ";
            WQ += "LEFT JOIN \"Product\" as p ";
            WQ += "on p.\"Oid\" = ptd.\"Product\" ";
            WQ += "where cpt.\"GCRecord\" is null ";
            WQ += "and cp.\"CuttingModel\" = '" + EscapeSql(ModulOid) + "' ";
            // Second branch: the same tree-detail calculation, reached through the cutting pieces
            // of the model. As there, detail rows with a GCRecord are excluded in the join.
            WQ += " UNION ALL ";
            WQ += " select p.\"Oid\",p.\"PrdoductType\" ,p.\"ProductGroup\" ,p.\"ProductSubGroup\"  ,p.\"Name\" ";
            WQ += ",ptd.\"UnitSet\" AS UNITSET ";
            WQ += ",( select \"Code\" from \"UnitSet\" where \"Oid\" = ptd.\"UnitSet\" ) as UNITSETNAME  ";
            WQ += ",ptd.\"UnitSet2\" AS UNITSET2 ";
            WQ += ",( select \"Code\" from \"UnitSet\" where \"Oid\" = ptd.\"UnitSet2\" ) as UNITSETNAME2  ";
            WQ += ",cpt.\"Carpan\" * cpt.\"Quantity\" * ptd.\"BaseUnitQuantity\" * ( ";
            WQ += "case COALESCE(p.\"SarfOrani\", 0) ";
            WQ += "when 0 then 1 ";
            WQ += "when null then 1 ";
            WQ += "else (p.\"SarfOrani\" / 100) + 1 ";
            WQ += "end ";
            WQ += ") as ANABIRIMSARFIYAT ";
            WQ += ",cpt.\"Carpan\" * cpt.\"Quantity\" * ptd.\"Quantity\" * ( ";
            WQ += "case COALESCE(p.\"SarfOrani\", 0) ";
            WQ += "when 0 then 1 ";
            WQ += "when null then 1 ";
            WQ += "else (p.\"SarfOrani\" / 100) + 1 ";
            WQ += "end ";
            WQ += ") as SARFIYAT ";
            WQ += "from \"CuttingProductTree\" as cpt ";
            // Same calculation as the first branch, but the trees are linked through
            // CuttingPieces. Both branches can contribute to the same product, and UNION ALL keeps
            // every row so the amounts are summed.
            WQ += "RIGHT JOIN \"CuttingPieces\" as cp on cp.\"Oid\" = cpt.\"CuttingPieces\" ";
            WQ += "LEFT JOIN \"ProductTreeDetail\" as ptd on ptd.\"ProductTree\" = cpt.\"ProductTree\" ";
            WQ += "and ptd.\"GCRecord\" is null ";
            WQ += "LEFT JOIN \"Product\" as p on p.\"Oid\" = ptd.\"Product\" ";
            WQ += "where cpt.\"GCRecord\" is null ";
            WQ += "and cp.\"CuttingModel\" = '" + EscapeSql(ModulOid) + "' ";
            WQ += "UNION ALL ";
            // Third branch: products listed directly on the model in CuttingProduct, with units
            // taken from the cutting-product row itself.
            WQ += "select p.\"Oid\",p.\"PrdoductType\" ,p.\"ProductGroup\" ,p.\"ProductSubGroup\"  ,p.\"Name\"  ";
            WQ += " ,cp.\"UnitSet\" AS UNITSET ";
            WQ += ",( select \"Code\" from \"UnitSet\" where \"Oid\" = cp.\"UnitSet\" ) as UNITSETNAME ";
            WQ += ",cp.\"UnitSet2\" AS UNITSET2 ";
            WQ += ",( select \"Code\" from \"UnitSet\" where \"Oid\" = cp.\"UnitSet2\" ) as UNITSETNAME2  ";
            // Consumption equals package quantity * row BaseUnitQuantity * piece quantity * waste
            // factor. A missing package or piece counts as 1, so PackageQuantity 2,
            // BaseUnitQuantity 3 and no piece give 6 before waste.
            WQ += ", COALESCE(cpt.\"PackageQuantity\" , 1) *  cp.\"BaseUnitQuantity\" * COALESCE(c.\"Quantity\" , 1) * ";
            WQ += "( case COALESCE(p.\"SarfOrani\", 0) ";
            WQ += "when 0 then 1 when null then 1 else (p.\"SarfOrani\" / 100) + 1 ";
            WQ += "end ";
            WQ += ") as ANABIRIMSARFIYAT , ";
            WQ += " COALESCE(cpt.\"PackageQuantity\" , 1) *  cp.\"Quantity\" * COALESCE(c.\"Quantity\" , 1) * ";
            WQ += "( case COALESCE(p.\"SarfOrani\", 0) when 0 then 1 when null then 1 else (p.\"SarfOrani\" / 100) + 1 ";
            WQ += "end ";
            WQ += ") AS SARFIYAT ";
            WQ += "from \"CuttingProduct\" as cp ";
            WQ += "LEFT JOIN \"Product\" as p  on p.\"Oid\" = cp.\"Product\" ";
            WQ += "LEFT JOIN \"CuttingPieces\" as c on c.\"Oid\" = cp.\"CuttingPieces\" ";
            WQ += "LEFT JOIN \"CuttingPackage\" as cpt on cpt.\"Oid\" = cp.\"CuttingPackage\" ";
            WQ += "where cp.\"GCRecord\" is null ";
            WQ += "and cp.\"CuttingModel\" = '" + EscapeSql(ModulOid) + "' ";
            WQ += " UNION ALL	";
            // Fourth branch: variant-specific products from CuttingProductVaryant. This branch
            // alone depends on VariantOid.
            WQ += "select p.\"Oid\" ";
            WQ += ",p.\"PrdoductType\"";
            WQ += "	,p.\"ProductGroup\" ";
            WQ += "		,p.\"ProductSubGroup\" ";
            WQ += "		,p.\"Name\" ";
            WQ += "		,cp.\"UnitSet\" AS UNITSET ";
            WQ += "		,( ";
            WQ += "            select \"Code\" ";
            WQ += "            from \"UnitSet\" ";
            WQ += "            where \"Oid\" = cp.\"UnitSet\" ";
            WQ += "			) as UNITSETNAME ";
            WQ += "		,cp.\"UnitSet2\" AS UNITSET2 ";
            WQ += "		,( ";
            WQ += "            select \"Code\" ";
            WQ += "            from \"UnitSet\" ";
            WQ += "            where \"Oid\" = cp.\"UnitSet2\" ";
            WQ += "			) as UNITSETNAME2 ";
            // Consumption equals row BaseUnitQuantity * package quantity (1 if there is no
            // package) * waste factor. No piece multiplier applies here.
            WQ += "		,cp.\"BaseUnitQuantity\" * COALESCE(cps.\"PackageQuantity\" , 1) * ( ";
            WQ += "			case COALESCE(p.\"SarfOrani\", 0) ";
            WQ += "                when 0 ";
            WQ += "                    then 1 ";
            WQ += "                when null ";
            WQ += "                    then 1 ";
            WQ += "                else (p.\"SarfOrani\" / 100) + 1 ";
            WQ += "                end ";
            WQ += "		) as ANABIRIMSARFIYAT ";
            WQ += "		,cp.\"Quantity\" * COALESCE(cps.\"PackageQuantity\" , 1) * ( ";
            WQ += "			case COALESCE(p.\"SarfOrani\", 0)  ";
            WQ += "                when 0 ";
            WQ += "                    then 1 ";
            WQ += "                when null ";
            WQ += "                    then 1 ";
            WQ += "                else (p.\"SarfOrani\" / 100) + 1 ";
            WQ += "                end ";
            WQ += "		) AS SARFIYAT ";
            WQ += "    from \"CuttingProductVaryant\" as cp ";
            WQ += "    LEFT JOIN \"CuttingPackage\" as cps on cps.\"Oid\" = cp.\"CuttingPackage\" ";
            WQ += "    LEFT JOIN \"Product\" as p on p.\"Oid\" = cp.\"Product\"";
            WQ += "    left join \"Variant\" as v on  v.\"Oid\"=cp.\"Variant\"";
            // The variant condition is placed in WHERE on a LEFT JOIN. Variant rows whose Variant
            // record is missing therefore never match.
            WQ += "    where cp.\"GCRecord\" is null and ";
            // A non-empty VariantOid restricts to that variant. Otherwise only rows whose variant
            // has Default = 1 are used.
            if (VariantOid != "")
            {
                WQ += " v.\"Oid\" =" + "'" + EscapeSql(VariantOid) + "' ";
            }
            else
            {
                WQ += " v.\"Default\" =1 ";
            }
            WQ += "        and cp.\"CuttingModel\" = '" + EscapeSql(ModulOid) + "'";
            WQ += "";
            // MALZEMELER is the union of all four branches, and it holds one row per material
            // occurrence.
            WQ += " ) as MALZEMELER ";
            WQ += "LEFT JOIN \"ProductGroup\" as pg on pg.\"Oid\" = MALZEMELER.\"ProductGroup\" ";
            WQ += "LEFT JOIN \"ProductSubGroup\" as pgs on pgs.\"Oid\" = MALZEMELER.\"ProductSubGroup\" ";
            // Drops rows where the joins found no product, for example packages without tree
            // details.
            WQ += "where MALZEMELER.\"Oid\" is not null ";
            // Grouping also includes the unit sets, so one product used with two unit-set pairs
            // gives two rows in t. Each of those rows gets its own price lookup.
            WQ += "group by MALZEMELER.\"Oid\",MALZEMELER.\"PrdoductType\" ";
            WQ += ",MALZEMELER.\"ProductGroup\" ,MALZEMELER.\"ProductSubGroup\" ";
            WQ += ",MALZEMELER.\"Name\" ";
            WQ += ",pg.\"Oid\" ,pgs.\"Oid\" ";
            WQ += ",pg.\"Name\" ,pgs.\"Name\"";
            WQ += ",pgs.\"WarehouseEntryWillBeConsumable\"";
            WQ += ",pgs.\"ProcessTobeReserved\"";
            WQ += ",pgs.\"ProcessNameTobeReserved\" ";
            WQ += ",pgs.\"ProcessConsumablesActive\" ";
            WQ += " ,MALZEMELER.\"UNITSET\" ";
            WQ += ",MALZEMELER.\"UNITSETNAME\" ";
            WQ += ",MALZEMELER.\"UNITSET2\" ";
            WQ += ",MALZEMELER.\"UNITSETNAME2\" ";
            WQ += ") as t ";
            // The rate must be a CurrencyLine with CurrencyStatu 0 dated exactly d1. A currency
            // with no line on that day gives a null rate, and the product's TOTAL falls to 0.
            WQ += "    left join \"Currency\" as cur on cur.\"Oid\"=t.\"CURRENCY\"";
            WQ += "    left join \"CurrencyLine\" as cl on cl.\"Currency\"=cur.\"Oid\" and cl.\"CurrencyStatu\"=0 and cl.\"Date\"= cast('" + d1.ToString("yyyy-MM-dd") + "' as timestamp) ";
            // The final grouping merges the unit-set rows back to one row per product and type,
            // and it sums their TOTAL and HOMEQUANTITY.
            WQ += "GROUP BY T.\"POID\",T.\"PrdoductType\"";
            // The whole statement is sent through fb.TabloCek with the caller's Provider.
            DataTable dtMalzeme = fb.TabloCek(WQ, Provider);
            // A null table leaves the total at 0.
            if (dtMalzeme != null)
            {
                for (int i = 0; i < dtMalzeme.Rows.Count; i++)
                {
                    // Product type "2" rows are treated as produced items that may need their own
                    // costing.
                    if (dtMalzeme.Rows[i]["PrdoductType"].ToString() == "2")// üretimse
                    {
                        // A positive purchase total is used as is, and the item's own cutting
                        // model is not looked at.
                        if (Convert.ToDouble(dtMalzeme.Rows[i]["TOTAL"]) > 0)
                        {
                            toplammaliyet += Convert.ToDouble(dtMalzeme.Rows[i]["TOTAL"]);
                        }
                        else
                        {
                            // With no positive total, the product's CuttingModel is read, but only
                            // if the product is active. An inactive or unknown product adds
                            // nothing.
                            string WQ2 = "select \"CuttingModel\" from \"Product\" where \"Oid\"='" + EscapeSql(dtMalzeme.Rows[i]["POID"].ToString()) + "' and \"IsActive\"=1";
                            DataRow dr2 = fb.Satir(WQ2, Provider);
                            if (dr2 != null)
                            {
                                // The model Oid from this row becomes the ModulOid of the nested
                                // calls.
                                if (dr2["CuttingModel"] != null)
                                {
                                    // The sub-model's cost is for one unit, so it is multiplied by
                                    // the consumed base quantity. For example, HOMEQUANTITY 2 and
                                    // a sub-model cost of 15 add 30. Recursion stops only where
                                    // every type 2 material is priced or has no model.
                                    toplammaliyet += Convert.ToDouble(dtMalzeme.Rows[i]["HOMEQUANTITY"]) * GetCoastPurchaseCuttingModulProductTree(Provider, dr2["CuttingModel"].ToString(), d1, VariantOid);
                                    // The value GetCoastAdamxCuttingModulProductTree returns for
                                    // the same sub-model is scaled by the same quantity and added
                                    // on top.
                                    toplammaliyet += Convert.ToDouble(dtMalzeme.Rows[i]["HOMEQUANTITY"]) * GetCoastAdamxCuttingModulProductTree(Provider, dr2["CuttingModel"].ToString());
                                }
                            }

                        }
                    }
                    else
                    {
                        // Any other product type adds its TOTAL directly, even when that total is
                        // 0 because of a missing price or rate.
                        toplammaliyet += Convert.ToDouble(dtMalzeme.Rows[i]["TOTAL"]);
                    }
                }
            }
            // The result is in the units produced by Rate, summed over all materials and nested
            // sub-models.
            return toplammaliyet;
        }


        /// <summary>
        /// Same procedure as GetCoastPurchaseCuttingModulProductTree, but each invoice price is
        /// reduced by its line discount before use. Its recursion calls this discounted method, so
        /// nested sub-models are also costed at discounted prices. The added
        /// GetCoastAdamxCuttingModulProductTree part is the same as in the undiscounted method.
        /// </summary>
        public static double GetCoastPurchaseDiscountCuttingModulProductTree(string Provider, string ModulOid, DateTime d1, string VariantOid = "")

        {
            sqlFirebird fb = new sqlFirebird();
            double toplammaliyet = 0;
            string WQ = "";
            // TOTAL and HOMEQUANTITY are built exactly as in the undiscounted method. Only PRICE
            // below differs.
            WQ += "select T.\"POID\",T.\"PrdoductType\", COALESCE(sum(t.\"HOMEQUANTITY\"* t.\"PRICE\"*cl.\"Rate\"),0) AS TOTAL, COALESCE(sum(t.\"HOMEQUANTITY\"),0) AS HOMEQUANTITY from ";
            WQ += "( select MALZEMELER.\"Oid\" as POID	 ";
            WQ += ",MALZEMELER.\"PrdoductType\"";
            WQ += ",MALZEMELER.\"Name\" as PNAME "; ;
            WQ += ",MALZEMELER.\"ProductGroup\" AS GOID "; ;
            WQ += ",MALZEMELER.\"ProductSubGroup\" AS SGOID "; ;
            WQ += ",pg.\"Name\" AS GNAME "; ;
            WQ += ",pgs.\"Name\" AS SGNAME "; ;
            WQ += ",MALZEMELER.\"UNITSET\" "; ;
            WQ += ",MALZEMELER.\"UNITSETNAME\" "; ;
            WQ += ",MALZEMELER.\"UNITSET2\" "; ;
            WQ += ",MALZEMELER.\"UNITSETNAME2\" "; ;
            WQ += ",sum(MALZEMELER.\"ANABIRIMSARFIYAT\") as HOMEQUANTITY "; ;
            WQ += "    , sum(MALZEMELER.\"SARFIYAT\") as QUANTITY "; ;
            // PRICE is the per-base-unit price after discount from the latest matching invoice
            // line, or 0 when there is none.
            WQ += "    , COALESCE(( ";
            WQ += "          select first 1(";
            WQ += "                        (COALESCE(";
            WQ += "                            iif(bl.\"Quantity\" = 0";
            WQ += "                                , 1";
            WQ += "                                , bl.\"Quantity\"), 1) / COALESCE(";
            WQ += "                            iif(bl.\"BaseUnitQuantity\" = 0";
            WQ += "                                , 1";
            // Discounted price equals Price - Price * Discount / 100, so Price 50 with Discount 10
            // gives 45. Combined with Quantity 12 and BaseUnitQuantity 4, the result is 3 * 45 =
            // 135.
            WQ += "                                , bl.\"BaseUnitQuantity\"), 1)) *  COALESCE(iif(";
            // A discounted price of zero stays 0, and a null Price or Discount makes the
            // expression null, which COALESCE turns into 0.
            WQ += "                            (bl.\"Price\" -(bl.\"Price\" * bl.\"Discount\" / 100)) = 0";
            WQ += "                                , 0";
            WQ += "                                , (bl.\"Price\" -(bl.\"Price\" * bl.\"Discount\" / 100))), 0)";
            WQ += "  ) ";
            WQ += "			from \"InvoiceLine\" as bl ";
            WQ += "                where bl.\"GCRecord\" is null ";
            WQ += "                    and bl.\"FicheType\" = 16 ";
            WQ += "                    and bl.\"Product\" = MALZEMELER.\"Oid\" ";
            // The cutoff date is strictly before d1, using the same yyyy-MM-dd literal as the
            // currency rate date.
            WQ += "                    and bl.\"Date\" < cast('" + d1.ToString("yyyy-MM-dd") + "' as timestamp) ";
            WQ += "                order by bl.\"Date\" desc ";
            WQ += "			), 0) AS PRICE ";
            WQ += "       ,( ";
            // The currency comes from the same latest invoice line as the discounted price.
            WQ += "		select first 1 bl.\"Currency\" ";
            WQ += "            from \"InvoiceLine\" as bl ";
            WQ += "            where bl.\"GCRecord\" is null ";
            WQ += "                and bl.\"FicheType\" = 16 ";
            WQ += "                and bl.\"Product\" = MALZEMELER.\"Oid\" ";
            WQ += "                and bl.\"Date\" < cast('" + d1.ToString("yyyy-MM-dd") + "' as timestamp) ";
            WQ += "            order by bl.\"Date\" desc ";
            WQ += "		) AS CURRENCY ";
            WQ += " from ";
            // The four material branches below match the undiscounted method, including the waste
            // factor and the null-product filter.
            WQ += "( select p.\"Oid\",p.\"PrdoductType\" ,p.\"ProductGroup\" ,p.\"ProductSubGroup\"  ,p.\"Name\"  ";
            WQ += ",ptd.\"UnitSet\" AS UNITSET ";
            WQ += ",( select \"Code\" from \"UnitSet\" where \"Oid\" = ptd.\"UnitSet\" ) as UNITSETNAME  ";
            WQ += ",ptd.\"UnitSet2\" AS UNITSET2 ";
            WQ += ",( select \"Code\" from \"UnitSet\" where \"Oid\" = ptd.\"UnitSet2\" ) as UNITSETNAME2  ";
            WQ += ",cpt.\"Carpan\" * cpt.\"Quantity\" * ptd.\"BaseUnitQuantity\" * ";
            WQ += "( ";
            WQ += "case COALESCE(p.\"SarfOrani\", 0) ";
            WQ += "when 0 then 1 ";
            WQ += "when null then 1 ";
            WQ += "else (p.\"SarfOrani\" / 100) + 1 ";
            WQ += "end ";
            WQ += ") as ANABIRIMSARFIYAT ";
            WQ += ",cpt.\"Carpan\" * cpt.\"Quantity\" * ptd.\"Quantity\" * ";
            WQ += "( ";
            WQ += "case COALESCE(p.\"SarfOrani\", 0)  ";
            WQ += "when 0 then 1 ";
            WQ += "when null then 1 ";
            WQ += "else (p.\"SarfOrani\" / 100) + 1 ";
            WQ += "end ";
            WQ += ") as SARFIYAT ";
            WQ += "from \"CuttingProductTree\" as cpt ";
            WQ += "RIGHT JOIN \"CuttingPackage\" as cp ";
            WQ += "on cp.\"Oid\" = cpt.\"CuttingPackage\" ";
            WQ += "LEFT JOIN \"ProductTreeDetail\" as ptd ";
            WQ += "on ptd.\"ProductTree\" = cpt.\"ProductTree\" and ptd.\"GCRecord\" is null ";
            WQ += "LEFT JOIN \"Product\" as p ";
            WQ += "on p.\"Oid\" = ptd.\"Product\" ";
            WQ += "where cpt.\"GCRecord\" is null ";
            WQ += "and cp.\"CuttingModel\" = '" + EscapeSql(ModulOid) + "' ";
            WQ += " UNION ALL ";
            WQ += " select p.\"Oid\",p.\"PrdoductType\" ,p.\"ProductGroup\" ,p.\"ProductSubGroup\"  ,p.\"Name\" ";
            WQ += ",ptd.\"UnitSet\" AS UNITSET ";
            WQ += ",( select \"Code\" from \"UnitSet\" where \"Oid\" = ptd.\"UnitSet\" ) as UNITSETNAME  ";
            WQ += ",ptd.\"UnitSet2\" AS UNITSET2 ";
            WQ += ",( select \"Code\" from \"UnitSet\" where \"Oid\" = ptd.\"UnitSet2\" ) as UNITSETNAME2  ";
            WQ += ",cpt.\"Carpan\" * cpt.\"Quantity\" * ptd.\"BaseUnitQuantity\" * ( ";
            WQ += "case COALESCE(p.\"SarfOrani\", 0) ";
            WQ += "when 0 then 1 ";
            WQ += "when null then 1 ";
            WQ += "else (p.\"SarfOrani\" / 100) + 1 ";
            WQ += "end ";
            WQ += ") as ANABIRIMSARFIYAT ";
            WQ += ",cpt.\"Carpan\" * cpt.\"Quantity\" * ptd.\"Quantity\" * ( ";
            WQ += "case COALESCE(p.\"SarfOrani\", 0) ";
            WQ += "when 0 then 1 ";
            WQ += "when null then 1 ";
            WQ += "else (p.\"SarfOrani\" / 100) + 1 ";
            WQ += "end ";
            WQ += ") as SARFIYAT ";
            WQ += "from \"CuttingProductTree\" as cpt ";
            WQ += "RIGHT JOIN \"CuttingPieces\" as cp on cp.\"Oid\" = cpt.\"CuttingPieces\" ";
            WQ += "LEFT JOIN \"ProductTreeDetail\" as ptd on ptd.\"ProductTree\" = cpt.\"ProductTree\" ";
            WQ += "and ptd.\"GCRecord\" is null ";
            WQ += "LEFT JOIN \"Product\" as p on p.\"Oid\" = ptd.\"Product\" ";
            WQ += "where cpt.\"GCRecord\" is null ";
            WQ += "and cp.\"CuttingModel\" = '" + EscapeSql(ModulOid) + "' ";
            WQ += "UNION ALL ";
            WQ += "select p.\"Oid\",p.\"PrdoductType\" ,p.\"ProductGroup\" ,p.\"ProductSubGroup\"  ,p.\"Name\"  ";
            WQ += " ,cp.\"UnitSet\" AS UNITSET ";
            WQ += ",( select \"Code\" from \"UnitSet\" where \"Oid\" = cp.\"UnitSet\" ) as UNITSETNAME ";
            WQ += ",cp.\"UnitSet2\" AS UNITSET2 ";
            WQ += ",( select \"Code\" from \"UnitSet\" where \"Oid\" = cp.\"UnitSet2\" ) as UNITSETNAME2  ";
            WQ += ", COALESCE(cpt.\"PackageQuantity\" , 1) *  cp.\"BaseUnitQuantity\" * COALESCE(c.\"Quantity\" , 1) * ";
            WQ += "( case COALESCE(p.\"SarfOrani\", 0) ";
            WQ += "when 0 then 1 when null then 1 else (p.\"SarfOrani\" / 100) + 1 ";
            WQ += "end ";
            WQ += ") as ANABIRIMSARFIYAT , ";
            WQ += " COALESCE(cpt.\"PackageQuantity\" , 1) *  cp.\"Quantity\" * COALESCE(c.\"Quantity\" , 1) * ";
            WQ += "( case COALESCE(p.\"SarfOrani\", 0) when 0 then 1 when null then 1 else (p.\"SarfOrani\" / 100) + 1 ";
            WQ += "end ";
            WQ += ") AS SARFIYAT ";
            WQ += "from \"CuttingProduct\" as cp ";
            WQ += "LEFT JOIN \"Product\" as p  on p.\"Oid\" = cp.\"Product\" ";
            WQ += "LEFT JOIN \"CuttingPieces\" as c on c.\"Oid\" = cp.\"CuttingPieces\" ";
            WQ += "LEFT JOIN \"CuttingPackage\" as cpt on cpt.\"Oid\" = cp.\"CuttingPackage\" ";
            // Direct cutting products use the same package and piece multipliers, each defaulting
            // to 1.
            WQ += "where cp.\"GCRecord\" is null ";
            WQ += "and cp.\"CuttingModel\" = '" + EscapeSql(ModulOid) + "' ";
            WQ += " UNION ALL	";
            WQ += "select p.\"Oid\",p.\"PrdoductType\" "     ;
            WQ += "	,p.\"ProductGroup\" ";
            WQ += "		,p.\"ProductSubGroup\" ";
            WQ += "		,p.\"Name\" ";
            WQ += "		,cp.\"UnitSet\" AS UNITSET ";
            WQ += "		,( ";
            WQ += "            select \"Code\" ";
            WQ += "            from \"UnitSet\" ";
            WQ += "            where \"Oid\" = cp.\"UnitSet\" ";
            WQ += "			) as UNITSETNAME ";
            WQ += "		,cp.\"UnitSet2\" AS UNITSET2 ";
            WQ += "		,( ";
            WQ += "            select \"Code\" ";
            WQ += "            from \"UnitSet\" ";
            WQ += "            where \"Oid\" = cp.\"UnitSet2\" ";
            WQ += "			) as UNITSETNAME2 ";
            WQ += "		,cp.\"BaseUnitQuantity\" * COALESCE(cps.\"PackageQuantity\" , 1) * ( ";
            WQ += "			case COALESCE(p.\"SarfOrani\", 0) ";
            WQ += "                when 0 ";
            WQ += "                    then 1 ";
            WQ += "                when null ";
            WQ += "                    then 1 ";
            WQ += "                else (p.\"SarfOrani\" / 100) + 1 ";
            WQ += "                end ";
            WQ += "		) as ANABIRIMSARFIYAT ";
            WQ += "		,cp.\"Quantity\" * COALESCE(cps.\"PackageQuantity\" , 1) * ( ";
            WQ += "			case COALESCE(p.\"SarfOrani\", 0)  ";
            WQ += "                when 0 ";
            WQ += "                    then 1 ";
            WQ += "                when null ";
            WQ += "                    then 1 ";
            WQ += "                else (p.\"SarfOrani\" / 100) + 1 ";
            WQ += "                end ";
            WQ += "		) AS SARFIYAT ";
            WQ += "    from \"CuttingProductVaryant\" as cp ";
            WQ += "    LEFT JOIN \"CuttingPackage\" as cps on cps.\"Oid\" = cp.\"CuttingPackage\" ";
            WQ += "    LEFT JOIN \"Product\" as p on p.\"Oid\" = cp.\"Product\"";
            WQ += "    left join \"Variant\" as v on  v.\"Oid\"=cp.\"Variant\"";
            WQ += "    where cp.\"GCRecord\" is null and ";
            // An empty VariantOid selects the default variant. This value is also passed unchanged
            // to the nested models.
            if (VariantOid != "")
            {
                WQ += " v.\"Oid\" =" + "'" + EscapeSql(VariantOid) + "' ";
            }
            else
            {
                WQ += " v.\"Default\" =1 ";
            }
            WQ += "        and cp.\"CuttingModel\" = '" + EscapeSql(ModulOid) + "'";
            WQ += "";
            WQ += " ) as MALZEMELER ";
            WQ += "LEFT JOIN \"ProductGroup\" as pg on pg.\"Oid\" = MALZEMELER.\"ProductGroup\" ";
            WQ += "LEFT JOIN \"ProductSubGroup\" as pgs on pgs.\"Oid\" = MALZEMELER.\"ProductSubGroup\" ";
            // Rows without a resolved product are dropped before grouping, as in the undiscounted
            // method.
            WQ += "where MALZEMELER.\"Oid\" is not null ";
            WQ += "group by MALZEMELER.\"Oid\",MALZEMELER.\"PrdoductType\" ";
            WQ += ",MALZEMELER.\"ProductGroup\" ,MALZEMELER.\"ProductSubGroup\" ";
            WQ += ",MALZEMELER.\"Name\" ";
            WQ += ",pg.\"Oid\" ,pgs.\"Oid\" ";
            WQ += ",pg.\"Name\" ,pgs.\"Name\"";
            WQ += ",pgs.\"WarehouseEntryWillBeConsumable\"";
            WQ += ",pgs.\"ProcessTobeReserved\"";
            WQ += ",pgs.\"ProcessNameTobeReserved\" ";
            WQ += ",pgs.\"ProcessConsumablesActive\" ";
            WQ += " ,MALZEMELER.\"UNITSET\" ";
            WQ += ",MALZEMELER.\"UNITSETNAME\" ";
            WQ += ",MALZEMELER.\"UNITSET2\" ";
            WQ += ",MALZEMELER.\"UNITSETNAME2\" ";
            WQ += ") as t ";
            WQ += "    left join \"Currency\" as cur on cur.\"Oid\"=t.\"CURRENCY\"";
            // The rate join again requires a CurrencyLine dated exactly d1. A product without one
            // contributes 0 to TOTAL.
            WQ += "    left join \"CurrencyLine\" as cl on cl.\"Currency\"=cur.\"Oid\" and cl.\"CurrencyStatu\"=0 and cl.\"Date\"= cast('" + d1.ToString("yyyy-MM-dd") + "' as timestamp) ";
            WQ += "GROUP BY T.\"POID\",T.\"PrdoductType\"";
            DataTable dtMalzeme = fb.TabloCek(WQ, Provider);
            if (dtMalzeme != null)
            {
                for (int i = 0; i < dtMalzeme.Rows.Count; i++)
                {
                    // Type "2" items use the discounted TOTAL when it is positive, and otherwise
                    // use their own cutting model.
                    if (dtMalzeme.Rows[i]["PrdoductType"].ToString() == "2")// üretimse
                    {
                        if (Convert.ToDouble(dtMalzeme.Rows[i]["TOTAL"]) > 0)
                        {
                            toplammaliyet += Convert.ToDouble(dtMalzeme.Rows[i]["TOTAL"]);
                        }
                        else
                        {
                            // Only active products are looked up for a cutting model, the same as
                            // in the undiscounted method.
                            string WQ2 = "select \"CuttingModel\" from \"Product\" where \"Oid\"='" + EscapeSql(dtMalzeme.Rows[i]["POID"].ToString()) + "' and \"IsActive\"=1";
                            DataRow dr2 = fb.Satir(WQ2, Provider);
                            if (dr2 != null)
                            {
                                if (dr2["CuttingModel"] != null)
                                {
                                    // The nested call keeps discounted pricing for the sub-model,
                                    // and its result is scaled by the consumed base quantity.
                                    toplammaliyet += Convert.ToDouble(dtMalzeme.Rows[i]["HOMEQUANTITY"]) * GetCoastPurchaseDiscountCuttingModulProductTree(Provider, dr2["CuttingModel"].ToString(), d1, VariantOid);
                                    // This added part is independent of the discount and is the
                                    // same as in the undiscounted method.
                                    toplammaliyet += Convert.ToDouble(dtMalzeme.Rows[i]["HOMEQUANTITY"]) * GetCoastAdamxCuttingModulProductTree(Provider, dr2["CuttingModel"].ToString());
                                }
                            }

                        }


                    }
                    else
                    {
                        // Non-type-2 materials add their discounted TOTAL, which can be 0.
                        toplammaliyet += Convert.ToDouble(dtMalzeme.Rows[i]["TOTAL"]);
                    }
                }

            }

            // The result is the discounted material cost of the model plus its nested sub-model
            // costs.
            return toplammaliyet;
        }


    }
}
