using System.Globalization;
using FirebirdSql.Data.FirebirdClient;
using Mobile_Socket.UretimGiris;
using Xunit;

namespace Mobile_Socket.Tests
{
    /// <summary>
    /// Production-to-warehouse entry (task type 5): ClassUretimDepoGiris.SetUretimdenGiris on a fresh
    /// database. The work it starts on background threads is waited for by polling the database.
    /// </summary>
    [Collection("Form1")]
    public class UretimDepoGirisTests
    {
        /// <summary>
        /// One row per line of the work order's fiche-type 19 documents, such as
        /// "19,A1,A1-W1-001,,1,LOT", where an empty fourth field is a null GetOrderLine and the
        /// last field is the lot number.
        /// </summary>
        const string Lines = "select pl.\"FicheType\", pl.\"Barcode\", pl.\"Scope2\", pl.\"GetOrderLine\", pl.\"Quantity\", pl.\"Doc\" from \"ProductLine\" pl join \"ProductDocument\" pd on pd.\"Oid\" = pl.\"ProductDocument\" where pd.\"FicheType\" = 19 and pd.\"WorkOrder\" = @p0";
        /// <summary>
        /// Material lines of fiche-type 20 for the work order, given as product code, quantity and
        /// base-unit quantity.
        /// </summary>
        const string Consumption = "select p.\"Code\", pl.\"Quantity\", pl.\"BaseUnitQuantity\" from \"ProductLine\" pl join \"ProductDocument\" pd on pd.\"Oid\" = pl.\"ProductDocument\" join \"Product\" p on p.\"Oid\" = pl.\"Product\" where pd.\"FicheType\" = 20 and pl.\"FicheType\" = 20 and pd.\"WorkOrder\" = @p0";
        /// <summary>
        /// Out quantities stored per material on a plan form, expected to match the consumption
        /// lines of the same work order.
        /// </summary>
        const string PlanDetails = "select p.\"Code\", d.\"OutQuantity\", d.\"OutBaseUnitQuantity\" from \"PlanFormProductDetail\" d join \"Product\" p on p.\"Oid\" = d.\"Product\" where d.\"PlaningForm\" = @p0";
        /// <summary>
        /// The left join keeps the plan row even with no order lines, giving an empty third field
        /// as in "2,1,". With two order lines it yields two rows.
        /// </summary>
        const string PlanRow = "select pfp.\"FinishQuantity\", pfp.\"WorkOderStatu\", gl.\"OrderStatus\" from \"PlaningFormProduct\" pfp left join \"GetOrderLine\" gl on gl.\"PlaningFormProduct\" = pfp.\"Oid\" where pfp.\"Oid\" = @p0";
        /// <summary>
        /// Yields one "20" per fiche-type 20 document of the work order, so "20;20" means two
        /// documents.
        /// </summary>
        const string Fiche20Docs = "select \"FicheType\" from \"ProductDocument\" where \"FicheType\" = 20 and \"WorkOrder\" = @p0";

        static string Id() => Guid.NewGuid().ToString();

        static void Ins(string cs, string table, string cols, params object[] v) =>
            TestDb.Exec(cs, "insert into \"" + table + "\" (\"" + cols.Replace(",", "\",\"") + "\") values (" + string.Join(",", v.Select((_, i) => "@p" + i)) + ")", v);

        /// <summary>
        /// Links default to null and numbers to 0. UnitSet is always "U1", which the materials test
        /// uses to tell same-unit material from other-unit material.
        /// </summary>
        static string Product(string cs, string code, string package = null, string pieces = null, string model = null, string subGroup = null, double floors = 0, double balance = 0, string barcode = null)
        {
            var oid = Id();
            Ins(cs, "Product", "Oid,PrdoductType,Code,Barcode,UnitSet,NumberOfFloors,ProductSubGroup,CuttingPackage,CuttingPieces,CuttingModel,Balance", oid, 1, code, barcode, "U1", floors, subGroup, package, pieces, model, balance);
            return oid;
        }

        /// <summary>
        /// Defaults to 5 units, none produced, work type 1 and rate 1.0. planRow links the order to
        /// a PlaningFormProduct and plan to a plan form.
        /// </summary>
        static string WorkOrder(string cs, string barcode, string product, double quantity = 5, string planRow = null, double produced = 0, string plan = null)
        {
            var oid = Id();
            Ins(cs, "WorkOrder", "Oid,Barcode,Product,WorkQuantity,PlaningFormProduct,PlaningForm,QuantityProduced,WorkOrderWokType,Rate", oid, barcode, product, quantity, planRow, plan, produced, 1, 1.0);
            return oid;
        }

        /// <summary>
        /// Casts the result to a (bool, string) pair of success and message. partiNo defaults to
        /// "LOT", which shows up as the Doc column in Lines.
        /// </summary>
        static (bool, string) Run(string cs, string label, string partiNo = "LOT") =>
            ((bool, string))new ClassUretimDepoGiris().SetUretimdenGiris(label, cs, partiNo);

        /// <summary>Rows as "a,b,c", sorted and joined with ";".</summary>
        static string Rows(string cs, string sql, params object[] v)
        {
            var rows = new List<string>();
            using (var con = new FbConnection(cs))
            {
                con.Open();
                using (var cmd = new FbCommand(sql, con))
                {
                    for (int i = 0; i < v.Length; i++) cmd.Parameters.AddWithValue("@p" + i, v[i]);
                    // Each field is formatted with the invariant culture, so 2.5 reads "2.5" on
                    // any machine, and DBNull reads as an empty string.
                    using (var r = cmd.ExecuteReader())
                        while (r.Read())
                            rows.Add(string.Join(",", Enumerable.Range(0, r.FieldCount).Select(i => Convert.ToString(r.GetValue(i), CultureInfo.InvariantCulture))));
                }
            }
            // The ordinal sort keeps the result independent of the order in which the database
            // returns rows.
            rows.Sort(StringComparer.Ordinal);
            return string.Join(";", rows);
        }

        /// <summary>Polls (through ServiceRun.WaitFor, up to 60 s) until the rows read as expected, then asserts them.</summary>
        static void Eventually(string expected, string cs, string sql, params object[] v)
        {
            // The wait result is ignored. If the rows never match within 60 s, the assertion below
            // reports the last value read.
            ServiceRun.WaitFor(() => Rows(cs, sql, v) == expected);
            Assert.Equal(expected, Rows(cs, sql, v));
        }

        [Fact]
        public void UretimdenDepoGirisTaskPostsItsAnswerThroughTheService()
        {
            var cs = TestDb.Create();
            var package = Id();
            Ins(cs, "CuttingPackage", "Oid", package);
            var wo = WorkOrder(cs, "W1", Product(cs, "P1", package: package));
            // The package barcode A1-W1-001 belongs to work order W1 through both WorkBarcode and
            // WorkOrder.
            Ins(cs, "WorkPackage", "Oid,Barcode,WorkBarcode,WorkOrder", Id(), "A1-W1-001", "W1", wo);
            // ServiceRun stamps its own company id onto this task. The task carries the connection
            // string and "LOT" in sqlstring.
            using (var run = new ServiceRun(new { postguid = "giris", type = 5, dataclass = "UretimdenDepoGiris", datavalue = "A1-W1-001", sqlconnection = cs, sqlstring = "LOT" }))
            using (ServiceRun.LoggedIn())
            {
                // Answer waits for the posted json_data, which here is the success pair in JSON
                // with fields Item1 and Item2.
                Assert.Equal("{\"Item1\":true,\"Item2\":\"\"}", run.Answer("giris"));
                // The package names no order line, so the GetOrderLine field is empty.
                Assert.Equal("19,A1,A1-W1-001,,1,LOT", Rows(cs, Lines, wo));
            }
        }

        [Fact]
        public void PackageLabelBooksOneUnitOnceAndClosesThePlanRow()
        {
            var cs = TestDb.Create();
            var package = Id();
            Ins(cs, "CuttingPackage", "Oid", package);
            var p = Product(cs, "P1", package: package);
            var row = Id();
            // A plan row for 1 unit at status 1, the row this test expects to close.
            Ins(cs, "PlaningFormProduct", "Oid,Product,Quantity,WorkOderStatu", row, p, 1.0, 1);
            var order = Id();
            Ins(cs, "GetOrderLine", "Oid,PlaningFormProduct,OrderStatus", order, row, 1);
            Ins(cs, "GetOrderLine", "Oid,PlaningFormProduct,OrderStatus", Id(), row, 5);
            var wo = WorkOrder(cs, "W1", p, 5, row);
            Ins(cs, "WorkPackage", "Oid,Barcode,WorkBarcode,WorkOrder,GetorderLineOid", Id(), "A1-W1-001", "W1", wo, order);
            // Package B1 points at a fresh Oid that has no GetOrderLine row.
            Ins(cs, "WorkPackage", "Oid,Barcode,WorkBarcode,WorkOrder,GetorderLineOid", Id(), "B1-W1-002", "W1", wo, Id());

            // '*' reads as '-'; the line carries the label's first segment and its order line.
            Assert.Equal((true, ""), Run(cs, "A1*W1*001"));
            Assert.Equal("19,A1,A1-W1-001," + order + ",1,LOT", Rows(cs, Lines, wo));
            // FinishQuantity is recomputed from the booked package product (QuantityProduced is 0):
            // 1 of 1 closes the plan row and its open order line; a line at status 5 stays.
            Eventually("1,3,4;1,3,5", cs, PlanRow, row);

            // A package naming no live order line books a line without one.
            Assert.Equal((true, ""), Run(cs, "B1-W1-002"));
            Assert.Equal("19,A1,A1-W1-001," + order + ",1,LOT;19,B1,B1-W1-002,,1,LOT", Rows(cs, Lines, wo));
            // Both packages now carry IntputSTore 1, while the refused repeats below leave no
            // further lines.
            Assert.Equal("1;1", Rows(cs, "select \"IntputSTore\" from \"WorkPackage\""));
            Assert.Equal((false, "Daha Önceden Depo Girişi Yapılmıştır."), Run(cs, "A1-W1-001"));
            // The repeat is refused even in lower case with '*', so the lookup matches the label
            // regardless of case.
            Assert.Equal((false, "Daha Önceden Depo Girişi Yapılmıştır."), Run(cs, "a1*w1*001"));
            // Still two lines, because the refused attempts booked nothing.
            Assert.Equal(2, Rows(cs, Lines, wo).Split(';').Length);
            // One consumption document for each successful entry.
            Eventually("20;20", cs, Fiche20Docs, wo);
        }

        [Fact]
        public void FullWorkOrderUnknownAndEmptyLabelsBookNothing()
        {
            var cs = TestDb.Create();
            var wo = WorkOrder(cs, "W9", Product(cs, "P9"), 1);
            var doc = Id();
            Ins(cs, "ProductDocument", "Oid,FicheType,WorkOrder", doc, 19, wo);
            // An entry line of quantity 1 already covers the work order's quantity of 1, so W9
            // counts as fully booked.
            Ins(cs, "ProductLine", "Oid,FicheType,ProductDocument,Quantity", Id(), 19, doc, 1.0);
            Ins(cs, "WorkPackage", "Oid,Barcode,WorkBarcode,WorkOrder", Id(), "C1-W9-001", "W9", wo);

            var full = (false, "W9 Nolu İş Emri Depo Girişleri Yapılmıştır. Bu Etiket Depoya Giremez.");
            Assert.Equal(full, Run(cs, "C1-W9-001"));
            // The bare work order label gets the same message as its package label.
            Assert.Equal(full, Run(cs, "W9"));
            // For an unknown label, the message echoes it upper-cased with '*' turned into '-'.
            Assert.Equal((false, "X-Y Nolu Paket Barkod Bulunamamıştır"), Run(cs, "x*y"));
            // An empty label fails with an empty message.
            Assert.Equal((false, ""), Run(cs, ""));
            Assert.Equal("1", Rows(cs, "select count(*) from \"ProductLine\""));
            // Only the seeded line exists and the package stays unmarked.
            Assert.Equal("0", Rows(cs, "select \"IntputSTore\" from \"WorkPackage\""));
        }

        [Fact]
        public void WorkOrderLabelAndLabelOfABookedSerialFindTheWorkOrder()
        {
            var cs = TestDb.Create();
            var p = Product(cs, "P2");
            var row = Id();
            Ins(cs, "PlaningFormProduct", "Oid,Product,Quantity,WorkOderStatu", row, p, 5.0, 1);
            var wo = WorkOrder(cs, "W2", p, 5, row, produced: 2);
            // A second work order on the same plan row with 4 produced, so the minimum over both
            // is 2.
            WorkOrder(cs, "W3", p, 5, row, produced: 4);
            // A booked line with barcode S1 that belongs to no document.
            Ins(cs, "ProductLine", "Oid,FicheType,Barcode", Id(), 19, "S1");

            // A lower-case work order label books against W2, with "W2" as both barcode and first
            // segment.
            Assert.Equal((true, ""), Run(cs, "w2"));
            // "S1" is a booked line barcode, so the middle segment names the work order.
            Assert.Equal((true, ""), Run(cs, "S1*W2*7"));
            // Both lines land on W2, and the S1 label is stored with '-' in place of '*'.
            Assert.Equal("19,S1,S1-W2-7,,1,LOT;19,W2,W2,,1,LOT", Rows(cs, Lines, wo));
            // FinishQuantity = smallest QuantityProduced of the row's work orders; 2 of 5 leaves it open.
            Eventually("2,1,", cs, PlanRow, row);
            Eventually("20;20", cs, Fiche20Docs, wo);
        }

        [Fact]
        public void ConsumesTheMaterialsOfPackagePiecesAndModelProducts()
        {
            var cs = TestDb.Create();
            var skip = Id();
            // A subgroup whose WarehouseEntryWillBeConsumable is "0", so its material M3 must
            // never be consumed.
            Ins(cs, "ProductSubGroup", "Oid,WarehouseEntryWillBeConsumable", skip, "0");
            var reserve = Id();
            // A consumable subgroup that also sets ProcessTobeReserved. Its material M4 is
            // consumed for the package product yet left out of the plan details.
            Ins(cs, "ProductSubGroup", "Oid,WarehouseEntryWillBeConsumable,ProcessTobeReserved", reserve, "1", "1");
            var m1 = Product(cs, "M1");
            var m2 = Product(cs, "M2", floors: 4);
            var package = Id();
            Ins(cs, "CuttingPackage", "Oid", package);
            var pieces = Id();
            Ins(cs, "CuttingPieces", "Oid,Quantity", pieces, 1.0);
            var model = Id();
            Ins(cs, "CuttingModel", "Oid", model);
            void Material(string m, string unit2, double baseQuantity, double quantity, string owner, string id) =>
                Ins(cs, "CuttingProduct", "Oid,Product,UnitSet,UnitSet2,BaseUnitQuantity,Quantity," + owner, Id(), m, "U1", unit2, baseQuantity, quantity, id);
            // The same two materials hang on a package, a pieces and a model, so each kind of
            // product link is exercised.
            var owners = new[] { ("CuttingPackage", package), ("CuttingPieces", pieces), ("CuttingModel", model) };
            foreach (var (owner, id) in owners)
            {
                Material(m1, "U1", 2, 2, owner, id);  // same unit as the product
                Material(m2, "U2", 3, 12, owner, id); // other unit: base = 12 / NumberOfFloors 4
            }
            // Materials M3 and M4 hang on the package only.
            Material(Product(cs, "M3", subGroup: skip), "U1", 1, 1, "CuttingPackage", package);
            Material(Product(cs, "M4", subGroup: reserve), "U1", 5, 5, "CuttingPackage", package);

            // One product per owner kind, each with its own work order W0, W1 or W2 and its own
            // plan form.
            var made = new[] { Product(cs, "PK", package: package), Product(cs, "PC", pieces: pieces), Product(cs, "PM", model: model) };
            var plans = made.Select(_ => Id()).ToArray();
            var orders = made.Select((p, i) => WorkOrder(cs, "W" + i, p, plan: plans[i])).ToArray();
            for (int i = 0; i < 3; i++) Assert.Equal((true, ""), Run(cs, "W" + i));

            // The package product consumes M1, M2 and M4 but not M3, with M2 stored as quantity 12
            // and base quantity 3.
            Eventually("M1,2,2;M2,12,3;M4,5,5", cs, Consumption, orders[0]);
            Eventually("M1,2,2;M2,12,3", cs, Consumption, orders[1]);
            Eventually("M1,2,2;M2,12,3", cs, Consumption, orders[2]);
            // Every plan form gets only M1 and M2, including the package product's plan, which has
            // no M4.
            foreach (var plan in plans) Eventually("M1,2,2;M2,12,3", cs, PlanDetails, plan);
        }

        [Fact]
        public void PackageOfASubProductModelBooksTheModule()
        {
            var cs = TestDb.Create();
            var model = Id();
            // SubProduct 1 on the model makes a package product book the model's module.
            Ins(cs, "CuttingModel", "Oid,SubProduct", model, 1);
            string pa = Id(), pb = Id();
            Ins(cs, "CuttingPackage", "Oid,CuttingModel", pa, model);
            // Two packages of the same model, whose products PA and PB have balances 4 and 3.
            Ins(cs, "CuttingPackage", "Oid,CuttingModel", pb, model);
            var a = Product(cs, "PA", package: pa, balance: 4);
            Product(cs, "PB", package: pb, balance: 3);
            // The module product MP, whose barcode MOD1 is the DocNo the query below filters on.
            Product(cs, "MP", model: model, barcode: "MOD1");
            // The work order names only PA, yet PB is booked too through the shared model.
            var wo = WorkOrder(cs, "W5", a);

            Assert.Equal((true, ""), Run(cs, "W5"));
            // Module exit line and one component line per package product, each with MIN(Balance) = 3.
            Eventually("19,MP,MOD1,3,0;20,PA,,3,1;20,PB,,3,1", cs, "select pd.\"FicheType\", p.\"Code\", pl.\"Barcode\", pl.\"Quantity\", pl.\"InputAndOutput\" from \"ProductLine\" pl join \"ProductDocument\" pd on pd.\"Oid\" = pl.\"ProductDocument\" join \"Product\" p on p.\"Oid\" = pl.\"Product\" where pd.\"DocNo\" = @p0", "MOD1");
            // One consumption document for the work order.
            Eventually("20", cs, Fiche20Docs, wo);
        }
    }
}
