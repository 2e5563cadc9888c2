/*
 * Checks ProductTreeClass's material lists, process lists, variant check and reservations against
 * a database seeded anew in each test. Seed returns a World of keys, each test passes the
 * connection string and one key to a ProductTreeClass method, and the helpers read the returned
 * DataTable by POID or PCODE. Reservation results are read back with TestDb.Scalar queries on the
 * plan, document and line tables. No state is shared between tests. Inside the reservation test,
 * document counts accumulate, so its calls must run in the order written.
 */
using System.Data;
using Mobile_Socket.UretimGiris;
using Xunit;

namespace Mobile_Socket.Tests
{
    /// <summary>
    /// Material lists, process lists and reservation of ProductTreeClass. Each
    /// test seeds a fresh database: series S holds standard models M and M2 and the non-standard
    /// M3; M has package K (PackageQuantity 2, InpackQuantity 3) and piece P (Quantity 4) inside K.
    /// Tree T1 = product A (SarfOrani 10, NetWeight 0.5) at Quantity 2 / base 1 in units U1/U2;
    /// tree T2 = product B (SarfOrani 0, NetWeight 2) at 3 / 3 in U1/U1; a deleted detail row of
    /// T1 counts nowhere. C, D and V1 have no SarfOrani (NULL), which counts as 0.
    /// </summary>
    public class ProductTreeListTests
    {
        /// <summary>
        /// A fresh GUID string serves as a key for product trees and plans, which are referenced by
        /// rows without a row of their own.
        /// </summary>
        static string Id() => Guid.NewGuid().ToString();

        /// <summary>
        /// Holds the connection string of one seeded database and the keys the tests pass in or
        /// compare against POID values.
        /// </summary>
        class World
        {
            public string Cs, U1, U2, A, B, C, D, V1, V2, Vdef, Vother, S, M, K, P, Pr1, Pr2;
        }

        /// <summary>
        /// Creates the database and fills it so that every list below has live rows, deleted rows
        /// (GCRecord 1) and rows of other owners that must be left out.
        /// </summary>
        static World Seed()
        {
            var w = new World { Cs = TestDb.Create() };
            var cs = w.Cs;
            w.U1 = TestDb.Insert(cs, "UnitSet", "Code", "AD");
            w.U2 = TestDb.Insert(cs, "UnitSet", "Code", "KG");
            var g = TestDb.Insert(cs, "ProductGroup", "Name", "Grup");
            // Pr1 carries an operation and UserCount 2, which the process tests read back as
            // OPCODE and CALISANSAYISI; Pr2 has no operation and one user.
            w.Pr1 = TestDb.Insert(cs, "Process", "Code", "P1", "Name", "Kesim", "Operations", TestDb.Insert(cs, "Operations", "Code", "O1", "Name", "Op1"), "UserCount", 2);
            w.Pr2 = TestDb.Insert(cs, "Process", "Code", "P2", "Name", "Dikim", "UserCount", 1);
            // Sub-groups: SGR reserves Pr1 with consumables, SGN reserves Pr1 without, SG reserves nothing.
            string Sub(string name, string reserve, string consumables) => TestDb.Insert(cs, "ProductSubGroup", "Name", name,
                "ProcessTobeReserved", reserve, "ProcessNameTobeReserved", w.Pr1, "ProcessConsumablesActive", consumables);
            // A sits in SGR and B in SGN, so both reserve Pr1; C, D, V1 and V2 sit in SG and never
            // appear in a plan.
            string sgr = Sub("SGR", "1", "1"), sgn = Sub("SGN", "1", "0"), sg = Sub("SG", "0", "0");
            // The nullable sarf lets C, D and V1 store NULL; the tests then treat that as no
            // waste.
            string Prod(string name, double? sarf, double weight, string sub) => TestDb.Insert(cs, "Product", "Name", name, "PrdoductType", 1,
                "SarfOrani", sarf, "NetWeight", weight, "ProductGroup", g, "ProductSubGroup", sub, "UnitSet", w.U1);
            w.A = Prod("A", 10, 0.5, sgr);
            // The reservation checks rely on these two values: the consumption line goes to store
            // W1, and its base quantity is the quantity divided by 2.
            TestDb.Exec(cs, "update \"Product\" set \"NumberOfFloors\"=2, \"ConsumptionWarehouse\"='W1' where \"Oid\"=@p0", w.A);
            w.B = Prod("B", 0, 2, sgn);
            w.C = Prod("C", null, 1, sg);
            w.D = Prod("D", null, 1, sg);
            w.V1 = Prod("V1", null, 1, sg);
            w.V2 = Prod("V2", 0, 1, sg);
            w.Vdef = TestDb.Insert(cs, "Variant", "Default", 1, "IsActive", 1);
            w.Vother = TestDb.Insert(cs, "Variant", "Default", 0, "IsActive", 1);
            // V1 is linked to the active default variant, which makes GetVariantBool true for it.
            TestDb.Insert(cs, "VariantVariant_ProductProduct", "Product", w.V1, "Variant", w.Vdef);
            // B is linked only to an inactive variant and to a deleted active one, so
            // GetVariantBool stays false for B.
            TestDb.Insert(cs, "VariantVariant_ProductProduct", "Product", w.B, "Variant", TestDb.Insert(cs, "Variant", "IsActive", 0));
            TestDb.Insert(cs, "VariantVariant_ProductProduct", "Product", w.B, "Variant", TestDb.Insert(cs, "Variant", "IsActive", 1, "GCRecord", 1));

            w.S = TestDb.Insert(cs, "CuttingSeri");
            string Model(int standart) => TestDb.Insert(cs, "CuttingModel", "CuttingSeri", w.S, "Standart", standart, "SubProduct", 0);
            w.M = Model(1);
            // m2 is standard and is added into the series model list; m3 is not standard, so its C
            // row of 100 never counts.
            string m2 = Model(1), m3 = Model(0);
            w.K = TestDb.Insert(cs, "CuttingPackage", "CuttingModel", w.M, "PackageQuantity", 2.0, "InpackQuantity", 3.0);
            w.P = TestDb.Insert(cs, "CuttingPieces", "CuttingModel", w.M, "CuttingPackage", w.K, "Quantity", 4.0);
            var t1 = Id(); var t2 = Id();
            TestDb.Insert(cs, "ProductTreeDetail", "ProductTree", t1, "Product", w.A, "UnitSet", w.U1, "UnitSet2", w.U2, "Quantity", 2.0, "BaseUnitQuantity", 1.0);
            TestDb.Insert(cs, "ProductTreeDetail", "ProductTree", t2, "Product", w.B, "UnitSet", w.U1, "UnitSet2", w.U1, "Quantity", 3.0, "BaseUnitQuantity", 3.0);
            // This deleted row (7 / 7) would change A's totals if it were counted.
            TestDb.Insert(cs, "ProductTreeDetail", "ProductTree", t1, "Product", w.A, "UnitSet", w.U1, "UnitSet2", w.U2, "Quantity", 7.0, "BaseUnitQuantity", 7.0, "GCRecord", 1);
            TestDb.Insert(cs, "CuttingProductTree", "ProductTree", t1, "CuttingPackage", w.K, "Carpan", 1.0, "Quantity", 5.0);
            TestDb.Insert(cs, "CuttingProductTree", "ProductTree", t1, "CuttingPieces", w.P, "Carpan", 1.0, "Quantity", 5.0);
            TestDb.Insert(cs, "CuttingProductTree", "ProductTree", t2, "CuttingPieces", w.P, "Carpan", 2.0, "Quantity", 1.0);
            // This deleted piece row has Carpan 9, which would push B far past 6 in the model
            // list.
            TestDb.Insert(cs, "CuttingProductTree", "ProductTree", t2, "CuttingPieces", w.P, "Carpan", 9.0, "Quantity", 9.0, "GCRecord", 1);
            // This tree row is tied to the series itself, so it shows up only in
            // GetCuttingCuttingSeriProductTree, as A at 2 / 4 with no 1.1 factor.
            TestDb.Insert(cs, "CuttingProductTree", "ProductTree", t1, "CuttingSeri", w.S, "Carpan", 2.0, "Quantity", 1.0);
            // Direct products hang on a model and optionally on a package or piece; UnitSet and
            // UnitSet2 always get the same unit here.
            void Direct(string product, string model, string package, string piece, string unit, double qty, double baseQty) =>
                TestDb.Insert(cs, "CuttingProduct", "Product", product, "CuttingModel", model, "CuttingPackage", package, "CuttingPieces", piece,
                    "UnitSet", unit, "UnitSet2", unit, "Quantity", qty, "BaseUnitQuantity", baseQty);
            // Under piece P, C counts piece quantity 4 times base 1 and quantity 2, giving 4 / 8
            // in the model list.
            Direct(w.C, w.M, null, w.P, w.U1, 2, 1);
            Direct(w.D, w.M, w.K, null, w.U1, 1, 1);
            Direct(w.C, m2, null, null, w.U1, 3, 3);
            // D in m2 uses U2 while D in M uses U1, so the series list keeps two D rows, one for
            // each unit.
            Direct(w.D, m2, null, null, w.U2, 5, 5);
            Direct(w.C, m3, null, null, w.U1, 100, 100);
            // This series-level direct row gives B 1.5 / 3 in the cutting series list, with no
            // package, piece or unit.
            TestDb.Insert(cs, "CuttingProduct", "Product", w.B, "CuttingSeri", w.S, "Quantity", 3.0, "BaseUnitQuantity", 1.5);
            // Both variant rows sit on M and K and differ only by variant, so the chosen variant
            // decides whether V1 or V2 is listed.
            foreach (var (v, p) in new[] { (w.Vdef, w.V1), (w.Vother, w.V2) })
                TestDb.Insert(cs, "CuttingProductVaryant", "Product", p, "Variant", v, "CuttingModel", w.M, "CuttingPackage", w.K, "Quantity", 1.0, "BaseUnitQuantity", 1.0);

            // Two live machines and one deleted machine give Pr1 a MAKINAADET of 2; Pr2 has none,
            // so it gets 0.
            TestDb.Insert(cs, "ProcessMachines", "Process", w.Pr1);
            TestDb.Insert(cs, "ProcessMachines", "Process", w.Pr1);
            TestDb.Insert(cs, "ProcessMachines", "Process", w.Pr1, "GCRecord", 1);
            // A series line gets a NULL CuttingModel, which keeps it out of the model, package and
            // piece process lists.
            void Line(string process, string col, string owner, double minutes, double manMinutes, int? gc = null) =>
                TestDb.Insert(cs, "CuttingPiecesProses", "Process", process, "CuttingModel", col == "CuttingSeri" ? null : w.M, col, owner,
                    "ProsesSuresi", minutes, "AdamDakika", manMinutes, "GCRecord", gc);
            Line(w.Pr1, "CuttingPackage", w.K, 30, 60);
            Line(w.Pr1, "CuttingPieces", w.P, 60, 120);
            Line(w.Pr2, "CuttingPieces", w.P, 15, 15);
            // This deleted line (1000 minutes) must not add to P1 in any process list.
            Line(w.Pr1, "CuttingPieces", w.P, 1000, 1000, 1);
            Line(w.Pr1, "CuttingSeri", w.S, 45, 90);
            return w;
        }

        /// <summary>
        /// Assert.Single fails on zero matches as well as on two or more. The unit filter tells
        /// apart products listed once per unit, like D in the series list.
        /// </summary>
        static DataRow One(DataTable t, string poid, string unit = null) => Assert.Single(t.AsEnumerable(),
            r => r["POID"].ToString() == poid && (unit == null || r["UNITSET"].ToString() == unit));

        /// <summary>
        /// Both amounts are compared to 6 decimal places, which absorbs floating error from factors
        /// like 1.1.
        /// </summary>
        static void Amounts(DataRow r, double home, double qty)
        {
            Assert.Equal(home, Convert.ToDouble(r["HOMEQUANTITY"]), 6);
            Assert.Equal(qty, Convert.ToDouble(r["QUANTITY"]), 6);
        }

        /// <summary>
        /// The model list for M has five rows: A, B, C, D and the default variant's V1. C's m2 and
        /// m3 rows and the series-only rows are not among them. A's weight is 11 × NetWeight 0.5 =
        /// 5.5, and B's is 6 × 2 = 12. Adding a V2 variant row with no package raises V2 from 2 to
        /// 3 in both the model list and the series list.
        /// </summary>
        [Fact]
        public void ModelTreeSumsAllSourcesWithWasteWeightAndVariant()
        {
            var w = Seed();
            var t = ProductTreeClass.GetCuttingModulProductTree(w.Cs, w.M);
            Assert.Equal(5, t.Rows.Count);
            var a = One(t, w.A);
            Amounts(a, 11, 22);                 // package tree + piece tree, each 1*5*(1|2)*1.1
            Assert.Equal(5.5, (double)a["TOTALPRODUCTWEIGHT"], 6);
            Assert.Equal("AD", a["UNITSETNAME"]);
            Assert.Equal("KG", a["UNITSETNAME2"]);
            Assert.Equal("1", a["ProcessTobeReserved"]);
            Amounts(One(t, w.B), 6, 6);          // deleted tree row left out, SarfOrani 0 -> x1
            Assert.Equal(12.0, (double)One(t, w.B)["TOTALPRODUCTWEIGHT"], 6);
            Amounts(One(t, w.C), 4, 8);          // no package -> 1, piece quantity 4
            Amounts(One(t, w.D), 2, 2);          // package quantity 2
            Amounts(One(t, w.V1), 2, 2);         // default variant x package quantity
            var other = ProductTreeClass.GetCuttingModulProductTree(w.Cs, w.M, w.Vother);
            Amounts(One(other, w.V2), 2, 2);
            Assert.DoesNotContain(other.AsEnumerable(), r => r["POID"].ToString() == w.V1);
            // A variant row tied to no package counts once, in the model and the series list.
            TestDb.Insert(w.Cs, "CuttingProductVaryant", "Product", w.V2, "Variant", w.Vother, "CuttingModel", w.M, "Quantity", 1.0, "BaseUnitQuantity", 1.0);
            Amounts(One(ProductTreeClass.GetCuttingModulProductTree(w.Cs, w.M, w.Vother), w.V2), 3, 3);
            Amounts(One(ProductTreeClass.GetSeriCuttingModulProductTree(w.Cs, w.S, w.Vother), w.V2), 3, 3);
        }

        /// <summary>
        /// The series list adds M and the standard m2. That gives six rows: A, B, C, V1 and D once
        /// each in U1 and U2. D's U2 row comes only from m2, at 5 / 5.
        /// </summary>
        [Fact]
        public void SeriesModelTreeSumsStandardModelsPerUnit()
        {
            var w = Seed();
            var t = ProductTreeClass.GetSeriCuttingModulProductTree(w.Cs, w.S);
            Amounts(One(t, w.A), 11, 22);
            Amounts(One(t, w.C), 7, 11);   // M 4 + M2 3, M3 not standard
            Amounts(One(t, w.D, w.U1), 2, 2);
            Amounts(One(t, w.D, w.U2), 5, 5);
            Assert.Equal(6, t.Rows.Count);
        }

        /// <summary>
        /// One package K, not its PackageQuantity: A's package tree gives 1×5×1.1 = 5.5 and its
        /// piece tree 5.5×3 = 16.5, for 22. B is 2×1×3 (tree base) ×3 = 18. D and V1 stay at 1
        /// because PackageQuantity 2 does not apply.
        /// </summary>
        [Fact]
        public void PackageTreeSumsPackagePiecesAndVariant()
        {
            var w = Seed();
            var t = ProductTreeClass.GetCuttingCuttingPackageProductTree(w.Cs, w.K);
            Assert.Equal(5, t.Rows.Count);
            var a = One(t, w.A);
            Amounts(a, 22, 44);                  // 5.5 package tree + 5.5 x InpackQuantity 3 piece tree
            Assert.Equal(11.0, (double)a["TOTALPRODUCTWEIGHT"], 6);
            Amounts(One(t, w.B), 18, 18);
            Amounts(One(t, w.C), 12, 24);        // piece quantity 4 x InpackQuantity 3
            Amounts(One(t, w.D), 1, 1);
            Amounts(One(t, w.V1), 1, 1);
            var other = ProductTreeClass.GetCuttingCuttingPackageProductTree(w.Cs, w.K, w.Vother);
            Amounts(One(other, w.V2), 1, 1);
            Assert.DoesNotContain(other.AsEnumerable(), r => r["POID"].ToString() == w.V1);
        }

        /// <summary>
        /// The third argument replaces piece quantity for direct products only. With 2.5, C gets
        /// 2.5 × base 1 = 2.5 and 2.5 × 2 = 5. Without it, C falls back to 4 / 8. A (5.5 / 11,
        /// weight 2.75) and B (6 / 6) come from the piece tree rows and do not change.
        /// </summary>
        [Fact]
        public void PieceTreeScalesDirectProductsByUnitOrPieceQuantity()
        {
            var w = Seed();
            var t = ProductTreeClass.GetCuttingCuttingPiecesProductTree(w.Cs, w.P, 2.5);
            Assert.Equal(3, t.Rows.Count);
            var a = One(t, w.A);
            Amounts(a, 5.5, 11);
            Assert.Equal(2.75, Convert.ToDouble(a["TOTALPRODUCTWEIGHT"]), 6);
            Amounts(One(t, w.B), 6, 6);
            Amounts(One(t, w.C), 2.5, 5);
            Amounts(One(ProductTreeClass.GetCuttingCuttingPiecesProductTree(w.Cs, w.P), w.C), 4, 8);
        }

        /// <summary>
        /// Only series-level rows count: A's tree row with Carpan 2 gives 2 / 4 with no 1.1 factor,
        /// and B's direct row gives 1.5 / 3.
        /// </summary>
        [Fact]
        public void CuttingSeriesTreeHasNoWasteFactor()
        {
            var w = Seed();
            var t = ProductTreeClass.GetCuttingCuttingSeriProductTree(w.Cs, w.S);
            Assert.Equal(2, t.Rows.Count);
            Amounts(One(t, w.A), 2, 4);
            Amounts(One(t, w.B), 1.5, 3);
            Assert.Equal("Grup", One(t, w.A)["GNAME"]);
        }

        /// <summary>
        /// Checks one process row: minutes, man-minutes, users, machines, and ISLEM as a TimeSpan
        /// of the minutes (90 becomes 1:30).
        /// </summary>
        static void Process(DataRow r, string code, double minutes, double manMinutes, double users, double machines, TimeSpan time)
        {
            Assert.Equal(code, r["PCODE"]);
            Assert.Equal(minutes, (double)r["ISLEMSURESI"]);
            Assert.Equal(manMinutes, (double)r["ADAMDAKIKA"]);
            Assert.Equal(users, (double)r["CALISANSAYISI"]);
            Assert.Equal(machines, (double)r["MAKINAADET"]);
            Assert.Equal(time, (TimeSpan)r["ISLEM"]);
        }

        /// <summary>
        /// Rows are sorted by code, then by minutes, so the asserts do not depend on the query's
        /// row order. An empty code sorts before "P1".
        /// </summary>
        static DataRow[] ByCode(DataTable t) => t.AsEnumerable().OrderBy(r => r["PCODE"].ToString()).ThenBy(r => (double)r["ISLEMSURESI"]).ToArray();

        /// <summary>
        /// Package K lists its own line (30) and the lines of its piece P (60 and Pr2's 15). Each
        /// row stays separate, and the deleted and series lines are left out.
        /// </summary>
        [Fact]
        public void PackageProcessesListPackageLinesThenPieceLines()
        {
            var w = Seed();
            var rows = ByCode(ProductTreeClass.GetCuttingCuttingPackageProsess(w.Cs, w.K));
            Assert.Equal(3, rows.Length);
            Assert.Equal("O1", rows[0]["OPCODE"]);
            Assert.Equal("Op1", rows[0]["OPNAME"]);
            Assert.Equal("Kesim", rows[0]["PNAME"]);
            Process(rows[0], "P1", 30, 60, 2, 2, TimeSpan.FromMinutes(30));
            Process(rows[1], "P1", 60, 120, 2, 2, TimeSpan.FromHours(1));
            Process(rows[2], "P2", 15, 15, 1, 0, TimeSpan.FromMinutes(15));
        }

        /// <summary>
        /// The model list sums M's live lines per process: Pr1 package 30 + piece 60 = 90 minutes
        /// and 60 + 120 = 180 man-minutes. The series line has no model, so it is left out.
        /// </summary>
        [Fact]
        public void ModelProcessesSumPerProcess()
        {
            var w = Seed();
            var rows = ByCode(ProductTreeClass.GetCuttingCuttingModulProsess(w.Cs, w.M));
            Assert.Equal(2, rows.Length);
            Process(rows[0], "P1", 90, 180, 2, 2, TimeSpan.FromMinutes(90));
            Process(rows[1], "P2", 15, 15, 1, 0, TimeSpan.FromMinutes(15));
            // A line without a process is listed with no users and no machines.
            TestDb.Insert(w.Cs, "CuttingPiecesProses", "CuttingModel", w.M, "ProsesSuresi", 5.0, "AdamDakika", 5.0);
            Process(ByCode(ProductTreeClass.GetCuttingCuttingModulProsess(w.Cs, w.M))[0], "", 5, 5, 0, 0, TimeSpan.FromMinutes(5));
        }

        /// <summary>
        /// Piece P lists Pr1 at 60 and Pr2 at 15. The deleted 1000-minute Pr1 line is dropped, not
        /// summed.
        /// </summary>
        [Fact]
        public void PieceProcessesLeaveDeletedLinesOut()
        {
            var w = Seed();
            var rows = ByCode(ProductTreeClass.GetCuttingCuttingPiecesProsess(w.Cs, w.P));
            Assert.Equal(2, rows.Length);
            Assert.Equal("O1", rows[0]["OPCODE"]);
            Process(rows[0], "P1", 60, 120, 2, 2, TimeSpan.FromHours(1));
            Process(rows[1], "P2", 15, 15, 1, 0, TimeSpan.FromMinutes(15));
        }

        /// <summary>
        /// Only the line tied to S is listed. A line added without a process comes back with an
        /// empty code and zero users and machines.
        /// </summary>
        [Fact]
        public void SeriesProcessesListSeriesLines()
        {
            var w = Seed();
            var rows = ByCode(ProductTreeClass.GetCuttingCuttingSeriesProsess(w.Cs, w.S));
            Process(Assert.Single(rows), "P1", 45, 90, 2, 2, TimeSpan.FromMinutes(45));
            TestDb.Insert(w.Cs, "CuttingPiecesProses", "CuttingSeri", w.S, "ProsesSuresi", 5.0, "AdamDakika", 5.0);
            Process(ByCode(ProductTreeClass.GetCuttingCuttingSeriesProsess(w.Cs, w.S))[0], "", 5, 5, 0, 0, TimeSpan.FromMinutes(5));
        }

        /// <summary>
        /// True needs a link to a variant that is both active and not deleted. C has no variant
        /// link at all.
        /// </summary>
        [Fact]
        public void VariantBoolNeedsAnActiveLiveVariant()
        {
            var w = Seed();
            Assert.True(ProductTreeClass.GetVariantBool(w.Cs, w.V1));
            Assert.False(ProductTreeClass.GetVariantBool(w.Cs, w.B));   // inactive and deleted variants only
            Assert.False(ProductTreeClass.GetVariantBool(w.Cs, w.C));
        }

        /// <summary>
        /// Sums one column of a plan's detail rows for one product. A null scalar becomes -1, so a
        /// missing row cannot pass for an expected amount.
        /// </summary>
        static double Plan(string cs, string col, string plan, string product) => Convert.ToDouble(TestDb.Scalar(cs,
            "select sum(\"" + col + "\") from \"PlanFormProductDetail\" where \"PlaningForm\"=@p0 and \"Product\"=@p1", plan, product) ?? -1.0);

        /// <summary>
        /// Each plan must hold two detail rows, one each for A and B, the two products whose
        /// sub-group reserves Pr1. docs is the running total of reservation documents. The last
        /// assert checks that each of those documents has a consumption line.
        /// </summary>
        static void Reserved(World w, string plan, double planA, double planBaseA, double planB, int docs, double lineQty, double lineBase)
        {
            var cs = w.Cs;
            Assert.Equal(2, Convert.ToInt32(TestDb.Scalar(cs, "select count(*) from \"PlanFormProductDetail\" where \"PlaningForm\"=@p0", plan)));
            Assert.Equal(planA, Plan(cs, "OutQuantity", plan, w.A), 6);
            Assert.Equal(planBaseA, Plan(cs, "OutBaseUnitQuantity", plan, w.A), 6);
            Assert.Equal(planB, Plan(cs, "OutQuantity", plan, w.B), 6);
            Assert.Equal(docs, Convert.ToInt32(TestDb.Scalar(cs, "select count(*) from \"ProductDocument\" where \"FicheType\"=20 and \"ProductDocumentFicheType\"=2")));
            // Only A is consumables-active: one line per document, in the product's unit and consumption warehouse.
            var line = "from \"ProductLine\" where \"Product\"=@p0 and \"FicheType\"=20 and \"InputAndOutput\"=1 and \"Store\"='W1' and \"UnitSet\"=@p1 and \"UnitSet2\"=@p2 and \"Quantity\"=@p3";
            Assert.Equal(1, Convert.ToInt32(TestDb.Scalar(cs, "select count(*) " + line, w.A, w.U1, w.U2, lineQty)));
            Assert.Equal(lineBase, Convert.ToDouble(TestDb.Scalar(cs, "select \"BaseUnitQuantity\" " + line, w.A, w.U1, w.U2, lineQty)), 6);
            Assert.Equal(docs, Convert.ToInt32(TestDb.Scalar(cs, "select count(distinct \"ProductDocument\") from \"ProductLine\" where \"FicheType\"=20")));
        }

        /// <summary>
        /// Reservation amounts follow the lists above. Piece P uses its list as is (A 11, B 6).
        /// Package K gives 44×2 = 88 and 18×2 = 36. Model M gives 22×3 = 66 and 6×3 = 18. A's base
        /// is always the line quantity over 2 floors. Document counts grow by one for each
        /// reserving call.
        /// </summary>
        [Fact]
        public void ReservationForPiecePackageAndWorkOrderModel()
        {
            var w = Seed();
            var cs = w.Cs;
            TestDb.Insert(cs, "Currency", "Code", "TL", "Default", 1);
            string plan0 = Id(), plan1 = Id(), plan2 = Id();
            // Piece: tree amounts as they are (direct products scaled in the query); base = line quantity / NumberOfFloors 2.
            ProductTreeClass.SetRezerve(cs, w.Pr1, 0, w.P, plan0, 2);
            Reserved(w, plan0, 11, 5.5, 6, 1, 11, 5.5);
            // Package: per-unit amounts x 2.
            ProductTreeClass.SetRezerve(cs, w.Pr1, 1, w.K, plan1, 2);
            Reserved(w, plan1, 88, 44, 36, 2, 88, 44);
            // Another process reserves nothing.
            ProductTreeClass.SetRezerve(cs, w.Pr2, 1, w.K, Id(), 2);
            // This counts every ProductDocument, so a document made for Pr2 would show up here.
            Assert.Equal(2, Convert.ToInt32(TestDb.Scalar(cs, "select count(*) from \"ProductDocument\"")));
            // Work-order detail of a product with a cutting model: the model tree x 3.
            var wo = TestDb.Insert(cs, "WorkOrder", "PlaningForm", plan2, "Product", TestDb.Insert(cs, "Product", "Name", "Model", "CuttingModel", w.M));
            ProductTreeClass.SetWorkRezerveProcess(cs, TestDb.Insert(cs, "WorkOrderDetail", "WorkOrder", wo, "Process", w.Pr1), 3);
            Reserved(w, plan2, 66, 33, 18, 3, 66, 33);
        }
    }
}
