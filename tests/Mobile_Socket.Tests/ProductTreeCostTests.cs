using System.Globalization;
using Mobile_Socket.UretimGiris;
using Xunit;

namespace Mobile_Socket.Tests
{
    /// <summary>
    /// Model and package costs of ProductTreeClass from each price source,
    /// the single-product price lookups and GetDayCurrencyRate, on one seeded data set.
    /// </summary>
    public class ProductTreeCostTests
    {
        static readonly DateTime D1 = new DateTime(2026, 3, 15);

        class Tree { public string Cs, Model, Sub, Package, Variant2, Usd, Eur, A, S; }

        /// <summary>
        /// Model M with a package K (PackageQuantity 2, InpackQuantity 3) and a piece (Quantity 4):
        ///   A  SarfOrani 10, package tree Carpan 2 × Quantity 3 × base 1   → model 6.6, package 6.6
        ///   B  piece tree Carpan 1 × Quantity 2 × base 1.5                   → model 3,   package 9
        ///   C  product on K, base 5                                          → model 10,  package 5
        ///   D  default-variant product on K, base 1 (variant 2: base 4)      → model 2,   package 1
        ///   F  type 2 with a price, product on the piece, base 2             → model 8,   package 24
        ///   S  type 2 without a price, base 2 on M → costed as 2 × its active model Sub (E, base 1)
        ///   S2 type 2 without a price and inactive, on M → adds nothing
        /// B, C, D and F have no SarfOrani (NULL), which counts as 0. Each tree also holds a
        /// deleted detail row, which counts nowhere.
        /// Priced base quantity: model 29.6 (+ 2 × 1 in Sub), package 45.6. Every priced product has the
        /// same bids, invoices and BuyPrice, in USD: rate 2 on D1 (7 the day before, 9 with status 1).
        /// Labour at 0.5 a man-minute: M 30 + 10 + 8 = 48 → 24, Sub 6 → 3, package K 30 + 10 → 20.
        /// </summary>
        static Tree Seed()
        {
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            var t = new Tree { Cs = TestDb.Create() };
            string Row(string table, params object[] kv) => TestDb.Insert(t.Cs, table, kv);

            t.Usd = Row("Currency", "Code", "USD");
            t.Eur = Row("Currency", "Code", "EUR");
            Row("CurrencyLine", "Currency", t.Usd, "Date", D1, "Rate", 2.0, "CurrencyStatu", 0);
            Row("CurrencyLine", "Currency", t.Usd, "Date", D1, "Rate", 9.0, "CurrencyStatu", 1);
            Row("CurrencyLine", "Currency", t.Usd, "Date", D1.AddDays(-1), "Rate", 7.0, "CurrencyStatu", 0);
            Row("CurrencyLine", "Currency", t.Eur, "Date", D1, "Rate", 3.0, "CurrencyStatu", 0);
            Row("Budget", "EmployeeMinTotal", 0.5, "Active", 1);
            Row("Budget", "EmployeeMinTotal", 100.0, "Active", 0);

            t.Model = Row("CuttingModel");
            t.Sub = Row("CuttingModel");
            t.Package = Row("CuttingPackage", "CuttingModel", t.Model, "PackageQuantity", 2.0, "InpackQuantity", 3.0);
            var piece = Row("CuttingPieces", "CuttingModel", t.Model, "CuttingPackage", t.Package, "Quantity", 4.0);

            var customer = Row("Customer", "Discount", 5.0);
            var bidNew = Row("Bidding", "Date", D1.AddDays(-3), "Customer", customer, "BiddingStatus", 2, "BiddingType", 0, "Rate", 1.5);
            var bidOld = Row("Bidding", "Date", D1.AddDays(-30), "Customer", customer, "BiddingStatus", 2, "BiddingType", 0, "Rate", 1.5);
            var bidOpen = Row("Bidding", "Date", D1.AddDays(-1), "Customer", customer, "BiddingStatus", 1, "BiddingType", 0, "Rate", 1.5);
            string Item(int type, double? sarf, string model = null)
            {
                var p = Row("Product", "PrdoductType", type, "IsActive", 1, "SarfOrani", sarf, "BuyPrice", 7.0, "BuyPriceCurrency", t.Usd, "CuttingModel", model);
                // Bid per base unit (2 / 1) × 5 = 10; with 10 % line and 5 % customer discount 8.5.
                Row("BiddingLine", "Bidding", bidNew, "Product", p, "Currency", t.Usd, "Quantity", 2.0, "BaseUnitQuantity", 1.0, "Price", 5.0, "DisCount", 10.0);
                Row("BiddingLine", "Bidding", bidOld, "Product", p, "Currency", t.Usd, "Quantity", 1.0, "BaseUnitQuantity", 1.0, "Price", 50.0, "DisCount", 0.0);
                Row("BiddingLine", "Bidding", bidOpen, "Product", p, "Currency", t.Usd, "Quantity", 1.0, "BaseUnitQuantity", 1.0, "Price", 500.0, "DisCount", 0.0);
                // Last purchase (4 / 2) × 6 = 12, discounted 9, line rate 3; the year's average of
                // 12 × 3 and 20 × 3 is 48, discounted (9 × 3 + 10 × 3) / 2 = 28.5. The line older than
                // a year and the sales line (FicheType 1) stay out.
                Row("InvoiceLine", "FicheType", 16, "Date", D1.AddDays(-5), "Product", p, "Currency", t.Usd, "Rate", 3.0, "Quantity", 4.0, "BaseUnitQuantity", 2.0, "Price", 6.0, "Discount", 25.0);
                Row("InvoiceLine", "FicheType", 16, "Date", D1.AddDays(-40), "Product", p, "Currency", t.Usd, "Rate", 3.0, "Quantity", 1.0, "BaseUnitQuantity", 1.0, "Price", 20.0, "Discount", 50.0);
                Row("InvoiceLine", "FicheType", 16, "Date", D1.AddDays(-400), "Product", p, "Currency", t.Usd, "Rate", 3.0, "Quantity", 1.0, "BaseUnitQuantity", 1.0, "Price", 100.0, "Discount", 0.0);
                Row("InvoiceLine", "FicheType", 1, "Date", D1.AddDays(-1), "Product", p, "Currency", t.Usd, "Rate", 3.0, "Quantity", 1.0, "BaseUnitQuantity", 1.0, "Price", 999.0, "Discount", 0.0);
                return p;
            }
            t.A = Item(0, 10);
            string b = Item(0, null), c = Item(0, null), d = Item(0, null), e = Item(0, 0), f = Item(2, null, t.Sub);
            t.S = Row("Product", "PrdoductType", 2, "IsActive", 1, "CuttingModel", t.Sub);
            var s2 = Row("Product", "PrdoductType", 2, "IsActive", 0, "CuttingModel", t.Sub);

            var tree1 = Guid.NewGuid().ToString();
            Row("CuttingProductTree", "CuttingPackage", t.Package, "ProductTree", tree1, "Carpan", 2.0, "Quantity", 3.0);
            Row("ProductTreeDetail", "ProductTree", tree1, "Product", t.A, "BaseUnitQuantity", 1.0, "Quantity", 1.0);
            Row("ProductTreeDetail", "ProductTree", tree1, "Product", t.A, "BaseUnitQuantity", 5.0, "Quantity", 5.0, "GCRecord", 1);
            var tree2 = Guid.NewGuid().ToString();
            Row("CuttingProductTree", "CuttingPieces", piece, "ProductTree", tree2, "Carpan", 1.0, "Quantity", 2.0);
            Row("ProductTreeDetail", "ProductTree", tree2, "Product", b, "BaseUnitQuantity", 1.5, "Quantity", 1.5);
            Row("ProductTreeDetail", "ProductTree", tree2, "Product", b, "BaseUnitQuantity", 5.0, "Quantity", 5.0, "GCRecord", 1);
            Row("CuttingProduct", "CuttingModel", t.Model, "CuttingPackage", t.Package, "Product", c, "BaseUnitQuantity", 5.0, "Quantity", 5.0);
            Row("CuttingProduct", "CuttingModel", t.Model, "CuttingPieces", piece, "Product", f, "BaseUnitQuantity", 2.0, "Quantity", 2.0);
            Row("CuttingProduct", "CuttingModel", t.Model, "Product", t.S, "BaseUnitQuantity", 2.0, "Quantity", 2.0);
            Row("CuttingProduct", "CuttingModel", t.Model, "Product", s2, "BaseUnitQuantity", 1.0, "Quantity", 1.0);
            Row("CuttingProduct", "CuttingModel", t.Sub, "Product", e, "BaseUnitQuantity", 1.0, "Quantity", 1.0);
            var v1 = Row("Variant", "Default", 1);
            t.Variant2 = Row("Variant", "Default", 0);
            Row("CuttingProductVaryant", "CuttingModel", t.Model, "CuttingPackage", t.Package, "Variant", v1, "Product", d, "BaseUnitQuantity", 1.0, "Quantity", 1.0);
            Row("CuttingProductVaryant", "CuttingModel", t.Model, "CuttingPackage", t.Package, "Variant", t.Variant2, "Product", d, "BaseUnitQuantity", 4.0, "Quantity", 4.0);

            var op = Row("Operations", "Code", "OP1", "Name", "Dikim");
            var pr = Row("Process", "Code", "PR1", "Name", "Dikis", "Operations", op, "UserCount", 2);
            Row("CuttingPiecesProses", "CuttingModel", t.Model, "CuttingPackage", t.Package, "Process", pr, "AdamDakika", 30.0, "ProsesSuresi", 15.0);
            Row("CuttingPiecesProses", "CuttingModel", t.Model, "CuttingPieces", piece, "Process", pr, "AdamDakika", 10.0, "ProsesSuresi", 5.0);
            Row("CuttingPiecesProses", "CuttingModel", t.Model, "Process", pr, "AdamDakika", 8.0, "ProsesSuresi", 4.0);
            Row("CuttingPiecesProses", "CuttingModel", t.Model, "CuttingPackage", t.Package, "Process", pr, "AdamDakika", 1000.0, "ProsesSuresi", 1.0, "GCRecord", 1);
            Row("CuttingPiecesProses", "CuttingModel", t.Sub, "Process", pr, "AdamDakika", 6.0, "ProsesSuresi", 3.0);
            return t;
        }

        // With u the converted price of one base unit: model = 29.6u + 2 × Sub (1u + labour 3);
        // the Amount form adds M's own labour 24; the package is 45.6u.
        static double Model(double u) => 31.6 * u + 6;
        static double Amount(double u) => 31.6 * u + 6 + 24;
        static double Package(double u) => 45.6 * u;

        [Fact]
        public void BiddingCostsTakeTheNewestApprovedBidAtTheDayRate()
        {
            var t = Seed();
            Assert.Equal(Model(20), ProductTreeClass.GetCoastBiddingCuttingModulProductTree(t.Cs, t.Model, D1), 6);
            Assert.Equal(Amount(20), ProductTreeClass.GetCoastBiddingCuttingModulProductTreeAmount(t.Cs, t.Model, D1), 6);
            Assert.Equal(Package(20), ProductTreeClass.GetCoastBiddingCuttingCuttingPackageProductTree(t.Cs, t.Package, D1), 6);
            Assert.Equal(Model(17), ProductTreeClass.GetCoastBiddingDiscountCuttingModulProductTree(t.Cs, t.Model, D1), 6);
            Assert.Equal(Amount(17), ProductTreeClass.GetCoastBiddingDiscountCuttingModulProductTreeAmount(t.Cs, t.Model, D1), 6);
            Assert.Equal(Package(17), ProductTreeClass.GetCoastBiddingDiscountCuttingCuttingPackageProductTree(t.Cs, t.Package, D1), 6);
            // An explicit variant replaces the default one: D counts 4 × 2 instead of 1 × 2.
            Assert.Equal(Model(20) + 6 * 20, ProductTreeClass.GetCoastBiddingCuttingModulProductTree(t.Cs, t.Model, D1, t.Variant2), 6);
            // A variant row tied to no package counts once: A's 1 × 1.1 more.
            TestDb.Insert(t.Cs, "CuttingProductVaryant", "CuttingModel", t.Model, "Variant", t.Variant2, "Product", t.A, "BaseUnitQuantity", 1.0, "Quantity", 1.0);
            Assert.Equal(Model(20) + 7.1 * 20, ProductTreeClass.GetCoastBiddingCuttingModulProductTree(t.Cs, t.Model, D1, t.Variant2), 6);
            // A newer bid without customer whose line is stored without a discount: A (6.6 in the
            // package) is costed at its full 10 × 2 instead of 17.
            var bid = TestDb.Insert(t.Cs, "Bidding", "Date", D1.AddDays(-2), "BiddingStatus", 2, "BiddingType", 0);
            TestDb.Insert(t.Cs, "BiddingLine", "Bidding", bid, "Product", t.A, "Currency", t.Usd, "Quantity", 2.0, "BaseUnitQuantity", 1.0, "Price", 5.0);
            Assert.Equal(Package(17) + 6.6 * 3, ProductTreeClass.GetCoastBiddingDiscountCuttingCuttingPackageProductTree(t.Cs, t.Package, D1), 6);
        }

        [Fact]
        public void PurchaseCostsTakeTheLastInvoiceBeforeTheDay()
        {
            var t = Seed();
            Assert.Equal(Model(24), ProductTreeClass.GetCoastPurchaseCuttingModulProductTree(t.Cs, t.Model, D1), 6);
            Assert.Equal(Amount(24), ProductTreeClass.GetCoastPurchaseCuttingModulProductTreeAmount(t.Cs, t.Model, D1), 6);
            Assert.Equal(Package(24), ProductTreeClass.GetCoastPurchaseCuttingCuttingPackageProductTree(t.Cs, t.Package, D1), 6);
            Assert.Equal(Model(18), ProductTreeClass.GetCoastPurchaseDiscountCuttingModulProductTree(t.Cs, t.Model, D1), 6);
            Assert.Equal(Amount(18), ProductTreeClass.GetCoastPurchaseDiscountCuttingModulProductTreeAmount(t.Cs, t.Model, D1), 6);
            Assert.Equal(Package(18), ProductTreeClass.GetCoastPurchaseDiscountCuttingCuttingPackageProductTree(t.Cs, t.Package, D1), 6);
        }

        [Fact]
        public void AveragePriceCostsAverageTheYearBeforeTheDayAtLineRates()
        {
            var t = Seed();
            Assert.Equal(Model(48), ProductTreeClass.GetCoastAvgPriceCuttingModulProductTree(t.Cs, t.Model, D1), 6);
            Assert.Equal(Amount(48), ProductTreeClass.GetCoastAvgPriceCuttingModulProductTreeAmount(t.Cs, t.Model, D1), 6);
            Assert.Equal(Package(48), ProductTreeClass.GetCoastAvgPriceCuttingCuttingPackageProductTree(t.Cs, t.Package, D1), 6);
            Assert.Equal(Model(28.5), ProductTreeClass.GetCoastAvgPriceDiscountCuttingModulProductTree(t.Cs, t.Model, D1), 6);
            Assert.Equal(Amount(28.5), ProductTreeClass.GetCoastAvgPriceDiscountCuttingModulProductTreeAmount(t.Cs, t.Model, D1), 6);
            Assert.Equal(Package(28.5), ProductTreeClass.GetCoastAvgPriceDiscountCuttingCuttingPackageProductTree(t.Cs, t.Package, D1), 6);
        }

        [Fact]
        public void ProductPriceCostsTakeTheBuyPriceAtTheDayRate()
        {
            var t = Seed();
            Assert.Equal(Model(14), ProductTreeClass.GetCoastProductPriceCuttingModulProductTree(t.Cs, t.Model, D1), 6);
            Assert.Equal(Amount(14), ProductTreeClass.GetCoastProductPriceCuttingModulProductTreeAmount(t.Cs, t.Model, D1), 6);
            Assert.Equal(Package(14), ProductTreeClass.GetCoastProductPriceCuttingCuttingPackageProductTree(t.Cs, t.Package, D1), 6);
        }

        // The type-2 rule (S through Sub, S2 inactive adds nothing, F priced directly) is in every
        // model total above; labour and the day's rate are checked here.
        [Fact]
        public void LabourAndDayRateRules()
        {
            var t = Seed();
            // Labour: Σ AdamDakika of undeleted lines × the active budget's EmployeeMinTotal.
            Assert.Equal(24, ProductTreeClass.GetCoastAdamxCuttingModulProductTree(t.Cs, t.Model), 6);
            Assert.Equal(3, ProductTreeClass.GetCoastAdamxCuttingModulProductTree(t.Cs, t.Sub), 6);
            Assert.Equal(20, ProductTreeClass.GetCoastAdamxCuttingPackageProductTree(t.Cs, t.Package), 6);
            // A package line without a process still counts: (30 + 10 + 4) × 0.5.
            TestDb.Insert(t.Cs, "CuttingPiecesProses", "CuttingPackage", t.Package, "AdamDakika", 4.0, "ProsesSuresi", 2.0);
            Assert.Equal(22, ProductTreeClass.GetCoastAdamxCuttingPackageProductTree(t.Cs, t.Package), 6);
            // The rate is the status-0 line of the given day: the day before it is 7.
            Assert.Equal(Model(70), ProductTreeClass.GetCoastBiddingCuttingModulProductTree(t.Cs, t.Model, D1.AddDays(-1)), 6);
        }

        [Fact]
        public void PackageWithoutMaterialsCostsZero()
        {
            var t = Seed();
            var k = TestDb.Insert(t.Cs, "CuttingPackage");
            Assert.Equal(0, ProductTreeClass.GetCoastBiddingCuttingCuttingPackageProductTree(t.Cs, k, D1));
            Assert.Equal(0, ProductTreeClass.GetCoastBiddingDiscountCuttingCuttingPackageProductTree(t.Cs, k, D1));
            Assert.Equal(0, ProductTreeClass.GetCoastPurchaseCuttingCuttingPackageProductTree(t.Cs, k, D1));
            Assert.Equal(0, ProductTreeClass.GetCoastPurchaseDiscountCuttingCuttingPackageProductTree(t.Cs, k, D1));
            Assert.Equal(0, ProductTreeClass.GetCoastAvgPriceCuttingCuttingPackageProductTree(t.Cs, k, D1));
            Assert.Equal(0, ProductTreeClass.GetCoastAvgPriceDiscountCuttingCuttingPackageProductTree(t.Cs, k, D1));
            Assert.Equal(0, ProductTreeClass.GetCoastProductPriceCuttingCuttingPackageProductTree(t.Cs, k, D1));
        }

        [Fact]
        public void PriceLookupsAndDayCurrencyRate()
        {
            var t = Seed();
            Assert.Equal(36, ProductTreeClass.GetProductPurchasePrice(t.Cs, t.A, D1), 6);
            Assert.Equal(27, ProductTreeClass.GetProductPurchasePriceDiscount(t.Cs, t.A, D1), 6);
            // Every purchase line before the day, the one older than a year too: (36 + 60 + 300) / 3.
            Assert.Equal(132, ProductTreeClass.GetProductPurchaseAveragePrice(t.Cs, t.A, D1), 6);
            Assert.Equal(119, ProductTreeClass.GetProductPurchaseAveragePriceDiscount(t.Cs, t.A, D1), 6);
            // Bid 10 (8.5 discounted) × the bidding's rate 1.5 × the day rate 2.
            Assert.Equal(30, ProductTreeClass.GetProductBiddingPrice(t.Cs, t.A, D1), 6);
            Assert.Equal(25.5, ProductTreeClass.GetProductBiddingPriceDiscount(t.Cs, t.A, D1), 6);
            Assert.Equal(14, ProductTreeClass.GetProductPrice(t.Cs, t.A, D1), 6);
            Assert.Equal(0, ProductTreeClass.GetProductBiddingPrice(t.Cs, t.S, D1), 6);

            Assert.Equal(2, ProductTreeClass.GetDayCurrencyRate(t.Cs, t.Usd, 0, D1), 6);
            Assert.Equal(9, ProductTreeClass.GetDayCurrencyRate(t.Cs, t.Usd, 1, D1), 6);
            Assert.Equal(7, ProductTreeClass.GetDayCurrencyRate(t.Cs, t.Usd, 0, D1.AddDays(-1)), 6);
            Assert.Equal(3, ProductTreeClass.GetDayCurrencyRate(t.Cs, t.Eur, 0, D1), 6);
            Assert.Equal(0, ProductTreeClass.GetDayCurrencyRate(t.Cs, t.Eur, 1, D1), 6);
            Assert.Equal(0, ProductTreeClass.GetDayCurrencyRate(t.Cs, t.Usd, 0, D1.AddDays(1)), 6);
        }
    }
}
