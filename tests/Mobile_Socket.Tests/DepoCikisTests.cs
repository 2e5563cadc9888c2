/*
 * Exercises the warehouse-exit scan DepoCikis.DepoCikisSave against a database from TestDb.Create.
 * Small helpers insert load orders (LoadingForm), their detail lines, products, variants and stock
 * movements. Each test then scans a barcode and reads LoadingFormPack and LoadingFormProduct back.
 * Results are compared as JSON strings, so Answer must serialize exactly like the scan's result
 * object. One test sends the scan as a type-5 task through ServiceRun and a logged-in Form1, so it
 * covers the task dispatch as well as the scan. Sharing the Form1 collection with Form1Tests means
 * xUnit never runs these tests at the same time as those, which also log in against the local
 * service.
 */
using Newtonsoft.Json;
using Xunit;

namespace Mobile_Socket.Tests
{
    [Collection("Form1")]
    public class DepoCikisTests
    {
        static string Id() => Guid.NewGuid().ToString();

        /// <summary>
        /// Serializes whatever DepoCikisSave returns, so an assertion fails on any difference in
        /// property names, order or values, not only on the outcome.
        /// </summary>
        static string Scan(string cs, string barcode, string form) =>
            JsonConvert.SerializeObject(new DepoCikis.DepoCikis().DepoCikisSave(barcode, cs, form));

        /// <summary>
        /// The bool goes to SonucMesaji and the text to BasariliMi. The expected strings depend on
        /// exactly this mapping and order, because Scan output is compared with them character for
        /// character.
        /// </summary>
        static string Answer(bool ok, string text) =>
            JsonConvert.SerializeObject(new { SonucMesaji = ok, BasariliMi = text });

        /// <summary>
        /// Inserts a load order with the given LoadingFormStatus and returns its new Oid. Status 2
        /// is what a scan writes once everything is loaded, and ScanIsRefusedWithoutFreeStock shows
        /// that stock promised to such an order still counts as taken, unlike stock promised to an
        /// order of status 3.
        /// </summary>
        static string Form(string cs, int status)
        {
            var oid = Id();
            TestDb.Exec(cs, "insert into \"LoadingForm\" (\"Oid\", \"LoadingFormStatus\") values (@p0, @p1)", oid, status);
            return oid;
        }

        /// <summary>
        /// The two optional columns either tie a product to a cutting model or make it the product
        /// of one cutting package. FirstScanBuildsPackRowsFromTheOrderDetails relies on both.
        /// </summary>
        static string Product(string cs, string name, string cuttingModel = null, string cuttingPackage = null)
        {
            var oid = Id();
            TestDb.Exec(cs, "insert into \"Product\" (\"Oid\", \"Name\", \"CuttingModel\", \"CuttingPackage\") values (@p0, @p1, @p2, @p3)",
                oid, name, cuttingModel, cuttingPackage);
            return oid;
        }

        /// <summary>
        /// Inserts a Variant with IsActive set to active (1 or 0), then one
        /// VariantVariant_ProductProduct link row for each product given.
        /// </summary>
        static string Variant(string cs, string name, int active, params string[] products)
        {
            var oid = Id();
            TestDb.Exec(cs, "insert into \"Variant\" (\"Oid\", \"Name\", \"IsActive\") values (@p0, @p1, @p2)", oid, name, active);
            foreach (var p in products)
                TestDb.Exec(cs, "insert into \"VariantVariant_ProductProduct\" (\"Oid\", \"Variant\", \"Product\") values (@p0, @p1, @p2)", Id(), oid, p);
            return oid;
        }

        /// <summary>
        /// Order line asking for quantity of a product, with LoadedQuantity 0 and an optional
        /// variant.
        /// </summary>
        static string Detail(string cs, string form, string product, double quantity, string variant = null)
        {
            var oid = Id();
            TestDb.Exec(cs, "insert into \"LoadingFormDetail\" (\"Oid\", \"LoadingForm\", \"Product\", \"Quantity\", \"LoadedQuantity\", \"Variant\") values (@p0, @p1, @p2, @p3, 0, @p4)",
                oid, form, product, quantity, variant);
            return oid;
        }

        // One stock movement: InputAndOutput 0 = in, 1 = out.
        static void Line(string cs, string barcode, string product, string variant, int inOut, double quantity) =>
            TestDb.Exec(cs, "insert into \"ProductLine\" (\"Oid\", \"Barcode\", \"Product\", \"Variant\", \"InputAndOutput\", \"Quantity\") values (@p0, @p1, @p2, @p3, @p4, @p5)",
                Id(), barcode, product, variant, inOut, quantity);

        /// <summary>
        /// Reads one column of the pack row for this order and product. The column name is pasted
        /// into the SQL, so it must be a real column of LoadingFormPack.
        /// </summary>
        static object Pack(string cs, string form, string product, string column) =>
            TestDb.Scalar(cs, "select \"" + column + "\" from \"LoadingFormPack\" where \"YUKLEMEEMRIOID\" = @p0 and \"URUNOID\" = @p1", form, product);

        /// <summary>
        /// Counts rows where column equals value. Table and column are pasted into the SQL in
        /// double quotes, and only value is a parameter.
        /// </summary>
        static int Count(string cs, string table, string column, string value) =>
            Convert.ToInt32(TestDb.Scalar(cs, "select count(*) from \"" + table + "\" where \"" + column + "\" = @p0", value));

        [Fact]
        public void DepoCikisTaskPostsItsAnswerThroughTheService()
        {
            var cs = TestDb.Create();
            var form = Form(cs, 1);
            var p = Product(cs, "Masa");
            Detail(cs, form, p, 1);
            Line(cs, "MS200", p, null, 0, 1);
            // One unit in stock and one unit asked for. The task carries the form's Oid in
            // sqlstring and the barcode in datavalue. The answer posted back under postguid cikis
            // must equal what a direct scan returns, and the LoadingFormProduct row shows the scan
            // ran against this database.
            using (var run = new ServiceRun(new { postguid = "cikis", type = 5, dataclass = "DepoCikis", datavalue = "MS200", sqlconnection = cs, sqlstring = form }))
            using (ServiceRun.LoggedIn())
            {
                Assert.Equal(Answer(true, "İşlendi"), run.Answer("cikis"));
                Assert.Equal(1, Count(cs, "LoadingFormProduct", "LoadingForm", form));
            }
        }

        [Fact]
        public void ScanOfStockedProductLoadsItAndClosesTheOrder()
        {
            var cs = TestDb.Create();
            var form = Form(cs, 1);
            var p = Product(cs, "Masa");
            var detail = Detail(cs, form, p, 2);
            // Stock for MS100 is 4 in minus 1 out = 3, more than the 2 asked for, so both loading
            // scans pass the stock check.
            Line(cs, "MS100", p, null, 0, 4);
            Line(cs, "MS100", p, null, 1, 1);

            // A three-part label with '*' separators reads as its first segment.
            Assert.Equal(Answer(true, "İşlendi"), Scan(cs, "ms100*01*7", form));
            Assert.Equal(1, Count(cs, "LoadingFormPack", "YUKLEMEEMRIOID", form));
            Assert.Equal(1.0, Convert.ToDouble(Pack(cs, form, p, "YUKLENENMIKTAR")));
            // After one unit of two, the order keeps its status 1.
            Assert.Equal(1, Convert.ToInt32(TestDb.Scalar(cs, "select \"LoadingFormStatus\" from \"LoadingForm\" where \"Oid\" = @p0", form)));
            // The scanned label was lower case, yet the stored row holds MS100. It also holds the
            // detail, the product, no variant and today's date.
            Assert.Equal(1.0, Convert.ToDouble(TestDb.Scalar(cs,
                "select \"Quantity\" from \"LoadingFormProduct\" where \"LoadingForm\" = @p0 and \"LoadingFormDetail\" = @p1 and \"Barcode\" = 'MS100' and \"Product\" = @p2 and \"Variant\" is null and cast(\"Date\" as date) = @p3",
                form, detail, p, DateTime.Today)));

            // The second scan reuses the pack rows and, with nothing left to load, closes the order.
            Assert.Equal(Answer(true, "İşlendi"), Scan(cs, "MS100", form));
            Assert.Equal(1, Count(cs, "LoadingFormPack", "YUKLEMEEMRIOID", form));
            // Loaded 2 now equals the detail's quantity 2, and that moves the order to status 2 in
            // the check below.
            Assert.Equal(2.0, Convert.ToDouble(Pack(cs, form, p, "YUKLENENMIKTAR")));
            Assert.Equal(2, Count(cs, "LoadingFormProduct", "LoadingForm", form));
            Assert.Equal(2, Convert.ToInt32(TestDb.Scalar(cs, "select \"LoadingFormStatus\" from \"LoadingForm\" where \"Oid\" = @p0", form)));

            // Stock is left, but no pack row is open any more: nothing is written.
            Assert.Equal(Answer(false, ""), Scan(cs, "MS100", form));
            // The refused scan leaves the two rows of the earlier scans and adds none.
            Assert.Equal(2, Count(cs, "LoadingFormProduct", "LoadingForm", form));
        }

        [Fact]
        public void FirstScanBuildsPackRowsFromTheOrderDetails()
        {
            var cs = TestDb.Create();
            var form = Form(cs, 0);
            string modelWithPackages = Id(), modelWithout = Id(), pkg1 = Id(), pkg2 = Id();
            TestDb.Exec(cs, "insert into \"CuttingModel\" (\"Oid\") values (@p0)", modelWithPackages);
            TestDb.Exec(cs, "insert into \"CuttingModel\" (\"Oid\") values (@p0)", modelWithout);
            TestDb.Exec(cs, "insert into \"CuttingPackage\" (\"Oid\", \"CuttingModel\", \"PackageQuantity\") values (@p0, @p1, 2)", pkg1, modelWithPackages);
            TestDb.Exec(cs, "insert into \"CuttingPackage\" (\"Oid\", \"CuttingModel\", \"PackageQuantity\") values (@p0, @p1, 1)", pkg2, modelWithPackages);
            // A package no product belongs to gives no pack row.
            TestDb.Exec(cs, "insert into \"CuttingPackage\" (\"Oid\", \"CuttingModel\", \"PackageQuantity\") values (@p0, @p1, 1)", Id(), modelWithPackages);

            var plain = Product(cs, "Sandalye");
            var dolap = Product(cs, "Dolap", modelWithPackages);
            var govde = Product(cs, "Dolap gövde", null, pkg1);
            var kapak = Product(cs, "Dolap kapak", null, pkg2);
            var raf = Product(cs, "Raf", modelWithout);
            var ceviz = Variant(cs, "Ceviz", 1, govde);
            Variant(cs, "Eski", 0, kapak);

            // The details are plain (no model) 4 with ceviz, dolap 3 with ceviz, and raf 5 with no
            // variant. Only govde has stock, so the single scan GV1 loads one unit of a package of
            // the dolap line.
            Detail(cs, form, plain, 4, ceviz);
            var dolapDetail = Detail(cs, form, dolap, 3, ceviz);
            Detail(cs, form, raf, 5);
            Line(cs, "GV1", govde, ceviz, 0, 1);

            Assert.Equal(Answer(true, "İşlendi"), Scan(cs, "GV1", form));
            // Four pack rows come from three details. plain and raf keep their own row, since
            // raf's model has no packages. dolap is replaced by one row for each of its packages
            // that has a product (govde and kapak) and gets no row itself.
            Assert.Equal(4, Count(cs, "LoadingFormPack", "YUKLEMEEMRIOID", form));
            Assert.Equal(4.0, Convert.ToDouble(Pack(cs, form, plain, "YUKLENECEKMIKTAR")));
            Assert.Equal(ceviz, Pack(cs, form, plain, "VARIANTOID"));
            // A package row asks for the detail quantity times the package's PackageQuantity: 3 ×
            // 2 = 6 for govde and 3 × 1 = 3 for kapak. It points back to the dolap detail.
            Assert.Equal(6.0, Convert.ToDouble(Pack(cs, form, govde, "YUKLENECEKMIKTAR")));
            Assert.Equal(ceviz, Pack(cs, form, govde, "VARIANTOID"));
            Assert.Equal(dolapDetail, Pack(cs, form, govde, "YUKLEMEEMRIDETAYOID"));
            Assert.Equal(1.0, Convert.ToDouble(Pack(cs, form, govde, "YUKLENENMIKTAR")));
            Assert.Equal(3.0, Convert.ToDouble(Pack(cs, form, kapak, "YUKLENECEKMIKTAR")));
            // kapak gets no variant: the detail's ceviz is linked to govde only, and kapak's one
            // variant, Eski, is inactive.
            Assert.Null(Pack(cs, form, kapak, "VARIANTOID"));
            Assert.Equal(5.0, Convert.ToDouble(Pack(cs, form, raf, "YUKLENECEKMIKTAR")));
            Assert.Equal(ceviz, TestDb.Scalar(cs, "select \"Variant\" from \"LoadingFormProduct\" where \"LoadingFormDetail\" = @p0", dolapDetail));
            // One unit of six loaded leaves the order at status 0.
            Assert.Equal(0, Convert.ToInt32(TestDb.Scalar(cs, "select \"LoadingFormStatus\" from \"LoadingForm\" where \"Oid\" = @p0", form)));
        }

        [Fact]
        public void ScanIsRefusedWithoutFreeStock()
        {
            var cs = TestDb.Create();
            var form = Form(cs, 0);
            var other = Form(cs, 2);
            var closed = Form(cs, 3);
            var p = Product(cs, "Koltuk");
            Detail(cs, form, p, 5);

            // K1 came in and went out again, so none of it is in stock.
            Line(cs, "K1", p, null, 0, 1);
            Line(cs, "K1", p, null, 1, 1);
            Assert.Equal(Answer(false, "Stokta Yok"), Scan(cs, "K1", form));

            // Stock promised to an open order is not free; to a finished one (status 3) it is.
            Line(cs, "K2", p, null, 0, 1);
            Line(cs, "K3", p, null, 0, 1);
            // K2 is promised to an order of status 2 and K3 to one of status 3, each by a
            // LoadingFormProduct row of quantity 1.
            foreach (var (f, b) in new[] { (other, "K2"), (closed, "K3") })
                TestDb.Exec(cs, "insert into \"LoadingFormProduct\" (\"Oid\", \"LoadingForm\", \"Barcode\", \"Product\", \"Quantity\") values (@p0, @p1, @p2, @p3, 1)", Id(), f, b, p);
            Assert.Equal(Answer(false, "Daha önceki Yükleme Emirlerini Kontrol Edin"), Scan(cs, "K2", form));
            Assert.Equal(Answer(true, "İşlendi"), Scan(cs, "K3", form));

            Assert.Equal(Answer(false, ""), Scan(cs, "", form));
            // Only the K3 scan wrote a row for this order; the refused K1, K2 and empty-barcode
            // scans wrote none.
            Assert.Equal(1, Count(cs, "LoadingFormProduct", "LoadingForm", form));
        }
    }
}
