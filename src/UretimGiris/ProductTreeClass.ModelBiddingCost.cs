/*
 * Computes the bid-based material cost of a cutting model. It builds one large SQL query, runs it
 * through sqlFirebird and adds up the per-product totals it returns. The query collects the
 * products a model consumes from four union arms: product trees under packages, product trees
 * under pieces, direct products and variant products. It sums each product's consumed
 * HOMEQUANTITY, prices it with the newest matching bid line and converts it with the currency rate
 * of the day d1. The two methods differ only in the bid price: the first uses the line price as
 * is, the second subtracts the line and customer discounts. A type 2 product with no positive
 * total is costed by recursing into its own cutting model and adding
 * GetCoastAdamxCuttingModulProductTree for it.
 */
using System;
using System.Data;
using System.Windows.Forms;

namespace Mobile_Socket.UretimGiris
{
    public static partial class ProductTreeClass
    {
        /// <summary>
        /// Returns the summed, rate-converted bid cost of the materials of cutting model ModulOid
        /// on date d1. VariantOid picks which variant rows take part, and an empty string means the
        /// default variants. Provider is handed to the query helper, to the product lookups and to
        /// both nested cost calls. The result is 0 when the query yields no table or no rows. A
        /// product with no matching bid, no currency or no rate for d1 adds 0.
        /// </summary>
        public static double GetCoastBiddingCuttingModulProductTree(string Provider, string ModulOid, DateTime d1, string VariantOid = "")
        {
            // One helper instance runs both the main cost query, through TabloCek, and the
            // per-product model lookups, through Satir. Each recursive call creates its own
            // instance.
            sqlFirebird nesnesqlFirebird = new sqlFirebird();
            

            // Running total of product costs. It stays 0 and is returned as such when the query
            // gives a null or empty table.
            double toplammaliyet = 0;
            // The outer select groups by POID and PrdoductType, giving one row per product and
            // type. TOTAL is sum(HOMEQUANTITY * PRICE * Rate), wrapped in COALESCE so a missing
            // price, currency or rate yields 0 instead of null. Table t prices each product with
            // the newest bid line whose bid has status 2 and type 0: (line Quantity /
            // BaseUnitQuantity) * Price, with a zero Quantity or BaseUnitQuantity read as 1. For
            // example, Quantity 12, BaseUnitQuantity 4 and Price 10 give PRICE 30; with
            // HOMEQUANTITY 3 and Rate 2, TOTAL is 180. CURRENCY comes from a second subquery with
            // the same filter and date order.
            string sqlparcacostranking = "select T.\"POID\",T.\"PrdoductType\", COALESCE(sum(t.\"HOMEQUANTITY\"* t.\"PRICE\"*cl.\"Rate\"),0) AS TOTAL, COALESCE(sum(t.\"HOMEQUANTITY\"),0) AS HOMEQUANTITY " +
                                            "  from (select MALZEMELER.\"Oid\" as POID " +
                                            "       ,MALZEMELER.\"PrdoductType\" " +
                                            "       , '' PRODUCTPRICE" +
                                            "       ,0.0 AS PRODUCTTOTAL" +
                                            "       ,'' as AVERAGEPRICE" +
                                            "       , 0.0 as AVERAGETOTAL" +
                                            "       ,'' as THEBIDDINGPRICE" +
                                            "       , '' as THEENDPURCHASEPRICE" +
                                            "       , 0.0 as LASTPURCHASETOTAL" +
                                            "       , 0.0 as BIDDINGTOTAL" +
                                            " " +
                                                 " ,MALZEMELER.\"Name\" as PNAME " +
                                                 " ,MALZEMELER.\"ProductGroup\" AS GOID " +
                                                 " ,MALZEMELER.\"ProductSubGroup\" AS SGOID " +
                                                 " ,pg.\"Name\" AS GNAME " +
                                                 " ,pgs.\"Name\" AS SGNAME" +
                                                 " ,pgs.\"WarehouseEntryWillBeConsumable\"" +
                                                 " ,pgs.\"ProcessTobeReserved\"" +
                                                 " ,pgs.\"ProcessNameTobeReserved\" " +
                                                 " ,pgs.\"ProcessConsumablesActive\"  " +
                                                 " ,MALZEMELER.\"UNITSET\"" +
                                                 " ,MALZEMELER.\"UNITSETNAME\"" +
                                                 " ,MALZEMELER.\"UNITSET2\"" +
                                                 " ,MALZEMELER.\"UNITSETNAME2\" " +
                                                 " ,sum(MALZEMELER.\"ANABIRIMSARFIYAT\") as HOMEQUANTITY" +
                                                 " ,sum(MALZEMELER.\"SARFIYAT\") as QUANTITY" +
                                                 ", COALESCE((select first 1((COALESCE(iif(bl.\"Quantity\" = 0, 1, bl.\"Quantity\"), 1) / COALESCE(iif(bl.\"BaseUnitQuantity\" = 0, 1, bl.\"BaseUnitQuantity\"), 1)) * COALESCE(iif(bl.\"Price\" = 0, 0, bl.\"Price\"), 0))" +
                                                " from \"BiddingLine\" as bl LEFT JOIN \"Bidding\" as b on bl.\"Bidding\" = b.\"Oid\" where bl.\"GCRecord\" is null " +
                                                " and b.\"BiddingStatus\" = 2 " +
                                                    " and b.\"BiddingType\" = 0 and bl.\"Product\" =MALZEMELER.\"Oid\" order by b.\"Date\" desc), 0) AS PRICE " +
                                                    " , (select first 1 bl.\"Currency\" " +
                                                    " from \"BiddingLine\" as bl LEFT JOIN \"Bidding\" as b on bl.\"Bidding\" = b.\"Oid\" where bl.\"GCRecord\" is null " +
                                                " and b.\"BiddingStatus\" = 2 " +
                                                 " and b.\"BiddingType\" = 0 and bl.\"Product\" =MALZEMELER.\"Oid\" order by b.\"Date\" desc) AS CURRENCY " +
                                "from (  " +
                                        " select p.\"Oid\" " +
                                        " , p.\"PrdoductType\"" +
                                        " ,p.\"ProductGroup\" " +
                                        " ,p.\"ProductSubGroup\" " +
                                        " ,p.\"Name\" " +
                                        " ,ptd.\"UnitSet\" AS UNITSET " +
                                        " ,( " +
                                            "     select \"Code\" " +
                                            "     from \"UnitSet\" " +
                                            "     where \"Oid\" = ptd.\"UnitSet\" " +
                                          " ) as UNITSETNAME " +
                                        " ,ptd.\"UnitSet2\" AS UNITSET2 " +
                                        " ,( " +
                                         "     select \"Code\" " +
                                         "     from \"UnitSet\" " +
                                         "     where \"Oid\" = ptd.\"UnitSet2\" " +
                                         " ) as UNITSETNAME2 " +
                                        " ,cpt.\"Carpan\" " +
                                         " * cpt.\"Quantity\" " +
                                         " * ptd.\"BaseUnitQuantity\" " +
                                         " * ( " +
                                         " case COALESCE(p.\"SarfOrani\", 0) " +
                                         " when 0 " +
                                         "                         then 1 " +
                                         "                     when null " +
                                         "                         then 1 " +
                                         "                     else (p.\"SarfOrani\" / 100) + 1 " +
                                         "                     end " +
                                         " )" +
                                         " as ANABIRIMSARFIYAT " +
                                         " ,cpt.\"Carpan\" " +
                                         " * cpt.\"Quantity\" " +
                                         " * ptd.\"Quantity\" " +
                                         " * ( " +
                                         "     case COALESCE(p.\"SarfOrani\", 0) " +
                                         "     when 0 " +
                                         "         then 1 " +
                                         "     when null " +
                                         "         then 1 " +
                                         "     else (p.\"SarfOrani\" / 100) + 1 " +
                                         "     end " +
                                         " ) as SARFIYAT " +
                                        "from \"CuttingProductTree\" as cpt " +
                                         "RIGHT JOIN \"CuttingPackage\" as cp on cp.\"Oid\" = cpt.\"CuttingPackage\" " +
                                         " LEFT JOIN \"ProductTreeDetail\" as ptd on ptd.\"ProductTree\" = cpt.\"ProductTree\" and ptd.\"GCRecord\" is null " +
                                         " LEFT JOIN \"Product\" as p on p.\"Oid\" = ptd.\"Product\" " +
                                         " where cpt.\"GCRecord\" is null " +
                                         " and cp.\"CuttingModel\" = '" + EscapeSql(ModulOid) + "' " +
                                         " UNION ALL " +
                                         " select p.\"Oid\",p.\"PrdoductType\" " +
                                         " ,p.\"ProductGroup\" " +
                                         " ,p.\"ProductSubGroup\" " +
                                         " ,p.\"Name\" " +
                                         " ,ptd.\"UnitSet\" AS UNITSET " +
                                         " ,( " +
                                         " select \"Code\" " +
                                         "     from \"UnitSet\" " +
                                         "     where \"Oid\" = ptd.\"UnitSet\" " +
                                         " ) as UNITSETNAME " +
                                         " ,ptd.\"UnitSet2\" AS UNITSET2 " +
                                         " ,( " +
                                         "     select \"Code\" " +
                                         "     from \"UnitSet\" " +
                                         "     where \"Oid\" = ptd.\"UnitSet2\" " +
                                         " ) as UNITSETNAME2 " +
                                         " ,cpt.\"Carpan\" " +
                                         " * cpt.\"Quantity\" " +
                                         " * ptd.\"BaseUnitQuantity\" " +
                                         " * ( " +
                                         "     case COALESCE(p.\"SarfOrani\", 0) " +
                                         "         when 0 " +
                                         "             then 1 " +
                                         "         when null " +
                                         "             then 1 " +
                                         "         else (p.\"SarfOrani\" / 100) + 1 " +
                                         "         end " +
                                         "     )" +
                                         " as ANABIRIMSARFIYAT " +
                                         " ,cpt.\"Carpan\" " +
                                         " * cpt.\"Quantity\" " +
                                         " * ptd.\"Quantity\" " +
                                         " * ( " +
                                         "     case COALESCE(p.\"SarfOrani\", 0) " +
                                         "         when 0 " +
                                         "             then 1 " +
                                         "         when null " +
                                         "             then 1 " +
                                         "         else (p.\"SarfOrani\" / 100) + 1 " +
                                         "         end " +
                                         "     ) as SARFIYAT " +
                                         " from \"CuttingProductTree\" as cpt " +
                                         " RIGHT JOIN \"CuttingPieces\" as cp on cp.\"Oid\" = cpt.\"CuttingPieces\" " +
                                         " LEFT JOIN \"ProductTreeDetail\" as ptd on ptd.\"ProductTree\" = cpt.\"ProductTree\" " +
                                         "and ptd.\"GCRecord\" is null " +
                                         " LEFT JOIN \"Product\" as p on p.\"Oid\" = ptd.\"Product\" " +
                                         " where cpt.\"GCRecord\" is null " +
                                         " and cp.\"CuttingModel\" = '" + EscapeSql(ModulOid) + "' " +
                                         " UNION ALL " +
                                         " select p.\"Oid\",p.\"PrdoductType\" " +
                                         ",p.\"ProductGroup\" " +
                                         ",p.\"ProductSubGroup\" " +
                                         ",p.\"Name\" " +
                                         " ,cp.\"UnitSet\" AS UNITSET " +
                                         " ,( " +
                                         "     select \"Code\" " +
                                         "     from \"UnitSet\" " +
                                         "     where \"Oid\" = cp.\"UnitSet\" " +
                                         " ) as UNITSETNAME " +
                                         " ,cp.\"UnitSet2\" AS UNITSET2 " +
                                         " ,( " +
                                         "     select \"Code\" " +
                                         "     from \"UnitSet\" " +
                                         "     where \"Oid\" = cp.\"UnitSet2\" " +
                                         " ) as UNITSETNAME2 " +
                                         " , COALESCE(cpt.\"PackageQuantity\" , 1) " +
                                         " *  cp.\"BaseUnitQuantity\" " +
                                         " * COALESCE(c.\"Quantity\" , 1) " +
                                         " * ( " +
                                         "     case COALESCE(p.\"SarfOrani\", 0) " +
                                         "         when 0 " +
                                         "             then 1 " +
                                         "         when null " +
                                         "             then 1 " +
                                         "         else (p.\"SarfOrani\" / 100) + 1 " +
                                         "         end " +
                                         "     ) as ANABIRIMSARFIYAT " +
                                         " , COALESCE(cpt.\"PackageQuantity\" , 1) " +
                                         " *  cp.\"Quantity\" " +
                                         " * COALESCE(c.\"Quantity\" , 1) " +
                                         " * ( " +
                                         "     case COALESCE(p.\"SarfOrani\", 0) " +
                                         "         when 0 " +
                                         "             then 1 " +
                                         "         when null " +
                                         "             then 1 " +
                                         "         else (p.\"SarfOrani\" / 100) + 1 " +
                                         "         end " +
                                         "     ) AS SARFIYAT " +
                                         " from \"CuttingProduct\" as cp " +
                                         " LEFT JOIN \"Product\" as p on p.\"Oid\" = cp.\"Product\" " +
                                         " LEFT JOIN \"CuttingPieces\" as c on c.\"Oid\" = cp.\"CuttingPieces\" " +
                                         " LEFT JOIN \"CuttingPackage\" as cpt on cpt.\"Oid\" = cp.\"CuttingPackage\" " +
                                         " where cp.\"GCRecord\" is null " +
                                " and cp.\"CuttingModel\" = '" + EscapeSql(ModulOid) + "' " +
                                        " ";

            // Variant products are multiplied by the package quantity, or by 1 for a variant row
            // with no package.
            sqlparcacostranking += " 	" +
                 "UNION ALL" +
                 "	select p.\"Oid\" " +
                 "   ,p.\"PrdoductType\"" +
                 "	,p.\"ProductGroup\" " +
                 "		,p.\"ProductSubGroup\" " +
                 "		,p.\"Name\" " +
                 "		,cp.\"UnitSet\" AS UNITSET " +
                 "		,( " +
                 "             select \"Code\" " +
                 "             from \"UnitSet\" " +
                 "             where \"Oid\" = cp.\"UnitSet\" " +
                 "			) as UNITSETNAME " +
                 "		,cp.\"UnitSet2\" AS UNITSET2 " +
                 "		,( " +
                 "             select \"Code\" " +
                 "             from \"UnitSet\" " +
                 "             where \"Oid\" = cp.\"UnitSet2\" " +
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
                 "    where cp.\"GCRecord\" is null and ";
            // Variant rows are narrowed to the variant passed in or, when VariantOid is empty, to
            // default variants. The condition follows the trailing 'and' of the where clause, so
            // one of these two branches must always append text to keep the SQL complete.
            if (VariantOid != "")
            {
                // The variant Oid is passed through EscapeSql before being quoted into the SQL, as
                // ModulOid and POID are elsewhere in this file.
                sqlparcacostranking += " v.\"Oid\" ='" + EscapeSql(VariantOid) + "' ";
            }
            else
            {
                // With no variant given, only rows whose Variant has Default = 1 are kept. A
                // variant row whose Variant does not resolve leaves v null through the left join,
                // so v.Default = 1 is not true and the row drops out.
                sqlparcacostranking += " v.\"Default\" =1 ";
            }


            // This ModulOid filter closes the variant arm, and the other three arms carry the same
            // filter. Each arm gives a product's consumption twice: as ANABIRIMSARFIYAT, built
            // from BaseUnitQuantity, and as SARFIYAT, built from Quantity. Both are multiplied by
            // 1 when SarfOrani is 0 or null and by SarfOrani / 100 + 1 otherwise. Tree arms
            // multiply Carpan * tree Quantity * detail quantity, so Carpan 2, Quantity 3 and
            // BaseUnitQuantity 4 with SarfOrani 0 give 24. The direct-product arm reads a missing
            // PackageQuantity or pieces Quantity as 1.
            sqlparcacostranking += "         and cp.\"CuttingModel\" = '" + EscapeSql(ModulOid) + "'\t";
            // Closes MALZEMELER and drops its rows with a null product Oid. These include the
            // empty product columns that the right and left joins of the tree arms produce for a
            // package or piece with no tree detail. Inside t, rows are grouped per product
            // together with its group, subgroup, flag and unit-set columns, so a product with two
            // unit-set pairs forms two rows of t that the outer GROUP BY sums back into one. The
            // rate comes from the CurrencyLine with CurrencyStatu 0 whose Date equals midnight of
            // d1's date; without such a line, TOTAL is 0.
            sqlparcacostranking += "  ) as MALZEMELER " +
                                    "LEFT JOIN \"ProductGroup\" as pg on pg.\"Oid\" = MALZEMELER.\"ProductGroup\" " +
                                    "LEFT JOIN \"ProductSubGroup\" as pgs on pgs.\"Oid\" = MALZEMELER.\"ProductSubGroup\" " +
                                    " where MALZEMELER.\"Oid\" is not null group by MALZEMELER.\"Oid\"" +
                                    ",MALZEMELER.\"PrdoductType\" " +
                                    ",MALZEMELER.\"ProductGroup\" " +
                                    ",MALZEMELER.\"ProductSubGroup\" " +
                                    ",MALZEMELER.\"Name\" " +
                                    ",pg.\"Oid\" " +
                                    ",pgs.\"Oid\" " +
                                    ",pg.\"Name\" " +
                                    ",pgs.\"Name\"" +
                                    ",pgs.\"WarehouseEntryWillBeConsumable\"" +
                                    ",pgs.\"ProcessTobeReserved\"" +
                                    ",pgs.\"ProcessNameTobeReserved\" " +
                                    ",pgs.\"ProcessConsumablesActive\"  " +
                                    ",MALZEMELER.\"UNITSET\"" +
                                    ",MALZEMELER.\"UNITSETNAME\"" +
                                    ",MALZEMELER.\"UNITSET2\"" +
                                    ",MALZEMELER.\"UNITSETNAME2\" " +

                                    " ) as t" +
                                    "     left join \"Currency\" as cur on cur.\"Oid\"=t.\"CURRENCY\"" +
                                    $"     left join \"CurrencyLine\" as cl on cl.\"Currency\"=cur.\"Oid\" and cl.\"CurrencyStatu\"=0 and cl.\"Date\"= cast('{d1.ToString("yyyy-MM-dd")}' as timestamp) GROUP BY T.\"POID\",T.\"PrdoductType\"";


            DataTable dtparcacostranking = nesnesqlFirebird.TabloCek(sqlparcacostranking, Provider);

            // A null table from TabloCek skips the loop, and the method returns 0.
            if (dtparcacostranking != null)
            {
                // Each product row adds only its own amount: either TOTAL or, for a type 2 row
                // without a positive TOTAL, its nested model cost scaled by HOMEQUANTITY. No other
                // value is carried from one row to the next.
                for (int i = 0; i < dtparcacostranking.Rows.Count; i++)
                {
                    // Only products whose PrdoductType reads as the text 2 may fall back to a
                    // nested model. Every other type takes TOTAL as it stands.
                    if (dtparcacostranking.Rows[i]["PrdoductType"].ToString() == "2")
                    {
                        // A positive TOTAL is taken as the product's cost, and the product's own
                        // cutting model is then never examined. A TOTAL of 0, for example from a
                        // missing bid or rate, sends the product to the lookup below.
                        if (Convert.ToDouble(dtparcacostranking.Rows[i]["TOTAL"]) > 0)
                        {
                            toplammaliyet += Convert.ToDouble(dtparcacostranking.Rows[i]["TOTAL"]);
                        }
                        else
                        {
                            // Looks up the product's own cutting model, but only for an active
                            // product (IsActive = 1). POID is escaped before it is quoted.
                            string sqlmodelkontrol = "select \"CuttingModel\" from \"Product\" where \"Oid\"='" + EscapeSql(dtparcacostranking.Rows[i]["POID"].ToString()) + "' and \"IsActive\"=1";
                            // A null row from Satir, as for an unknown or inactive product, leaves
                            // this product adding nothing to the total.
                            DataRow modelkontrolsatir = nesnesqlFirebird.Satir(sqlmodelkontrol, Provider);

                            if (modelkontrolsatir != null)
                            {
                                // The nested model Oid is passed on with the same Provider, date
                                // and VariantOid. Every level of the recursion therefore uses the
                                // same rate day and the same variant rule, and the depth follows
                                // how deeply models contain products that have models of their
                                // own.
                                if (modelkontrolsatir["CuttingModel"] != null)
                                {
                                    // The nested cost adds two things: material from bids and the
                                    // value from GetCoastAdamxCuttingModulProductTree for that
                                    // model. Each counts once per base unit consumed.
                                    toplammaliyet += Convert.ToDouble(dtparcacostranking.Rows[i]["HOMEQUANTITY"]) * GetCoastBiddingCuttingModulProductTree(Provider, modelkontrolsatir["CuttingModel"].ToString(), d1, VariantOid);
                                    // Both nested amounts are scaled by the same HOMEQUANTITY. If
                                    // HOMEQUANTITY is 2, the nested bid cost is 50 and the other
                                    // call returns 5, the row adds 2 * 50 + 2 * 5 = 110.
                                    toplammaliyet += Convert.ToDouble(dtparcacostranking.Rows[i]["HOMEQUANTITY"]) * GetCoastAdamxCuttingModulProductTree(Provider, modelkontrolsatir["CuttingModel"].ToString());

                                }
                            }

                        }
                    }
                    else
                    {
                        // A product of any other type adds TOTAL even when it is 0. A product with
                        // no matching bid, currency or rate for d1 therefore adds nothing and
                        // triggers no nested lookup.
                        toplammaliyet += Convert.ToDouble(dtparcacostranking.Rows[i]["TOTAL"]);
                    }

                }
            }




            // The sum over all product rows, including nested model costs already multiplied by
            // their quantities.
            return toplammaliyet;
        }
        /// <summary>
        /// Computes the same cost as GetCoastBiddingCuttingModulProductTree for ModulOid on d1 with
        /// the same variant rule, except that each bid price is first reduced by the bid line
        /// discount plus the discount of the bid's customer. Nested type 2 products recurse into
        /// this discounted method, so the discounts apply at every level. The
        /// GetCoastAdamxCuttingModulProductTree part is added exactly as in the first method.
        /// </summary>
        public static double GetCoastBiddingDiscountCuttingModulProductTree(string Provider, string ModulOid, DateTime d1, string VariantOid = "")
        {
            // A fresh query helper per call, used for both the main query and the product lookups;
            // recursive calls build their own.
            sqlFirebird nesnesqlFirebird = new sqlFirebird();


            // Accumulator for discounted product costs. It is returned as 0 when the query gives
            // no table or no rows.
            double toplammaliyet = 0;
            // Matches the first method's select except for PRICE. The newest bid line with status
            // 2 and type 0 is priced at Price - Price * (DisCount + customer Discount) / 100, with
            // a missing customer discount read as 0. For example, Price 100, DisCount 10, customer
            // Discount 5, Quantity 12 and BaseUnitQuantity 4 give 85 * 3 = 255. A null line
            // DisCount makes the discounted price null, so the inner COALESCE turns it into 0.
            // CURRENCY still comes from a subquery without the Customer join but with the same
            // filter and date order.
            string sqlparcacostranking = "select T.\"POID\",T.\"PrdoductType\", COALESCE(sum(t.\"HOMEQUANTITY\"* t.\"PRICE\"*cl.\"Rate\"),0) AS TOTAL, COALESCE(sum(t.\"HOMEQUANTITY\"),0) AS HOMEQUANTITY " +
                                            "  from (select MALZEMELER.\"Oid\" as POID " +
                                            "       ,MALZEMELER.\"PrdoductType\" " +
                                            "       , '' PRODUCTPRICE" +
                                            "       ,0.0 AS PRODUCTTOTAL" +
                                            "       ,'' as AVERAGEPRICE" +
                                            "       , 0.0 as AVERAGETOTAL" +
                                            "       ,'' as THEBIDDINGPRICE" +
                                            "       , '' as THEENDPURCHASEPRICE" +
                                            "       , 0.0 as LASTPURCHASETOTAL" +
                                            "       , 0.0 as BIDDINGTOTAL" +
                                            " " +
                                                 " ,MALZEMELER.\"Name\" as PNAME " +
                                                 " ,MALZEMELER.\"ProductGroup\" AS GOID " +
                                                 " ,MALZEMELER.\"ProductSubGroup\" AS SGOID " +
                                                 " ,pg.\"Name\" AS GNAME " +
                                                 " ,pgs.\"Name\" AS SGNAME" +
                                                 " ,pgs.\"WarehouseEntryWillBeConsumable\"" +
                                                 " ,pgs.\"ProcessTobeReserved\"" +
                                                 " ,pgs.\"ProcessNameTobeReserved\" " +
                                                 " ,pgs.\"ProcessConsumablesActive\"  " +
                                                 " ,MALZEMELER.\"UNITSET\"" +
                                                 " ,MALZEMELER.\"UNITSETNAME\"" +
                                                 " ,MALZEMELER.\"UNITSET2\"" +
                                                 " ,MALZEMELER.\"UNITSETNAME2\" " +
                                                 " ,sum(MALZEMELER.\"ANABIRIMSARFIYAT\") as HOMEQUANTITY" +
                                                 " ,sum(MALZEMELER.\"SARFIYAT\") as QUANTITY" +
                                                 ", COALESCE((select first 1((COALESCE(iif(bl.\"Quantity\" = 0, 1, bl.\"Quantity\"), 1) / COALESCE(iif(bl.\"BaseUnitQuantity\" = 0, 1, bl.\"BaseUnitQuantity\"), 1)) * COALESCE(iif((bl.\"Price\" - (bl.\"Price\" * (bl.\"DisCount\"+COALESCE(c.\"Discount\",0) ) / 100))  = 0, 0, (bl.\"Price\" - (bl.\"Price\" * (bl.\"DisCount\"+COALESCE(c.\"Discount\",0) ) / 100))), 0))" +
                                                " from \"BiddingLine\" as bl LEFT JOIN \"Bidding\" as b on bl.\"Bidding\" = b.\"Oid\" left join \"Customer\" as c on c.\"Oid\"=b.\"Customer\" where bl.\"GCRecord\" is null " +
                                                " and b.\"BiddingStatus\" = 2 " +
                                                    " and b.\"BiddingType\" = 0 and bl.\"Product\" =MALZEMELER.\"Oid\" order by b.\"Date\" desc), 0) AS PRICE " +
                                                    " , (select first 1 bl.\"Currency\" " +
                                                    " from \"BiddingLine\" as bl LEFT JOIN \"Bidding\" as b on bl.\"Bidding\" = b.\"Oid\" where bl.\"GCRecord\" is null " +
                                                " and b.\"BiddingStatus\" = 2 " +
                                                 " and b.\"BiddingType\" = 0 and bl.\"Product\" =MALZEMELER.\"Oid\" order by b.\"Date\" desc) AS CURRENCY " +
                                "from (  " +
                                        " select p.\"Oid\",p.\"PrdoductType\" " +
                                        " ,p.\"ProductGroup\" " +
                                        " ,p.\"ProductSubGroup\" " +
                                        " ,p.\"Name\" " +
                                        " ,ptd.\"UnitSet\" AS UNITSET " +
                                        " ,( " +
                                            "     select \"Code\" " +
                                            "     from \"UnitSet\" " +
                                            "     where \"Oid\" = ptd.\"UnitSet\" " +
                                          " ) as UNITSETNAME " +
                                        " ,ptd.\"UnitSet2\" AS UNITSET2 " +
                                        " ,( " +
                                         "     select \"Code\" " +
                                         "     from \"UnitSet\" " +
                                         "     where \"Oid\" = ptd.\"UnitSet2\" " +
                                         " ) as UNITSETNAME2 " +
                                        " ,cpt.\"Carpan\" " +
                                         " * cpt.\"Quantity\" " +
                                         " * ptd.\"BaseUnitQuantity\" " +
                                         " * ( " +
                                         " case COALESCE(p.\"SarfOrani\", 0) " +
                                         " when 0 " +
                                         "                         then 1 " +
                                         "                     when null " +
                                         "                         then 1 " +
                                         "                     else (p.\"SarfOrani\" / 100) + 1 " +
                                         "                     end " +
                                         " )" +
                                         " as ANABIRIMSARFIYAT " +
                                         " ,cpt.\"Carpan\" " +
                                         " * cpt.\"Quantity\" " +
                                         " * ptd.\"Quantity\" " +
                                         " * ( " +
                                         "     case COALESCE(p.\"SarfOrani\", 0) " +
                                         "     when 0 " +
                                         "         then 1 " +
                                         "     when null " +
                                         "         then 1 " +
                                         "     else (p.\"SarfOrani\" / 100) + 1 " +
                                         "     end " +
                                         " ) as SARFIYAT " +
                                        "from \"CuttingProductTree\" as cpt " +
                                         "RIGHT JOIN \"CuttingPackage\" as cp on cp.\"Oid\" = cpt.\"CuttingPackage\" " +
                                         " LEFT JOIN \"ProductTreeDetail\" as ptd on ptd.\"ProductTree\" = cpt.\"ProductTree\" and ptd.\"GCRecord\" is null " +
                                         " LEFT JOIN \"Product\" as p on p.\"Oid\" = ptd.\"Product\" " +
                                         " where cpt.\"GCRecord\" is null " +
                                         " and cp.\"CuttingModel\" = '" + EscapeSql(ModulOid) + "' " +
                                         " UNION ALL " +
                                         " select p.\"Oid\",p.\"PrdoductType\" " +
                                         " ,p.\"ProductGroup\" " +
                                         " ,p.\"ProductSubGroup\" " +
                                         " ,p.\"Name\" " +
                                         " ,ptd.\"UnitSet\" AS UNITSET " +
                                         " ,( " +
                                         " select \"Code\" " +
                                         "     from \"UnitSet\" " +
                                         "     where \"Oid\" = ptd.\"UnitSet\" " +
                                         " ) as UNITSETNAME " +
                                         " ,ptd.\"UnitSet2\" AS UNITSET2 " +
                                         " ,( " +
                                         "     select \"Code\" " +
                                         "     from \"UnitSet\" " +
                                         "     where \"Oid\" = ptd.\"UnitSet2\" " +
                                         " ) as UNITSETNAME2 " +
                                         " ,cpt.\"Carpan\" " +
                                         " * cpt.\"Quantity\" " +
                                         " * ptd.\"BaseUnitQuantity\" " +
                                         " * ( " +
                                         "     case COALESCE(p.\"SarfOrani\", 0) " +
                                         "         when 0 " +
                                         "             then 1 " +
                                         "         when null " +
                                         "             then 1 " +
                                         "         else (p.\"SarfOrani\" / 100) + 1 " +
                                         "         end " +
                                         "     )" +
                                         " as ANABIRIMSARFIYAT " +
                                         " ,cpt.\"Carpan\" " +
                                         " * cpt.\"Quantity\" " +
                                         " * ptd.\"Quantity\" " +
                                         " * ( " +
                                         "     case COALESCE(p.\"SarfOrani\", 0) " +
                                         "         when 0 " +
                                         "             then 1 " +
                                         "         when null " +
                                         "             then 1 " +
                                         "         else (p.\"SarfOrani\" / 100) + 1 " +
                                         "         end " +
                                         "     ) as SARFIYAT " +
                                         " from \"CuttingProductTree\" as cpt " +
                                         " RIGHT JOIN \"CuttingPieces\" as cp on cp.\"Oid\" = cpt.\"CuttingPieces\" " +
                                         " LEFT JOIN \"ProductTreeDetail\" as ptd on ptd.\"ProductTree\" = cpt.\"ProductTree\" " +
                                         "and ptd.\"GCRecord\" is null " +
                                         " LEFT JOIN \"Product\" as p on p.\"Oid\" = ptd.\"Product\" " +
                                         " where cpt.\"GCRecord\" is null " +
                                         " and cp.\"CuttingModel\" = '" + EscapeSql(ModulOid) + "' " +
                                         " UNION ALL " +
                                         " select p.\"Oid\",p.\"PrdoductType\" " +
                                         ",p.\"ProductGroup\" " +
                                         ",p.\"ProductSubGroup\" " +
                                         ",p.\"Name\" " +
                                         " ,cp.\"UnitSet\" AS UNITSET " +
                                         " ,( " +
                                         "     select \"Code\" " +
                                         "     from \"UnitSet\" " +
                                         "     where \"Oid\" = cp.\"UnitSet\" " +
                                         " ) as UNITSETNAME " +
                                         " ,cp.\"UnitSet2\" AS UNITSET2 " +
                                         " ,( " +
                                         "     select \"Code\" " +
                                         "     from \"UnitSet\" " +
                                         "     where \"Oid\" = cp.\"UnitSet2\" " +
                                         " ) as UNITSETNAME2 " +
                                         " , COALESCE(cpt.\"PackageQuantity\" , 1) " +
                                         " *  cp.\"BaseUnitQuantity\" " +
                                         " * COALESCE(c.\"Quantity\" , 1) " +
                                         " * ( " +
                                         "     case COALESCE(p.\"SarfOrani\", 0) " +
                                         "         when 0 " +
                                         "             then 1 " +
                                         "         when null " +
                                         "             then 1 " +
                                         "         else (p.\"SarfOrani\" / 100) + 1 " +
                                         "         end " +
                                         "     ) as ANABIRIMSARFIYAT " +
                                         " , COALESCE(cpt.\"PackageQuantity\" , 1) " +
                                         " *  cp.\"Quantity\" " +
                                         " * COALESCE(c.\"Quantity\" , 1) " +
                                         " * ( " +
                                         "     case COALESCE(p.\"SarfOrani\", 0) " +
                                         "         when 0 " +
                                         "             then 1 " +
                                         "         when null " +
                                         "             then 1 " +
                                         "         else (p.\"SarfOrani\" / 100) + 1 " +
                                         "         end " +
                                         "     ) AS SARFIYAT " +
                                         " from \"CuttingProduct\" as cp " +
                                         " LEFT JOIN \"Product\" as p on p.\"Oid\" = cp.\"Product\" " +
                                         " LEFT JOIN \"CuttingPieces\" as c on c.\"Oid\" = cp.\"CuttingPieces\" " +
                                         " LEFT JOIN \"CuttingPackage\" as cpt on cpt.\"Oid\" = cp.\"CuttingPackage\" " +
                                         " where cp.\"GCRecord\" is null " +
                                " and cp.\"CuttingModel\" = '" + EscapeSql(ModulOid) + "' " +
                                        " ";

            // Adds the variant arm: products listed in CuttingProductVaryant for this model. For
            // example, BaseUnitQuantity 2 with PackageQuantity 5 and SarfOrani 0 gives
            // ANABIRIMSARFIYAT 10, and the same row with no package gives 2.
            sqlparcacostranking += " 	" +
                 "UNION ALL" +
                 "	select p.\"Oid\",p.\"PrdoductType\" " +
                 "	,p.\"ProductGroup\" " +
                 "		,p.\"ProductSubGroup\" " +
                 "		,p.\"Name\" " +
                 "		,cp.\"UnitSet\" AS UNITSET " +
                 "		,( " +
                 "             select \"Code\" " +
                 "             from \"UnitSet\" " +
                 "             where \"Oid\" = cp.\"UnitSet\" " +
                 "			) as UNITSETNAME " +
                 "		,cp.\"UnitSet2\" AS UNITSET2 " +
                 "		,( " +
                 "             select \"Code\" " +
                 "             from \"UnitSet\" " +
                 "             where \"Oid\" = cp.\"UnitSet2\" " +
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
                 "    where cp.\"GCRecord\" is null and ";
            // The variant condition follows the trailing 'and' of the where clause. This if/else
            // always appends one of its two conditions, which keeps the statement complete.
            if (VariantOid != "")
            {
                // A given variant matches on its Oid only. It is escaped with EscapeSql like the
                // model Oid.
                sqlparcacostranking += " v.\"Oid\" ='" + EscapeSql(VariantOid) + "' ";
            }
            else
            {
                // Without a variant, only rows tied to a Variant flagged Default = 1 count. Rows
                // whose Variant is missing fail the test, because v is null after the left join.
                sqlparcacostranking += " v.\"Default\" =1 ";
            }


            // Every arm of MALZEMELER, this one included, is limited to the model ModulOid and to
            // rows whose main table has a null GCRecord.
            sqlparcacostranking += "         and cp.\"CuttingModel\" = '" + EscapeSql(ModulOid) + "'\t";
            // Same closing as in the first method. Null product rows are dropped, t groups per
            // product and unit sets, and the outer query regroups per POID and PrdoductType. The
            // rate is taken from the CurrencyLine with CurrencyStatu 0 dated midnight of d1, so
            // discounted prices in a currency without a rate that day add nothing.
            sqlparcacostranking += "  ) as MALZEMELER " +
                                    "LEFT JOIN \"ProductGroup\" as pg on pg.\"Oid\" = MALZEMELER.\"ProductGroup\" " +
                                    "LEFT JOIN \"ProductSubGroup\" as pgs on pgs.\"Oid\" = MALZEMELER.\"ProductSubGroup\" " +
                                    " where MALZEMELER.\"Oid\" is not null group by MALZEMELER.\"Oid\"" +
                                    ",MALZEMELER.\"PrdoductType\" " +
                                    ",MALZEMELER.\"ProductGroup\" " +
                                    ",MALZEMELER.\"ProductSubGroup\" " +
                                    ",MALZEMELER.\"Name\" " +
                                    ",pg.\"Oid\" " +
                                    ",pgs.\"Oid\" " +
                                    ",pg.\"Name\" " +
                                    ",pgs.\"Name\"" +
                                    ",pgs.\"WarehouseEntryWillBeConsumable\"" +
                                    ",pgs.\"ProcessTobeReserved\"" +
                                    ",pgs.\"ProcessNameTobeReserved\" " +
                                    ",pgs.\"ProcessConsumablesActive\"  " +
                                    ",MALZEMELER.\"UNITSET\"" +
                                    ",MALZEMELER.\"UNITSETNAME\"" +
                                    ",MALZEMELER.\"UNITSET2\"" +
                                    ",MALZEMELER.\"UNITSETNAME2\" " +

                                    " ) as t" +
                                    "     left join \"Currency\" as cur on cur.\"Oid\"=t.\"CURRENCY\"" +
                                    $"     left join \"CurrencyLine\" as cl on cl.\"Currency\"=cur.\"Oid\" and cl.\"CurrencyStatu\"=0 and cl.\"Date\"= cast('{d1.ToString("yyyy-MM-dd")}' as timestamp) GROUP BY T.\"POID\",T.\"PrdoductType\"";


            // Runs the discounted query. TOTAL and HOMEQUANTITY arrive non-null thanks to the
            // COALESCE calls in the outer select.
            DataTable dtparcacostranking = nesnesqlFirebird.TabloCek(sqlparcacostranking, Provider);

            // A null table leaves the discounted cost at 0.
            if (dtparcacostranking != null)
            {
                // Mirrors the first method: TOTAL for most rows, and a nested model for type 2
                // rows without a positive total.
                for (int i = 0; i < dtparcacostranking.Rows.Count; i++)
                {
                    // The type 2 check is a text comparison on PrdoductType.
                    if (dtparcacostranking.Rows[i]["PrdoductType"].ToString() == "2")
                    {
                        // A positive discounted TOTAL ends the product's costing here. Discounts
                        // adding up to 100 percent or more give a price and TOTAL of 0 or less,
                        // which sends a type 2 product to the nested model lookup instead.
                        if (Convert.ToDouble(dtparcacostranking.Rows[i]["TOTAL"]) > 0)
                        {
                            toplammaliyet += Convert.ToDouble(dtparcacostranking.Rows[i]["TOTAL"]);
                        }
                        else
                        {
                            // Looks up the product's cutting model only if the product is active.
                            // POID is escaped before it is quoted.
                            string sqlmodelkontrol = "select \"CuttingModel\" from \"Product\" where \"Oid\"='" + EscapeSql(dtparcacostranking.Rows[i]["POID"].ToString()) + "' and \"IsActive\"=1";
                            // A null row, for an unknown or inactive product, makes this product
                            // add nothing.
                            DataRow modelkontrolsatir = nesnesqlFirebird.Satir(sqlmodelkontrol, Provider);

                            if (modelkontrolsatir != null)
                            {
                                // The CuttingModel value read here becomes ModulOid for both
                                // nested calls below.
                                if (modelkontrolsatir["CuttingModel"] != null)
                                {
                                    // Recursion stays in the discounted method and carries d1 and
                                    // VariantOid down. A nested model is therefore filtered by the
                                    // same variant Oid as the top model, or by its default
                                    // variants when none was given.
                                    toplammaliyet += Convert.ToDouble(dtparcacostranking.Rows[i]["HOMEQUANTITY"]) * GetCoastBiddingDiscountCuttingModulProductTree(Provider, modelkontrolsatir["CuttingModel"].ToString(), d1, VariantOid);

                                    // The second nested amount receives only Provider and the
                                    // model, not d1 or VariantOid. With HOMEQUANTITY 4, a nested
                                    // discounted cost of 20 and a result of 3 here, the row adds 4
                                    // * 20 + 4 * 3 = 92.
                                    toplammaliyet += Convert.ToDouble(dtparcacostranking.Rows[i]["HOMEQUANTITY"]) * GetCoastAdamxCuttingModulProductTree(Provider, modelkontrolsatir["CuttingModel"].ToString());

                                }
                            }

                        }
                    }
                    else
                    {
                        // A non-type-2 product adds its discounted TOTAL. That TOTAL is 0 when
                        // there is no matching bid, currency or rate for d1.
                        toplammaliyet += Convert.ToDouble(dtparcacostranking.Rows[i]["TOTAL"]);
                    }

                }
            }




            // Returns the discounted total, including nested model costs already scaled by their
            // HOMEQUANTITY.
            return toplammaliyet;
        }
    }
}
