/*
 * Builds material lists for cutting work from a Firebird database at three levels: a cutting
 * package, a cutting piece or a cutting series. Each method doubles single quotes in its Oid
 * argument and splices it into one large SQL text. It then reads the result through
 * sqlFirebird.TabloCek with the caller's Provider string. The inner MALZEMELER query gathers
 * material rows from product-tree links and from direct cutting-product rows with UNION ALL, and
 * the outer query adds group and subgroup names. Quantities per material are summed in C# for
 * packages and by SQL GROUP BY for pieces and series; the methods share no state and can be called
 * in any order.
 */
using System.Data;
using System.Globalization;
using System.Linq;

namespace Mobile_Socket.UretimGiris
{
    public static partial class ProductTreeClass
    {   
        /// <summary>
        /// Returns one row per distinct material needed by a single cutting package, with summed
        /// base-unit quantity (HOMEQUANTITY), summed quantity in the detail's own unit (QUANTITY)
        /// and summed net weight (TOTALPRODUCTWEIGHT). PaketOids is compared with "=", so it must
        /// hold exactly one package Oid. VariantOid picks which CuttingProductVaryant rows count.
        /// Example: a tree row with Carpan 2, Quantity 3 and BaseUnitQuantity 4, on a product whose
        /// SarfOrani is 0, contributes 2*3*4*1 = 24 to HOMEQUANTITY.
        /// </summary>
        public static DataTable GetCuttingCuttingPackageProductTree(string Provider, string PaketOids,string VariantOid="")
        {                                                                
            // A new sqlFirebird object is made on every call, so nothing carries over from one
            // call to the next.
            sqlFirebird sqlFirebirdDb = new sqlFirebird();
            // Doubling each single quote lets the value sit inside the '...' literals below
            // without closing them early. A null PaketOids stays null, and C# concatenation turns
            // it into empty text, so each package filter then compares against ''.
            PaketOids = PaketOids?.Replace("'", "''");
            // Same quote doubling for the variant Oid, which is spliced only into the last branch
            // of the union.
            VariantOid = VariantOid?.Replace("'", "''");
            // MALZEMELER unions five sources: tree rows on the package itself; tree rows on pieces
            // of the package, also times the package InpackQuantity (1 when null); cutting-product
            // rows on pieces of the package, times piece Quantity and InpackQuantity;
            // cutting-product rows placed directly on the package, with no extra multiplier; and
            // variant rows of the package. Every quantity is then multiplied by a waste factor,
            // which is 1 when SarfOrani is zero or null and SarfOrani/100 + 1 otherwise. The price
            // and total columns are constant placeholders ('' and 0.0).
            string sorgu = "select MALZEMELER.\"Oid\" as POID " +
                                                                 ",MALZEMELER.\"PrdoductType\" AS PTYPE " +
                                                                 "   ,'' PRODUCTPRICE \t,0.0 AS PRODUCTTOTAL " +
                                                                 "    ,'' as AVERAGEPRICE \t,0.0 as AVERAGETOTAL \t,'' as THEBIDDINGPRICE \t,'' as THEENDPURCHASEPRICE \t,0.0 as LASTPURCHASETOTAL \t,0.0 as BIDDINGTOTAL \t,MALZEMELER.\"Name\" as PNAME " +
            " \t,MALZEMELER.\"ProductGroup\" AS GOID " +
                                                                                                                 " \t,MALZEMELER.\"ProductSubGroup\" AS SGOID " +
                                              " \t,pg.\"Name\" AS GNAME " +
                                                             " \t,pgs.\"Name\" AS SGNAME " +
                                " \t,pgs.\"WarehouseEntryWillBeConsumable\" " +
                         " \t,pgs.\"ProcessTobeReserved\" " +
                      " \t,pgs.\"ProcessNameTobeReserved\" " +
              " \t,pgs.\"ProcessConsumablesActive\" " +
    "   , MALZEMELER.\"UNITSET\"  " +
                                            " \t, MALZEMELER.\"UNITSETNAME\"  " +
                            " \t, MALZEMELER.\"UNITSET2\"  " +
                  " \t, MALZEMELER.\"UNITSETNAME2\"  " +
        "     , MALZEMELER.\"ANABIRIMSARFIYAT\"   , MALZEMELER.\"SARFIYAT\" " +
        ",(Select \"NetWeight\" from \"Product\" where \"Oid\"=MALZEMELER.\"Oid\") * MALZEMELER.\"ANABIRIMSARFIYAT\" as TOTALPRODUCTWEIGHT " +
        "from( " +
                        "    select p.\"Oid\" " +
                                                                                                    " ,p.\"PrdoductType\"   " +
                                                                      "     , p.\"ProductGroup\" " +
                                                       "     , p.\"ProductSubGroup\" " +
                                     "     , p.\"Name\" " +
                               "     , ptd.\"UnitSet\" AS UNITSET " +
                              "     , (  " +
                        "             select \"Code\"  " +
                  "             from \"UnitSet\"  " +
        "             where \"Oid\" = ptd.\"UnitSet\" " +
            "         ) as UNITSETNAME " +
                "     , ptd.\"UnitSet2\" AS UNITSET2 " +
         "     , (  " +
      "             select \"Code\"  " +
"             from \"UnitSet\"  " +
    "             where \"Oid\" = ptd.\"UnitSet2\" " +
"         ) as UNITSETNAME2 " +
    "     , cpt.\"Carpan\" * cpt.\"Quantity\" * ptd.\"BaseUnitQuantity\" * ( \t\t\t" +
    "case COALESCE(p.\"SarfOrani\", 0) " +
                                                                         "                when 0 " +
                       "                    then 1 " +
                      "                when null " +
      "                    then 1 " +
    "                else (p.\"SarfOrani\" / 100) + 1 " +
"                end \t\t\t) as ANABIRIMSARFIYAT \t\t" +
",cpt.\"Carpan\" * cpt.\"Quantity\" * ptd.\"Quantity\" * ( \t\t" +
"case COALESCE(p.\"SarfOrani\", 0) " +
                   "                when 0 " +
  "                    then 1 " +
"                when null " +
"                    then 1 " +
"                else (p.\"SarfOrani\" / 100) + 1 " +
                                                                                                       "                end \t\t" +
")       as SARFIYAT " +
    "     from \"CuttingProductTree\" as cpt " +
            "     RIGHT JOIN \"CuttingPackage\" as cp on cp.\"Oid\" = cpt.\"CuttingPackage\" " +
                                                              "     LEFT JOIN \"ProductTreeDetail\" as ptd on ptd.\"ProductTree\" = cpt.\"ProductTree\" and ptd.\"GCRecord\" is null " +
                        "     LEFT JOIN \"Product\" as p on p.\"Oid\" = ptd.\"Product\" " +
                                "     where cpt.\"GCRecord\" is null " +
                                      "         and cp.\"Oid\" = '" + PaketOids + 
"'     UNION ALL     select p.\"Oid\" " +
                                                                                         " ,p.\"PrdoductType\"" +
 "\t\t" +
"  ,p.\"ProductGroup\" " +
                                                                                  " \t\t" +
",p.\"ProductSubGroup\" " +
" \t" +
",p.\"Name\" " +
 " \t\t" +
",ptd.\"UnitSet\" AS UNITSET " +
" \t\t" +
",(             select \"Code\"             from \"UnitSet\"             where \"Oid\" = ptd.\"UnitSet\" \t\t) as UNITSETNAME " +
"\t\t,ptd.\"UnitSet2\" AS UNITSET2 " +
" \t\t" +
",(             select \"Code\"             from \"UnitSet\"             where \"Oid\" = ptd.\"UnitSet2\" " +
 "\t\t) as UNITSETNAME2 " +
"\t\t,cpt.\"Carpan\" * cpt.\"Quantity\" * ptd.\"BaseUnitQuantity\" * COALESCE(cps.\"InpackQuantity\",1) * ( \t\t\tcase COALESCE(p.\"SarfOrani\", 0) " +
                                                                                              "                when 0 " +
                                                                   "                    then 1 " +
                "                when null " +
"                    then 1 " +
"                else (p.\"SarfOrani\" / 100) + 1 " +
          "                end \t\t\t) as ANABIRIMSARFIYAT " +
                    " \t\t" +
",cpt.\"Carpan\" * cpt.\"Quantity\" * ptd.\"Quantity\" * COALESCE(cps.\"InpackQuantity\",1) * ( \t\tcase COALESCE(p.\"SarfOrani\", 0) " +
" \t\t\twhen 0" +
                  " " +
                              "\t\t\t" +
"    then 1 \t\t" +
"                when null " +
 " \t\t\t" +
"   then 1 " +
"\t\t" +
"                else (p.\"SarfOrani\" / 100) + 1 " +
" \t\t" +
"                end \t\t) as SARFIYAT " +
 "    from \"CuttingProductTree\" as cpt " +
                                                                                                     "     RIGHT JOIN \"CuttingPieces\" as cp on cp.\"Oid\" = cpt.\"CuttingPieces\" " +
                                                           "     LEFT JOIN \"CuttingPackage\" as cps on cps.\"Oid\" = cp.\"CuttingPackage\" " +
                        "     LEFT JOIN \"ProductTreeDetail\" as ptd on ptd.\"ProductTree\" = cpt.\"ProductTree\" and ptd.\"GCRecord\" is null " +
                        "     LEFT JOIN \"Product\" as p on p.\"Oid\" = ptd.\"Product\" " +
                                "     where cpt.\"GCRecord\" is null " +
                                      "         and cp.\"CuttingPackage\" = '" + PaketOids +
 "'     " +
"UNION ALL     " +
"select p.\"Oid\" " +
                             "\t,p.\"PrdoductType\"" +
                            "\t" +
"  ,p.\"ProductGroup\" " +
                                                                                                                  " \t\t" +
",p.\"ProductSubGroup\" \t\t" +
",p.\"Name\" " +
" \t\t" +
",cp.\"UnitSet\" AS UNITSET" +
" \t\t" +
",(             select \"Code\"             from \"UnitSet\"             where \"Oid\" = cp.\"UnitSet\" " +
"\t\t\t) as UNITSETNAME" +
" \t\t" +
",cp.\"UnitSet2\" AS UNITSET2 " +
                        " \t\t" +
",(             select \"Code\"              from \"UnitSet\"             where \"Oid\" = cp.\"UnitSet2\" " +
                                                                  " \t\t\t) as UNITSETNAME2 " +
                           "\t\t" +
",c.\"Quantity\" * COALESCE(cps.\"InpackQuantity\",1) * cp.\"BaseUnitQuantity\" * ( " +
                                                                    "\t\t" +
"\tcase COALESCE(p.\"SarfOrani\", 0) " +
                                                "                when 0 " +
"                    then 1 " +
"                when null " +
 "                    then 1 " +
                                            "                else (p.\"SarfOrani\" / 100) + 1 " +
 "                end " +
"\t\t\t) as ANABIRIMSARFIYAT " +
                                                        " \t\t" +
",c.\"Quantity\" * COALESCE(cps.\"InpackQuantity\",1) * cp.\"Quantity\" * ( " +
    "\t\t\tcase COALESCE(p.\"SarfOrani\", 0) " +
                  "                when 0 " +
                             "                    then 1 " +
                 "                when null " +
    "                    then 1 " +
        "                else (p.\"SarfOrani\" / 100) + 1 " +
          "                end " +
"\t\t\t) AS SARFIYAT " +
                                   "     from \"CuttingProduct\" as cp " +
                                        "     LEFT JOIN \"Product\" as p on p.\"Oid\" = cp.\"Product\" " +
            "     RIGHT JOIN \"CuttingPieces\" as c on c.\"Oid\" = cp.\"CuttingPieces\" " +
               "     LEFT JOIN \"CuttingPackage\" as cps on cps.\"Oid\" = c.\"CuttingPackage\" " +
                 "     where cp.\"GCRecord\" is null " +
                                      "         and c.\"CuttingPackage\" = '" + PaketOids +
"'     UNION ALL     " +
"select p.\"Oid\",p.\"PrdoductType\" " +
                               "\t\t" +
",p.\"ProductGroup\" " +
                                                                                " \t\t" +
",p.\"ProductSubGroup\" " +
" \t\t" +
",p.\"Name\" " +
" \t\t" +
",cp.\"UnitSet\" AS UNITSET " +
" \t\t" +
",(             select \"Code\"             from \"UnitSet\"             where \"Oid\" = cp.\"UnitSet\" " +
"\t\t\t) as UNITSETNAME " +
"\t\t" +
",cp.\"UnitSet2\" AS UNITSET2 " +
" \t\t" +
",(            select \"Code\"             from \"UnitSet\"             where \"Oid\" = cp.\"UnitSet2\" " +
"\t\t\t) as UNITSETNAME2 " +
 "\t\t" +
",cp.\"BaseUnitQuantity\"  * ( " +
" \t\t\t" +
"case COALESCE(p.\"SarfOrani\", 0) " +
   "                when 0 " +
"                    then 1 " +
                 "                when null " +
                 "                    then 1 " +
            "                else (p.\"SarfOrani\" / 100) + 1 " +
        "                end " +
                                                        " \t\t\t) as ANABIRIMSARFIYAT " +
                       " \t\t" +
",cp.\"Quantity\"  * ( " +
                    " \t\t\t" +
"case COALESCE(p.\"SarfOrani\", 0) " +
        "                when 0 " +
       "                    then 1 " +
                "                when null " +
                "                    then 1 " +
                        "                else (p.\"SarfOrani\" / 100) + 1 " +
       "                end " +
                  " \t\t\t) AS SARFIYAT " +
                                       "     from \"CuttingProduct\" as cp " +
                                                                               "     LEFT JOIN \"CuttingPackage\" as cps on cps.\"Oid\" = cp.\"CuttingPackage\" " +
                        "     LEFT JOIN \"Product\" as p on p.\"Oid\" = cp.\"Product\" " +
               "     where cp.\"GCRecord\" is null " +
                                      "         and cp.\"CuttingPackage\" = '" + PaketOids +
"'     UNION ALL     " +
"select p.\"Oid\" ,p.\"PrdoductType\"  " +
    "\t\t" +
",p.\"ProductGroup\" " +
                                                                                " \t\t" +
",p.\"ProductSubGroup\" " +
" \t\t" +
",p.\"Name\" " +
" \t\t" +
",cp.\"UnitSet\" AS UNITSET " +
" \t\t" +
",(             select \"Code\"             from \"UnitSet\"             where \"Oid\" = cp.\"UnitSet\" " +
"\t\t\t) as UNITSETNAME " +
"\t\t" +
",cp.\"UnitSet2\" AS UNITSET2 " +
" \t\t" +
",(             select \"Code\"             from \"UnitSet\"             where \"Oid\" = cp.\"UnitSet2\" " +
"\t\t\t) as UNITSETNAME2 " +
 "\t\t" +
",cp.\"BaseUnitQuantity\"  * ( " +
" \t\t\t" +
"case COALESCE(p.\"SarfOrani\", 0) " +
   "                when 0 " +
"                    then 1 " +
                 "                when null " +
                 "                    then 1 " +
            "                else (p.\"SarfOrani\" / 100) + 1 " +
        "                end " +
                                                        " \t\t\t) as ANABIRIMSARFIYAT " +
                       " \t\t" +
",cp.\"Quantity\"  * ( " +
                    " \t\t\t" +
"case COALESCE(p.\"SarfOrani\", 0) " +
        "                when 0 " +
       "                    then 1 " +
                "                when null " +
                "                    then 1 " +
                        "                else (p.\"SarfOrani\" / 100) + 1 " +
       "                end " +
                  " \t\t\t) AS SARFIYAT " +
                                       "     from \"CuttingProductVaryant\" as cp " +
                                                                               "     LEFT JOIN \"CuttingPackage\" as cps on cps.\"Oid\" = cp.\"CuttingPackage\" " +
                        "\tLEFT JOIN \"Product\" as p on p.\"Oid\" = cp.\"Product\" LEFT JOIN \"Variant\" as v on v.\"Oid\" = cp.\"Variant\" " +
            " where cp.\"GCRecord\" is null " +
                                      "\t\tand";

            // The text built so far ends in a bare "and", so exactly one of these two clauses has
            // to be appended before the package filter that follows, or the WHERE clause would not
            // parse. An empty string selects the default variant. A null VariantOid is not equal
            // to "" and so takes the else branch.
            if (VariantOid=="")
            {
                // Keeps only the variant flagged Default = 1, so callers that pass no variant get
                // the default variant's rows.
                sorgu += " v.\"Default\" = 1";
            }
            else
            {
                // Restricts the variant rows to the one requested variant. The other four branches
                // of the union ignore VariantOid entirely.
                sorgu += " v.\"Oid\" = '" + VariantOid + "'";
            }
            
            // Closes MALZEMELER and adds group and subgroup names through LEFT JOINs, so materials
            // without a group still appear, with null names. The last filter drops rows with a
            // null product Oid. Such rows come from the RIGHT JOINs: a package or piece with no
            // live tree rows still yields one row with null cpt columns. That row passes
            // "cpt.GCRecord is null" but carries no product.
            sorgu += "\tand cp.\"CuttingPackage\" = '" + PaketOids +
"' \t) as MALZEMELER " +
                                    "LEFT JOIN \"ProductGroup\" as pg on pg.\"Oid\" = MALZEMELER.\"ProductGroup\" " +
                                                          "LEFT JOIN \"ProductSubGroup\" as pgs on pgs.\"Oid\" = MALZEMELER.\"ProductSubGroup\" " +
                        "where MALZEMELER.\"Oid\" is not null ";

           // The raw table holds one row per source row, so a material used by several trees,
           // pieces or direct rows appears several times here.
           DataTable dt = sqlFirebirdDb.TabloCek(sorgu,Provider);
// Groups rows on every descriptive column and sums the three numeric columns within each group.
// Because UNITSET and UNITSET2 are part of the key, one material used under two different unit
// sets stays as two rows. Example: two rows for one material with matching keys and
// ANABIRIMSARFIYAT 24 and 6 become one row with HOMEQUANTITY 30. Groups keep the order in which
// each key first appears, and the SQL has no ORDER BY. Field<T> casts each value to the named
// type, so the column types returned for this Provider must match int, decimal, double and string
// as written.
var liste = dt.AsEnumerable()
          .GroupBy(row => new
          {
              POID = row.Field<string>("POID"),
              PTYPE = row.Field<int>("PTYPE"),
              PNAME = row.Field<string>("PNAME"),
              GOID = row.Field<string>("GOID"),
              SGOID = row.Field<string>("SGOID"),
              GNAME = row.Field<string>("GNAME"),
              SGNAME = row.Field<string>("SGNAME"),
              UNITSET = row.Field<string>("UNITSET"),
              UNITSETNAME = row.Field<string>("UNITSETNAME"),
              UNITSET2 = row.Field<string>("UNITSET2"),
              UNITSETNAME2 = row.Field<string>("UNITSETNAME2"),
              PRODUCTPRICE = row.Field<string>("PRODUCTPRICE"),
              AVERAGEPRICE = row.Field<string>("AVERAGEPRICE"),
              THEBIDDINGPRICE = row.Field<string>("THEBIDDINGPRICE"),
              THEENDPURCHASEPRICE = row.Field<string>("THEENDPURCHASEPRICE"),
              PRODUCTTOTAL = row.Field<decimal>("PRODUCTTOTAL"),
              AVERAGETOTAL = row.Field<decimal>("AVERAGETOTAL"),
              LASTPURCHASETOTAL = row.Field<decimal>("LASTPURCHASETOTAL"),
              BIDDINGTOTAL = row.Field<decimal>("BIDDINGTOTAL"),
              WarehouseEntryWillBeConsumable = row.Field<string>("WarehouseEntryWillBeConsumable"),
              ProcessTobeReserved = row.Field<string>("ProcessTobeReserved"),
              ProcessNameTobeReserved = row.Field<string>("ProcessNameTobeReserved"),
              ProcessConsumablesActive = row.Field<string>("ProcessConsumablesActive"),
          })
          .Select(grp => new
          {
              POID = grp.Key.POID,
              PTYPE = grp.Key.PTYPE,
              PNAME = grp.Key.PNAME,
              GOID = grp.Key.GOID,
              SGOID = grp.Key.SGOID ,
              GNAME = grp.Key.GNAME,
              SGNAME = grp.Key.SGNAME,
              UNITSET = grp.Key.UNITSET ,
              UNITSETNAME = grp.Key.UNITSETNAME,
              UNITSET2 = grp.Key.UNITSET2 ,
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
          })
          .ToList();
            // The anonymous-typed list is passed to ClassConvertToDataTable, and the table it
            // builds is what the caller receives.
            ClassConvertToDataTable converter = new ClassConvertToDataTable();
            return converter.ConvertToDataTable(liste);
        }
        /// <summary>
        /// Returns per-material totals for one cutting piece, with the grouping done in SQL. Two
        /// sources are unioned: tree rows linked to the piece (Carpan * Quantity * detail quantity)
        /// and cutting-product rows on the piece. unit sets the multiplier for the cutting-product
        /// rows. Above 0, the given unit replaces the piece's stored Quantity; at 0 or below,
        /// c.Quantity is used. The tree part ignores unit. Example with unit 5: a cutting product
        /// with BaseUnitQuantity 2 and SarfOrani 0 gives 2*5*1 = 10.
        /// </summary>
        public static DataTable GetCuttingCuttingPiecesProductTree(string Provider, string ParcaOids, double unit = 0)
        {
            sqlFirebird sqlFirebirdDb = new sqlFirebird();
            // Doubles single quotes so the piece Oid fits inside the '...' literals; the value is
            // spliced in twice, once for each half of the union.
            ParcaOids = ParcaOids?.Replace("'", "''");
            string sorgu = "";
            // Only the cutting-product multiplier differs between the two branches and the rest of
            // the text is the same. A change to columns, joins or grouping has to be made in both.
            if (unit > 0)
            {
                // unit is formatted with InvariantCulture so that a value such as 2.5 is written
                // as "2.5" and not with a comma decimal separator under the current culture, which
                // would change the meaning of the SQL. TOTALPRODUCTWEIGHT multiplies each group's
                // summed base-unit quantity by the product NetWeight once. The GROUP BY repeats
                // every non-aggregated column, so a column added to the select list must be added
                // there too.
                sorgu = "select " +
                    " MALZEMELER.\"Oid\" as POID " +
                    ", MALZEMELER.\"PrdoductType\" AS PTYPE, '' PRODUCTPRICE,0.0 AS PRODUCTTOTAL,'' as AVERAGEPRICE , 0.0 as AVERAGETOTAL,'' as THEBIDDINGPRICE" +
                    "  , '' as THEENDPURCHASEPRICE, 0.0 as LASTPURCHASETOTAL, 0.0 as BIDDINGTOTAL, MALZEMELER.\"Name\" as PNAME, " +
                    "    MALZEMELER.\"ProductGroup\"  AS GOID , " +
                    " MALZEMELER.\"ProductSubGroup\"  AS SGOID, " +
                    " pg.\"Name\" AS GNAME, pgs.\"Name\" AS SGNAME,pgs.\"WarehouseEntryWillBeConsumable\",pgs.\"ProcessTobeReserved\",pgs.\"ProcessNameTobeReserved\" ,pgs.\"ProcessConsumablesActive\" , " +
                    " MALZEMELER.\"UNITSET\",  MALZEMELER.\"UNITSETNAME\",  MALZEMELER.\"UNITSET2\",  MALZEMELER.\"UNITSETNAME2\"," +
                    "   sum(MALZEMELER.\"ANABIRIMSARFIYAT\") as HOMEQUANTITY " +
                    ",  sum(MALZEMELER.\"SARFIYAT\") as QUANTITY" +
                    ",sum(MALZEMELER.\"ANABIRIMSARFIYAT\") * (Select \"NetWeight\" from \"Product\" where \"Oid\"=MALZEMELER.\"Oid\") " +
                    " AS TOTALPRODUCTWEIGHT " +

                    "  from( " +
                    " select " +
                    " p.\"Oid\",p.\"PrdoductType\", " +
                    " p.\"ProductGroup\", " +
                    " p.\"ProductSubGroup\", " +
                    " p.\"Name\", " +
                    " ptd.\"UnitSet\" AS UNITSET, (select \"Code\" from \"UnitSet\" where \"Oid\"=ptd.\"UnitSet\") as UNITSETNAME, ptd.\"UnitSet2\" AS UNITSET2, (select \"Code\" from \"UnitSet\" where \"Oid\"=ptd.\"UnitSet2\") as UNITSETNAME2, " +
                    " cpt.\"Carpan\" * cpt.\"Quantity\" * ptd.\"BaseUnitQuantity\" * (case COALESCE(p.\"SarfOrani\", 0) when 0 then 1  when null  then 1 else (p.\"SarfOrani\" / 100)+1 end ) as ANABIRIMSARFIYAT " +
                    ",   cpt.\"Carpan\" * cpt.\"Quantity\" * ptd.\"Quantity\" * (case COALESCE(p.\"SarfOrani\", 0) when 0 then 1  when null  then 1 else (p.\"SarfOrani\" / 100)+1 end ) as SARFIYAT  " +
                    "from \"CuttingProductTree\" as cpt   " +
                    "RIGHT join \"CuttingPieces\" as cp on cp.\"Oid\" = cpt.\"CuttingPieces\"  " +
                    "left join \"ProductTreeDetail\" as ptd on  ptd.\"ProductTree\" = cpt.\"ProductTree\" and ptd.\"GCRecord\" is null  " +
                    "left join \"Product\" as p on p.\"Oid\" = ptd.\"Product\"  " +
                    "where cpt.\"GCRecord\" is null and cp.\"Oid\"='" + ParcaOids + "'  " +
                    "union all    " +
                    " select " +
                    " p.\"Oid\",p.\"PrdoductType\", " +
                    " p.\"ProductGroup\",  " +
                    " p.\"ProductSubGroup\",   " +
                    " p.\"Name\", cp.\"UnitSet\" AS UNITSET, (select \"Code\" from \"UnitSet\" where \"Oid\"=cp.\"UnitSet\") as UNITSETNAME, cp.\"UnitSet2\" AS UNITSET2, (select \"Code\" from \"UnitSet\" where \"Oid\"=cp.\"UnitSet2\") as UNITSETNAME2, " +
                    " cp.\"BaseUnitQuantity\" * " + unit.ToString(CultureInfo.InvariantCulture) + " * (case COALESCE(p.\"SarfOrani\", 0) when 0 then 1  when null  then 1 else (p.\"SarfOrani\" / 100)+1 end ) as ANABIRIMSARFIYAT" +
                    ", " +
                    " cp.\"Quantity\" * " + unit.ToString(CultureInfo.InvariantCulture) + " * (case COALESCE(p.\"SarfOrani\", 0) when 0 then 1  when null  then 1 else (p.\"SarfOrani\" / 100)+1 end ) AS SARFIYAT " +
                    " from " +
                    " \"CuttingProduct\" as cp  " +
                    "left join \"Product\" as p on p.\"Oid\" = cp.\"Product\"  " +
                    "left join \"CuttingPieces\" as c on c.\"Oid\"=cp.\"CuttingPieces\"  " +
                    "where cp.\"GCRecord\" is null and cp.\"CuttingPieces\"='" + ParcaOids + "' " +
                    ") as MALZEMELER  " +
                    "left join \"ProductGroup\" as pg on pg.\"Oid\" = MALZEMELER.\"ProductGroup\"  " +
                    "left join \"ProductSubGroup\" as pgs on pgs.\"Oid\" = MALZEMELER.\"ProductSubGroup\" where MALZEMELER.\"Oid\" is not null  " +
                    "group by MALZEMELER.\"Oid\", MALZEMELER.\"PrdoductType\", MALZEMELER.\"ProductGroup\" , MALZEMELER.\"ProductSubGroup\", MALZEMELER.\"Name\", pg.\"Oid\", pgs.\"Oid\",pg.\"Name\",pgs.\"Name\",pgs.\"WarehouseEntryWillBeConsumable\",pgs.\"ProcessTobeReserved\",pgs.\"ProcessNameTobeReserved\" ,pgs.\"ProcessConsumablesActive\"  ,  MALZEMELER.\"UNITSET\",  MALZEMELER.\"UNITSETNAME\",  MALZEMELER.\"UNITSET2\",  MALZEMELER.\"UNITSETNAME2\" ";
            }
            else
            {
                // Here the cutting-product quantities are scaled by the piece's own Quantity from
                // the joined CuttingPieces row. Example: piece Quantity 3, BaseUnitQuantity 2 and
                // SarfOrani 0 give ANABIRIMSARFIYAT 3*2*1 = 6. As in the other branch, rows with a
                // null product Oid from the RIGHT JOIN are removed by the outer WHERE.
                sorgu = "select " +
                     " MALZEMELER.\"Oid\" as POID " +
                    ",MALZEMELER.\"PrdoductType\" AS PTYPE, '' PRODUCTPRICE,0.0 AS PRODUCTTOTAL,'' as AVERAGEPRICE , 0.0 as AVERAGETOTAL,'' as THEBIDDINGPRICE" +
                    "  , '' as THEENDPURCHASEPRICE, 0.0 as LASTPURCHASETOTAL, 0.0 as BIDDINGTOTAL, MALZEMELER.\"Name\" as PNAME, " +
                    "    MALZEMELER.\"ProductGroup\"  AS GOID , " +
                    " MALZEMELER.\"ProductSubGroup\"  AS SGOID, " +
                    " pg.\"Name\" AS GNAME, pgs.\"Name\" AS SGNAME,pgs.\"WarehouseEntryWillBeConsumable\",pgs.\"ProcessTobeReserved\",pgs.\"ProcessNameTobeReserved\" ,pgs.\"ProcessConsumablesActive\" , " +
                    " MALZEMELER.\"UNITSET\",  MALZEMELER.\"UNITSETNAME\",  MALZEMELER.\"UNITSET2\",  MALZEMELER.\"UNITSETNAME2\"," +
                    "   sum(MALZEMELER.\"ANABIRIMSARFIYAT\") as HOMEQUANTITY " +
                    ",  sum(MALZEMELER.\"SARFIYAT\") as QUANTITY" +
                    ",sum(MALZEMELER.\"ANABIRIMSARFIYAT\") * (Select \"NetWeight\" from \"Product\" where \"Oid\"=MALZEMELER.\"Oid\") " +
                    " AS TOTALPRODUCTWEIGHT " +
                    "  from( " +
                    " select " +
                    " p.\"Oid\",p.\"PrdoductType\", " +
                    " p.\"ProductGroup\", " +
                    " p.\"ProductSubGroup\", " +
                    " p.\"Name\", " +
                    " ptd.\"UnitSet\" AS UNITSET, (select \"Code\" from \"UnitSet\" where \"Oid\"=ptd.\"UnitSet\") as UNITSETNAME, ptd.\"UnitSet2\" AS UNITSET2, (select \"Code\" from \"UnitSet\" where \"Oid\"=ptd.\"UnitSet2\") as UNITSETNAME2, " +
                    " cpt.\"Carpan\" * cpt.\"Quantity\" * ptd.\"BaseUnitQuantity\" * (case COALESCE(p.\"SarfOrani\", 0) when 0 then 1  when null  then 1 else (p.\"SarfOrani\" / 100)+1 end ) as ANABIRIMSARFIYAT " +
                    ",   cpt.\"Carpan\" * cpt.\"Quantity\" * ptd.\"Quantity\" * (case COALESCE(p.\"SarfOrani\", 0) when 0 then 1  when null  then 1 else (p.\"SarfOrani\" / 100)+1 end ) as SARFIYAT  " +
                    "from \"CuttingProductTree\" as cpt   " +
                    "RIGHT join \"CuttingPieces\" as cp on cp.\"Oid\" = cpt.\"CuttingPieces\"  " +
                    "left join \"ProductTreeDetail\" as ptd on  ptd.\"ProductTree\" = cpt.\"ProductTree\" and ptd.\"GCRecord\" is null  " +
                    "left join \"Product\" as p on p.\"Oid\" = ptd.\"Product\"  " +
                    "where cpt.\"GCRecord\" is null and cp.\"Oid\"='" + ParcaOids + "'  " +
                    "union all    " +
                    " select " +
                    " p.\"Oid\",p.\"PrdoductType\", " +
                    " p.\"ProductGroup\",  " +
                    " p.\"ProductSubGroup\",   " +
                    " p.\"Name\", cp.\"UnitSet\" AS UNITSET, (select \"Code\" from \"UnitSet\" where \"Oid\"=cp.\"UnitSet\") as UNITSETNAME, cp.\"UnitSet2\" AS UNITSET2, (select \"Code\" from \"UnitSet\" where \"Oid\"=cp.\"UnitSet2\") as UNITSETNAME2, " +
                    " cp.\"BaseUnitQuantity\" * c.\"Quantity\" * (case COALESCE(p.\"SarfOrani\", 0) when 0 then 1  when null  then 1 else (p.\"SarfOrani\" / 100)+1 end ) as ANABIRIMSARFIYAT" +
                    ", " +
                    " cp.\"Quantity\" * c.\"Quantity\" * (case COALESCE(p.\"SarfOrani\", 0) when 0 then 1  when null  then 1 else (p.\"SarfOrani\" / 100)+1 end ) AS SARFIYAT " +
                    " from " +
                    " \"CuttingProduct\" as cp  " +
                    "left join \"Product\" as p on p.\"Oid\" = cp.\"Product\"  " +
                    "left join \"CuttingPieces\" as c on c.\"Oid\"=cp.\"CuttingPieces\"  " +
                    "where cp.\"GCRecord\" is null and cp.\"CuttingPieces\"='" + ParcaOids + "' " +
                    ") as MALZEMELER  " +
                    "left join \"ProductGroup\" as pg on pg.\"Oid\" = MALZEMELER.\"ProductGroup\"  " +
                    "left join \"ProductSubGroup\" as pgs on pgs.\"Oid\" = MALZEMELER.\"ProductSubGroup\" where MALZEMELER.\"Oid\" is not null  " +
                    "group by MALZEMELER.\"Oid\", MALZEMELER.\"PrdoductType\", MALZEMELER.\"ProductGroup\" , MALZEMELER.\"ProductSubGroup\", MALZEMELER.\"Name\", pg.\"Oid\", pgs.\"Oid\",pg.\"Name\",pgs.\"Name\",pgs.\"WarehouseEntryWillBeConsumable\",pgs.\"ProcessTobeReserved\",pgs.\"ProcessNameTobeReserved\",pgs.\"ProcessConsumablesActive\" ,  MALZEMELER.\"UNITSET\",  MALZEMELER.\"UNITSETNAME\",  MALZEMELER.\"UNITSET2\",  MALZEMELER.\"UNITSETNAME2\" ";
            }
            // The SQL already aggregates per material, so the table is returned as read, without
            // the C# grouping used for packages.
            return sqlFirebirdDb.TabloCek(sorgu, Provider);
        }
        /// <summary>
        /// Returns per-material totals for one cutting series. It unions tree rows linked to the
        /// series with cutting-product rows whose CuttingSeri is the series, then groups in SQL by
        /// material, group and unit sets. Its result carries fewer columns than the other two
        /// methods: no PTYPE, no price placeholders, no subgroup flags and no weight. No SarfOrani
        /// factor is applied, so quantities are the raw products of the stored numbers.
        /// </summary>
        public static DataTable GetCuttingCuttingSeriProductTree(string Provider, string SeriOids)
        {
            sqlFirebird sqlFirebirdDb = new sqlFirebird();
            // Same quote doubling as the other methods; the value is used in both halves of the
            // union.
            SeriOids = SeriOids?.Replace("'", "''");
            // Cutting-product rows are multiplied by COALESCE(c.Quantity, 1). A product not tied
            // to any piece therefore counts once. A product tied to a piece of Quantity 4 with
            // BaseUnitQuantity 2 counts 2*4 = 8. The tree half joins CuttingSeri with a LEFT JOIN,
            // but the filter on cp.Oid keeps only tree rows of the requested series. Unlike the
            // other methods, the outer query has no MALZEMELER.Oid is not null filter.
            string sorgu = "select  MALZEMELER.\"Oid\" as POID  ,  MALZEMELER.\"Name\" as PNAME,    MALZEMELER.\"ProductGroup\"  AS GOID " +
                ", MALZEMELER.\"ProductSubGroup\"  AS SGOID, pg.\"Name\" AS GNAME,  pgs.\"Name\" AS SGNAME , MALZEMELER.\"UNITSET\",  MALZEMELER.\"UNITSETNAME\",  MALZEMELER.\"UNITSET2\",  MALZEMELER.\"UNITSETNAME2\",    sum(MALZEMELER.\"ANABIRIMSARFIYAT\") as HOMEQUANTITY" +
                "  , sum(MALZEMELER.\"SARFIYAT\") as QUANTITY  " + 
                " from( " +
                " select p.\"Oid\", p.\"ProductGroup\",  p.\"ProductSubGroup\", p.\"Name\",  " +
                " ptd.\"UnitSet\" AS UNITSET, (select \"Code\" from \"UnitSet\" where \"Oid\"=ptd.\"UnitSet\") as UNITSETNAME, ptd.\"UnitSet2\" AS UNITSET2, (select \"Code\" from \"UnitSet\" where \"Oid\"=ptd.\"UnitSet2\") as UNITSETNAME2, " +
                " cpt.\"Carpan\" * cpt.\"Quantity\" * ptd.\"BaseUnitQuantity\" as ANABIRIMSARFIYAT " +
                " ,  cpt.\"Carpan\" * cpt.\"Quantity\" * ptd.\"Quantity\" as SARFIYAT  " +
                " from \"CuttingProductTree\" as cpt  " +
                " left join \"CuttingSeri\" as cp on cp.\"Oid\" = cpt.\"CuttingSeri\" " +
                " left join \"ProductTreeDetail\" as ptd on  ptd.\"ProductTree\" = cpt.\"ProductTree\" and ptd.\"GCRecord\" is null " +
                " left join \"Product\" as p on p.\"Oid\" = ptd.\"Product\" " +
                " where cpt.\"GCRecord\" is null and cp.\"Oid\"='" + SeriOids + "' " +
                " union all " +
                " select p.\"Oid\", p.\"ProductGroup\",  p.\"ProductSubGroup\",  p.\"Name\", " +
                " cp.\"UnitSet\" AS UNITSET, (select \"Code\" from \"UnitSet\" where \"Oid\"=cp.\"UnitSet\") as UNITSETNAME, cp.\"UnitSet2\" AS UNITSET2, (select \"Code\" from \"UnitSet\" where \"Oid\"=cp.\"UnitSet2\") as UNITSETNAME2, " +
                " cp.\"BaseUnitQuantity\" *  COALESCE(c.\"Quantity\",1) as ANABIRIMSARFIYAT " +
                " ,  cp.\"Quantity\" * COALESCE(c.\"Quantity\",1) AS SARFIYAT " +
                " from  \"CuttingProduct\" as cp " +
                " left join \"Product\" as p on p.\"Oid\" = cp.\"Product\" " +
                " left join \"CuttingPieces\" as c on c.\"Oid\"=cp.\"CuttingPieces\"  " +
                " where cp.\"CuttingSeri\"='" + SeriOids + "' and cp.\"GCRecord\" is null " +
                " ) as MALZEMELER  " +
                " left join \"ProductGroup\" as pg on pg.\"Oid\" = MALZEMELER.\"ProductGroup\"  " +
                " left join \"ProductSubGroup\" as pgs on pgs.\"Oid\" = MALZEMELER.\"ProductSubGroup\"  " +
                " group by MALZEMELER.\"Oid\", MALZEMELER.\"ProductGroup\" , MALZEMELER.\"ProductSubGroup\",  MALZEMELER.\"Name\", pg.\"Oid\", pgs.\"Oid\",pg.\"Name\",pgs.\"Name\",MALZEMELER.\"UNITSET\",  MALZEMELER.\"UNITSETNAME\",  MALZEMELER.\"UNITSET2\",  MALZEMELER.\"UNITSETNAME2\" ";
            // The grouped table is returned as TabloCek produced it; no C# post-processing is
            // applied.
            return sqlFirebirdDb.TabloCek(sorgu, Provider);
        }
    }
}
