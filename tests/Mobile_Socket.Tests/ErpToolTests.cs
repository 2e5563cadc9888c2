/*
 * Calls ErpTool's numbering, document-writing and read methods directly against a database from
 * TestDb.Create. Rows are seeded through Ins and read back with Column or TestDb.Scalar. xUnit
 * builds a new instance for every test, so each test gets its own connection string from the field
 * initializer. The counter tests pin the text format of each generator and which prefix and type
 * share a counter. The write tests check the stored columns and that a 200-character text value
 * makes the add method return null or false instead of throwing.
 */
using System.Data;
using Mobile_Socket.UretimGiris;
using Xunit;

namespace Mobile_Socket.Tests
{
    public class ErpToolTests
    {
        readonly string cs = TestDb.Create();
        readonly ErpTool t = new ErpTool();

        void Ins(string table, string cols, params object[] v)
        {
            var c = cols.Split(',');
            TestDb.Exec(cs, "insert into \"" + table + "\" (" + string.Join(",", c.Select(x => "\"" + x + "\"")) +
                ") values (" + string.Join(",", c.Select((x, i) => "@p" + i)) + ")", v);
        }

        /// <summary>
        /// Loads the query through sqlFirebird.TabloCek and returns the first column of every row.
        /// NULL cells come back as DBNull.Value, as the DataTable holds them.
        /// </summary>
        object[] Column(string sql) => new sqlFirebird().TabloCek(sql, cs).AsEnumerable().Select(r => r[0]).ToArray();

        /// <summary>
        /// A line dated now, with Rate 1 and FicheType 19 unless given; store and orderLine stay
        /// null by default.
        /// </summary>
        static ErpTool.clsProductLine Line(string product, double qty, int ficheType = 19, string store = null, string orderLine = null) =>
            new ErpTool.clsProductLine { CreateDate = DateTime.Now, Date = DateTime.Now, Product = product, Quantity = qty,
                FicheType = ficheType, Store = store, GetOrderLine = orderLine, Rate = 1 };

        [Fact]
        public void CountersCountUpPerPrefixAndTypeInTheirFormats()
        {
            // WorkGenerateBarkod pads its number to nine digits after the prefix.
            Assert.Equal("W000000001", t.WorkGenerateBarkod("W", "A", cs));
            Assert.Equal("W000000002", t.WorkGenerateBarkod("W", "A", cs));
            Assert.Equal("I3", t.WorkGenerateBarkodNoStart("W", "A", cs));
            Assert.Equal("I1", t.WorkGenerateBarkodNoStart("W", "B", cs));
            // Prefix S keeps a separate counter even though the type is again A.
            Assert.Equal("S000000001", t.WorkPackageBarcodeSerail("S", "A", cs));
            Assert.Equal("S000000002", t.WorkPackageBarcodeSerail("S", "A", cs));
            // GetIDGeneratorTableCostTable pads its number to two digits.
            Assert.Equal("01", t.GetIDGeneratorTableCostTable("x", "A", cs));
            Assert.Equal("02", t.GetIDGeneratorTableCostTable("x", "A", cs));
            // GetIdNumberWorkPackStoreAdd returns a plain int for type A that starts at 1, even
            // after the W, S and x counters of type A have run.
            Assert.Equal(1, t.GetIdNumberWorkPackStoreAdd("A", cs));
            Assert.Equal(2, t.GetIdNumberWorkPackStoreAdd("A", cs));
            // GetUniversalBarcode keeps one counter per type whatever the width. It gives five
            // digits by default, four with 5 and three with 6, so the width falls by one for each
            // unit added to the last argument.
            Assert.Equal("00001", t.GetUniversalBarcode("A", cs));
            Assert.Equal("0002", t.GetUniversalBarcode("A", cs, 5));
            Assert.Equal("003", t.GetUniversalBarcode("A", cs, 6));
            Assert.Equal("001", t.GetUniversalBarcode("B", cs, 6));
            // ProductGenerateBarkod pads to nine digits and ProductGenerateBarkod2 to six. Both
            // advance the same counter per prefix and type: D/A goes 1, 2 and D/B goes 1, 2 across
            // the two methods.
            Assert.Equal("D000000001", t.ProductGenerateBarkod("D", "A", cs));
            Assert.Equal("D000002", t.ProductGenerateBarkod2("D", "A", cs));
            Assert.Equal("D000001", t.ProductGenerateBarkod2("D", "B", cs));
            Assert.Equal("D000000002", t.ProductGenerateBarkod("D", "B", cs));
            // GenerateBarkodOptions takes the width as an argument, here 4.
            Assert.Equal("PK0001", t.GenerateBarkodOptions("PK", 4, "Any.Type", cs));
            Assert.Equal("PK0002", t.GenerateBarkodOptions("PK", 4, "Any.Type", cs));
            // The counter's last value is stored in the Oid column of the IDGeneratorTable row for
            // that prefix and type.
            Assert.Equal(2, Convert.ToInt32(TestDb.Scalar(cs,
                "select \"Oid\" from \"IDGeneratorTable\" where \"Prefix\"='PK' and \"Type\"='Any.Type'")));
        }

        [Fact]
        public void CallersAtTheSameTimeGetTheirOwnNumbers()
        {
            // The first call leaves the counter at 1. Ten parallel calls must then get ten
            // different numbers, and the stored value 11 shows that no increment was lost.
            t.WorkGenerateBarkod("W", "A", cs);
            var got = new string[10];
            Parallel.For(0, got.Length, i => got[i] = t.WorkGenerateBarkod("W", "A", cs));
            Assert.Equal(10, got.Distinct().Count());
            Assert.Equal(11, Convert.ToInt32(TestDb.Scalar(cs, "select \"Oid\" from \"IDGeneratorTable\"")));
        }

        [Fact]
        public void EWaybillNumberComesFromTheActiveSeriesWithoutAdvancing()
        {
            const string cols = "Oid,InvoiceSeri,TheNumber,Year,CompanyEinvoiceType,Active";
            // s1 has type 3 but is inactive, and s2 is active but of type 1. Neither is used, so
            // no number comes back.
            Ins("CompanyEinvoiceSeri", cols, "s1", "OLD", 3, 2023, 3, 0);
            Ins("CompanyEinvoiceSeri", cols, "s2", "EFT", 5, 2024, 1, 1);
            Assert.Null(t.GetEWaybillNumber(cs));
            Ins("CompanyEinvoiceSeri", cols, "s3", "ABC", 7, 2024, 3, 1);
            // The number is series ABC, then its year 2024, then TheNumber 7 plus one padded to
            // nine digits: ABC + 2024 + 000000008.
            Assert.Equal("ABC2024000000008", t.GetEWaybillNumber(cs));
            // A second call gives the same number, so reading it does not advance TheNumber.
            Assert.Equal("ABC2024000000008", t.GetEWaybillNumber(cs));
        }

        [Fact]
        public void ProductDocumentAddWritesHeaderAndLinesUnderOneFicheNo()
        {
            // TL is the default currency; usd is not.
            Ins("Currency", "Oid,Code,Default", "usd", "USD", 0);
            Ins("Currency", "Oid,Code,Default", "try", "TL", 1);
            // No FicheNo or Currency is given, so the method fills in the default currency's Oid
            // and the first fiche number, 000000001.
            var doc = t.ProductDocumentAdd(new ErpTool.clsProductDocument { FicheType = 19, Store = "st", DoStore = "st2", Rate = 5,
                ProductLine = new List<ErpTool.clsProductLine> { Line("p1", 2), Line("p2", 3) } }, cs);
            Assert.Equal("try", doc.Currency);
            Assert.Equal("000000001", doc.FicheNo);
            // The stored header holds Rate 1, not the 5 passed in, along with the filled-in values
            // and DoStore.
            Assert.Equal(1.0, Convert.ToDouble(TestDb.Scalar(cs,
                "select \"Rate\" from \"ProductDocument\" where \"Oid\"=@p0 and \"FicheNo\"='000000001' and \"Currency\"='try' and \"DoStore\"='st2'", doc.Oid)));
            // A FicheNo and Currency that are given are kept as they are.
            var given = t.ProductDocumentAdd(new ErpTool.clsProductDocument { FicheNo = "F9", Currency = "usd" }, cs);
            Assert.Equal(("F9", "usd"), (given.FicheNo, given.Currency));
            Assert.Equal(new object[] { "000000001", "F9" }, Column("select \"FicheNo\" from \"ProductDocument\" order by 1"));
            // Lines are stored with their header's Oid, FicheNo, Date and Currency. The second
            // header has no lines, so only p1 and p2 appear.
            Assert.Equal(new object[] { "p1", "p2" }, Column("select l.\"Product\" from \"ProductLine\" l join \"ProductDocument\" d on " +
                "l.\"ProductDocument\"=d.\"Oid\" and l.\"FicheNo\"=d.\"FicheNo\" and l.\"Date\"=d.\"Date\" and l.\"Currency\"=d.\"Currency\" order by 1"));
            // A 200-character DocNo makes the method return null rather than throw.
            Assert.Null(t.ProductDocumentAdd(new ErpTool.clsProductDocument { DocNo = new string('x', 200) }, cs));
        }

        [Fact]
        public void ConsumptionLineWithoutStoreTakesTheProductsConsumptionWarehouse()
        {
            Ins("Product", "Oid,PrdoductType,ConsumptionWarehouse", "p1", 0, "sarf");
            // With FicheType 20, an empty Store is replaced by the product's ConsumptionWarehouse
            // and a given one is kept; with FicheType 19 a missing store stays NULL.
            t.ProductLineAdd(Line("p1", 1, 20, ""), cs);
            t.ProductLineAdd(Line("p1", 2, 20, "given"), cs);
            t.ProductLineAdd(Line("p1", 3, 19), cs);
            // A 200-character product gives null and writes no row, so three rows are read back,
            // ordered by their quantities 1, 2 and 3.
            Assert.Null(t.ProductLineAdd(Line(new string('x', 200), 4, 19), cs));
            Assert.Equal(new object[] { "sarf", "given", DBNull.Value }, Column("select \"Store\" from \"ProductLine\" order by \"Quantity\""));
        }

        [Fact]
        public void InputLineMarksItsOrderLineStatus4OnlyWhenEveryPackageIsCovered()
        {
            // model is cut into packages k1 and k2 of model m, and pk1 and pk2 are the products of
            // those packages. The order line asks for 10 of model with status 1.
            Ins("Product", "Oid,PrdoductType,CuttingModel", "model", 0, "m");
            Ins("CuttingPackage", "Oid,CuttingModel", "k1", "m");
            Ins("CuttingPackage", "Oid,CuttingModel", "k2", "m");
            Ins("Product", "Oid,PrdoductType,CuttingPackage", "pk1", 0, "k1");
            Ins("Product", "Oid,PrdoductType,CuttingPackage", "pk2", 0, "k2");
            Ins("GetOrderLine", "Oid,Product,Quantity,OrderStatus", "ol", "model", 10, 1);
            // Reads the order line's OrderStatus after each add. After the third add pk1 has 20 +
            // 20 = 40 and pk2 has 40, and only then does the status turn 4.
            Func<int> status = () => Convert.ToInt32(TestDb.Scalar(cs, "select \"OrderStatus\" from \"GetOrderLine\" where \"Oid\"='ol'"));

            t.ProductLineAdd(Line("pk1", 20, orderLine: "ol"), cs);
            t.ProductLineAdd(Line("pk2", 40, orderLine: "ol"), cs); // smallest 20 - 2*10 < 10
            Assert.Equal(1, status());
            t.ProductLineAdd(Line("pk1", 20, orderLine: "ol"), cs); // smallest 40 - 2*10 >= 10
            Assert.Equal(4, status());
        }

        [Fact]
        public void PlanFormProductDetailAddWritesTheRow()
        {
            // The returned object carries the new Oid that the row is looked up by.
            var r = t.PlanFormProductDetailAdd(new ErpTool.clsPlanFormProductDetail { PlaningForm = "pf", Product = "p1", OutQuantity = 2.5, OutBaseUnitQuantity = 5 }, cs);
            Assert.Equal(2.5, Convert.ToDouble(TestDb.Scalar(cs,
                "select \"OutQuantity\" from \"PlanFormProductDetail\" where \"Oid\"=@p0 and \"PlaningForm\"='pf' and \"Product\"='p1'", r.Oid)));
            // A 200-character PlaningForm gives null.
            Assert.Null(t.PlanFormProductDetailAdd(new ErpTool.clsPlanFormProductDetail { PlaningForm = new string('x', 200) }, cs));
        }

        [Fact]
        public void SetWorkProductAddWritesNumberedEntries()
        {
            // Both dates carry a full timestamp, and the query below matches it to the second.
            var d = new DateTime(2024, 3, 4, 5, 6, 7);
            // The two entries get Number 1 and 2 in call order, and WorkType receives the last int
            // argument, 3.
            Assert.True(t.SetWorkProductAdd("b1", "pk", "p1", "v1", "ol", 2, "wp", "sb", "L1", d, d, 1, 3, cs));
            Assert.True(t.SetWorkProductAdd("b2", "pk", "p1", "v1", "ol", 2, "wp", "sb", "L1", d, d, 1, 3, cs));
            Assert.Equal(new object[] { "b1", "b2" }, Column("select \"Barcode\" from WorkProductStoreAdd where \"Getorderline\"='ol' " +
                "and \"Date\"='2024-03-04 05:06:07' order by \"Number\""));
            Assert.Equal(2, Convert.ToInt32(TestDb.Scalar(cs, "select max(\"Number\") from WorkProductStoreAdd")));
            Assert.Equal(new object[] { 3, 3 }, Column("select \"WorkType\" from WorkProductStoreAdd where \"Oid\" is not null"));
            // A 200-character barcode gives false.
            Assert.False(t.SetWorkProductAdd(new string('x', 200), "pk", "p1", "v1", "ol", 2, "wp", "sb", "L1", d, d, 1, 3, cs));
        }

        [Fact]
        public void GetWorkOrderReadsLiveOrdersOnly()
        {
            // w1 is complete, w2 is marked deleted through GCRecord, and w3 has no Barcode and no
            // CreateDate.
            Ins("WorkOrder", "Oid,Barcode,Code,CreateDate", "w1", "B1", "C1", new DateTime(2024, 5, 6));
            Ins("WorkOrder", "Oid,Code,GCRecord", "w2", "C2", 1);
            Ins("WorkOrder", "Oid,Code", "w3", "C3");
            var w = t.GetWorkOrder("w1", cs);
            Assert.Equal(("B1", "C1", new DateTime(2024, 5, 6)), (w.Barcode, w.Code, w.CreateDate));
            // A deleted row and a missing Oid both give null.
            Assert.Null(t.GetWorkOrder("w2", cs));
            Assert.Null(t.GetWorkOrder("none", cs));
            var w3 = t.GetWorkOrder("w3", cs);
            Assert.Null(w3.Barcode);
            // A NULL CreateDate comes back as a time within a minute of now.
            Assert.True((DateTime.Now - w3.CreateDate).TotalMinutes < 1);
        }

        [Fact]
        public void GetProductAndSubGroupReturnRowsDeletedOrNot()
        {
            // p1 is marked deleted, yet GetProduct still returns its row, unlike GetWorkOrder.
            Ins("Product", "Oid,PrdoductType,Code,SarfOrani,GCRecord", "p1", 2, "K1", 12.5, 1);
            var p = t.GetProduct("p1", cs);
            // The DataRow keeps the column types: PrdoductType is read as int and SarfOrani as
            // double.
            Assert.Equal(("K1", 2, 12.5), (p.Field<string>("Code"), p.Field<int>("PrdoductType"), p.Field<double>("SarfOrani")));
            Assert.Null(t.GetProduct("none", cs));
            Ins("ProductSubGroup", "Oid,WarehouseEntryWillBeConsumable", "g1", "1");
            // WarehouseEntryWillBeConsumable is read back as the string 1.
            Assert.Equal("1", t.GetProductSubGroup("g1", cs).Field<string>("WarehouseEntryWillBeConsumable"));
            Assert.Null(t.GetProductSubGroup("none", cs));
        }
    }
}
