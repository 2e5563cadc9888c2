/*
 * Records outgoing warehouse scans against a loading form in a Firebird database. DepoCikisSave
 * first makes sure the form has rows in LoadingFormPack, and builds them from its
 * LoadingFormDetail lines on the first call, splitting a line into cutting packages where its
 * product has them. It then passes the barcode to Scanner. Scanner checks the stock balance minus
 * what open loading forms already hold, adds the scan to the first matching pack row with room,
 * inserts a LoadingFormProduct row, and lets LoadControl close the form. All SQL is built as text
 * and run through one shared sqlFirebirdDb helper with the caller's connection string.
 */
using System;
using System.Linq;
using System.Data;
using FirebirdSql.Data.FirebirdClient;

namespace Mobile_Socket.DepoCikis
{
    public class DepoCikis
    {
        /// <summary>
        /// One helper instance serves every query in this class; the connection string is passed on
        /// each call, so the helper holds no database choice of its own.
        /// </summary>
        sqlFirebird sqlFirebirdDb = new sqlFirebird();


        /// <summary>
        /// PartiNo is used throughout as the LoadingForm Oid, and each scan counts as a quantity of
        /// 1. PackTableControl has to run before Scanner. Scanner only records a scan against an
        /// existing pack row, so without pack rows nothing would be inserted.
        /// </summary>
        public object DepoCikisSave(string GelenBarkod, string GelenConnectionString, string PartiNo)
        {
            // Doubling single quotes keeps the value inside the quoted SQL literals it is pasted
            // into. A null PartiNo stays null.
            PartiNo = PartiNo?.Replace("'", "''");
            PackTableControl(GelenConnectionString, PartiNo);
            return Scanner(GelenBarkod, GelenConnectionString, PartiNo, 1);
        }
        /// <summary>
        /// Returns false with an empty message for an empty barcode, for a barcode with no
        /// ProductLine rows, when no pack row has room, or when the product name lookup finds
        /// nothing. It returns "Stokta Yok" when the balance is below Quantity, "Daha önceki
        /// Yükleme Emirlerini Kontrol Edin" when the free amount is too small, and "İşlendi" on
        /// success.
        /// </summary>
        private object Scanner(string GelenBarkod, string GelenConnectionString, string PartiNo, double Quantity)
        {
            bool willReturn = false;
            string returnText = "";

            if (GelenBarkod != "")
            {
                // Turning '*' into '-' lets GetBarcode split labels that use either separator;
                // after upper-casing, "abc*12*3" becomes "ABC-12-3" and then "ABC".
                string goodbarcode = GelenBarkod.Replace('*', '-');
                string barcode = GetBarcode(goodbarcode.ToUpper()).Replace("'", "''");
                // The balance is incoming quantity (InputAndOutput 0) minus outgoing quantity
                // (InputAndOutput 1) per product and variant. For example, inputs of 10 and
                // outputs of 3 give a BALANCE of 7. The match on the barcode is case-insensitive
                // because both sides are upper-cased.
                string sqlCntrlstr = "select l.\"Product\",l.\"Variant\", SUM( case l.\"InputAndOutput\" when 0 then l.\"Quantity\" else 0 end) - SUM(case l.\"InputAndOutput\" when 1 then l.\"Quantity\" else 0 end) as BALANCE " +
                    " from \"ProductLine\" as l where UPPER(l.\"Barcode\")='" + barcode + "' and l.\"GCRecord\" is null group by l.\"Product\", l.\"Variant\"";
                DataRow row = sqlFirebirdDb.Satir(sqlCntrlstr, GelenConnectionString);

                // With no matching ProductLine rows, none of the branches below run, so the result
                // keeps false and an empty message.
                if (row != null)
                {
                    if (Convert.ToDouble(row["BALANCE"]) >= Quantity)
                    {
                        // Sums what loading forms in status 0, 1 or 2 already hold for this
                        // barcode, including earlier scans on this same form. COALESCE turns "no
                        // rows" into 0.
                        DataRow reservedRow = sqlFirebirdDb.Satir("select  coalesce(sum(lfd.\"Quantity\"),0) as MIKTAR from \"LoadingFormProduct\" as lfd " +
                                    " left join \"LoadingForm\" as lf on lf.\"Oid\" = lfd.\"LoadingForm\" where lfd.\"GCRecord\" is null  " +
                                    " and lf.\"LoadingFormStatus\" in (0, 1,2) and UPPER(lfd.\"Barcode\") = '" + barcode + "' ", GelenConnectionString);
                        double reservedQuantity = reservedRow != null ? (Convert.ToDouble(reservedRow["MIKTAR"])) : 0;

                        //Stoktaki miktar 
                        double balance = Convert.ToDouble(row["BALANCE"]);
                        // For example, a balance of 7 with 5 already reserved leaves 2 free, so a
                        // scan of 1 passes the next test (2 - 1 >= 0), while a free amount of 0 is
                        // rejected.
                        double freeQuantity = balance - reservedQuantity;

                        //miktari gir 
                        if ((freeQuantity - Quantity) >= 0)
                        {


                            // The Oid for the new LoadingFormProduct row is created before the
                            // pack search, but it is only used if an insert happens.
                            string oid = Guid.NewGuid().ToString();
                            string loadingFormDetailOid = "";
                            string variantOid = "";


                            // Reads every live pack row of this loading form. Scanner relies on
                            // PackTableControl having created them.
                            string controlPackTable = "select * from \"LoadingFormPack\" where \"YUKLEMEEMRIOID\"='" + PartiNo + "'  and \"GCRecord\" is null";
                            DataTable dtControlPackTable = sqlFirebirdDb.TabloCek(controlPackTable, GelenConnectionString);
                            for (int sayac = 0; sayac < dtControlPackTable.Rows.Count; sayac++)
                            {
                                // DBNull.ToString() yields "", so a pack row with a null
                                // VARIANTOID matches a product line whose Variant is null.
                                if (dtControlPackTable.Rows[sayac]["URUNOID"].ToString() == row["Product"].ToString() && dtControlPackTable.Rows[sayac]["VARIANTOID"].ToString() == row["Variant"].ToString())
                                {
                                    double packquantity = Convert.ToDouble(dtControlPackTable.Rows[sayac]["YUKLENECEKMIKTAR"].ToString());
                                    double loadingQuantity = Convert.ToDouble(dtControlPackTable.Rows[sayac]["YUKLENENMIKTAR"].ToString());

                                    // The first matching row with room wins, and the break below
                                    // ensures each scan raises only one pack row. For example,
                                    // planned 6 and loaded 5 leaves room, loaded becomes 6, and
                                    // the next scan moves on to another row.
                                    if (packquantity - loadingQuantity > 0)
                                    {
                                        loadingFormDetailOid = dtControlPackTable.Rows[sayac]["YUKLEMEEMRIDETAYOID"].ToString();
                                        variantOid = dtControlPackTable.Rows[sayac]["VARIANTOID"].ToString();

                                        loadingQuantity = loadingQuantity + Quantity;
                                        // The comma is replaced because double.ToString() under a
                                        // culture with a decimal comma, such as Turkish, gives
                                        // "1,5", while the SQL text needs "1.5".
                                        string updLoadingFormPackQry = "update \"LoadingFormPack\" set \"YUKLENENMIKTAR\"=" + loadingQuantity.ToString().Replace(',', '.') + " where \"Oid\"='" + dtControlPackTable.Rows[sayac]["Oid"].ToString() + "'";
                                        sqlFirebirdDb.Isle(updLoadingFormPackQry, GelenConnectionString);
                                        break;
                                    }

                                }

                            }

                            // An empty loadingFormDetailOid means no pack row for this product and
                            // variant had room. The scan then returns false with an empty message,
                            // even though the stock checks passed.
                            if (loadingFormDetailOid != "")
                            {
                                string prdName = "select \"Name\" from \"Product\" where \"Oid\"='" + row["Product"].ToString() + "'";
                                DataRow prdNameRow = sqlFirebirdDb.Satir(prdName, GelenConnectionString);
                                if (prdNameRow != null)
                                {
                                    // An empty variant is written as the SQL null literal rather
                                    // than as a quoted empty string.
                                    string variantParameter = variantOid != "" ? ("'" + variantOid + "'") : "null";

                                    string Command = "insert into \"LoadingFormProduct\" (\"Oid\",\"LoadingForm\",\"Date\",\"Barcode\",\"Product\",\"Quantity\",\"LoadingFormDetail\", \"Variant\" ";

                                    // The Date value is local time, written as text in yyyy-MM-dd
                                    // HH:mm:ss. LoadingFormDetail takes the detail Oid stored on
                                    // the pack row that was just raised, which ties the scan to
                                    // one detail line.
                                    Command = Command + ") values ('" + oid + "','" + PartiNo + "','" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "','" + barcode + "','" + row["Product"].ToString() + "'," + Quantity.ToString().Replace(',', '.') + ",'" + loadingFormDetailOid + "'," + variantParameter;

                                    Command = Command + ")";
                                    sqlFirebirdDb.Isle(Command, GelenConnectionString);

                                    // Runs after the pack update and the insert, so the quantity
                                    // just loaded counts toward closing the form.
                                    LoadControl(GelenConnectionString, PartiNo);
                                    willReturn = true;
                                    returnText = "İşlendi";

                                }


                            }


                        }
                        else
                        {
                            willReturn = false;
                            returnText = "Daha önceki Yükleme Emirlerini Kontrol Edin";
                        }
                    }

                    else
                    {
                        willReturn = false;
                        returnText = "Stokta Yok";
                    }

                }

            }


            // SonucMesaji carries the bool outcome and BasariliMi carries the message text.
            return new { SonucMesaji = willReturn, BasariliMi = returnText };

        }

        /// <summary>
        /// Keeps only the first segment when the label has exactly three dash-separated parts:
        /// "ABC-12-3" gives "ABC". Labels with two or four parts, such as "A-B", are returned
        /// unchanged.
        /// </summary>
        private string GetBarcode(string label)
        {
            string barcode = label;
            string[] parts = barcode.Split('-');
            if (parts.Count() == 3)
            {
                barcode = parts[0];
            }

            return barcode;
        }

        /// <summary>
        /// Builds the pack rows only when the form has no live LoadingFormPack rows yet. Later
        /// scans on the same form therefore reuse the rows from the first scan and never rebuild
        /// them.
        /// </summary>
        private void PackTableControl(string GelenConnectionString, string PartiNo)
        {
            string getPartCount = "select Count(\"Oid\") as TOPLAM from \"LoadingFormPack\" where \"GCRecord\" is null and \"YUKLEMEEMRIOID\"='" + PartiNo + "'";
            DataRow countRow = sqlFirebirdDb.Satir(getPartCount, GelenConnectionString);
            if (Convert.ToInt32(countRow["TOPLAM"].ToString()) < 1)
            {
                SetPackSave(GelenConnectionString, PartiNo);
            }

        }

        /// <summary>
        /// A scratch table recreated on each SetPackSave call. Its rows come from NewRow and only
        /// hold values while the insert text is assembled.
        /// </summary>
        DataTable SanalPaketTable = null;
        private void SetSanalPaketTable()
        {
            SanalPaketTable = new DataTable();
            SanalPaketTable.Columns.Add("OID", typeof(string));
            SanalPaketTable.Columns.Add("YUKLEMEEMRIOID", typeof(string));
            SanalPaketTable.Columns.Add("YUKLEMEEMRIDETAYOID", typeof(string));
            SanalPaketTable.Columns.Add("BARKOD", typeof(string));
            SanalPaketTable.Columns.Add("URUNOID", typeof(string));
            SanalPaketTable.Columns.Add("URUNADI", typeof(string));
            SanalPaketTable.Columns.Add("YUKLENECEKMIKTAR", typeof(double));
            SanalPaketTable.Columns.Add("YUKLENENMIKTAR", typeof(double));
            SanalPaketTable.Columns.Add("VARIANTOID", typeof(string));
            SanalPaketTable.Columns.Add("VARIANTNAME", typeof(string));
            SanalPaketTable.Columns.Add("EN", typeof(string));
            SanalPaketTable.Columns.Add("BOY", typeof(string));
            SanalPaketTable.Columns.Add("YUKSEKLIK", typeof(string));
            SanalPaketTable.Columns.Add("KG", typeof(string));
        }

        /// <summary>
        /// Counts active, live variants linked to the product through
        /// VariantVariant_ProductProduct, and returns true for a count above zero. Provider is the
        /// connection string. A null result row counts as no variants.
        /// </summary>
        private bool GetVariantBool(string Provider, string ProductOid)
        {
            bool hasVariant = false;

            string getVariantCount = "select Count(v.\"Oid\") as TOTAL from \"Product\" as p " +
                 " inner join \"VariantVariant_ProductProduct\" as vp   on vp.\"Product\"=p.\"Oid\"  " +
                 " inner join \"Variant\"  as v on v.\"Oid\"=vp.\"Variant\"  " +
                 " where v.\"GCRecord\" is null     and p.\"Oid\"='" + ProductOid + "' and v.\"IsActive\"=1";
            DataRow variantRow = sqlFirebirdDb.Satir(getVariantCount, Provider);
            if (variantRow != null)
            {
                if (Convert.ToInt32(variantRow["TOTAL"]) > 0)
                {
                    hasVariant = true;
                }
            }

            return hasVariant;
        }
        /// <summary>
        /// Writes one LoadingFormPack row per LoadingFormDetail line, or one row per cutting
        /// package that has a product when the line's product has a cutting model with packages.
        /// Planned quantities are copied from the detail lines or multiplied from them. Loaded
        /// quantities always start at 0.
        /// </summary>
        private void SetPackSave(string GelenConnectionString, string PartiNo)
        {
            SetSanalPaketTable();
            string getService = "select lfd.\"Oid\" as OID     , p.\"Oid\" as URUNOID 	,p.\"Name\" as URUNADI 	,lfd.\"Quantity\" as YUKLENECEKMIKTAR 	,lfd.\"LoadedQuantity\" as YUKLENENMIKTAR 	,p.\"CuttingModel\" as MODUL 	,lfd.\"Variant\" as VARIANTOID 	,v.\"Name\" as VARIANTNAME 	,ol.\"CutomerNameLastName\" as CUSTOMERNAME 	,ol.\"CustomerOrderNumber\" AS CUSTOMERORDER 	,ol.\"Description\" AS CUSTOMERDESCRIPTION 	,ol.\"CombineDescription\" AS COMBINEDESCRIPTION from \"LoadingFormDetail\" as lfd LEFT JOIN \"Product\" as p on p.\"Oid\" = lfd.\"Product\" LEFT JOIN \"Variant\" as v on v.\"Oid\" = lfd.\"Variant\" left join \"GetOrderLine\" as ol on ol.\"Oid\"=lfd.\"GetOrderLine\" where lfd.\"LoadingForm\" = '" + PartiNo + "'     and lfd.\"GCRecord\" is null";

            DataTable serviceTable = sqlFirebirdDb.TabloCek(getService, GelenConnectionString);

            for (int sayac = 0; sayac < serviceTable.Rows.Count; sayac++)
            {
                DataRow newRow = SanalPaketTable.NewRow();
                string loadingFormDetailOid = serviceTable.Rows[sayac]["OID"].ToString();
                // A null CuttingModel reads as "" through ToString(), so it takes the single-row
                // path at the bottom.
                string CuttingModel = serviceTable.Rows[sayac]["MODUL"].ToString();

                string productOid = serviceTable.Rows[sayac]["URUNOID"].ToString();
                string productName = serviceTable.Rows[sayac]["URUNADI"].ToString();
                double productCheckQuantity = Convert.ToDouble(serviceTable.Rows[sayac]["YUKLENECEKMIKTAR"].ToString());
                if (CuttingModel != "")
                {
                    // Looks up the live packages of the product's cutting model. Each package
                    // becomes its own pack row further down, provided a product points at that
                    // package.
                    string getPackageRow = "select \"Oid\",\"PackageQuantity\",\"Length\"  " +
                            " , \"Size\", \"Long\", \"Weight\" from \"CuttingPackage\" where  \"GCRecord\" is null and \"CuttingModel\"='" + CuttingModel + "'";
                    DataTable packageTable = sqlFirebirdDb.TabloCek(getPackageRow, GelenConnectionString);

                    if (packageTable.Rows.Count > 0)
                    {

                        for (int packageSayac = 0; packageSayac < packageTable.Rows.Count; packageSayac++)
                        {
                            string sqlProductPackage = "select \"Oid\",\"Name\" from \"Product\" where \"GCRecord\" is null and \"CuttingPackage\"='" + packageTable.Rows[packageSayac]["Oid"].ToString() + "'";
                            DataRow productPackageRow = sqlFirebirdDb.Satir(sqlProductPackage, GelenConnectionString);
                            // A package that no live product points to gets no pack row, and the
                            // loop moves to the next package.
                            if (productPackageRow == null)
                            {
                                continue;
                            }
                            // The same newRow is reused for every package of this detail line;
                            // each pass overwrites all the fields it reads.
                            newRow["OID"] = "";
                            newRow["YUKLEMEEMRIOID"] = PartiNo;
                            newRow["YUKLEMEEMRIDETAYOID"] = loadingFormDetailOid;
                            newRow["BARKOD"] = "";
                            newRow["URUNOID"] = productPackageRow["Oid"];
                            newRow["URUNADI"] = productPackageRow["Name"];
                            // The planned amount is the package count times the detail quantity.
                            // For example, PackageQuantity 2 on a detail of 3 gives 6 to load for
                            // that package's product.
                            newRow["YUKLENECEKMIKTAR"] = Convert.ToDouble(packageTable.Rows[packageSayac]["PackageQuantity"]) * productCheckQuantity;
                            newRow["YUKLENENMIKTAR"] = 0;
                            // The detail line's variant is carried over only when the package
                            // product has active variants. Otherwise the variant is left empty for
                            // that pack row.
                            if (GetVariantBool(GelenConnectionString, productPackageRow["Oid"].ToString()))
                            {
                                newRow["VARIANTOID"] = serviceTable.Rows[sayac]["VARIANTOID"].ToString();
                                newRow["VARIANTNAME"] = serviceTable.Rows[sayac]["VARIANTNAME"].ToString();
                            }
                            else
                            {
                                newRow["VARIANTOID"] = "";
                                newRow["VARIANTNAME"] = "";
                            }

                            // The seven values follow the column list: a fresh Oid, the form, the
                            // detail line, the product, the variant, the planned quantity, and 0
                            // loaded.
                            string insertCommand = "insert into \"LoadingFormPack\" (\"Oid\",\"YUKLEMEEMRIOID\",\"YUKLEMEEMRIDETAYOID\",\"URUNOID\",\"VARIANTOID\",\"YUKLENECEKMIKTAR\", \"YUKLENENMIKTAR\") values (";
                            insertCommand = insertCommand + "'" + Guid.NewGuid().ToString() + "',";
                            insertCommand = insertCommand + "'" + ((newRow["YUKLEMEEMRIOID"] != null) ? newRow["YUKLEMEEMRIOID"]?.ToString() : "") + "',";
                            insertCommand = insertCommand + "'" + ((newRow["YUKLEMEEMRIDETAYOID"] != null) ? newRow["YUKLEMEEMRIDETAYOID"]?.ToString() : "") + "',";
                            insertCommand = insertCommand + "'" + ((newRow["URUNOID"] != null) ? newRow["URUNOID"]?.ToString() : "") + "',";
                            insertCommand = insertCommand + ((newRow["VARIANTOID"] != null) ? ((newRow["VARIANTOID"] != "") ? "'" + ((newRow["VARIANTOID"] != null) ? newRow["VARIANTOID"]?.ToString() : "") + "'," : "null,") : "null,");
                            // The comma is replaced so that decimal planned amounts from
                            // PackageQuantity × quantity stay one SQL number under decimal-comma
                            // cultures.
                            insertCommand = insertCommand + newRow["YUKLENECEKMIKTAR"].ToString().Replace(',', '.') + ",";
                            insertCommand = insertCommand + "0";
                            insertCommand += ")";
                            sqlFirebirdDb.Isle(insertCommand, GelenConnectionString);

                        }



                    }
                    else
                    {
                        // A cutting model with no live packages falls back to one pack row for the
                        // detail's own product, variant and quantity.
                        newRow["OID"] = "";
                        newRow["YUKLEMEEMRIOID"] = PartiNo;
                        newRow["YUKLEMEEMRIDETAYOID"] = loadingFormDetailOid;
                        newRow["BARKOD"] = "";
                        newRow["URUNOID"] = productOid;
                        newRow["URUNADI"] = productName;
                        newRow["YUKLENECEKMIKTAR"] = productCheckQuantity;
                        newRow["YUKLENENMIKTAR"] = 0;
                        newRow["VARIANTOID"] = serviceTable.Rows[sayac]["VARIANTOID"].ToString();
                        newRow["VARIANTNAME"] = serviceTable.Rows[sayac]["VARIANTNAME"].ToString();


                        string insertCommand = "insert into \"LoadingFormPack\" (\"Oid\",\"YUKLEMEEMRIOID\",\"YUKLEMEEMRIDETAYOID\",\"URUNOID\",\"VARIANTOID\",\"YUKLENECEKMIKTAR\", \"YUKLENENMIKTAR\") values (";
                        insertCommand = insertCommand + "'" + Guid.NewGuid().ToString() + "',";
                        insertCommand = insertCommand + "'" + ((newRow["YUKLEMEEMRIOID"] != null) ? newRow["YUKLEMEEMRIOID"]?.ToString() : "") + "',";
                        insertCommand = insertCommand + "'" + ((newRow["YUKLEMEEMRIDETAYOID"] != null) ? newRow["YUKLEMEEMRIDETAYOID"]?.ToString() : "") + "',";
                        insertCommand = insertCommand + "'" + ((newRow["URUNOID"] != null) ? newRow["URUNOID"]?.ToString() : "") + "',";
                        insertCommand = insertCommand + ((newRow["VARIANTOID"] != null) ? ((newRow["VARIANTOID"] != "") ? "'" + ((newRow["VARIANTOID"] != null) ? newRow["VARIANTOID"]?.ToString() : "") + "'," : "null,") : "null,");
                        insertCommand = insertCommand + newRow["YUKLENECEKMIKTAR"].ToString().Replace(',', '.') + ",";
                        insertCommand = insertCommand + "0";
                        insertCommand += ")";
                        sqlFirebirdDb.Isle(insertCommand, GelenConnectionString);
                    }

                }
                else
                {

                    // With no cutting model, the detail line maps one-to-one onto a pack row that
                    // keeps its product, variant and planned quantity.
                    newRow["OID"] = "";
                    newRow["YUKLEMEEMRIOID"] = PartiNo;
                    newRow["YUKLEMEEMRIDETAYOID"] = loadingFormDetailOid;
                    newRow["BARKOD"] = "";
                    newRow["URUNOID"] = productOid;
                    newRow["URUNADI"] = productName;
                    newRow["YUKLENECEKMIKTAR"] = productCheckQuantity;
                    newRow["YUKLENENMIKTAR"] = 0;
                    newRow["VARIANTOID"] = serviceTable.Rows[sayac]["VARIANTOID"].ToString();
                    newRow["VARIANTNAME"] = serviceTable.Rows[sayac]["VARIANTNAME"].ToString();


                    string insertCommand = "insert into \"LoadingFormPack\" (\"Oid\",\"YUKLEMEEMRIOID\",\"YUKLEMEEMRIDETAYOID\",\"URUNOID\",\"VARIANTOID\",\"YUKLENECEKMIKTAR\", \"YUKLENENMIKTAR\") values (";
                    insertCommand = insertCommand + "'" + Guid.NewGuid().ToString() + "',";
                    insertCommand = insertCommand + "'" + ((newRow["YUKLEMEEMRIOID"] != null) ? newRow["YUKLEMEEMRIOID"]?.ToString() : "") + "',";
                    insertCommand = insertCommand + "'" + ((newRow["YUKLEMEEMRIDETAYOID"] != null) ? newRow["YUKLEMEEMRIDETAYOID"]?.ToString() : "") + "',";
                    insertCommand = insertCommand + "'" + ((newRow["URUNOID"] != null) ? newRow["URUNOID"]?.ToString() : "") + "',";
                    insertCommand = insertCommand + ((newRow["VARIANTOID"] != null) ? ((newRow["VARIANTOID"] != "") ? "'" + ((newRow["VARIANTOID"] != null) ? newRow["VARIANTOID"]?.ToString() : "") + "'," : "null,") : "null,");
                    insertCommand = insertCommand + newRow["YUKLENECEKMIKTAR"].ToString().Replace(',', '.') + ",";
                    insertCommand = insertCommand + "0";
                    insertCommand += ")";
                    sqlFirebirdDb.Isle(insertCommand, GelenConnectionString);

                }

            }
        }

        /// <summary>
        /// Closes the loading form once its pack rows are all but fully loaded. Status 2 is still
        /// among the statuses Scanner counts as reserved.
        /// </summary>
        private void LoadControl(string GelenConnectionString, string PartiNo)
        {
            string sqlCommand = "SELECT  COALESCE(SUM(\"YUKLENECEKMIKTAR\"),0) - COALESCE(SUM(\"YUKLENENMIKTAR\"),0)	as TOPLAM  FROM \"LoadingFormPack\" where \"GCRecord\" is null and \"YUKLEMEEMRIOID\"='" + PartiNo + "'";

            DataRow row = sqlFirebirdDb.Satir(sqlCommand, GelenConnectionString);
            if (row != null)
            {
                // The 0.1 margin absorbs rounding in the double sums. For example, planned 10 and
                // loaded 9.95 leaves 0.05, which sets status 2, while a remainder of 1 leaves the
                // form open.
                if (Convert.ToDouble(row["TOPLAM"]) < 0.1)
                {
                    string updateLoadingFormStatus = "update \"LoadingForm\" set \"LoadingFormStatus\"= 2 where \"Oid\"='" + PartiNo + "' ";
                    sqlFirebirdDb.Isle(updateLoadingFormStatus, GelenConnectionString);
                }
            }

        }


    }
}
