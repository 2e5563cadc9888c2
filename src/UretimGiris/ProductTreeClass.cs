/*
 * Builds the material list for a cutting model, or for every standard model of a series, by
 * running one Firebird query per model and folding its rows into per-product totals. The query is
 * a UNION ALL of four sources of product rows for a model: product trees hung on packages, product
 * trees hung on pieces, products added straight to the model, and variant-bound products filtered
 * by a given variant or by default variants. Each branch yields a base-unit consumption and a
 * quantity consumption, both scaled by the product's SarfOrani allowance. The outer select adds
 * group and sub-group data, price placeholders and a net weight total. The rows are then grouped
 * in memory by every descriptive column, their amounts are summed, and the result is passed to
 * ClassConvertToDataTable; the series method merges the per-model tables first and groups once
 * over all of them.
 */
using FirebirdSql.Data.FirebirdClient;
using System.Data;
using System.Linq;

namespace Mobile_Socket.UretimGiris
{
    public static partial class ProductTreeClass
    {
        static DataTable DayTableCurrencyLine;

        /// <summary>
        /// Doubles each single quote so a value can sit inside a quoted SQL literal in the strings
        /// built below; a null input comes back as null, which string concatenation then adds as
        /// nothing.
        /// </summary>
        static string EscapeSql(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// Returns one row for each distinct combination of product, units, group data and
        /// sub-group flags used by the cutting model ModulOid, with HOMEQUANTITY, QUANTITY and
        /// TOTALPRODUCTWEIGHT summed over every place that combination appears. ModulOid is escaped
        /// into all four branches. VariantOid only decides which CuttingProductVaryant rows count,
        /// and at its default "" only variants flagged Default = 1 are taken. The method touches no
        /// static field.
        /// </summary>
        public static DataTable GetCuttingModulProductTree(string Provider, string ModulOid, string VariantOid = "")
        {
            /* Malzeme Çekmek Query */
            sqlFirebird sqlFirebirdDb = new sqlFirebird();
            // The four price columns are emitted as empty strings and the four totals as 0.0 on
            // every row, so they exist in the result with the same value everywhere and never
            // split a group in the in-memory grouping below.
            string select = "select MALZEMELER.\"Oid\" as POID , MALZEMELER.\"PrdoductType\" as PTYPE, '' PRODUCTPRICE,0.0 AS PRODUCTTOTAL,'' as AVERAGEPRICE , 0.0 as AVERAGETOTAL,'' as THEBIDDINGPRICE"; /* ortalama maliyet */
            select += "  , '' as THEENDPURCHASEPRICE, 0.0 as LASTPURCHASETOTAL, 0.0 as BIDDINGTOTAL, "; /* Son Alış, son alış maliyet, Sipariş Fiyatı ve Sipariş fiyat toplam Toplam */
            select += " MALZEMELER.\"Name\" as PNAME ";
            select += ",MALZEMELER.\"ProductGroup\" AS GOID ";
            select += ",MALZEMELER.\"ProductSubGroup\" AS SGOID ";
            select += ",pg.\"Name\" AS GNAME ";
            select += ",pgs.\"Name\" AS SGNAME";
            select += ",pgs.\"WarehouseEntryWillBeConsumable\",pgs.\"ProcessTobeReserved\",pgs.\"ProcessNameTobeReserved\" ,pgs.\"ProcessConsumablesActive\" ";
            select += "  ,MALZEMELER.\"UNITSET\" ,MALZEMELER.\"UNITSETNAME\" ,MALZEMELER.\"UNITSET2\" ,MALZEMELER.\"UNITSETNAME2\" ";
            // TOTALPRODUCTWEIGHT multiplies the product's NetWeight, read by a correlated subquery
            // on Product, by the base-unit consumption of the same row; a null NetWeight gives a
            // null weight. Example: NetWeight 0.5 and ANABIRIMSARFIYAT 6 give 3.
            select += ", MALZEMELER.\"ANABIRIMSARFIYAT\", MALZEMELER.\"SARFIYAT\",(Select \"NetWeight\" from \"Product\" where \"Oid\"=MALZEMELER.\"Oid\") * MALZEMELER.\"ANABIRIMSARFIYAT\" as TOTALPRODUCTWEIGHT ";
            // MALZEMELER is the derived table holding the raw per-source rows; its four branches
            // must select the same columns in the same order, from Oid through SARFIYAT, for UNION
            // ALL to line them up.
            select += "from ( ";
            /* Paket Bazlı Ürün Ağaçları , Modül Bazlı Paket Bileşeni*/
            select += "select p.\"Oid\",p.\"PrdoductType\" ,p.\"ProductGroup\" ,p.\"ProductSubGroup\" ,p.\"Name\" ";
            // Units come from the tree detail row, not from the product, so the same product can
            // appear under different units and then stays in separate groups after the grouping.
            select += ",ptd.\"UnitSet\" AS UNITSET ";
            // UNITSETNAME is the Code of the referenced UnitSet row, looked up per row by a scalar
            // subquery; it is null when the detail has no unit set.
            select += ",( ";
            select += "select \"Code\" ";
            select += "from \"UnitSet\" ";
            select += "where \"Oid\" = ptd.\"UnitSet\" ";
            select += ") as UNITSETNAME ";
            select += ",ptd.\"UnitSet2\" AS UNITSET2 ";
            select += ",( ";
            select += "select \"Code\" ";
            select += "from \"UnitSet\" ";
            select += "where \"Oid\" = ptd.\"UnitSet2\" ";
            select += ") as UNITSETNAME2 ";
            // Base-unit consumption multiplies the tree's Carpan and Quantity by the detail's
            // BaseUnitQuantity and the allowance factor. Example: Carpan 2, Quantity 3,
            // BaseUnitQuantity 4 and SarfOrani 0 give 2 * 3 * 4 * 1 = 24.
            select += ",cpt.\"Carpan\" * cpt.\"Quantity\" * ptd.\"BaseUnitQuantity\" * ( ";
            // The allowance factor is 1 when SarfOrani is 0 or null, since COALESCE turns null
            // into 0 before the CASE is tested; otherwise it is SarfOrani / 100 + 1. The same CASE
            // is repeated in every quantity expression of every branch in both methods and has to
            // be changed in all of them together.
            select += "case COALESCE(p.\"SarfOrani\", 0) ";
            select += "when 0 ";
            select += "then 1 ";
            select += "when null ";
            select += "then 1 ";
            select += "else (p.\"SarfOrani\" / 100) + 1 ";
            select += "end ";
            select += ") as ANABIRIMSARFIYAT ";
            // SARFIYAT uses the same factors but takes the detail's Quantity in place of
            // BaseUnitQuantity, so each row carries both figures side by side.
            select += ",cpt.\"Carpan\" * cpt.\"Quantity\" * ptd.\"Quantity\" * ( ";
            select += "case COALESCE(p.\"SarfOrani\", 0) ";
            select += "when 0 ";
            select += "then 1 ";
            select += "when null ";
            select += "then 1 ";
            select += "else (p.\"SarfOrani\" / 100) + 1 ";
            select += "end ";
            select += ") as SARFIYAT ";
            select += "from \"CuttingProductTree\" as cpt ";
            // The RIGHT JOIN keeps packages of the model that have no tree rows; for those cpt is
            // null, so the cpt.GCRecord test still passes, but ptd and p are null as well and the
            // outer filter on MALZEMELER.Oid removes the row.
            select += "RIGHT JOIN \"CuttingPackage\" as cp on cp.\"Oid\" = cpt.\"CuttingPackage\" ";
            // Because the detail test is part of the join condition, a tree left without live
            // details still yields a row, with a null product, and it is the outer Oid filter that
            // discards it.
            select += "LEFT JOIN \"ProductTreeDetail\" as ptd on ptd.\"ProductTree\" = cpt.\"ProductTree\" and ptd.\"GCRecord\" is null ";
            select += "LEFT JOIN \"Product\" as p on p.\"Oid\" = ptd.\"Product\" ";
            // Only packages belonging to ModulOid are taken; the id is escaped before it is placed
            // between quotes.
            select += "where cpt.\"GCRecord\" is null and cp.\"CuttingModel\" = '"+EscapeSql(ModulOid)+"' ";
            // UNION ALL keeps identical rows, so a product reached twice with the same amount
            // contributes twice. Example: two rows with SARFIYAT 2 sum to 4 later, whereas a plain
            // UNION would collapse them into one row and give 2.
            select += " UNION ALL ";
            /* Paket Bazlı Parça Ürün Ağaçları, Modül Bazlı Parça Bileşeni*/
            select += " select p.\"Oid\",p.\"PrdoductType\" ,p.\"ProductGroup\" ,p.\"ProductSubGroup\" ,p.\"Name\"";
            select += " ,ptd.\"UnitSet\" AS UNITSET";
            select += " ,( ";
            select += "select \"Code\" ";
            select += "from \"UnitSet\" ";
            select += "where \"Oid\" = ptd.\"UnitSet\" ";
            select += ") as UNITSETNAME ";
            select += ",ptd.\"UnitSet2\" AS UNITSET2 ";
            select += ",( ";
            select += "select \"Code\" ";
            select += "from \"UnitSet\" ";
            select += "where \"Oid\" = ptd.\"UnitSet2\" ";
            select += ") as UNITSETNAME2 ";
            select += ",cpt.\"Carpan\" * cpt.\"Quantity\" * ptd.\"BaseUnitQuantity\" * ( ";
            select += "case COALESCE(p.\"SarfOrani\", 0) ";
            select += "when 0 ";
            select += "then 1 ";
            select += "when null ";
            select += "then 1 ";
            select += "else (p.\"SarfOrani\" / 100) + 1 ";
            select += "end ";
            select += ") as ANABIRIMSARFIYAT ";
            select += ",cpt.\"Carpan\" * cpt.\"Quantity\" * ptd.\"Quantity\" * ( ";
            select += "case COALESCE(p.\"SarfOrani\", 0) ";
            select += "when 0 ";
            select += "then 1 ";
            select += "when null ";
            select += "then 1 ";
            select += "else (p.\"SarfOrani\" / 100) + 1 ";
            select += "end ) ";
            select += "as SARFIYAT ";
            select += "from \"CuttingProductTree\" as cpt ";
            // Same as the package branch, but trees are hung on pieces. As there, detail rows with a
            // GCRecord set are excluded inside the join.
            select += "RIGHT JOIN \"CuttingPieces\" as cp on cp.\"Oid\" = cpt.\"CuttingPieces\" ";
            select += "LEFT JOIN \"ProductTreeDetail\" as ptd on ptd.\"ProductTree\" = cpt.\"ProductTree\" and ptd.\"GCRecord\" is null ";
            select += "LEFT JOIN \"Product\" as p on p.\"Oid\" = ptd.\"Product\" ";
            // The model test here is on the piece's CuttingModel, so trees of pieces that belong
            // to ModulOid are the ones counted.
            select += "where cpt.\"GCRecord\" is null and cp.\"CuttingModel\" = '" + EscapeSql(ModulOid) + "' ";
            /* Modüle Direkt Ürün Eklenmiş Ürünler */
            select += " UNION ALL ";
            // Direct branch: products put on the model itself through CuttingProduct, with units
            // taken from the CuttingProduct row instead of a tree detail.
            select += " select p.\"Oid\",p.\"PrdoductType\" ,p.\"ProductGroup\" ,p.\"ProductSubGroup\" ,p.\"Name\" ";
            select += " ,cp.\"UnitSet\" AS UNITSET ";
            select += ",( ";
            select += "select \"Code\" ";
            select += "from \"UnitSet\" ";
            select += "where \"Oid\" = cp.\"UnitSet\" ";
            select += ") as UNITSETNAME ";
            select += ",cp.\"UnitSet2\" AS UNITSET2 ";
            select += ",( ";
            select += "select \"Code\" ";
            select += "from \"UnitSet\" ";
            select += "where \"Oid\" = cp.\"UnitSet2\" ";
            select += ") as UNITSETNAME2 ";
            // A direct product may hang on a package, a piece, both or neither; a missing package
            // or piece multiplies by 1 through COALESCE. Example: PackageQuantity 2,
            // BaseUnitQuantity 5 and no piece give 2 * 5 * 1 = 10 before the allowance.
            select += ", COALESCE(cpt.\"PackageQuantity\" , 1) *  cp.\"BaseUnitQuantity\" * COALESCE(c.\"Quantity\" , 1) * ( ";
            select += "case COALESCE(p.\"SarfOrani\", 0) ";
            select += "when 0 ";
            select += "then 1 ";
            select += "when null ";
            select += "then 1 ";
            select += "else (p.\"SarfOrani\" / 100) + 1 ";
            select += "end ";
            select += ") as ANABIRIMSARFIYAT ";
            // Quantity counterpart of the line above, with cp.Quantity in place of
            // cp.BaseUnitQuantity and the same package and piece multipliers.
            select += ", COALESCE(cpt.\"PackageQuantity\" , 1) *  cp.\"Quantity\" * COALESCE(c.\"Quantity\" , 1) * ( ";
            select += "case COALESCE(p.\"SarfOrani\", 0) ";
            select += "when 0 ";
            select += "then 1 ";
            select += "when null ";
            select += "then 1 ";
            select += "else (p.\"SarfOrani\" / 100) + 1 ";
            select += "end ";
            select += ") AS SARFIYAT ";
            // CuttingProduct drives this branch, so each of its live rows of the model yields a
            // row; one whose product is missing gets a null Oid and is removed by the outer
            // filter.
            select += "from \"CuttingProduct\" as cp ";
            select += "LEFT JOIN \"Product\" as p on p.\"Oid\" = cp.\"Product\" ";
            select += "LEFT JOIN \"CuttingPieces\" as c on c.\"Oid\" = cp.\"CuttingPieces\" ";
            select += "LEFT JOIN \"CuttingPackage\" as cpt on cpt.\"Oid\" = cp.\"CuttingPackage\" ";
            select += "where cp.\"GCRecord\" is null and cp.\"CuttingModel\" = '" + EscapeSql(ModulOid) + "' ";
            /* Modüle Varyantlı Direkt Ürün Eklenmiş Ürünler */
            select += " \tUNION ALL";
            // Variant branch: products from CuttingProductVaryant, which carry their own units and
            // quantities and are not multiplied by any piece quantity.
            select += "\tselect p.\"Oid\" ,p.\"PrdoductType\"";
            select += "\t,p.\"ProductGroup\" ";
            select += "		,p.\"ProductSubGroup\" ";
            select += "		,p.\"Name\" ";
            select += "		,cp.\"UnitSet\" AS UNITSET ";
            select += "		,( ";
            select += "            select \"Code\" ";
            select += "            from \"UnitSet\" ";
            select += "            where \"Oid\" = cp.\"UnitSet\" ";
            select += "			) as UNITSETNAME ";
            select += "		,cp.\"UnitSet2\" AS UNITSET2 ";
            select += "		,( ";
            select += "            select \"Code\" ";
            select += "            from \"UnitSet\" ";
            select += "            where \"Oid\" = cp.\"UnitSet2\" ";
            select += "			) as UNITSETNAME2 ";
            // Variant-bound products are multiplied by their package's PackageQuantity; a row
            // whose package is missing counts once, as in the direct-product branch.
            select += "		,cp.\"BaseUnitQuantity\" * COALESCE(cps.\"PackageQuantity\" , 1) * ( ";
            select += "			case COALESCE(p.\"SarfOrani\", 0) ";
            select += "                when 0 ";
            select += "                    then 1 ";
            select += "                when null ";
            select += "                    then 1 ";
            select += "                else (p.\"SarfOrani\" / 100) + 1 ";
            select += "                end ";
            select += "		) as ANABIRIMSARFIYAT ";
            // Quantity counterpart of the base-unit expression above, with cp.Quantity in place of
            // cp.BaseUnitQuantity.
            select += "		,cp.\"Quantity\" * COALESCE(cps.\"PackageQuantity\" , 1) * ( ";
            select += "			case COALESCE(p.\"SarfOrani\", 0) ";
            select += "                 when 0 ";
            select += "                    then 1 ";
            select += "                when null ";
            select += "                    then 1 ";
            select += "                else (p.\"SarfOrani\" / 100) + 1 ";
            select += "                end ";
            select += "		) AS SARFIYAT ";
            select += "    from \"CuttingProductVaryant\" as cp ";
            select += "    LEFT JOIN \"CuttingPackage\" as cps on cps.\"Oid\" = cp.\"CuttingPackage\" ";
            select += "    LEFT JOIN \"Product\" as p on p.\"Oid\" = cp.\"Product\" ";
            // Variant is joined only so its Oid or Default flag can be tested; a row whose variant
            // is not found has v null and fails either test, so it never reaches the union.
            select += "    left join \"Variant\" as v on  v.\"Oid\"=cp.\"Variant\" ";
            select += "    where cp.\"GCRecord\" is null and ";
            // A non-empty VariantOid restricts this branch to that one variant; the default ""
            // falls back to rows whose variant has Default = 1. Only this branch depends on
            // VariantOid; the other three give the same rows for any value.
            if (VariantOid != "")
            {
                select += " v.\"Oid\" ='" + EscapeSql(VariantOid) + "' ";
            }
            else
            {
                select += " v.\"Default\" =1 ";
            }
            select += " and cp.\"CuttingModel\" = '" + EscapeSql(ModulOid) + "'";
            select += "\t";
            // The outer joins add the group and sub-group names and the four sub-group flags;
            // being LEFT joins, a product without a group or sub-group keeps its row with nulls in
            // those columns.
            select += "  ) as MALZEMELER ";
            select += "LEFT JOIN \"ProductGroup\" as pg on pg.\"Oid\" = MALZEMELER.\"ProductGroup\" ";
            select += "LEFT JOIN \"ProductSubGroup\" as pgs on pgs.\"Oid\" = MALZEMELER.\"ProductSubGroup\" ";
            // Drops every row where no product was found, which the RIGHT and LEFT joins of the
            // branches can produce.
            select += "where MALZEMELER.\"Oid\" is not null";
            /* Malzeme Çekmek Query */
            DataTable gettable = sqlFirebirdDb.TabloCek(select, Provider);
            // Rows are grouped on every non-amount column, so two rows merge only if they agree on
            // product, units, group data, flags and the constant price columns. Example: a product
            // reached through a package with SARFIYAT 2 and through a piece with SARFIYAT 3, in
            // the same units, becomes one row with QUANTITY 5. Field<T> needs the returned column
            // types to match: int for PTYPE, decimal for the 0.0 totals, double for the summed
            // columns; a DBNull read as int, decimal or double throws.
            var groupquery = (from row in gettable.AsEnumerable() group row by new
            {
                 POID=row.Field<string>("POID")
                ,PTYPE=row.Field<int>("PTYPE")
                ,PNAME=row.Field<string>("PNAME")
                ,GOID=row.Field<string>("GOID")
                ,SGOID=row.Field<string>("SGOID")
                ,GNAME = row.Field<string>("GNAME")
                ,SGNAME = row.Field<string>("SGNAME")
                ,UNITSET=row.Field<string>("UNITSET")
                ,UNITSETNAME=row.Field<string>("UNITSETNAME")
                ,UNITSET2=row.Field<string>("UNITSET2")
                ,UNITSETNAME2=row.Field<string>("UNITSETNAME2")
                ,PRODUCTPRICE = row.Field<string>("PRODUCTPRICE")
                ,AVERAGEPRICE=row.Field<string>("AVERAGEPRICE")
                ,THEBIDDINGPRICE = row.Field<string>("THEBIDDINGPRICE")
                ,THEENDPURCHASEPRICE=row.Field<string>("THEENDPURCHASEPRICE")
                ,PRODUCTTOTAL=row.Field<decimal>("PRODUCTTOTAL")
                ,AVERAGETOTAL=row.Field<decimal>("AVERAGETOTAL")
                ,LASTPURCHASETOTAL = row.Field<decimal>("LASTPURCHASETOTAL")
                ,BIDDINGTOTAL=row.Field<decimal>("BIDDINGTOTAL")
                ,WarehouseEntryWillBeConsumable = row.Field<string>("WarehouseEntryWillBeConsumable")
                ,ProcessTobeReserved = row.Field<string>("ProcessTobeReserved")
                ,ProcessNameTobeReserved = row.Field<string>("ProcessNameTobeReserved")
                ,ProcessConsumablesActive = row.Field<string>("ProcessConsumablesActive")
                } 
                 into grp
                 select new
                 {
                     // Each group becomes one flat object that copies the key fields and adds
                     // three sums: HOMEQUANTITY from ANABIRIMSARFIYAT, QUANTITY from SARFIYAT and
                     // TOTALPRODUCTWEIGHT from the weight column.
                     POID=grp.Key.POID,
                     PTYPE=grp.Key.PTYPE,
                     PNAME=grp.Key.PNAME,
                     GOID=grp.Key.GOID,
                     SGOID=grp.Key.SGOID,
                     GNAME=grp.Key.GNAME,
                     SGNAME=grp.Key.SGNAME,
                     UNITSET=grp.Key.UNITSET,
                     UNITSETNAME=grp.Key.UNITSETNAME,
                     UNITSET2=grp.Key.UNITSET2,
                     UNITSETNAME2=grp.Key.UNITSETNAME2,
                     PRODUCTPRICE=grp.Key.PRODUCTPRICE,
                     AVERAGEPRICE=grp.Key.AVERAGEPRICE,
                     THEBIDDINGPRICE=grp.Key.THEBIDDINGPRICE,
                     THEENDPURCHASEPRICE=grp.Key.THEENDPURCHASEPRICE,
                     PRODUCTTOTAL=grp.Key.PRODUCTTOTAL,
                     AVERAGETOTAL=grp.Key.AVERAGETOTAL,
                     LASTPURCHASETOTAL=grp.Key.LASTPURCHASETOTAL,
                     BIDDINGTOTAL=grp.Key.BIDDINGTOTAL,
                     WarehouseEntryWillBeConsumable = grp.Key.WarehouseEntryWillBeConsumable,
                     ProcessTobeReserved = grp.Key.ProcessTobeReserved,
                     ProcessNameTobeReserved = grp.Key.ProcessNameTobeReserved,
                     ProcessConsumablesActive = grp.Key.ProcessConsumablesActive,
                     HOMEQUANTITY = grp.Sum(r => r.Field<double>("ANABIRIMSARFIYAT")),
                     QUANTITY = grp.Sum(r=> r.Field<double>("SARFIYAT")),
                     TOTALPRODUCTWEIGHT = grp.Sum(r => r.Field<double>("TOTALPRODUCTWEIGHT"))
                 });
            // The grouping query is deferred, so the grouping and summing actually run when
            // ConvertToDataTable enumerates groupquery, and its table is what the method returns.
            ClassConvertToDataTable converter = new ClassConvertToDataTable();
            return converter.ConvertToDataTable(groupquery);
        }
        /* Modül Seri Malzeme Listesi */
        public static DataTable GetSeriCuttingModulProductTree(string Provider, string SeriOid, string VariantOid = "")
        {
            // Returns the combined material list of a cutting series: every model of SeriOid with
            // Standart = 1, SubProduct other than 1 and GCRecord null is queried with the same
            // four-branch SQL, and a product used by several models ends up in one row whose
            // amounts are summed across them. VariantOid applies the same variant rule to each
            // model. The cost is one query for the model list plus one query per model.
            sqlFirebird sqlFirebirdDb = new sqlFirebird();
            // alltable starts with no columns; the first Merge gives it the schema of the first
            // result and later merges add rows. If the series has no matching model, it stays
            // empty and the grouping yields no rows.
            DataTable alltable = new DataTable();
            // SeriOid is escaped before quoting; the filters keep only models flagged Standart =
            // 1, with SubProduct other than 1 and GCRecord null.
            string selectmodul = "select \"Oid\" from \"CuttingModel\" where \"SubProduct\"<>1 and \"Standart\"=1 and \"GCRecord\" is null and \"CuttingSeri\" ='" + EscapeSql(SeriOid) + "'";
            DataTable modultable = sqlFirebirdDb.TabloCek(selectmodul, Provider);
            // Each model gets its own query, so rows of different models never meet inside SQL;
            // they are only combined in memory after the loop.
            for (int i = 0; i < modultable.Rows.Count; i++)
            {
                /* Malzeme Çekmek Query */
                string select = "select MALZEMELER.\"Oid\" as POID , MALZEMELER.\"PrdoductType\" as PTYPE, '' PRODUCTPRICE,0.0 AS PRODUCTTOTAL,'' as AVERAGEPRICE , 0.0 as AVERAGETOTAL,'' as THEBIDDINGPRICE"; /* ortalama maliyet */
                select += "  , '' as THEENDPURCHASEPRICE, 0.0 as LASTPURCHASETOTAL, 0.0 as BIDDINGTOTAL, "; /* Son Alış, son alış maliyet, Sipariş Fiyatı ve Sipariş fiyat toplam Toplam */
                select += " MALZEMELER.\"Name\" as PNAME ";
                select += ",MALZEMELER.\"ProductGroup\" AS GOID ";
                select += ",MALZEMELER.\"ProductSubGroup\" AS SGOID ";
                select += ",pg.\"Name\" AS GNAME ";
                select += ",pgs.\"Name\" AS SGNAME";
                select += ",pgs.\"WarehouseEntryWillBeConsumable\",pgs.\"ProcessTobeReserved\",pgs.\"ProcessNameTobeReserved\" ,pgs.\"ProcessConsumablesActive\" ";
                select += "  ,MALZEMELER.\"UNITSET\" ,MALZEMELER.\"UNITSETNAME\" ,MALZEMELER.\"UNITSET2\" ,MALZEMELER.\"UNITSETNAME2\" ";
                select += ", MALZEMELER.\"ANABIRIMSARFIYAT\", MALZEMELER.\"SARFIYAT\",(Select \"NetWeight\" from \"Product\" where \"Oid\"=MALZEMELER.\"Oid\") * MALZEMELER.\"ANABIRIMSARFIYAT\" as TOTALPRODUCTWEIGHT ";
                select += "from ( ";
                /* Paket Bazlı Ürün Ağaçları , Modül Bazlı Paket Bileşeni*/
                select += "select p.\"Oid\",p.\"PrdoductType\" ,p.\"ProductGroup\" ,p.\"ProductSubGroup\" ,p.\"Name\" ";
                select += ",ptd.\"UnitSet\" AS UNITSET ";
                select += ",( ";
                select += "select \"Code\" ";
                select += "from \"UnitSet\" ";
                select += "where \"Oid\" = ptd.\"UnitSet\" ";
                select += ") as UNITSETNAME ";
                select += ",ptd.\"UnitSet2\" AS UNITSET2 ";
                select += ",( ";
                select += "select \"Code\" ";
                select += "from \"UnitSet\" ";
                select += "where \"Oid\" = ptd.\"UnitSet2\" ";
                select += ") as UNITSETNAME2 ";
                select += ",cpt.\"Carpan\" * cpt.\"Quantity\" * ptd.\"BaseUnitQuantity\" * ( ";
                select += "case COALESCE(p.\"SarfOrani\", 0) ";
                select += "when 0 ";
                select += "then 1 ";
                select += "when null ";
                select += "then 1 ";
                select += "else (p.\"SarfOrani\" / 100) + 1 ";
                select += "end ";
                select += ") as ANABIRIMSARFIYAT ";
                select += ",cpt.\"Carpan\" * cpt.\"Quantity\" * ptd.\"Quantity\" * ( ";
                select += "case COALESCE(p.\"SarfOrani\", 0) ";
                select += "when 0 ";
                select += "then 1 ";
                select += "when null ";
                select += "then 1 ";
                select += "else (p.\"SarfOrani\" / 100) + 1 ";
                select += "end ";
                select += ") as SARFIYAT ";
                select += "from \"CuttingProductTree\" as cpt ";
                select += "RIGHT JOIN \"CuttingPackage\" as cp on cp.\"Oid\" = cpt.\"CuttingPackage\" ";
                select += "LEFT JOIN \"ProductTreeDetail\" as ptd on ptd.\"ProductTree\" = cpt.\"ProductTree\" and ptd.\"GCRecord\" is null ";
                select += "LEFT JOIN \"Product\" as p on p.\"Oid\" = ptd.\"Product\" ";
                // The model id here is the Oid of the current modultable row, and the same id is
                // used in all four branches of this iteration.
                select += "where cpt.\"GCRecord\" is null and cp.\"CuttingModel\" = '" + modultable.Rows[i]["Oid"].ToString() + "' ";
                select += " UNION ALL ";
                /* Paket Bazlı Parça Ürün Ağaçları, Modül Bazlı Parça Bileşeni*/
                select += " select p.\"Oid\",p.\"PrdoductType\" ,p.\"ProductGroup\" ,p.\"ProductSubGroup\" ,p.\"Name\"";
                select += " ,ptd.\"UnitSet\" AS UNITSET";
                select += " ,( ";
                select += "select \"Code\" ";
                select += "from \"UnitSet\" ";
                select += "where \"Oid\" = ptd.\"UnitSet\" ";
                select += ") as UNITSETNAME ";
                select += ",ptd.\"UnitSet2\" AS UNITSET2 ";
                select += ",( ";
                select += "select \"Code\" ";
                select += "from \"UnitSet\" ";
                select += "where \"Oid\" = ptd.\"UnitSet2\" ";
                select += ") as UNITSETNAME2 ";
                select += ",cpt.\"Carpan\" * cpt.\"Quantity\" * ptd.\"BaseUnitQuantity\" * ( ";
                select += "case COALESCE(p.\"SarfOrani\", 0) ";
                select += "when 0 ";
                select += "then 1 ";
                select += "when null ";
                select += "then 1 ";
                select += "else (p.\"SarfOrani\" / 100) + 1 ";
                select += "end ";
                select += ") as ANABIRIMSARFIYAT ";
                select += ",cpt.\"Carpan\" * cpt.\"Quantity\" * ptd.\"Quantity\" * ( ";
                select += "case COALESCE(p.\"SarfOrani\", 0) ";
                select += "when 0 ";
                select += "then 1 ";
                select += "when null ";
                select += "then 1 ";
                select += "else (p.\"SarfOrani\" / 100) + 1 ";
                select += "end ) ";
                select += "as SARFIYAT ";
                select += "from \"CuttingProductTree\" as cpt ";
                select += "RIGHT JOIN \"CuttingPieces\" as cp on cp.\"Oid\" = cpt.\"CuttingPieces\" ";
                select += "LEFT JOIN \"ProductTreeDetail\" as ptd on ptd.\"ProductTree\" = cpt.\"ProductTree\" and ptd.\"GCRecord\" is null ";
                select += "LEFT JOIN \"Product\" as p on p.\"Oid\" = ptd.\"Product\" ";
                select += "where cpt.\"GCRecord\" is null and cp.\"CuttingModel\" = '" + modultable.Rows[i]["Oid"].ToString() + "' ";
                /* Modüle Direkt Ürün Eklenmiş Ürünler */
                select += " UNION ALL ";
                select += " select p.\"Oid\",p.\"PrdoductType\" ,p.\"ProductGroup\" ,p.\"ProductSubGroup\" ,p.\"Name\" ";
                select += " ,cp.\"UnitSet\" AS UNITSET ";
                select += ",( ";
                select += "select \"Code\" ";
                select += "from \"UnitSet\" ";
                select += "where \"Oid\" = cp.\"UnitSet\" ";
                select += ") as UNITSETNAME ";
                select += ",cp.\"UnitSet2\" AS UNITSET2 ";
                select += ",( ";
                select += "select \"Code\" ";
                select += "from \"UnitSet\" ";
                select += "where \"Oid\" = cp.\"UnitSet2\" ";
                select += ") as UNITSETNAME2 ";
                select += ", COALESCE(cpt.\"PackageQuantity\" , 1) *  cp.\"BaseUnitQuantity\" * COALESCE(c.\"Quantity\" , 1) * ( ";
                select += "case COALESCE(p.\"SarfOrani\", 0) ";
                select += "when 0 ";
                select += "then 1 ";
                select += "when null ";
                select += "then 1 ";
                select += "else (p.\"SarfOrani\" / 100) + 1 ";
                select += "end ";
                select += ") as ANABIRIMSARFIYAT ";
                select += ", COALESCE(cpt.\"PackageQuantity\" , 1) *  cp.\"Quantity\" * COALESCE(c.\"Quantity\" , 1) * ( ";
                select += "case COALESCE(p.\"SarfOrani\", 0) ";
                select += "when 0 ";
                select += "then 1 ";
                select += "when null ";
                select += "then 1 ";
                select += "else (p.\"SarfOrani\" / 100) + 1 ";
                select += "end ";
                select += ") AS SARFIYAT ";
                select += "from \"CuttingProduct\" as cp ";
                select += "LEFT JOIN \"Product\" as p on p.\"Oid\" = cp.\"Product\" ";
                select += "LEFT JOIN \"CuttingPieces\" as c on c.\"Oid\" = cp.\"CuttingPieces\" ";
                select += "LEFT JOIN \"CuttingPackage\" as cpt on cpt.\"Oid\" = cp.\"CuttingPackage\" ";
                select += "where cp.\"GCRecord\" is null and cp.\"CuttingModel\" = '" + modultable.Rows[i]["Oid"].ToString() + "' ";
                /* Modüle Varyantlı Direkt Ürün Eklenmiş Ürünler */
                select += " \tUNION ALL";
                select += "\tselect p.\"Oid\" ,p.\"PrdoductType\"";
                select += "\t,p.\"ProductGroup\" ";
                select += "		,p.\"ProductSubGroup\" ";
                select += "		,p.\"Name\" ";
                select += "		,cp.\"UnitSet\" AS UNITSET ";
                select += "		,( ";
                select += "            select \"Code\" ";
                select += "            from \"UnitSet\" ";
                select += "            where \"Oid\" = cp.\"UnitSet\" ";
                select += "			) as UNITSETNAME ";
                select += "		,cp.\"UnitSet2\" AS UNITSET2 ";
                select += "		,( ";
                select += "            select \"Code\" ";
                select += "            from \"UnitSet\" ";
                select += "            where \"Oid\" = cp.\"UnitSet2\" ";
                select += "			) as UNITSETNAME2 ";
                select += "		,cp.\"BaseUnitQuantity\" * COALESCE(cps.\"PackageQuantity\" , 1) * ( ";
                select += "			case COALESCE(p.\"SarfOrani\", 0) ";
                select += "                when 0 ";
                select += "                    then 1 ";
                select += "                when null ";
                select += "                    then 1 ";
                select += "                else (p.\"SarfOrani\" / 100) + 1 ";
                select += "                end ";
                select += "		) as ANABIRIMSARFIYAT ";
                select += "		,cp.\"Quantity\" * COALESCE(cps.\"PackageQuantity\" , 1) * ( ";
                select += "			case COALESCE(p.\"SarfOrani\", 0) ";
                select += "                 when 0 ";
                select += "                    then 1 ";
                select += "                when null ";
                select += "                    then 1 ";
                select += "                else (p.\"SarfOrani\" / 100) + 1 ";
                select += "                end ";
                select += "		) AS SARFIYAT ";
                select += "    from \"CuttingProductVaryant\" as cp ";
                select += "    LEFT JOIN \"CuttingPackage\" as cps on cps.\"Oid\" = cp.\"CuttingPackage\" ";
                select += "    LEFT JOIN \"Product\" as p on p.\"Oid\" = cp.\"Product\" ";
                select += "    left join \"Variant\" as v on  v.\"Oid\"=cp.\"Variant\" ";
                select += "    where cp.\"GCRecord\" is null and ";
                // Same variant rule as the single-model method: a non-empty VariantOid selects
                // that variant and "" selects default variants, applied to each model in the loop.
                if (VariantOid != "")
                {
                    select += " v.\"Oid\" ='" + EscapeSql(VariantOid) + "' ";
                }
                else
                {
                    select += " v.\"Default\" =1 ";
                }
                select += " and cp.\"CuttingModel\" = '" + modultable.Rows[i]["Oid"].ToString() + "'";
                select += "\t";
                select += "  ) as MALZEMELER ";
                select += "LEFT JOIN \"ProductGroup\" as pg on pg.\"Oid\" = MALZEMELER.\"ProductGroup\" ";
                select += "LEFT JOIN \"ProductSubGroup\" as pgs on pgs.\"Oid\" = MALZEMELER.\"ProductSubGroup\" ";
                select += "where MALZEMELER.\"Oid\" is not null";
                /* Malzeme Çekmek Query */
                DataTable gettable = sqlFirebirdDb.TabloCek(select, Provider);
                // alltable has no primary key, so Merge appends each incoming row instead of
                // matching it to an existing one; a product found in two models arrives as two
                // rows and both amounts reach the sum.
                alltable.Merge(gettable); // union
            }
            // Same grouping as the single-model method but over the rows of every model. Example:
            // a product with QUANTITY 4 in one model and 6 in another, with the same units and
            // group data, comes out as one row with QUANTITY 10.
            var groupquery = (from row in alltable.AsEnumerable()
                              group row by new
                              {
                                  POID = row.Field<string>("POID")
                                  ,
                                  PTYPE = row.Field<int>("PTYPE")
                                  ,
                                  PNAME = row.Field<string>("PNAME")
                                  ,
                                  GOID = row.Field<string>("GOID")
                                  ,
                                  SGOID = row.Field<string>("SGOID")
                                  ,
                                  GNAME = row.Field<string>("GNAME")
                                  ,
                                  SGNAME = row.Field<string>("SGNAME")
                                  ,
                                  UNITSET = row.Field<string>("UNITSET")
                                  ,
                                  UNITSETNAME = row.Field<string>("UNITSETNAME")
                                  ,
                                  UNITSET2 = row.Field<string>("UNITSET2")
                                  ,
                                  UNITSETNAME2 = row.Field<string>("UNITSETNAME2")
                                  ,
                                  PRODUCTPRICE = row.Field<string>("PRODUCTPRICE")
                                  ,
                                  AVERAGEPRICE = row.Field<string>("AVERAGEPRICE")
                                  ,
                                  THEBIDDINGPRICE = row.Field<string>("THEBIDDINGPRICE")
                                  ,
                                  THEENDPURCHASEPRICE = row.Field<string>("THEENDPURCHASEPRICE")
                                  ,
                                  PRODUCTTOTAL = row.Field<decimal>("PRODUCTTOTAL")
                                  ,
                                  AVERAGETOTAL = row.Field<decimal>("AVERAGETOTAL")
                                  ,
                                  LASTPURCHASETOTAL = row.Field<decimal>("LASTPURCHASETOTAL")
                                  ,
                                  BIDDINGTOTAL = row.Field<decimal>("BIDDINGTOTAL")
                                  ,
                                  WarehouseEntryWillBeConsumable = row.Field<string>("WarehouseEntryWillBeConsumable")
                                  ,
                                  ProcessTobeReserved = row.Field<string>("ProcessTobeReserved")
                                  ,
                                  ProcessNameTobeReserved = row.Field<string>("ProcessNameTobeReserved")
                                  ,
                                  ProcessConsumablesActive = row.Field<string>("ProcessConsumablesActive")
                              }
                          into grp
                              select new
                              {
                                  POID = grp.Key.POID,
                                  PTYPE = grp.Key.PTYPE,
                                  PNAME = grp.Key.PNAME,
                                  GOID = grp.Key.GOID,
                                  SGOID = grp.Key.SGOID,
                                  GNAME = grp.Key.GNAME,
                                  SGNAME = grp.Key.SGNAME,
                                  UNITSET = grp.Key.UNITSET,
                                  UNITSETNAME = grp.Key.UNITSETNAME,
                                  UNITSET2 = grp.Key.UNITSET2,
                                  UNITSETNAME2 = grp.Key.UNITSETNAME2,
                                  PRODUCTPRICE = grp.Key.PRODUCTPRICE,
                                  AVERAGEPRICE = grp.Key.AVERAGEPRICE,
                                  THEBIDDINGPRICE = grp.Key.THEBIDDINGPRICE,
                                  THEENDPURCHASEPRICE = grp.Key.THEENDPURCHASEPRICE,
                                  PRODUCTTOTAL = grp.Key.PRODUCTTOTAL,
                                  AVERAGETOTAL = grp.Key.AVERAGETOTAL,
                                  LASTPURCHASETOTAL = grp.Key.LASTPURCHASETOTAL,
                                  BIDDINGTOTAL = grp.Key.BIDDINGTOTAL,
                                  WarehouseEntryWillBeConsumable = grp.Key.WarehouseEntryWillBeConsumable,
                                  ProcessTobeReserved = grp.Key.ProcessTobeReserved,
                                  ProcessNameTobeReserved = grp.Key.ProcessNameTobeReserved,
                                  ProcessConsumablesActive = grp.Key.ProcessConsumablesActive,
                                  HOMEQUANTITY = grp.Sum(r => r.Field<double>("ANABIRIMSARFIYAT")),
                                  QUANTITY = grp.Sum(r => r.Field<double>("SARFIYAT")),
                                  TOTALPRODUCTWEIGHT = grp.Sum(r => r.Field<double>("TOTALPRODUCTWEIGHT"))
                              });
            // The grouped anonymous rows are handed to ClassConvertToDataTable, and the DataTable
            // it builds from them is returned to the caller.
            ClassConvertToDataTable converter = new ClassConvertToDataTable();
            return converter.ConvertToDataTable(groupquery);
        }
    }
}
