/*
 * Computes three cost figures for one cutting package. Each method builds Firebird SQL text, runs
 * it through a new sqlFirebird object against the given Provider, and returns a double. The two
 * material methods share the same five-part UNION ALL, which collects the package's materials from
 * several sources: product trees and cutting products attached to the package or to its pieces,
 * and variant cutting products. Each collected row carries a consumption quantity. The two methods
 * differ only in the price each row is multiplied by: an invoice-line average over the year before
 * d1, or the product's BuyPrice converted with the currency rate of d1. The labour method sums the
 * man-minutes of the package's processes and scales them by a rate read from the active budget.
 * The methods keep no shared state and can be called in any order.
 */
using System;
using System.Data;
using System.Linq;

namespace Mobile_Socket.UretimGiris
{
    public static partial class ProductTreeClass
    {
        /// <summary>
        /// Returns the sum, over the material rows of the package, of ANABIRIMSARFIYAT times an
        /// invoice-based average price. PaketOids is compared with = in every branch, so it must
        /// hold a single Oid, not a list. VariantOid only narrows the fifth, variant branch.
        /// Nothing is caught here, so a database or conversion error reaches the caller, unlike the
        /// labour method below, which turns errors into 0.
        /// </summary>
        public static double GetCoastAvgPriceDiscountCuttingCuttingPackageProductTree(string Provider, string PaketOids, DateTime d1, string VariantOid = "")
        {
            // A fresh helper per call; nothing is kept between calls, so the result depends only
            // on the arguments and the database.
            sqlFirebird sqlFirebird = new sqlFirebird();

            // d2 is one year before d1 and opens the invoice window for PRICE. For each material,
            // PRICE is the average, over its invoice lines with FicheType 16 dated between d2 and
            // d1, of (Quantity / BaseUnitQuantity) * (Price - Price * Discount / 100) * Rate. A
            // zero Quantity or BaseUnitQuantity is replaced by 1, and a material with no such
            // lines gets 0. Example: Quantity 10, BaseUnitQuantity 5, Price 20, Discount 10, Rate
            // 1 gives 2 * 18 * 1 = 36. Only the date part of d1 and d2 is written, so both bounds
            // are midnight.
            DateTime d2 = d1.AddYears(-1);
            double total = 0;
            // Escaped once and spliced as a quoted literal into the five branches, each of which
            // compares with =. The branches are: tree rows on the package, tree rows on its
            // pieces, cutting products on those pieces, cutting products on the package, and
            // variant cutting products on the package. Piece-based branches also multiply by the
            // package's InpackQuantity, taken as 1 when null. The package-level cutting-product
            // branches use BaseUnitQuantity alone.
            string safePaketOids = EscapeSql(PaketOids);

            // MALZEMELER unions the five branches with UNION ALL, so a product reached through
            // several branches or tree lines counts once per row. Tree branches expand each
            // CuttingProductTree through the live ProductTreeDetail lines of its ProductTree.
            // Every row gets ANABIRIMSARFIYAT built from BaseUnitQuantity and SARFIYAT built from
            // Quantity. Both are multiplied by a factor that is 1 when SarfOrani is 0 or null
            // (COALESCE maps null to 0), and SarfOrani / 100 + 1 otherwise. Example with factor 1:
            // Carpan 2, Quantity 3 and BaseUnitQuantity 4 give 24. The outer SELECT reads only
            // ANABIRIMSARFIYAT and PRICE.
            string sQuery = " select COALESCE(sum(t.\"ANABIRIMSARFIYAT\"* t.\"PRICE\"),0) AS TOTAL from (  select MALZEMELER.\"Oid\" as POID" +
                 "     ,'' PRODUCTPRICE \t" +
                 ",0.0 AS PRODUCTTOTAL " +
                 "    ,'' as AVERAGEPRICE \t" +
                 ",0.0 as AVERAGETOTAL \t" +
                 ",'' as THEBIDDINGPRICE \t" +
                 ",'' as THEENDPURCHASEPRICE \t" +
                 ",0.0 as LASTPURCHASETOTAL \t" +
                 ",0.0 as BIDDINGTOTAL " +
                 "   \t,MALZEMELER.\"Name\" as PNAME \t" +
                 ",MALZEMELER.\"ProductGroup\" AS GOID \t" +
                 ",MALZEMELER.\"ProductSubGroup\" AS SGOID \t" +
                 ",pg.\"Name\" AS GNAME \t" +
                 ",pgs.\"Name\" AS SGNAME " +
                 "   \t,pgs.\"WarehouseEntryWillBeConsumable\" \t" +
                 ",pgs.\"ProcessTobeReserved\" \t" +
                 ",pgs.\"ProcessNameTobeReserved\" \t" +
                 ",pgs.\"ProcessConsumablesActive\" " +
                 "   \t,MALZEMELER.\"UNITSET\" " +
                 "   \t,MALZEMELER.\"UNITSETNAME\" " +
                 "   \t,MALZEMELER.\"UNITSET2\" " +
                 "   \t,MALZEMELER.\"UNITSETNAME2\" " +
                 "   \t,MALZEMELER.\"ANABIRIMSARFIYAT\"      , MALZEMELER.\"SARFIYAT\",COALESCE((" +
                 "                 select first 1(" +
                 "                         (COALESCE(AVG(((COALESCE(iif(bl.\"Quantity\" = 0, 1, bl.\"Quantity\"), 1) / COALESCE(iif(bl.\"BaseUnitQuantity\" = 0, 1, bl.\"BaseUnitQuantity\"), 1)) * COALESCE(iif(  (bl.\"Price\" - (bl.\"Price\" * bl.\"Discount\" / 100))  = 0, 0, (bl.\"Price\" - (bl.\"Price\" * bl.\"Discount\" / 100))), 0)) * bl.\"Rate\"), 0))" +
                 "             )" +
                 "                 from \"InvoiceLine\" as bl" +
                 "                 where bl.\"GCRecord\" is null" +
                 "                     and bl.\"FicheType\" = 16" +
                 "                     and bl.\"Product\" = MALZEMELER.\"Oid\"" +
                 "                     and bl.\"Date\" between cast('" + d2.ToString("yyyy-MM-dd") + "' as timestamp)" +
                 "                     and cast('" + d1.ToString("yyyy-MM-dd") + "' as timestamp)" +
                 "\t), 0) AS PRICE" +
                 " from(" +
                 "     select p.\"Oid\"" +
                 "         , p.\"ProductGroup\"" +
                 "         , p.\"ProductSubGroup\"" +
                 "         , p.\"Name\"" +
                 "         , ptd.\"UnitSet\" AS UNITSET" +
                 "         , (" +
                 "             select \"Code\"" +
                 "             from \"UnitSet\"" +
                 "             where \"Oid\" = ptd.\"UnitSet\"" +
                 "             ) as UNITSETNAME" +
                 "         , ptd.\"UnitSet2\" AS UNITSET2" +
                 "         , (" +
                 "             select \"Code\"" +
                 "             from \"UnitSet\"" +
                 "             where \"Oid\" = ptd.\"UnitSet2\"" +
                 "             ) as UNITSETNAME2" +
                 "         , cpt.\"Carpan\" * cpt.\"Quantity\" * ptd.\"BaseUnitQuantity\" * ( " +
                 "\t\t\tcase COALESCE(p.\"SarfOrani\", 0)" +
                 "                when 0" +
                 "                    then 1" +
                 "                when null" +
                 "                    then 1" +
                 "                else (p.\"SarfOrani\" / 100) + 1" +
                 "                end " +
                 "\t\t) as ANABIRIMSARFIYAT " +
                 "\t\t,cpt.\"Carpan\" * cpt.\"Quantity\" * ptd.\"Quantity\" * ( " +
                 "\t\tcase COALESCE(p.\"SarfOrani\", 0)" +
                 "                when 0" +
                 "                    then 1" +
                 "                when null" +
                 "                    then 1" +
                 "                else (p.\"SarfOrani\" / 100) + 1" +
                 "                end " +
                 "\t\t) as SARFIYAT" +
                 "     from \"CuttingProductTree\" as cpt" +
                 "     RIGHT JOIN \"CuttingPackage\" as cp on cp.\"Oid\" = cpt.\"CuttingPackage\"" +
                 "     LEFT JOIN \"ProductTreeDetail\" as ptd on ptd.\"ProductTree\" = cpt.\"ProductTree\" and ptd.\"GCRecord\" is null" +
                 "     LEFT JOIN \"Product\" as p on p.\"Oid\" = ptd.\"Product\"" +
                 "     where cpt.\"GCRecord\" is null" +
                 "         and cp.\"Oid\" = '" + safePaketOids + "'" +
                 "     UNION ALL" +
                 "     select p.\"Oid\" " +
                 "\t\t,p.\"ProductGroup\" " +
                 "\t\t,p.\"ProductSubGroup\" " +
                 "\t,p.\"Name\" " +
                 "\t\t,ptd.\"UnitSet\" AS UNITSET " +
                 "\t\t,(" +
                 "             select \"Code\"" +
                 "             from \"UnitSet\"" +
                 "             where \"Oid\" = ptd.\"UnitSet\" " +
                 "\t\t) as UNITSETNAME " +
                 "\t\t,ptd.\"UnitSet2\" AS UNITSET2 " +
                 "\t\t,(" +
                 "             select \"Code\"" +
                 "             from \"UnitSet\"" +
                 "             where \"Oid\" = ptd.\"UnitSet2\" " +
                 "\t\t) as UNITSETNAME2 " +
                 "\t\t,cpt.\"Carpan\" * cpt.\"Quantity\" * ptd.\"BaseUnitQuantity\" * COALESCE(cps.\"InpackQuantity\",1) * ( " +
                 "\t\t\tcase COALESCE(p.\"SarfOrani\", 0)" +
                 "                when 0" +
                 "                    then 1" +
                 "                when null" +
                 "                    then 1" +
                 "                else (p.\"SarfOrani\" / 100) + 1" +
                 "                end " +
                 "\t\t\t) as ANABIRIMSARFIYAT " +
                 "\t\t,cpt.\"Carpan\" * cpt.\"Quantity\" * ptd.\"Quantity\" * COALESCE(cps.\"InpackQuantity\",1) * ( " +
                 "\t\tcase COALESCE(p.\"SarfOrani\", 0)" +
                 "                when 0" +
                 "                    then 1" +
                 "                when null" +
                 "                    then 1" +
                 "                else (p.\"SarfOrani\" / 100) + 1" +
                 "                end " +
                 "\t\t) as SARFIYAT" +
                 "     from \"CuttingProductTree\" as cpt" +
                 "     RIGHT JOIN \"CuttingPieces\" as cp on cp.\"Oid\" = cpt.\"CuttingPieces\"" +
                 "     LEFT JOIN \"CuttingPackage\" as cps on cps.\"Oid\" = cp.\"CuttingPackage\"" +
                 "     LEFT JOIN \"ProductTreeDetail\" as ptd on ptd.\"ProductTree\" = cpt.\"ProductTree\" and ptd.\"GCRecord\" is null" +
                 "     LEFT JOIN \"Product\" as p on p.\"Oid\" = ptd.\"Product\"" +
                 "     where cpt.\"GCRecord\" is null" +
                 "         and cp.\"CuttingPackage\" = '" + safePaketOids + "'" +
                 "     UNION ALL" +
                 "     select p.\"Oid\" " +
                 "\t,p.\"ProductGroup\" " +
                 "\t\t,p.\"ProductSubGroup\" " +
                 "\t\t,p.\"Name\" " +
                 "\t\t,cp.\"UnitSet\" AS UNITSET " +
                 "\t\t,(" +
                 "             select \"Code\"" +
                 "             from \"UnitSet\"" +
                 "             where \"Oid\" = cp.\"UnitSet\" " +
                 "\t\t\t) as UNITSETNAME " +
                 "\t\t,cp.\"UnitSet2\" AS UNITSET2 " +
                 "\t\t,(" +
                 "             select \"Code\" " +
                 "             from \"UnitSet\"" +
                 "             where \"Oid\" = cp.\"UnitSet2\" " +
                 "\t\t\t) as UNITSETNAME2 " +
                 "\t\t,c.\"Quantity\" * COALESCE(cps.\"InpackQuantity\",1) * cp.\"BaseUnitQuantity\" * ( " +
                 "\t\tcase COALESCE(p.\"SarfOrani\", 0)" +
                 "                when 0" +
                 "                    then 1" +
                 "                when null" +
                 "                    then 1" +
                 "                else (p.\"SarfOrani\" / 100) + 1" +
                 "                end " +
                 "\t\t\t) as ANABIRIMSARFIYAT " +
                 "\t\t,c.\"Quantity\" * COALESCE(cps.\"InpackQuantity\",1) * cp.\"Quantity\" * ( " +
                 "\t\t\tcase COALESCE(p.\"SarfOrani\", 0)" +
                 "                when 0" +
                 "                    then 1" +
                 "                when null" +
                 "                    then 1" +
                 "                else (p.\"SarfOrani\" / 100) + 1" +
                 "                end " +
                 "\t\t\t) AS SARFIYAT" +
                 "     from \"CuttingProduct\" as cp" +
                 "     LEFT JOIN \"Product\" as p on p.\"Oid\" = cp.\"Product\"" +
                 "\t     RIGHT JOIN \"CuttingPieces\" as c on c.\"Oid\" = cp.\"CuttingPieces\"" +
                 "     LEFT JOIN \"CuttingPackage\" as cps on cps.\"Oid\" = c.\"CuttingPackage\"" +
                 "     where cp.\"GCRecord\" is null" +
                 "         and c.\"CuttingPackage\" = '" + safePaketOids + "'" +
                 "     UNION ALL" +
                 "     select p.\"Oid\" " +
                 "\t\t,p.\"ProductGroup\" " +
                 "\t\t,p.\"ProductSubGroup\" " +
                 "\t\t,p.\"Name\" " +
                 "\t\t,cp.\"UnitSet\" AS UNITSET " +
                 "\t\t,(" +
                 "             select \"Code\"" +
                 "             from \"UnitSet\"" +
                 "             where \"Oid\" = cp.\"UnitSet\" " +
                 "\t\t\t) as UNITSETNAME " +
                 "\t\t,cp.\"UnitSet2\" AS UNITSET2 " +
                 "\t,(" +
                 "            select \"Code\"" +
                 "             from \"UnitSet\"" +
                 "             where \"Oid\" = cp.\"UnitSet2\" " +
                 "\t\t\t) as UNITSETNAME2 " +
                 "\t\t,cp.\"BaseUnitQuantity\"  * ( " +
                 "\t\t\tcase COALESCE(p.\"SarfOrani\", 0)" +
                 "                when 0" +
                 "                    then 1" +
                 "                when null" +
                 "                    then 1" +
                 "                else (p.\"SarfOrani\" / 100) + 1" +
                 "                end " +
                 "\t\t\t) as ANABIRIMSARFIYAT " +
                 "\t\t,cp.\"Quantity\"  * ( " +
                 "\t\t\tcase COALESCE(p.\"SarfOrani\", 0)" +
                 "                when 0" +
                 "                    then 1" +
                 "                when null" +
                 "                    then 1" +
                 "                else (p.\"SarfOrani\" / 100) + 1" +
                 "                end " +
                 "\t\t\t) AS SARFIYAT" +
                 "     from \"CuttingProduct\" as cp" +
                 "     LEFT JOIN \"CuttingPackage\" as cps on cps.\"Oid\" = cp.\"CuttingPackage\"" +
                 "     LEFT JOIN \"Product\" as p on p.\"Oid\" = cp.\"Product\"" +
                 "     where cp.\"GCRecord\" is null" +
                 "         and cp.\"CuttingPackage\" = '" + safePaketOids + "'" +
                 "     UNION ALL" +
                 "     select p.\"Oid\" " +
                 "\t\t,p.\"ProductGroup\" " +
                 "\t\t,p.\"ProductSubGroup\" " +
                 "\t\t,p.\"Name\" " +
                 "\t\t,cp.\"UnitSet\" AS UNITSET " +
                 "\t\t,(" +
                 "             select \"Code\"" +
                 "             from \"UnitSet\"" +
                 "             where \"Oid\" = cp.\"UnitSet\" " +
                 "\t\t\t) as UNITSETNAME " +
                 "\t\t,cp.\"UnitSet2\" AS UNITSET2 " +
                 "\t\t,(" +
                 "             select \"Code\"" +
                 "             from \"UnitSet\"" +
                 "             where \"Oid\" = cp.\"UnitSet2\" " +
                 "\t\t\t) as UNITSETNAME2 " +
                 "\t\t,cp.\"BaseUnitQuantity\"  * ( " +
                 "\t\t\tcase COALESCE(p.\"SarfOrani\", 0)" +
                 "                when 0" +
                 "                    then 1" +
                 "                when null" +
                 "                    then 1" +
                 "                else (p.\"SarfOrani\" / 100) + 1" +
                 "                end " +
                 "\t\t\t) as ANABIRIMSARFIYAT " +
                 "\t\t,cp.\"Quantity\"  * ( " +
                 "\t\t\tcase COALESCE(p.\"SarfOrani\", 0)" +
                 "                when 0" +
                 "                    then 1" +
                 "                when null" +
                 "                    then 1" +
                 "                else (p.\"SarfOrani\" / 100) + 1" +
                 "                end " +
                 "\t\t\t) AS SARFIYAT" +
                 "     from \"CuttingProductVaryant\" as cp" +
                 "     LEFT JOIN \"CuttingPackage\" as cps on cps.\"Oid\" = cp.\"CuttingPackage\" " +
                 "\tLEFT JOIN \"Product\" as p on p.\"Oid\" = cp.\"Product\"" +
                 " LEFT JOIN \"Variant\" as v on v.\"Oid\" = cp.\"Variant\" " +
                 "\twhere cp.\"GCRecord\" is null " +
                 "\t\tand";
            // The text so far ends with "and", so exactly one of the two conditions below has to
            // be appended for the SQL to be complete; both begin with a space. This choice affects
            // only the variant branch; the other four branches ignore VariantOid.
            if (string.IsNullOrEmpty(VariantOid))
            {
                // Hiçbir varyantı seçmedi ise Default Varyantın değerleri alınacaktır. 
                // Default Varyantta Çarpanı Temel Dilden gelecektir. 
                sQuery += " v.\"Default\" = 1";
            }
            else
            {
                // A chosen variant is matched by its Oid, escaped and quoted the same way as the
                // package Oid.
                sQuery += " v.\"Oid\" = '" + EscapeSql(VariantOid) + "'";
            }
            // Closes the variant branch with the package filter and ends MALZEMELER. The group and
            // subgroup joins feed only columns the sum ignores. The Oid IS NOT NULL filter drops
            // rows whose outer joins found no product, such as a package or tree with no live
            // detail lines, so those rows add nothing.
            sQuery += "\tand cp.\"CuttingPackage\" = '" + safePaketOids + "' " +
                "\t) as MALZEMELER LEFT JOIN \"ProductGroup\" as pg on pg.\"Oid\" = MALZEMELER.\"ProductGroup\" " +
                "LEFT JOIN \"ProductSubGroup\" as pgs on pgs.\"Oid\" = MALZEMELER.\"ProductSubGroup\" " +
                "where MALZEMELER.\"Oid\" is not null ) as t  ";
            // The outer SELECT has no GROUP BY, so the database answers with one aggregate row,
            // and TOTAL is read from it.
            DataRow dr = sqlFirebird.Satir(sQuery, Provider);
            // When no material rows match, SUM returns NULL, which COALESCE turns into 0.
            total = Convert.ToDouble(dr["TOTAL"]);
            // Returned as computed, with no rounding.
            return total;
        }

        /// <summary>
        /// Uses the same material set as the average-price method but prices it differently. Each
        /// row's ANABIRIMSARFIYAT is multiplied by the product's BuyPrice and by the Rate of a
        /// CurrencyLine with CurrencyStatu 0 for the product's BuyPriceCurrency, dated exactly d1.
        /// A row with no matching rate line or no BuyPrice yields null, which SUM skips, so it
        /// contributes nothing. Errors are not caught and reach the caller.
        /// </summary>
        public static double GetCoastProductPriceCuttingCuttingPackageProductTree(string Provider, string PaketOids, DateTime d1, string VariantOid = "")
        {
            // A fresh helper per call, as in the other methods; no connection object is kept on
            // the class.
            sqlFirebird sqlFirebird = new sqlFirebird();

            DateTime d2 = d1.AddYears(-1);
            double total = 0;
            // Spliced into the same five branch filters as in the average-price method, always as
            // one quoted Oid.
            string safePaketOids = EscapeSql(PaketOids);
            // The MALZEMELER union and its consumption factor match the average-price query. The
            // wrapper t has no invoice PRICE subquery. Instead it takes BuyPrice and
            // BuyPriceCurrency from a second Product join on the material's Oid, appended at the
            // end of the text. The outer sum reads cl.Rate from the currency joins appended after
            // t.
            string sQuery = " select COALESCE(sum(t.\"ANABIRIMSARFIYAT\"* t.\"BuyPrice\"*cl.\"Rate\"),0) AS TOTAL from (  select MALZEMELER.\"Oid\" as POID" +
                 "     ,'' PRODUCTPRICE \t" +
                 ",0.0 AS PRODUCTTOTAL " +
                 "    ,'' as AVERAGEPRICE \t" +
                 ",0.0 as AVERAGETOTAL \t" +
                 ",'' as THEBIDDINGPRICE \t" +
                 ",'' as THEENDPURCHASEPRICE \t" +
                 ",0.0 as LASTPURCHASETOTAL \t" +
                 ",0.0 as BIDDINGTOTAL " +
                 "   \t,MALZEMELER.\"Name\" as PNAME \t" +
                 ",MALZEMELER.\"ProductGroup\" AS GOID \t" +
                 ",MALZEMELER.\"ProductSubGroup\" AS SGOID \t" +
                 ",pg.\"Name\" AS GNAME \t" +
                 ",pgs.\"Name\" AS SGNAME " +
                 "   \t,pgs.\"WarehouseEntryWillBeConsumable\" \t" +
                 ",pgs.\"ProcessTobeReserved\" \t" +
                 ",pgs.\"ProcessNameTobeReserved\" \t" +
                 ",pgs.\"ProcessConsumablesActive\" " +
                 "   \t,MALZEMELER.\"UNITSET\" " +
                 "   \t,MALZEMELER.\"UNITSETNAME\" " +
                 "   \t,MALZEMELER.\"UNITSET2\" " +
                 "   \t,MALZEMELER.\"UNITSETNAME2\" " +
                 "   \t,MALZEMELER.\"ANABIRIMSARFIYAT\"      , MALZEMELER.\"SARFIYAT\", p.\"BuyPrice\" ,p.\"BuyPriceCurrency\" " +
                 " from(" +
                 "     select p.\"Oid\"" +
                 "         , p.\"ProductGroup\"" +
                 "         , p.\"ProductSubGroup\"" +
                 "         , p.\"Name\"" +
                 "         , ptd.\"UnitSet\" AS UNITSET" +
                 "         , (" +
                 "             select \"Code\"" +
                 "             from \"UnitSet\"" +
                 "             where \"Oid\" = ptd.\"UnitSet\"" +
                 "             ) as UNITSETNAME" +
                 "         , ptd.\"UnitSet2\" AS UNITSET2" +
                 "         , (" +
                 "             select \"Code\"" +
                 "             from \"UnitSet\"" +
                 "             where \"Oid\" = ptd.\"UnitSet2\"" +
                 "             ) as UNITSETNAME2" +
                 "         , cpt.\"Carpan\" * cpt.\"Quantity\" * ptd.\"BaseUnitQuantity\" * ( " +
                 "\t\t\tcase COALESCE(p.\"SarfOrani\", 0)" +
                 "                when 0" +
                 "                    then 1" +
                 "                when null" +
                 "                    then 1" +
                 "                else (p.\"SarfOrani\" / 100) + 1" +
                 "                end " +
                 "\t\t) as ANABIRIMSARFIYAT " +
                 "\t\t,cpt.\"Carpan\" * cpt.\"Quantity\" * ptd.\"Quantity\" * ( " +
                 "\t\tcase COALESCE(p.\"SarfOrani\", 0)" +
                 "                when 0" +
                 "                    then 1" +
                 "                when null" +
                 "                    then 1" +
                 "                else (p.\"SarfOrani\" / 100) + 1" +
                 "                end " +
                 "\t\t) as SARFIYAT" +
                 "     from \"CuttingProductTree\" as cpt" +
                 "     RIGHT JOIN \"CuttingPackage\" as cp on cp.\"Oid\" = cpt.\"CuttingPackage\"" +
                 "     LEFT JOIN \"ProductTreeDetail\" as ptd on ptd.\"ProductTree\" = cpt.\"ProductTree\" and ptd.\"GCRecord\" is null" +
                 "     LEFT JOIN \"Product\" as p on p.\"Oid\" = ptd.\"Product\"" +
                 "     where cpt.\"GCRecord\" is null" +
                 "         and cp.\"Oid\" = '" + safePaketOids + "'" +
                 "     UNION ALL" +
                 "     select p.\"Oid\" " +
                 "\t\t,p.\"ProductGroup\" " +
                 "\t\t,p.\"ProductSubGroup\" " +
                 "\t,p.\"Name\" " +
                 "\t\t,ptd.\"UnitSet\" AS UNITSET " +
                 "\t\t,(" +
                 "             select \"Code\"" +
                 "             from \"UnitSet\"" +
                 "             where \"Oid\" = ptd.\"UnitSet\" " +
                 "\t\t) as UNITSETNAME " +
                 "\t\t,ptd.\"UnitSet2\" AS UNITSET2 " +
                 "\t\t,(" +
                 "             select \"Code\"" +
                 "             from \"UnitSet\"" +
                 "             where \"Oid\" = ptd.\"UnitSet2\" " +
                 "\t\t) as UNITSETNAME2 " +
                 "\t\t,cpt.\"Carpan\" * cpt.\"Quantity\" * ptd.\"BaseUnitQuantity\" * COALESCE(cps.\"InpackQuantity\",1) * ( " +
                 "\t\t\tcase COALESCE(p.\"SarfOrani\", 0)" +
                 "                when 0" +
                 "                    then 1" +
                 "                when null" +
                 "                    then 1" +
                 "                else (p.\"SarfOrani\" / 100) + 1" +
                 "                end " +
                 "\t\t\t) as ANABIRIMSARFIYAT " +
                 "\t\t,cpt.\"Carpan\" * cpt.\"Quantity\" * ptd.\"Quantity\" * COALESCE(cps.\"InpackQuantity\",1) * ( " +
                 "\t\tcase COALESCE(p.\"SarfOrani\", 0)" +
                 "                when 0" +
                 "                    then 1" +
                 "                when null" +
                 "                    then 1" +
                 "                else (p.\"SarfOrani\" / 100) + 1" +
                 "                end " +
                 "\t\t) as SARFIYAT" +
                 "     from \"CuttingProductTree\" as cpt" +
                 "     RIGHT JOIN \"CuttingPieces\" as cp on cp.\"Oid\" = cpt.\"CuttingPieces\"" +
                 "     LEFT JOIN \"CuttingPackage\" as cps on cps.\"Oid\" = cp.\"CuttingPackage\"" +
                 "     LEFT JOIN \"ProductTreeDetail\" as ptd on ptd.\"ProductTree\" = cpt.\"ProductTree\" and ptd.\"GCRecord\" is null" +
                 "     LEFT JOIN \"Product\" as p on p.\"Oid\" = ptd.\"Product\"" +
                 "     where cpt.\"GCRecord\" is null" +
                 "         and cp.\"CuttingPackage\" = '" + safePaketOids + "'" +
                 "     UNION ALL" +
                 "     select p.\"Oid\" " +
                 "\t,p.\"ProductGroup\" " +
                 "\t\t,p.\"ProductSubGroup\" " +
                 "\t\t,p.\"Name\" " +
                 "\t\t,cp.\"UnitSet\" AS UNITSET " +
                 "\t\t,(" +
                 "             select \"Code\"" +
                 "             from \"UnitSet\"" +
                 "             where \"Oid\" = cp.\"UnitSet\" " +
                 "\t\t\t) as UNITSETNAME " +
                 "\t\t,cp.\"UnitSet2\" AS UNITSET2 " +
                 "\t\t,(" +
                 "             select \"Code\" " +
                 "             from \"UnitSet\"" +
                 "             where \"Oid\" = cp.\"UnitSet2\" " +
                 "\t\t\t) as UNITSETNAME2 " +
                 "\t\t,c.\"Quantity\" * COALESCE(cps.\"InpackQuantity\",1) * cp.\"BaseUnitQuantity\" * ( " +
                 "\t\tcase COALESCE(p.\"SarfOrani\", 0)" +
                 "                when 0" +
                 "                    then 1" +
                 "                when null" +
                 "                    then 1" +
                 "                else (p.\"SarfOrani\" / 100) + 1" +
                 "                end " +
                 "\t\t\t) as ANABIRIMSARFIYAT " +
                 "\t\t,c.\"Quantity\" *  COALESCE(cps.\"InpackQuantity\",1) * cp.\"Quantity\" * ( " +
                 "\t\t\tcase COALESCE(p.\"SarfOrani\", 0)" +
                 "                when 0" +
                 "                    then 1" +
                 "                when null" +
                 "                    then 1" +
                 "                else (p.\"SarfOrani\" / 100) + 1" +
                 "                end " +
                 "\t\t\t) AS SARFIYAT" +
                 "     from \"CuttingProduct\" as cp" +
                 "     LEFT JOIN \"Product\" as p on p.\"Oid\" = cp.\"Product\"" +
                 "\t     RIGHT JOIN \"CuttingPieces\" as c on c.\"Oid\" = cp.\"CuttingPieces\"" +
                 "     LEFT JOIN \"CuttingPackage\" as cps on cps.\"Oid\" = c.\"CuttingPackage\"" +
                 "     where cp.\"GCRecord\" is null" +
                 "         and c.\"CuttingPackage\" = '" + safePaketOids + "'" +
                 "     UNION ALL" +
                 "     select p.\"Oid\" " +
                 "\t\t,p.\"ProductGroup\" " +
                 "\t\t,p.\"ProductSubGroup\" " +
                 "\t\t,p.\"Name\" " +
                 "\t\t,cp.\"UnitSet\" AS UNITSET " +
                 "\t\t,(" +
                 "             select \"Code\"" +
                 "             from \"UnitSet\"" +
                 "             where \"Oid\" = cp.\"UnitSet\" " +
                 "\t\t\t) as UNITSETNAME " +
                 "\t\t,cp.\"UnitSet2\" AS UNITSET2 " +
                 "\t,(" +
                 "            select \"Code\"" +
                 "             from \"UnitSet\"" +
                 "             where \"Oid\" = cp.\"UnitSet2\" " +
                 "\t\t\t) as UNITSETNAME2 " +
                 "\t\t,cp.\"BaseUnitQuantity\"  * ( " +
                 "\t\t\tcase COALESCE(p.\"SarfOrani\", 0)" +
                 "                when 0" +
                 "                    then 1" +
                 "                when null" +
                 "                    then 1" +
                 "                else (p.\"SarfOrani\" / 100) + 1" +
                 "                end " +
                 "\t\t\t) as ANABIRIMSARFIYAT " +
                 "\t\t,cp.\"Quantity\"  * ( " +
                 "\t\t\tcase COALESCE(p.\"SarfOrani\", 0)" +
                 "                when 0" +
                 "                    then 1" +
                 "                when null" +
                 "                    then 1" +
                 "                else (p.\"SarfOrani\" / 100) + 1" +
                 "                end " +
                 "\t\t\t) AS SARFIYAT" +
                 "     from \"CuttingProduct\" as cp" +
                 "     LEFT JOIN \"CuttingPackage\" as cps on cps.\"Oid\" = cp.\"CuttingPackage\"" +
                 "     LEFT JOIN \"Product\" as p on p.\"Oid\" = cp.\"Product\"" +
                 "     where cp.\"GCRecord\" is null" +
                 "         and cp.\"CuttingPackage\" = '" + safePaketOids + "'" +
                 "     UNION ALL" +
                 "     select p.\"Oid\" " +
                 "\t\t,p.\"ProductGroup\" " +
                 "\t\t,p.\"ProductSubGroup\" " +
                 "\t\t,p.\"Name\" " +
                 "\t\t,cp.\"UnitSet\" AS UNITSET " +
                 "\t\t,(" +
                 "             select \"Code\"" +
                 "             from \"UnitSet\"" +
                 "             where \"Oid\" = cp.\"UnitSet\" " +
                 "\t\t\t) as UNITSETNAME " +
                 "\t\t,cp.\"UnitSet2\" AS UNITSET2 " +
                 "\t\t,(" +
                 "             select \"Code\"" +
                 "             from \"UnitSet\"" +
                 "             where \"Oid\" = cp.\"UnitSet2\" " +
                 "\t\t\t) as UNITSETNAME2 " +
                 "\t\t,cp.\"BaseUnitQuantity\"  * ( " +
                 "\t\t\tcase COALESCE(p.\"SarfOrani\", 0)" +
                 "                when 0" +
                 "                    then 1" +
                 "                when null" +
                 "                    then 1" +
                 "                else (p.\"SarfOrani\" / 100) + 1" +
                 "                end " +
                 "\t\t\t) as ANABIRIMSARFIYAT " +
                 "\t\t,cp.\"Quantity\"  * ( " +
                 "\t\t\tcase COALESCE(p.\"SarfOrani\", 0)" +
                 "                when 0" +
                 "                    then 1" +
                 "                when null" +
                 "                    then 1" +
                 "                else (p.\"SarfOrani\" / 100) + 1" +
                 "                end " +
                 "\t\t\t) AS SARFIYAT" +
                 "     from \"CuttingProductVaryant\" as cp" +
                 "     LEFT JOIN \"CuttingPackage\" as cps on cps.\"Oid\" = cp.\"CuttingPackage\" " +
                 "\tLEFT JOIN \"Product\" as p on p.\"Oid\" = cp.\"Product\"" +
                 " LEFT JOIN \"Variant\" as v on v.\"Oid\" = cp.\"Variant\" " +
                 "\twhere cp.\"GCRecord\" is null " +
                 "\t\tand";
            // As in the average-price method, the text ends with "and" and needs exactly one of
            // these conditions; only the variant branch is narrowed by it.
            if (string.IsNullOrEmpty(VariantOid))
            {
                // Hiçbir varyantı seçmedi ise Default Varyantın değerleri alınacaktır. 
                // Default Varyantta Çarpanı Temel Dilden gelecektir. 
                sQuery += " v.\"Default\" = 1";
            }
            else
            {
                // The chosen variant's Oid is escaped and quoted like the package Oid.
                sQuery += " v.\"Oid\" = '" + EscapeSql(VariantOid) + "'";
            }
            // After the variant filter, the Product join supplies BuyPrice per material row, and
            // the Currency and CurrencyLine joins attach the rate for d1 at midnight. If several
            // CurrencyLine rows match a currency on that day, each material row is repeated once
            // per rate line and every copy is summed.
            sQuery += "\tand cp.\"CuttingPackage\" = '" + safePaketOids + "' " +
                "\t) as MALZEMELER left join \"Product\" as p on p.\"Oid\"=MALZEMELER.\"Oid\" " +
                " LEFT JOIN \"ProductGroup\" as pg on pg.\"Oid\" = MALZEMELER.\"ProductGroup\" " +
                "LEFT JOIN \"ProductSubGroup\" as pgs on pgs.\"Oid\" = MALZEMELER.\"ProductSubGroup\" " +
                "where MALZEMELER.\"Oid\" is not null ) as t left join \"Currency\" as cur on cur.\"Oid\"=t.\"BuyPriceCurrency\" " +
                "    left join \"CurrencyLine\" as cl on cl.\"Currency\"=cur.\"Oid\" and cl.\"CurrencyStatu\"=0 and cl.\"Date\"= cast('" + d1.ToString("yyyy-MM-dd") + "' as timestamp)";
            // No GROUP BY, so one aggregate row comes back; COALESCE gives 0 when nothing is
            // summed.
            DataRow dr = sqlFirebird.Satir(sQuery, Provider);
            // The TOTAL value is converted directly from the row, without going through a string.
            total = Convert.ToDouble(dr["TOTAL"]);
            return total;
        }

        /// <summary>
        /// Returns the labour cost of one package. It adds up the man-minutes of the process lines
        /// on the package and on its pieces, then multiplies by EmployeeMinTotal of the active
        /// Budget row. Unlike the material methods, failures are swallowed: the outer catch returns
        /// 0, a row that cannot be converted is dropped, and a failed sum leaves 0. A result of 0
        /// can therefore mean no processes, no active budget, a zero rate or an error.
        /// </summary>
        public static double GetCoastAdamxCuttingPackageProductTree(string Provider, string PaketOid)
        {
            try
            {
                // Aylık Maliyet Oranı
                sqlFirebird sqlFirebird = new sqlFirebird();
                // Reads an active, undeleted budget. The query has no ordering, so if several
                // budgets are active, the row used is whichever one Satir hands back.
                string sQSorgu = "select * from \"Budget\" where \"GCRecord\" is null and \"Active\"=1";
                DataRow rAktif = sqlFirebird.Satir(sQSorgu, Provider);
                // Stays 0 when no budget row comes back, which makes the returned cost 0 whatever
                // the man-minutes are.
                double MaliyetOrani = 0;
                if (rAktif != null)
                {
                    MaliyetOrani = Convert.ToDouble(rAktif["EmployeeMinTotal"].ToString());
                }
                // Escaped once and used as a quoted literal in both halves of the union.
                string safePaketOid = EscapeSql(PaketOid);

                // The first half covers process lines linked directly to the package. Rows are
                // grouped by Process, so each process gives one row with summed ProsesSuresi as
                // ISLEM and summed AdamDakika as ADAMDAKIKA. Correlated subqueries add the
                // operation code and name through the process's Operations, plus the process code,
                // name and UserCount. MAKINAADET counts the live ProcessMachines rows of the
                // process. Only ADAMDAKIKA affects the returned cost.
                string sSorgu =
                "SELECT (         select \"Code\"        from \"Operations\"        where \"Oid\" = (                select \"Operations\"                from \"Process\"                where \"Oid\" = kpp.\"Process\"\t\t\t)\t) as OPCODE" +
                "	,(        select \"Name\"        from \"Operations\"        where \"Oid\" = (                select \"Operations\"                from \"Process\"                where \"Oid\" = kpp.\"Process\"\t\t\t)\t\t) as OPNAME" +
                "	,kpp.\"Process\"" +
                "	,(        select \"Code\"        from \"Process\"        where \"Oid\" = kpp.\"Process\"\t\t) AS PCODE" +
                "    ,(\t\tselect \"Name\"        from \"Process\"        where \"Oid\" = kpp.\"Process\"\t\t) AS PNAME" +
                "    ,(\t\tselect \"UserCount\"        from \"Process\"        where \"Oid\" = kpp.\"Process\"\t\t) as CALISANSAYISI\t" +
                "	,SUM(kpp.\"ProsesSuresi\") AS ISLEM" +
                "    , SUM(kpp.\"AdamDakika\") AS ADAMDAKIKA" +
                "    , (" +
                "        SELECT count(\"ProcessMachines\".\"Oid\")" +
                "        FROM \"ProcessMachines\"" +
                "        where \"ProcessMachines\".\"Process\" = kpp.\"Process\"" +
                "            and \"ProcessMachines\".\"GCRecord\" is null" +
                "        ) as MAKINAADET" +
                " FROM \"CuttingPiecesProses\" as kpp " +
                " where kpp.\"CuttingPackage\" = '" + safePaketOid + "' " +
                "     and kpp.\"GCRecord\" is null" +
                " GROUP BY kpp.\"Process\"";
                // UNION ALL keeps a process that occurs both on the package and on its pieces as
                // two rows, and the man-minutes of both rows are added later.
                sSorgu += " UNION ALL ";
                // The second half covers process lines of pieces whose CuttingPackage is this
                // package. The RIGHT JOIN yields a row for a piece with no process lines, with all
                // kpp columns null, and kpp.Oid IS NOT NULL removes it. Grouping by Process merges
                // lines of the same process across the package's pieces.
                sSorgu += "SELECT(select \"Code\"        from \"Operations\"        where \"Oid\" = (                select \"Operations\"                from \"Process\"                where \"Oid\" = kpp.\"Process\"\t\t\t)\t) as OPCODE" +
                "	,(        select \"Name\"        from \"Operations\"        where \"Oid\" = (                select \"Operations\"                from \"Process\"                where \"Oid\" = kpp.\"Process\"\t\t\t)\t\t) as OPNAME" +
                "	,kpp.\"Process\"" +
                "	,(        select \"Code\"        from \"Process\"        where \"Oid\" = kpp.\"Process\"\t\t) AS PCODE" +
                "    ,(\t\tselect \"Name\"        from \"Process\"        where \"Oid\" = kpp.\"Process\"\t\t) AS PNAME" +
                "    ,(\t\tselect \"UserCount\"        from \"Process\"        where \"Oid\" = kpp.\"Process\"\t\t) as CALISANSAYISI\t" +
                "	,SUM(kpp.\"ProsesSuresi\") AS ISLEM" +
                "    , SUM(kpp.\"AdamDakika\") AS ADAMDAKIKA" +
                "    , (" +
                "        SELECT count(\"ProcessMachines\".\"Oid\")" +
                "        FROM \"ProcessMachines\"" +
                "        where \"ProcessMachines\".\"Process\" = kpp.\"Process\"" +
                "            and \"ProcessMachines\".\"GCRecord\" is null" +
                "        ) as MAKINAADET" +
                " FROM \"CuttingPiecesProses\" as kpp RIGHT JOIN \"CuttingPieces\" as cp on kpp.\"CuttingPieces\" = cp.\"Oid\" where  cp.\"CuttingPackage\" = '" + safePaketOid + "' " +
                "     and kpp.\"GCRecord\" is null and kpp.\"Oid\" is not null GROUP BY kpp.\"Process\"";
                // Local table that receives the converted rows. ISLEM is typed TimeSpan, while
                // ISLEMSURESI keeps the same duration as a plain number of minutes.
                DataTable dt = new DataTable();
                dt.Columns.Add("OPCODE", typeof(string));
                dt.Columns.Add("OPNAME", typeof(string));
                dt.Columns.Add("PCODE", typeof(string));
                dt.Columns.Add("PNAME", typeof(string));
                dt.Columns.Add("ISLEM", typeof(TimeSpan));
                dt.Columns.Add("ISLEMSURESI", typeof(double));
                dt.Columns.Add("ADAMDAKIKA", typeof(double));
                dt.Columns.Add("CALISANSAYISI", typeof(double));
                dt.Columns.Add("MAKINAADET", typeof(double));
                // Runs the union and returns its rows as a DataTable, which the loop below walks
                // by index.
                DataTable dtSorgu = sqlFirebird.TabloCek(sSorgu, Provider);
                // Each row is converted on its own. A line without a process has no user count,
                // which is taken as 0, so its man-minutes still count.
                for (int k = 0; k < dtSorgu.Rows.Count; k++)
                {
                    // The per-row catch drops any row whose conversion throws, for example a null
                    // ISLEM or ADAMDAKIKA sum that turns into an empty string. That process's
                    // man-minutes are then left out of the total, while other rows still count.
                    try
                    {
                        DataRow drnew = dt.NewRow();
                        drnew["OPCODE"] = dtSorgu.Rows[k]["OPCODE"].ToString();
                        drnew["OPNAME"] = dtSorgu.Rows[k]["OPNAME"].ToString();
                        drnew["PCODE"] = dtSorgu.Rows[k]["PCODE"].ToString();
                        drnew["PNAME"] = dtSorgu.Rows[k]["PNAME"].ToString();
                        // ProsesSuresi sums are taken as minutes and parsed through their string
                        // form with the current culture.
                        double dIslem = Convert.ToDouble(dtSorgu.Rows[k]["ISLEM"].ToString());
                        drnew["ISLEMSURESI"] = dIslem;
                        drnew["ADAMDAKIKA"] = Convert.ToDouble(dtSorgu.Rows[k]["ADAMDAKIKA"].ToString());
                        drnew["CALISANSAYISI"] = dtSorgu.Rows[k]["CALISANSAYISI"] is DBNull ? 0 : Convert.ToDouble(dtSorgu.Rows[k]["CALISANSAYISI"].ToString());
                        // MAKINAADET comes from count(), which yields a number even when no
                        // machine row exists, so this conversion gets 0 rather than null.
                        drnew["MAKINAADET"] = Convert.ToDouble(dtSorgu.Rows[k]["MAKINAADET"].ToString());
                        // Turns the minute count into a duration: 90 becomes 1 hour 30 minutes,
                        // which ToString writes as 01:30:00.
                        TimeSpan t = TimeSpan.FromMinutes(dIslem);
                        drnew["ISLEM"] = t.ToString();
                        // Reached only after every field has been assigned, so a row that fails
                        // partway is never added.
                        dt.Rows.Add(drnew);
                    }
                    catch (Exception) { }
                }
                // Fallback kept when the sum below throws, so the method then returns 0.
                string sToplam = "0";
                try
                {
                    // Sums ADAMDAKIKA over the kept rows; an empty table sums to 0. The result
                    // becomes a string and is parsed back at the return with the same culture.
                    sToplam = dt.AsEnumerable().Sum(x => x.Field<double>("ADAMDAKIKA")).ToString();
                }
                catch (Exception) { }
                // Example: rows of 45 and 75 man-minutes give 120; with an EmployeeMinTotal of 0.5
                // the method returns 60.
                return Convert.ToDouble(sToplam) * MaliyetOrani;
            }
            catch (Exception)
            {
                // Errors from the queries, from the budget conversion or from the final parse all
                // end here and are reported as a cost of 0.
                return 0;
            }
        } 

    }
}
