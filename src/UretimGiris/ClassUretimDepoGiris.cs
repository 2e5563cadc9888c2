/*
 * Books one unit of finished goods into the warehouse for a scanned production label, then in the
 * background consumes its bill of materials, books complete module sets and refreshes the
 * production plan's progress. SetUretimdenGiris normalises the scan and refuses two kinds of scan:
 * packages already flagged as entered, and work orders whose entered lines already reach the
 * ordered quantity. It then resolves the label through ProductLine, WorkPackage or WorkOrder rows
 * before calling StokUretimGiris. That method flags the package and posts a FicheType 19 document
 * with one line of quantity 1. It then starts three threads without waiting for them: module
 * booking (SetModulComplate), component consumption, and plan-status updates ending in
 * DepoGirisKontrol. The caller only gets a boxed (status, message) tuple, and nothing from those
 * threads reaches it.
 */
using System;
using System.Data;
using System.Linq;
using System.Threading;
namespace Mobile_Socket.UretimGiris
{
    public class ClassUretimDepoGiris
    {
        /// <summary>
        /// Database helper used by every method and by the background threads started in
        /// StokUretimGiris; the code treats a null DataRow from Satir as no matching row, reads
        /// whole tables with TabloCek and runs updates with Isle.
        /// </summary>
        sqlFirebird sqlFirebirdDb = new sqlFirebird();
        /// <summary>
        /// Posts documents, lines and plan details and looks up products; ProductDocumentAdd
        /// returns the created document, whose Oid, FicheNo, currency and rate are copied onto each
        /// line posted under it. It is also used from the background threads.
        /// </summary>
        ErpTool tool = new ErpTool();
        /// <summary>
        /// When 1, finished-goods lines take the product's own barcode instead of the label's first
        /// segment; it starts at 0, so the choice then falls to the TypeBarcode argument.
        /// </summary>
        int plBarkodeAdd = 0;

        /// <summary>
        /// Handles one scan and returns a boxed (bool, string) tuple. It is true with an empty
        /// message once StokUretimGiris has returned, whether or not that found a work order to
        /// post. It is false with a Turkish message when the scan is refused. It is false with an
        /// empty message for an empty barcode or when the matched record's Barcode column is empty.
        /// PartiNo is passed through as the batch (Doc) of the posted document; an empty value
        /// makes StokUretimGiris generate one.
        /// </summary>
        public Object SetUretimdenGiris(string GelenBarcode,string GelenConnectionString, string PartiNo)
        {
            bool statu = false;
            string mesaj = "";
          
            // An empty barcode skips every lookup and the method returns (false, "").
            if (GelenBarcode != "")
            {
                string WorkBarcode = "";
                // '*' is turned into '-' so labels scanned with either separator split the same
                // way in GetBarcode and GetWorkBarcode. The result is then upper-cased. Example: a
                // scan "a*b*c" becomes "A-B-C", whose label part is "A" and work-order part is
                // "B".
                string gelenS = GelenBarcode.Replace('*', '-');

                WorkBarcode = gelenS.ToUpper();

                // A package already flagged by SetInputStore is refused before any other lookup,
                // so a second scan of the same label cannot post another unit; a lookup error
                // inside GetInputControlStore counts as not flagged and lets the scan through.
                if (GetInputControlStore(WorkBarcode,GelenConnectionString)==false)
                {

                    // Three routes follow. If no undeleted ProductLine carries the label's first
                    // segment, the full barcode is tried first as a WorkPackage and then as a
                    // WorkOrder barcode. If such a line exists, the middle segment is used as the
                    // work-order barcode instead.
                    string Query = "Select \"Oid\" from \"ProductLine\" where \"Barcode\"='" + EscapeSql(GetBarcode(WorkBarcode)) + "' and \"GCRecord\" is null";
                    // Only whether such a line exists matters; the returned Oid is not read.
                    DataRow SeriC = sqlFirebirdDb.Satir(Query, GelenConnectionString);
                    if (SeriC == null)
                    {
                        string workBarcodeControl = "select * from \"WorkPackage\" where \"Barcode\"='" + EscapeSql(WorkBarcode) + "'";
                       DataRow Workpack= sqlFirebirdDb.Satir(workBarcodeControl, GelenConnectionString);
                        if (Workpack != null)
                        {
                            // Sums the quantities of all undeleted FicheType 19 lines already
                            // posted for the package's work order, with COALESCE giving 0 when
                            // there are none. Every successful scan adds a line of quantity 1, so
                            // this is the number of units already entered.
                            string DepoQuery = "select COALESCE(sum(pl.\"Quantity\"),0) as QUANTITY from \"ProductDocument\" as pd left join  \"ProductLine\" as pl on pd.\"Oid\"=pl.\"ProductDocument\" where pl.\"GCRecord\" is null and pl.\"FicheType\"=19 and pl.\"ProductDocument\" is not null and pd.\"WorkOrder\"='" + Workpack["Workorder"].ToString() + "'";
                            DataRow DepoQ = sqlFirebirdDb.Satir(DepoQuery, GelenConnectionString);

                            // The ordered quantity. When the work order is deleted or absent this
                            // row is null, and reading it inside the try below throws, which ends
                            // in the planning-deleted message.
                            string SqlWorkQuantity = "select COALESCE(\"WorkQuantity\",0) as QUANTITY from \"WorkOrder\" where \"Oid\"='" + Workpack["Workorder"].ToString() + "' and \"GCRecord\" is null";
                            DataRow WorkQuantity = sqlFirebirdDb.Satir(SqlWorkQuantity, GelenConnectionString);

                            try
                            {
                                // Entry is allowed only while entered is less than ordered.
                                // Example: WorkQuantity 10 with 9 units entered lets this scan
                                // post the tenth; with 10 entered the next scan gets the
                                // already-entered message instead.
                                if (Convert.ToDouble(DepoQ["QUANTITY"]) < Convert.ToDouble(WorkQuantity["QUANTITY"]))
                                {

                                    // With an empty Barcode column nothing is posted and the
                                    // method returns false with an empty message.
                                    if (Workpack["Barcode"].ToString() != "")
                                    {
                                        // A package tied to an order line passes GetorderLineOid
                                        // as OrderOid so the posted line is linked to that
                                        // GetOrderLine. Otherwise the package's WorkBarcode is
                                        // passed, which StokUretimGiris links only if it matches
                                        // an undeleted GetOrderLine Oid.
                                        if (Workpack["GetorderLineOid"].ToString() != "")
                                        {
                                            // The package's WorkBarcode selects the work order and
                                            // the first segment of its Barcode becomes the line
                                            // barcode. The scanned barcode serves both as the
                                            // package to flag as entered and as the Scope2 serial
                                            // on the line.
                                            StokUretimGiris(PartiNo, GelenConnectionString, Workpack["WorkBarcode"].ToString(), GetBarcode(Workpack["Barcode"].ToString()), Workpack["GetorderLineOid"].ToString(), 0, WorkBarcode, WorkBarcode);

                                            statu = true;

                                        }

                                        else
                                        {
                                            StokUretimGiris(PartiNo, GelenConnectionString, Workpack["WorkBarcode"].ToString(), GetBarcode(Workpack["Barcode"].ToString()), Workpack["WorkBarcode"].ToString(), 0, WorkBarcode, WorkBarcode);
                                            statu = true;
                                        }




                                    }
                                }
                                else
                                {
                                    statu = false;
                                    mesaj = Workpack["WorkBarcode"].ToString() + " Nolu İş Emri Depo Girişleri Yapılmıştır. Bu Etiket Depoya Giremez.";
                                }



                            }
                            catch (Exception)
                            {
                                // Any exception in the quantity check or in the synchronous part
                                // of StokUretimGiris gets this same message, so a failed
                                // conversion looks the same to the caller as a deleted work order.
                                statu = false;
                                mesaj = "Üretim Planlama Silinmiştir. Yöneticisnizden Bilgi Alın Lütfen";

                            }


                        }
                        else
                        {
                            // No package has this barcode, so the scan is tried as a work-order
                            // barcode itself; the same entered-versus-ordered check then runs
                            // against that work order's Oid.
                            string QueryWork = "select * from \"WorkOrder\" where \"Barcode\"='" + EscapeSql(WorkBarcode) + "' and \"GCRecord\" is null";
                            DataRow WorkOrder = sqlFirebirdDb.Satir(QueryWork, GelenConnectionString);
                            if (WorkOrder != null)
                            {
                                string DepoQuery = "select COALESCE(sum(pl.\"Quantity\"),0) as QUANTITY from   \"ProductDocument\" as pd left join \"ProductLine\" as pl on pd.\"Oid\"=pl.\"ProductDocument\" where pl.\"GCRecord\" is null and pl.\"FicheType\"=19 and pl.\"ProductDocument\" is not null and pd.\"WorkOrder\"='" + WorkOrder["Oid"].ToString() + "'";
                                DataRow DepoQ = sqlFirebirdDb.Satir(DepoQuery, GelenConnectionString);

                                string SqlWorkQuantity = "select COALESCE(\"WorkQuantity\",0) as QUANTITY from \"WorkOrder\" where \"Oid\"='" + WorkOrder["Oid"].ToString() + "' and \"GCRecord\" is null";
                                DataRow WorkQuantity = sqlFirebirdDb.Satir(SqlWorkQuantity, GelenConnectionString);

                                try
                                {
                                    if (Convert.ToDouble(DepoQ["QUANTITY"]) < Convert.ToDouble(WorkQuantity["QUANTITY"]))
                                    {
                                        if (WorkOrder["Barcode"].ToString() != "")
                                        {
                                            // The work order's own barcode selects it, and its
                                            // first segment is used both as the line barcode and
                                            // as OrderOid.
                                            StokUretimGiris(PartiNo, GelenConnectionString, WorkOrder["Barcode"].ToString(), GetBarcode(WorkOrder["Barcode"].ToString()), GetBarcode(WorkOrder["Barcode"].ToString()), 0, WorkBarcode, WorkBarcode);
                                            statu = true;
                                        }



                                    }
                                    else
                                    {
                                        statu = false;
                                        mesaj = WorkOrder["Barcode"].ToString() + " Nolu İş Emri Depo Girişleri Yapılmıştır. Bu Etiket Depoya Giremez.";
                                    }
                                   

                                }
                                catch (Exception)
                                {
                                    statu = false;
                                    mesaj = "Üretim Planlama Silinmiştir. Yöneticisnizden Bilgi Alın Lütfen";

                                }                            }
                            else
                            {
                                // Neither a package nor a work order matched the full scanned
                                // barcode.
                                statu = false;
                                mesaj = WorkBarcode+" Nolu Paket Barkod Bulunamamıştır";
                            }


                        }
                    }
                    else
                    {
                        // A line already carries the label's first segment, so the work order is
                        // looked up by the middle segment; a barcode that is not in exactly three
                        // dash-separated parts is used whole.
                        string QueryWork = "select * from \"WorkOrder\" where \"Barcode\"='" + EscapeSql(GetWorkBarcode(WorkBarcode)) + "' and \"GCRecord\" is null";
                        DataRow WorkOrder = sqlFirebirdDb.Satir(QueryWork, GelenConnectionString);
                        if (WorkOrder != null)
                        {
                            string DepoQuery = "select COALESCE(sum(pl.\"Quantity\"),0) as QUANTITY from \"ProductDocument\" as pd  left join  \"ProductLine\" as pl on pd.\"Oid\"=pl.\"ProductDocument\" where pl.\"GCRecord\" is null and pl.\"FicheType\"=19 and pl.\"ProductDocument\" is not null and pd.\"WorkOrder\"='" + WorkOrder["Oid"].ToString() + "'";
                            DataRow DepoQ = sqlFirebirdDb.Satir(DepoQuery, GelenConnectionString);

                            string SqlWorkQuantity = "select COALESCE(\"WorkQuantity\",0) as QUANTITY from \"WorkOrder\" where \"Oid\"='" + WorkOrder["Oid"].ToString() + "' and \"GCRecord\" is null";
                            DataRow WorkQuantity = sqlFirebirdDb.Satir(SqlWorkQuantity, GelenConnectionString);

                            try
                            {
                                if (Convert.ToDouble(DepoQ["QUANTITY"]) < Convert.ToDouble(WorkQuantity["QUANTITY"]))
                                {
                                    if (WorkOrder["Barcode"].ToString() != "")
                                    {
                                        // On this route the line barcode is the scan's first
                                        // segment and the work order's barcode is passed as
                                        // OrderOid.
                                        StokUretimGiris(PartiNo, GelenConnectionString, GetWorkBarcode(WorkBarcode), GetBarcode(WorkBarcode), WorkOrder["Barcode"].ToString(), 0, WorkBarcode, WorkBarcode);
                                        statu = true;
                                    }
                                }
                                else
                                {
                                    statu = false;
                                    mesaj = WorkOrder["Barcode"].ToString() + " Nolu İş Emri Depo Girişleri Yapılmıştır. Bu Etiket Depoya Giremez.";
                                }


                            }
                            catch (Exception)
                            {

                                statu = false;
                                mesaj = "Üretim Planlama Silinmiştir. Yöneticisnizden Bilgi Alın Lütfen";

                            }

                            }
                        else
                        {
                            statu = false;
                            mesaj = WorkBarcode + " Nolu Paket Barkod Bulunamamıştır";

                        }


                    }




                }
                else
                {

                    // Reached only when GetInputControlStore found the package flagged; nothing is
                    // queried or posted.
                    statu = false;
                    mesaj = "Daha Önceden Depo Girişi Yapılmıştır.";

                }

       
                  
            }

            // Callers receive the tuple boxed as object and must unbox it as (bool, string).
            return (statu, mesaj);
        }
        /// <summary>
        /// Flags the package as entered so GetInputControlStore refuses its next scan. A barcode
        /// with no WorkPackage row updates nothing, and a database error is swallowed, leaving the
        /// package unflagged.
        /// </summary>
        void SetInputStore(string Barcode, string GelenConnectionString)
        {
            try
            {
                string query = "update \"WorkPackage\" set \"IntputSTore\"=1 where \"Barcode\"='" + EscapeSql(Barcode) + "'";
                sqlFirebirdDb.Isle(query, GelenConnectionString);
            }
            catch (Exception)
            {


            }


        }
        /// <summary>
        /// Books complete module sets for a product that belongs to a cutting package. It walks
        /// Product, then CuttingPackage, then CuttingModel, and goes on only when the model's
        /// SubProduct flag is 1. A missing product, package or model row returns without posting
        /// anything. It runs on the background thread started by StokUretimGiris, which passes an
        /// empty partiNo.
        /// </summary>
        void SetModulComplate(string partiNo, string ProductId,  string GelenConnectionString)
        {

            string query = "select \"CuttingPackage\" from \"Product\" where     \"Oid\"='" + ProductId + "'";
            DataRow CuttinPackage = sqlFirebirdDb.Satir(query, GelenConnectionString);
            if (CuttinPackage != null)
            {
                string query2 = "select \"CuttingModel\" from \"CuttingPackage\" where \"Oid\"='" + CuttinPackage["CuttingPackage"]?.ToString() + "'";
                DataRow CuttingPackageModel = sqlFirebirdDb.Satir(query2, GelenConnectionString);
                if (CuttingPackageModel != null)
                {

                    string query3 = "select \"SubProduct\" from \"CuttingModel\" where \"Oid\"='" + CuttingPackageModel["CuttingModel"]?.ToString() + "'";
                    DataRow subProduct = sqlFirebirdDb.Satir(query3, GelenConnectionString);
                    if (subProduct != null)
                    {
                        int subProductFlag = 0;
                        try
                        {

                            // A non-numeric or null SubProduct leaves subProductFlag at 0, which skips the
                            // whole module booking.
                            subProductFlag = Convert.ToInt32(subProduct["SubProduct"]);

                        }
                        catch (Exception)
                        {


                        }
                        if (subProductFlag == 1)
                        {

                            // The smallest Balance among undeleted products in the model's
                            // undeleted packages is the number of complete sets in stock. Example:
                            // package products with balances 3, 5 and 2 give 2; any product at 0
                            // or below stops the booking.
                            string query4 = "select cp.\"CuttingModel\"     , coalesce(MIN(p.\"Balance\"), 0) as TOPLAM from \"Product\" as p LEFT JOIN \"CuttingPackage\" as cp on cp.\"Oid\" = p.\"CuttingPackage\"     and cp.\"GCRecord\" is null where p.\"GCRecord\" is null     and p.\"CuttingPackage\" is not null     and p.\"GCRecord\" is null and cp.\"CuttingModel\"='" + CuttingPackageModel["CuttingModel"]?.ToString() + "' group by cp.\"CuttingModel\"";
                            DataRow CuttingModelConrol = sqlFirebirdDb.Satir(query4, GelenConnectionString);
                            if (CuttingModelConrol != null)
                            {
                                // A Balance that fails to convert leaves moduleCount at 0, which
                                // skips both documents.
                                decimal moduleCount = 0;
                                try
                                {

                                    moduleCount = Convert.ToDecimal(CuttingModelConrol["TOPLAM"]);


                                }
                                catch (Exception)
                                {


                                }

                                if (moduleCount > 0)
                                {
                                    string query5 = "SELECT \"Oid\" as PRODUCTOID, \"PrdoductType\" as PTYPE, \"Barcode\" as PRODUCTBARCODE, \"Code\" as PRODUCTCODE,\"Name\" as PRODUCTNAME , \"UnitSet\" as HOMEUNITSETOID,\"CuttingPackage\",\"CuttingPieces\",\"CuttingModel\" from \"Product\" where \"CuttingModel\"='" + CuttingPackageModel["CuttingModel"].ToString() + "' and \"GCRecord\" is null";

                                    // Uses the first product row whose CuttingModel is this model
                                    // as the module product; with none, nothing is posted.
                                    DataRow productDataModul = sqlFirebirdDb.Satir(query5, GelenConnectionString);
                                    if (productDataModul == null)
                                    {
                                        return;
                                    }
                                    //*********************** ÜRETİLEN MODÜL ÇIKIŞI *************************************
                                    ErpTool.clsProductDocument newDocxC = new ErpTool.clsProductDocument();
                                    // The module document carries the module product's barcode as
                                    // DocNo and partiNo as Doc; its ProductDocumentFicheType 1 and
                                    // FicheType 19 are the same pair used for the finished-goods
                                    // document in StokUretimGiris.
                                    newDocxC.DocNo = productDataModul["PRODUCTBARCODE"].ToString();
                                    newDocxC.CreateDate = DateTime.Now;
                                    newDocxC.ProductDocumentFicheType = 1;
                                    newDocxC.FicheType = 19;  // Modül çıkış
                                    newDocxC.CurrencyStatu = 0;
                                    newDocxC.Doc = partiNo;
                                    ErpTool.clsProductDocument ddoc = tool.ProductDocumentAdd(newDocxC, GelenConnectionString);
                                    // When document creation returns null the module line is
                                    // skipped, but the component document below is still
                                    // attempted.
                                    if (ddoc != null)
                                    {
                                        ErpTool.clsProductLine bomLinex = new ErpTool.clsProductLine();
                                        bomLinex.FicheType = 19;  // Modül Çıkış

                                        bomLinex.DocNo = productDataModul["PRODUCTBARCODE"].ToString();

                                        bomLinex.FicheNo = ddoc.FicheNo;
                                        bomLinex.Doc = newDocxC.Doc;
                                        bomLinex.Date = DateTime.Now;
                                        bomLinex.Product = productDataModul["PRODUCTOID"].ToString();
                                        bomLinex.Barcode = productDataModul["PRODUCTBARCODE"].ToString();
                                        bomLinex.PrdoductType = Convert.ToInt32(productDataModul["PTYPE"].ToString());
                                        bomLinex.UnitSet = productDataModul["HOMEUNITSETOID"].ToString();
                                        bomLinex.UnitSet2 = productDataModul["HOMEUNITSETOID"].ToString();
                                        // One line books moduleCount units of the module with
                                        // InputAndOutput 0, the same direction as the
                                        // finished-goods line.
                                        bomLinex.Quantity = Convert.ToDouble(moduleCount);
                                        bomLinex.BaseUnitQuantity = Convert.ToDouble(moduleCount);

                                        bomLinex.InputAndOutput = 0;
                                        bomLinex.ProductDocument = ddoc.Oid;
                                        bomLinex.Rate = ddoc.Rate;
                                        bomLinex.Currency = ddoc.Currency;
                                        bomLinex.CurrencyStatu = ddoc.CurrencyStatu;
                                        tool.ProductLineAdd(bomLinex, GelenConnectionString);

                                    }


                                    //***************************************************************************
                                    //*********************** KOMPONENT GİRİŞİ ***********************************


                                    string query6 = "select cp.\"CuttingModel\"     , p.\"Oid\" \t,p.\"Code\" \t,p.\"Name\" \t,p.\"Balance\" from \"Product\" as p LEFT JOIN \"CuttingPackage\" as cp on cp.\"Oid\" = p.\"CuttingPackage\"     and cp.\"GCRecord\" is null     and cp.\"GCRecord\" is null where p.\"GCRecord\" is null     and p.\"CuttingPackage\" is not null     and p.\"GCRecord\" is null and cp.\"CuttingModel\"='" + CuttingPackageModel["CuttingModel"]?.ToString() + "' order by p.\"Code\" asc";
                                    DataTable ProductPackageModel = sqlFirebirdDb.TabloCek(query6, GelenConnectionString);
                                    if (ProductPackageModel.Rows.Count > 0)
                                    {
                                        ErpTool.clsProductDocument newDocxC2 = new ErpTool.clsProductDocument();
                                        newDocxC2.DocNo = productDataModul["PRODUCTBARCODE"].ToString();
                                        newDocxC2.CreateDate = DateTime.Now;
                                        newDocxC2.ProductDocumentFicheType = 2;
                                        newDocxC2.FicheType = 20;  // Modül giriş
                                        newDocxC2.CurrencyStatu = 0;
                                        ErpTool.clsProductDocument ddoc2 = tool.ProductDocumentAdd(newDocxC2, GelenConnectionString);
                                        // The loop runs only when the component document was
                                        // created; unlike the module document it carries no Doc.
                                        if (ddoc2 != null)
                                        for (int j = 0; j < ProductPackageModel.Rows.Count; j++)
                                        {

                                            string query7 = "SELECT \"Oid\" as PRODUCTOID, \"PrdoductType\" as PTYPE, \"Barcode\" as PRODUCTBARCODE, \"Code\" as PRODUCTCODE,\"Name\" as PRODUCTNAME , \"UnitSet\" as HOMEUNITSETOID,\"CuttingPackage\",\"CuttingPieces\",\"CuttingModel\" from \"Product\" where \"Oid\"='" + ProductPackageModel.Rows[j]["Oid"].ToString() + "' and \"GCRecord\" is null";
                                            // Each component is re-read by Oid; a null row here
                                            // throws at the first field read and ends the method,
                                            // and lines already posted stay.
                                            DataRow productDatap = sqlFirebirdDb.Satir(query7, GelenConnectionString);

                                            ErpTool.clsProductLine bomLinex2 = new ErpTool.clsProductLine();
                                            bomLinex2.ProductDocument = ddoc2.Oid;
                                            bomLinex2.Currency = ddoc2.Currency;
                                            bomLinex2.Rate = ddoc2.Rate;
                                            bomLinex2.CurrencyStatu = ddoc2.CurrencyStatu;
                                            bomLinex2.DocNo = productDataModul["PRODUCTBARCODE"].ToString();
                                            bomLinex2.FicheNo = ddoc2.FicheNo;
                                            bomLinex2.Date = ddoc2.Date;
                                            bomLinex2.FicheType = 20;  // Modül Çıkış

                                            bomLinex2.Product = productDatap["PRODUCTOID"].ToString();

                                            bomLinex2.UnitSet2 = productDatap["HOMEUNITSETOID"].ToString();
                                            bomLinex2.UnitSet = productDatap["HOMEUNITSETOID"].ToString();
                                            bomLinex2.PrdoductType = Convert.ToInt32(productDatap["PTYPE"].ToString());
                                            // Each component line removes moduleCount units with
                                            // InputAndOutput 1. Example: moduleCount 2 with three
                                            // package products posts three lines of 2 each,
                                            // against the single module line of 2 above.
                                            bomLinex2.Quantity = Convert.ToDouble(moduleCount);
                                            bomLinex2.BaseUnitQuantity = Convert.ToDouble(moduleCount);

                                            bomLinex2.InputAndOutput = 1;

                                            tool.ProductLineAdd(bomLinex2, GelenConnectionString);
                                        }

                                    }
                                }
                                //***************************************************************************
                            }
                        }
                    }
                }
            }


        }
        /// <summary>
        /// Posts one finished unit for the work order whose barcode is pkBarcode, then starts the
        /// follow-up work. EtiketBarkod supplies the line barcode, OrderOid an optional
        /// GetOrderLine link, WorkPack the package to flag and SerialBarcode the line's Scope2.
        /// When no undeleted work order matches, nothing at all happens.
        /// </summary>
        void StokUretimGiris( string partiNo, string GelenConnectionString, string pkBarcode, string EtiketBarkod, string OrderOid = "", int TypeBarcode = 0, string WorkPack = "", string SerialBarcode = "")
        {
            if (partiNo == "")
            {

                // Each call with an empty batch gets its own GUID as Doc, so scans without a batch
                // never share a document group.
                partiNo = Guid.NewGuid().ToString();

            }
            string Barcode = pkBarcode;
            // Joins the work order to its product to get currency, rate, plan row and plan,
            // variant, unit set and the cutting links that pick the bill of materials; the
            // background threads below capture this row.
            string LineQuery = "select w.\"Oid\" as WORKOID ,\"Currency\" as WORKCURRENCYOID ,w.\"Rate\" as WORKRATE ,w.\"PlaningFormProduct\" as PLANROWOID ,w.\"PlaningForm\" as PLANOID , w.\"Barcode\" as WORKBARCODE , p.\"Barcode\" as PRODUCTBARCODE ,p.\"Oid\" as PRODUCTOID ,p.\"Code\" as PRODUCTCODE ,p.\"Name\" as PRODUCTNAME ,w.\"Variant\" as VARIANTOID ,p.\"CuttingPackage\" ,p.\"CuttingPieces\" ,p.\"CuttingModel\", p.\"PrdoductType\" as PTYPE, p.\"UnitSet\" as UNITSET from \"WorkOrder\" as w LEFT JOIN \"Product\" as p on p.\"Oid\" = w.\"Product\" where w.\"GCRecord\" is null and w.\"Barcode\"='" + EscapeSql(Barcode) + "'";
            DataRow LineWorkData = sqlFirebirdDb.Satir(LineQuery, GelenConnectionString);

            if (LineWorkData != null)
            {
                // The package flag, the finished-goods document and the module booking need a
                // non-empty work-order barcode; the component and plan-status threads further down
                // start even when it is empty.
                if (LineWorkData["WORKBARCODE"].ToString() != "")
                {

                    // The package is flagged before the document is posted, so it stays flagged
                    // and cannot be rescanned even if posting then fails.
                    SetInputStore(WorkPack, GelenConnectionString);


                    ErpTool.clsProductDocument newDocx = new ErpTool.clsProductDocument();
                    newDocx.DocNo = LineWorkData["WORKBARCODE"].ToString();
                    newDocx.CreateDate = DateTime.Now;
                    newDocx.ProductDocumentFicheType = 1;
                    newDocx.FicheType = 19;  // Modül giriş
                    newDocx.Currency = LineWorkData["WORKCURRENCYOID"].ToString();
                    newDocx.CurrencyStatu = 0;
                    // Rate is parsed from text; a null or non-numeric rate throws here, and
                    // SetUretimdenGiris reports that as its planning-deleted message.
                    newDocx.Rate = Convert.ToDouble(LineWorkData["WORKRATE"].ToString());
                    newDocx.Doc = partiNo;
                    // Setting WorkOrder is what lets SetUretimdenGiris count this document's
                    // FicheType 19 lines against the work order's quantity.
                    newDocx.WorkOrder = LineWorkData["WORKOID"].ToString();




                    ErpTool.clsProductDocument ddoc = tool.ProductDocumentAdd(newDocx, GelenConnectionString);

                    //ÜRETİM DEPO GİRİŞİ
                    if (ddoc != null)
                    {
                        ErpTool.clsProductLine bomLine = new ErpTool.clsProductLine();
                        bomLine.FicheType = 19;  // Mamul Giriş


                        bomLine.DocNo = LineWorkData["WORKBARCODE"].ToString();

                        bomLine.FicheNo = ddoc.FicheNo;
                        bomLine.Doc = newDocx.Doc;
                        bomLine.Date = DateTime.Now;

                        // Scope2 keeps the full scanned barcode on the line, and GetProductList
                        // reads it back.
                        bomLine.Scope2 = SerialBarcode;


                        // The product's own barcode is used when plBarkodeAdd or TypeBarcode is 1;
                        // otherwise the line takes the first segment of EtiketBarkod.
                        if (plBarkodeAdd == 1)
                        {

                            bomLine.Barcode = LineWorkData["PRODUCTBARCODE"].ToString();
                        }
                        else
                        {

                            if (TypeBarcode == 1)
                            {
                                bomLine.Barcode = LineWorkData["PRODUCTBARCODE"].ToString();
                            }
                            else
                            {
                                bomLine.Barcode = GetBarcode(EtiketBarkod);

                            }
                        }

                        bomLine.Product = LineWorkData["PRODUCTOID"].ToString();
                        bomLine.PrdoductType = Convert.ToInt32(LineWorkData["PTYPE"].ToString());
                        bomLine.UnitSet = LineWorkData["UNITSET"].ToString();
                        bomLine.UnitSet2 = LineWorkData["UNITSET"].ToString();
                        // Every scan posts exactly one unit in both quantity fields, which is why
                        // the entered sum in SetUretimdenGiris equals the number of scans.
                        bomLine.Quantity = Convert.ToDouble(1);
                        bomLine.BaseUnitQuantity = Convert.ToDouble(1);
                        // An empty variant is stored as null rather than as an empty reference.
                        if (LineWorkData["VARIANTOID"].ToString() != "")
                        {
                            bomLine.Variant = LineWorkData["VARIANTOID"].ToString();
                        }
                        else
                        {
                            bomLine.Variant = null;
                        }

                        bomLine.InputAndOutput = 0;


                        bomLine.ProductDocument = ddoc.Oid;
                        bomLine.Rate = ddoc.Rate;
                        bomLine.Currency = ddoc.Currency;
                        bomLine.CurrencyStatu = ddoc.CurrencyStatu;
                        // OrderOid is checked against undeleted GetOrderLine rows and set only
                        // when one matches; otherwise the line is posted without an order link.
                        if (OrderOid != "")
                        {

                            DataRow OrderDataOid = sqlFirebirdDb.Satir("select \"Oid\" from \"GetOrderLine\" where \"Oid\"='" + EscapeSql(OrderOid) + "' and \"GCRecord\" is null", GelenConnectionString);
                            if (OrderDataOid != null)
                            {
                                if (OrderDataOid["Oid"].ToString() != "")
                                {
                                    bomLine.GetOrderLine = OrderDataOid["Oid"].ToString();
                                }
                            }

                        }

                        tool.ProductLineAdd(bomLine, GelenConnectionString);

                    }
                    // Module booking runs on its own thread, started only after the finished-goods
                    // line is posted; the method does not wait for it, and it needs only the
                    // product Oid captured from LineWorkData.
                    Thread moduleThread = new Thread(delegate ()
                    {


                        // A database error here must not end the program: the scan's answer is
                        // already given and this thread has no one to report to.
                        try { SetModulComplate("",LineWorkData["PRODUCTOID"].ToString(), GelenConnectionString); } catch (Exception) { }


                    });
                    moduleThread.Start();

                }


                // Component consumption runs on a second thread, at the same time as the module
                // and plan-status threads, with no ordering among the three.
                Thread componentThread = new Thread(delegate ()
                {
                // A database error here must not end the program: the scan's answer is already
                // given and this thread has no one to report to.
                try {

                    // The consumption document uses ProductDocumentFicheType 2 and FicheType 20,
                    // so it is kept apart from the type-1 entry documents that DepoGirisKontrol
                    // sums.
                    ErpTool.clsProductDocument newDocx = new ErpTool.clsProductDocument();
                    newDocx.DocNo = LineWorkData["WORKBARCODE"].ToString();
                    newDocx.CreateDate = DateTime.Now;
                    newDocx.ProductDocumentFicheType = 2;
                    newDocx.FicheType = 20; // Komponent Çıkış
                    newDocx.Currency = LineWorkData["WORKCURRENCYOID"].ToString();
                    newDocx.CurrencyStatu = 0;
                    newDocx.Rate = Convert.ToDouble(LineWorkData["WORKRATE"].ToString());
                    newDocx.WorkOrder = LineWorkData["WORKOID"].ToString();

                    ErpTool.clsProductDocument ddoc = tool.ProductDocumentAdd(newDocx, GelenConnectionString);

                    DataTable BomDt = new DataTable();

                    // The three checks run in this order and each non-empty link replaces the
                    // table from the one before, so CuttingModel wins over CuttingPieces, which
                    // wins over CuttingPackage. With none set, BomDt stays empty and the document
                    // gets no lines.
                    if (LineWorkData["CuttingPackage"].ToString() != "")
                    {
                        // Kedim Paketi seçilirse
                        BomDt = ProductTreeClass.GetCuttingCuttingPackageProductTree(GelenConnectionString, LineWorkData["CuttingPackage"].ToString(), "");


                    }
                    if (LineWorkData["CuttingPieces"].ToString() != "")
                    {
                        // Kedim Parçaı seçilirse
                        BomDt = ProductTreeClass.GetCuttingCuttingPiecesProductTree(GelenConnectionString, LineWorkData["CuttingPieces"].ToString(), 1);


                    }

                    if (LineWorkData["CuttingModel"].ToString() != "")
                    {
                        // Kedim Modeli seçilirse
                        BomDt = ProductTreeClass.GetCuttingModulProductTree(GelenConnectionString, LineWorkData["CuttingModel"].ToString(), "");


                    }


                    if (BomDt.Rows.Count > 0)
                    {

                        for (int i = 0; i < BomDt.Rows.Count; i++)
                        {

                            // Each BOM row is posted for its product POID; a row whose product
                            // lookup returns null gets neither a stock line nor a plan detail.
                            DataRow ProductData = tool.GetProduct(BomDt.Rows[i]["POID"].ToString(), GelenConnectionString);
                            if (ProductData != null)
                            {
                                bool EnterStatu = true;
                                bool CuttingMpateryalSetStatu = false;
                                // Hammadd stock atılma kontrolu
                                if (ProductData["ProductSubGroup"].ToString() != "")
                                {

                                    // Only products with a sub-group read the two flags.
                                    // WarehouseEntryWillBeConsumable 0 suppresses the consumption
                                    // line, and ProcessTobeReserved 1 suppresses the plan detail;
                                    // products without a sub-group get both. If the first flag
                                    // fails to convert (empty, negative or non-numeric), both keep
                                    // their defaults, because the second is read inside the same
                                    // try.
                                    try
                                    {


                                        if (Convert.ToUInt32(BomDt.Rows[i]["WarehouseEntryWillBeConsumable"].ToString()) == 0)
                                        {

                                            EnterStatu = false;
                                        }


                                        try
                                        {


                                            if (Convert.ToUInt32(BomDt.Rows[i]["ProcessTobeReserved"].ToString()) == 1)
                                            {

                                                CuttingMpateryalSetStatu = true;
                                            }
                                        }
                                        catch (Exception)
                                        {
                                        }

                                    }
                                    catch (Exception)
                                    {



                                    }






                                }

                                if (EnterStatu == true)
                                {

                                    // If document creation above returned null, reading ddoc
                                    // throws here and this catch skips the stock line; the plan
                                    // detail below is still attempted.
                                    try
                                    {
                                        ErpTool.clsProductLine bomLine = new ErpTool.clsProductLine();
                                        bomLine.ProductDocument = ddoc.Oid;
                                        bomLine.Currency = ddoc.Currency;
                                        bomLine.Rate = ddoc.Rate;
                                        bomLine.CurrencyStatu = ddoc.CurrencyStatu;
                                        bomLine.DocNo = LineWorkData["WORKBARCODE"].ToString();
                                        bomLine.FicheNo = ddoc.FicheNo;
                                        bomLine.Date = ddoc.Date;
                                        bomLine.FicheType = 20; // Komponent Çıkış






                                        bomLine.Product = BomDt.Rows[i]["POID"].ToString();
                                        bomLine.UnitSet2 = BomDt.Rows[i]["UNITSET2"].ToString();
                                        bomLine.UnitSet = ProductData["UnitSet"].ToString();


                                        bomLine.PrdoductType = Convert.ToInt32(ProductData["PrdoductType"].ToString());
                                        // Quantity is the BOM quantity per finished unit, times
                                        // the single unit this scan entered.
                                        bomLine.Quantity = Convert.ToDouble(1) * Convert.ToDouble(BomDt.Rows[i]["QUANTITY"]);
                                        // The base quantity equals Quantity when both unit sets
                                        // match or UnitSet2 is null or empty. Otherwise it is
                                        // Quantity divided by the product's NumberOfFloors, with 0
                                        // treated as 1. Example: BOM quantity 6 and NumberOfFloors
                                        // 3 give 2. A conversion failure leaves BaseUnitQuantity
                                        // unset.
                                        if (bomLine.UnitSet == bomLine.UnitSet2)
                                        {
                                            bomLine.BaseUnitQuantity = Convert.ToDouble(1) * Convert.ToDouble(BomDt.Rows[i]["QUANTITY"]);
                                        }
                                        else
                                        {
                                            if (bomLine.UnitSet2 != null)
                                            {
                                                if (bomLine.UnitSet2 != "")
                                                {

                                                    try
                                                    {
                                                        bomLine.BaseUnitQuantity = (Convert.ToDouble(1) * Convert.ToDouble(BomDt.Rows[i]["QUANTITY"])) / (Convert.ToDouble(ProductData["NumberOfFloors"]) == 0 ? 1 : Convert.ToDouble(ProductData["NumberOfFloors"]));
                                                    }
                                                    catch (Exception)
                                                    { }
                                                }
                                                else
                                                {
                                                    bomLine.BaseUnitQuantity = Convert.ToDouble(1) * Convert.ToDouble(BomDt.Rows[i]["QUANTITY"]);
                                                }
                                            }
                                            else
                                            {
                                                bomLine.BaseUnitQuantity = Convert.ToDouble(1) * Convert.ToDouble(BomDt.Rows[i]["QUANTITY"]);
                                            }
                                        }
                                        bomLine.InputAndOutput = 1;

                                        tool.ProductLineAdd(bomLine, GelenConnectionString);
                                    }
                                    catch (Exception)
                                    {


                                    }

                                    // The plan detail books the consumption against the work
                                    // order's planning form; its base quantity is the BOM's own
                                    // HOMEQUANTITY, not the value computed for the stock line
                                    // above.
                                    if (CuttingMpateryalSetStatu == false)
                                    {
                                        try
                                        {
                                            ErpTool.clsPlanFormProductDetail bomLineK = new ErpTool.clsPlanFormProductDetail();



                                            bomLineK.Date = DateTime.Now;
                                            bomLineK.PlaningForm = LineWorkData["PLANOID"].ToString();
                                            bomLineK.Product = BomDt.Rows[i]["POID"].ToString();
                                            bomLineK.UnitSet2 = BomDt.Rows[i]["UNITSET2"].ToString();
                                            bomLineK.UnitSet = BomDt.Rows[i]["UNITSET"].ToString();
                                            bomLineK.OutQuantity = Convert.ToDouble(1) * Convert.ToDouble(BomDt.Rows[i]["QUANTITY"]);
                                            bomLineK.OutBaseUnitQuantity = Convert.ToDouble(1) * Convert.ToDouble(BomDt.Rows[i]["HOMEQUANTITY"]);




                                            tool.PlanFormProductDetailAdd(bomLineK, GelenConnectionString);


                                        }
                                        catch (Exception)
                                        {


                                        }


                                    }

                                }





                            }


                        }
                    }






                } catch (Exception) { }
                });
                componentThread.Start();


                // Plan progress runs on a third thread.
                Thread planStatusThread = new Thread(delegate ()
                {
                // A database error here must not end the program: the scan's answer is already
                // given and this thread has no one to report to.
                try {

                    if (LineWorkData["PLANROWOID"].ToString() != null)
                    {
                        // FinishQuantity first becomes the lowest QuantityProduced among the plan
                        // row's undeleted work orders of WorkOrderWokType 1, with COALESCE giving
                        // 0 when there are none. Example: produced quantities 5, 4 and 6 give 4.
                        string producedQuery = "select coalesce(MIN(\"QuantityProduced\"), 0) AS TOPLAM from \"WorkOrder\" where \"GCRecord\" is null and \"WorkOrderWokType\" = 1 and  \"PlaningFormProduct\" = '" + LineWorkData["PLANROWOID"].ToString() + "'";
                        DataRow TopPlanP = sqlFirebirdDb.Satir(producedQuery, GelenConnectionString);
                        if (TopPlanP != null)
                        {
                            string producedUpdate = "update \"PlaningFormProduct\" set \"FinishQuantity\" = " + Convert.ToInt32(TopPlanP["TOPLAM"]) + "  where \"Oid\"='" + LineWorkData["PLANROWOID"].ToString() + "'";
                            sqlFirebirdDb.Isle(producedUpdate, GelenConnectionString);

                            string totalWorkControl = "select \"Quantity\" , \"FinishQuantity\" from \"PlaningFormProduct\" where \"Oid\"='" + LineWorkData["PLANROWOID"].ToString() + "'";
                            DataRow plansp = sqlFirebirdDb.Satir(totalWorkControl, GelenConnectionString);
                            if (plansp != null)
                            {
                                // This step closes the row only on an exact match;
                                // DepoGirisKontrol below repeats the check with >= after
                                // recomputing FinishQuantity.
                                if (Convert.ToDouble(plansp["Quantity"]) == Convert.ToDouble(plansp["FinishQuantity"]))
                                {
                                    // Sets WorkOderStatu 3 on the plan row and OrderStatus 4 on
                                    // its linked GetOrderLine rows, leaving any row already at
                                    // status 5 untouched.
                                    string pUpdate = "update \"PlaningFormProduct\" set \"WorkOderStatu\"=3 where \"Oid\"='" + LineWorkData["PLANROWOID"].ToString() + "'";
                                    sqlFirebirdDb.Isle(pUpdate, GelenConnectionString);
                                    string goUpdate = "update \"GetOrderLine\" set \"OrderStatus\"=4 where  \"OrderStatus\"<>5 and \"PlaningFormProduct\"='" + LineWorkData["PLANROWOID"].ToString() + "'";
                                    sqlFirebirdDb.Isle(goUpdate, GelenConnectionString);
                                }
                            }
                        }

                    }

                    if (LineWorkData["PLANROWOID"].ToString() != null)
                    {
                        // DepoGirisKontrol overwrites the FinishQuantity just written with a value
                        // chosen by the product's cutting link.
                        DepoGirisKontrol(LineWorkData["PLANROWOID"].ToString(), GelenConnectionString);

                    }






                } catch (Exception) { }
                });
                planStatusThread.Start();



                GetProductList("",GelenConnectionString);



            }



        }
        /// <summary>
        /// Recomputes FinishQuantity for one plan row, then closes the row and its order lines once
        /// FinishQuantity reaches Quantity. It starts from the lowest QuantityProduced among all
        /// undeleted work orders of the row, of any work type. It then replaces that value with a
        /// count of units actually entered, chosen by the product's cutting link. It runs on the
        /// plan-status thread, so an exception ends it without any report.
        /// </summary>
        void DepoGirisKontrol(String planRowOid, string GelenConnectionString)
        {
            string planFormProduct = "select pfp.\"Oid\",p.\"CuttingModel\",p.\"CuttingPackage\",p.\"CuttingPieces\" from \"PlaningFormProduct\" as pfp left join \"Product\" as p on p.\"Oid\"=pfp.\"Product\" where pfp.\"GCRecord\" is null and pfp.\"Oid\"='" + planRowOid + "'";
            DataTable dataTable = sqlFirebirdDb.TabloCek(planFormProduct, GelenConnectionString);
            for (int i = 0; i < dataTable.Rows.Count; i++)
            {
                string producedQuery = "select coalesce(MIN(\"QuantityProduced\"), 0) AS TOPLAM from \"WorkOrder\" where \"GCRecord\" is null  and  \"PlaningFormProduct\" = '" + dataTable.Rows[i]["Oid"].ToString() + "'";
                DataRow topQuantitygc = sqlFirebirdDb.Satir(producedQuery, GelenConnectionString);
                if (topQuantitygc != null)
                {

                    string producedUpdate = "update \"PlaningFormProduct\" set \"FinishQuantity\" = " + Convert.ToInt32(topQuantitygc["TOPLAM"]) + "  where \"Oid\"='" + dataTable.Rows[i]["Oid"].ToString() + "'";
                    sqlFirebirdDb.Isle(producedUpdate, GelenConnectionString);
                    if (dataTable.Rows[i]["CuttingModel"].ToString() != "")
                    {

                        // Whether the model has undeleted packages decides how entered quantities
                        // are turned into complete units.
                        string packageCountQuery = "select count(\"Oid\") as TPLPAKET from \"CuttingPackage\" where \"CuttingModel\"='" + dataTable.Rows[i]["CuttingModel"].ToString() + "' and \"GCRecord\" is null";
                        DataRow packageCount = sqlFirebirdDb.Satir(packageCountQuery, GelenConnectionString);
                        // The count is read without a null check. COUNT always returns a row, so
                        // packageCount is present whenever the query succeeds.
                        if (Convert.ToInt32(packageCount["TPLPAKET"]) > 0)
                        {
                            // For each product in the model's packages, this sums the base
                            // quantity on type-1 entry documents of this plan row's work orders,
                            // divides it by the package quantity and keeps the smallest result, or
                            // 0 when there are no products. Example: per-product results 4, 3 and
                            // 5 give FinishQuantity 3.
                            string totalQuery = "select coalesce(MIN(\"TOTAL\"), 0) AS TOTAL from ( select     px.\"Oid\"     ,px.\"Code\" \t,px.\"Name\"\t \t,coalesce((SELECT  sum(pl.\"BaseUnitQuantity\")  / sum(cp.\"PackageQuantity\") as TOTAL FROM \"ProductLine\" as pl left join \"ProductDocument\" as pd on pd.\"Oid\"=pl.\"ProductDocument\" left join \"WorkOrder\" as wo on wo.\"Oid\"=pd.\"WorkOrder\" left join \"Product\" as p on p.\"Oid\"=pl.\"Product\" left join \"PlaningFormProduct\" as pfp on pfp.\"Oid\"=wo.\"PlaningFormProduct\" left join \"Product\" as ps on ps.\"Oid\"=pfp.\"Product\" where pl.\"GCRecord\" is null and pd.\"GCRecord\" is null and pl.\"ProductDocument\" is not null and pd.\"ProductDocumentFicheType\"=1  and pd.\"WorkOrder\"  is not null and wo.\"PlaningFormProduct\"='" + dataTable.Rows[i]["Oid"].ToString() + "' and pl.\"Product\"=px.\"Oid\" group by pl.\"Product\")\t, 0) as TOTAL from \"Product\" as px LEFT JOIN \"CuttingPackage\" as cp on cp.\"Oid\" = px.\"CuttingPackage\" where px.\"CuttingPackage\" in (          select \"Oid\"          from \"CuttingPackage\"         where \"CuttingModel\" = '" + dataTable.Rows[i]["CuttingModel"].ToString() + "'        )      and cp.\"GCRecord\" is null group by px.\"Code\"     , px.\"Name\", px.\"Oid\" order by px.\"Code\") as TT";
                            DataRow totalRow = sqlFirebirdDb.Satir(totalQuery, GelenConnectionString);
                            // This value replaces the lowest QuantityProduced written at the top
                            // of the loop.
                            string totalUpdate = "update \"PlaningFormProduct\" set \"FinishQuantity\" = " + Convert.ToInt32(totalRow["TOTAL"]) + "  where \"Oid\"='" + dataTable.Rows[i]["Oid"].ToString() + "'";
                            sqlFirebirdDb.Isle(totalUpdate, GelenConnectionString);
                        }
                        else
                        {

                            // Without packages, the model's own products are used and their summed
                            // base quantities are not divided. MIN has no COALESCE here, so if no
                            // product matches, TOTAL is null, the conversion below throws and the
                            // status check for this row is never reached.
                            string totalQuery = "select MIN(\"TOTAL\") AS TOTAL from(     select px.\"Oid\"         , px.\"Code\"         , px.\"Name\"         , coalesce((                 SELECT sum(pl.\"BaseUnitQuantity\") as TOTAL                 FROM \"ProductLine\" as pl                 LEFT JOIN \"ProductDocument\" as pd on pd.\"Oid\" = pl.\"ProductDocument\"                 LEFT JOIN \"WorkOrder\" as wo on wo.\"Oid\" = pd.\"WorkOrder\"                  LEFT JOIN \"Product\" as p on p.\"Oid\" = pl.\"Product\"                 LEFT JOIN \"PlaningFormProduct\" as pfp on pfp.\"Oid\" = wo.\"PlaningFormProduct\"                 LEFT JOIN \"Product\" as ps on ps.\"Oid\" = pfp.\"Product\"                 where pl.\"GCRecord\" is null                     and pd.\"GCRecord\" is null                     and pl.\"ProductDocument\" is not null                     and pd.\"ProductDocumentFicheType\" = 1                     and pd.\"WorkOrder\" is not null                     and wo.\"PlaningFormProduct\" = '" + dataTable.Rows[i]["Oid"].ToString() + "'                     and pl.\"Product\" = px.\"Oid\"                 group by pl.\"Product\"                ), 0) as TOTAL     from \"Product\" as px     LEFT JOIN \"CuttingPackage\" as cp on cp.\"Oid\" = px.\"CuttingPackage\"     where px. \"CuttingModel\" = '" + dataTable.Rows[i]["CuttingModel"].ToString() + "'\t         and cp.\"GCRecord\" is null     group by px.\"Code\"         , px.\"Name\"         , px.\"Oid\"     order by px.\"Code\"    ) as TT";
                            DataRow totalRow = sqlFirebirdDb.Satir(totalQuery, GelenConnectionString);
                            string totalUpdate = "update \"PlaningFormProduct\" set \"FinishQuantity\" = " + Convert.ToInt32(totalRow["TOTAL"]) + "  where \"Oid\"='" + dataTable.Rows[i]["Oid"].ToString() + "'";
                            sqlFirebirdDb.Isle(totalUpdate, GelenConnectionString);
                        }
                    }
                    else if (dataTable.Rows[i]["CuttingPackage"].ToString() != "")
                    {
                        // For a single cutting package, the same per-product sum runs over that
                        // package's products without division; COALESCE keeps the minimum at 0
                        // when the package has no products.
                        string totalQuery = "select coalesce(MIN(\"TOTAL\"), 0) AS TOTAL from ( select     px.\"Oid\"     ,px.\"Code\" \t,px.\"Name\"\t \t,coalesce((SELECT  sum(pl.\"BaseUnitQuantity\") as TOTAL FROM \"ProductLine\" as pl left join \"ProductDocument\" as pd on pd.\"Oid\"=pl.\"ProductDocument\" left join \"WorkOrder\" as wo on wo.\"Oid\"=pd.\"WorkOrder\" left join \"Product\" as p on p.\"Oid\"=pl.\"Product\" left join \"PlaningFormProduct\" as pfp on pfp.\"Oid\"=wo.\"PlaningFormProduct\" left join \"Product\" as ps on ps.\"Oid\"=pfp.\"Product\" where pl.\"GCRecord\" is null and pd.\"GCRecord\" is null and pl.\"ProductDocument\" is not null and pd.\"ProductDocumentFicheType\"=1  and pd.\"WorkOrder\"  is not null and wo.\"PlaningFormProduct\"='" + dataTable.Rows[i]["Oid"].ToString() + "' and pl.\"Product\"=px.\"Oid\" group by pl.\"Product\")\t, 0) as TOTAL from \"Product\" as px LEFT JOIN \"CuttingPackage\" as cp on cp.\"Oid\" = px.\"CuttingPackage\" where px.\"CuttingPackage\" in (          select \"Oid\"          from \"CuttingPackage\"         where \"Oid\" = '" + dataTable.Rows[i]["CuttingPackage"].ToString() + "'        )      and cp.\"GCRecord\" is null group by px.\"Code\"     , px.\"Name\", px.\"Oid\" order by px.\"Code\") as TT";
                        DataRow totalRow = sqlFirebirdDb.Satir(totalQuery, GelenConnectionString);
                        string totalUpdate = "update \"PlaningFormProduct\" set \"FinishQuantity\" = " + Convert.ToInt32(totalRow["TOTAL"]) + "  where \"Oid\"='" + dataTable.Rows[i]["Oid"].ToString() + "'";
                        sqlFirebirdDb.Isle(totalUpdate, GelenConnectionString);
                    }
                    else if (dataTable.Rows[i]["CuttingPieces"].ToString() != "")
                    {
                        // For cutting pieces, the products sharing that CuttingPieces value are
                        // summed; without COALESCE an empty match gives a null TOTAL and the
                        // conversion below throws.
                        string totalQuery = "select MIN(\"TOTAL\") AS TOTAL from ( select     px.\"Oid\"     ,px.\"Code\" \t,px.\"Name\"\t \t,coalesce((SELECT  sum(pl.\"BaseUnitQuantity\") as TOTAL FROM \"ProductLine\" as pl left join \"ProductDocument\" as pd on pd.\"Oid\"=pl.\"ProductDocument\" left join \"WorkOrder\" as wo on wo.\"Oid\"=pd.\"WorkOrder\" left join \"Product\" as p on p.\"Oid\"=pl.\"Product\" left join \"PlaningFormProduct\" as pfp on pfp.\"Oid\"=wo.\"PlaningFormProduct\" left join \"Product\" as ps on ps.\"Oid\"=pfp.\"Product\" where pl.\"GCRecord\" is null and pd.\"GCRecord\" is null and pl.\"ProductDocument\" is not null and pd.\"ProductDocumentFicheType\"=1  and pd.\"WorkOrder\"  is not null and wo.\"PlaningFormProduct\"='" + dataTable.Rows[i]["Oid"].ToString() + "' and pl.\"Product\"=px.\"Oid\" group by pl.\"Product\")\t, 0) as TOTAL from \"Product\" as px where px.\"CuttingPieces\" ='" + dataTable.Rows[i]["CuttingPieces"].ToString() + "'       group by px.\"Code\"     , px.\"Name\", px.\"Oid\" order by px.\"Code\") as TT";
                        DataRow totalRow = sqlFirebirdDb.Satir(totalQuery, GelenConnectionString);
                        string totalUpdate = "update \"PlaningFormProduct\" set \"FinishQuantity\" = " + Convert.ToInt32(totalRow["TOTAL"]) + "  where \"Oid\"='" + dataTable.Rows[i]["Oid"].ToString() + "'";
                        sqlFirebirdDb.Isle(totalUpdate, GelenConnectionString);
                    }





                    // A row with none of the three links keeps the lowest QuantityProduced value;
                    // the row is re-read so the comparison uses whatever was just written.
                    string totalWorkControl = "select \"Quantity\" , \"FinishQuantity\" from \"PlaningFormProduct\" where \"Oid\"='" + dataTable.Rows[i]["Oid"].ToString() + "'";
                    DataRow plansp = sqlFirebirdDb.Satir(totalWorkControl, GelenConnectionString);
                    if (plansp != null)
                    {
                        // Unlike the check on the plan-status thread, reaching or passing Quantity
                        // closes the row. Example: Quantity 10 with FinishQuantity 10 or 12 sets
                        // WorkOderStatu 3.
                        if (Convert.ToDouble(plansp["FinishQuantity"]) >= Convert.ToDouble(plansp["Quantity"]))
                        {
                            string pUpdate = "update \"PlaningFormProduct\" set \"WorkOderStatu\"=3 where \"Oid\"='" + dataTable.Rows[i]["Oid"].ToString() + "'";
                            sqlFirebirdDb.Isle(pUpdate, GelenConnectionString);

                            string goUpdate = "update \"GetOrderLine\" set \"OrderStatus\"=4 where  \"OrderStatus\"<>5 and \"PlaningFormProduct\"='" + dataTable.Rows[i]["Oid"].ToString() + "'";
                            sqlFirebirdDb.Isle(goUpdate, GelenConnectionString);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads the batch's FicheType 19 lines newest first, with product name, label barcode and
        /// the Scope2 serial; any error is swallowed and nothing is returned to the caller.
        /// </summary>
        void GetProductList(string partiNo, string GelenConnectionString)
        {
            try
            {


                string query = "select  p.\"Oid\", pl.\"Date\", pl.\"FicheNo\", pl.\"Barcode\", p.\"Name\", pl.\"Quantity\",pl.\"Scope2\" from \"ProductLine\" as pl left join \"Product\" as p on p.\"Oid\" = pl.\"Product\" where pl.\"GCRecord\" is null and pl.\"FicheType\" = 19 and pl.\"Doc\" ='" + EscapeSql(partiNo) + "' order by pl.\"Date\"  desc";
                DataTable dt = sqlFirebirdDb.TabloCek(query, GelenConnectionString);



            }
            catch (Exception)
            {
            }




        }

        /// <summary>
        /// Returns true only when a WorkPackage row with this barcode exists and its IntputSTore
        /// reads "1"; a missing row, any other value or a database error gives false, which lets
        /// the scan go on.
        /// </summary>
        bool GetInputControlStore(string GelenBarcode, string GelenConnectionString)
        { 
            bool statu = false;
            try
            {
                string query = "select  \"IntputSTore\" from \"WorkPackage\" where \"Barcode\"='" + EscapeSql(GelenBarcode) + "'";
                DataRow workPackage = sqlFirebirdDb.Satir(query, GelenConnectionString);
                if (workPackage != null)
                {
                    if (workPackage["IntputSTore"].ToString() =="1")
                    {
                        statu = true;
                    }
                }

            }
            catch (Exception)
            {

                
            }


            return statu;



        }
        /// <summary>
        /// Returns the first part of a label made of exactly three dash-separated parts, and the
        /// label unchanged otherwise. Example: "A-B-C" gives "A", while "A-B" and "A-B-C-D" come
        /// back as they are. A null label throws at Split.
        /// </summary>
        string GetBarcode(string label)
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
        /// Same rule as GetBarcode but returns the middle part, so "A-B-C" gives "B"; other shapes
        /// come back unchanged.
        /// </summary>
        string GetWorkBarcode(string label)
        {

            string workBarcode = label;
            string[] parts = workBarcode.Split('-');

            if (parts.Count() == 3)
            {
                workBarcode = parts[1];
            }
            return workBarcode;
        }
        /// <summary>
        /// Doubles each single quote, which is how SQL writes a quote inside a string literal; null
        /// stays null, and C# concatenation then inserts it as an empty string.
        /// </summary>
        string EscapeSql(string value)
        {
            return value?.Replace("'", "''");
        }

    }
}
