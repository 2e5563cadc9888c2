/*
 * Reads and writes stock and production records in a Firebird database whose connection string
 * each caller passes in. The number and barcode methods all raise a per-prefix, per-type counter
 * row through NextCounter and format the result. When no counter row exists, they write one
 * starting at 1. ProductDocumentAdd writes a header and then each line through ProductLineAdd.
 * ProductLineAdd may pick a consumption store and may then recompute an order line's status. Each
 * insert built here opens its own connection, so a header, its lines and the counters they draw
 * are not bound into one transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using FirebirdSql.Data.FirebirdClient;
using System.Text.Json;


namespace Mobile_Socket.UretimGiris
{
    /// <summary>
    /// Its only field is fb. The connection string comes in on every call, so one instance can be
    /// used against any number of databases.
    /// </summary>
    public class ErpTool
    {
        /// <summary>
        /// Doubles each single quote so the value stays inside one SQL string literal: a'b becomes
        /// a''b. Null comes back as null, and concatenating null into the query adds nothing.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// Looks up one work order by its Oid and maps only Barcode, Code and CreateDate. Returns
        /// null when fb.Satir gives no row.
        /// </summary>
        public WorkOrder GetWorkOrder(string Oid,string GelenConnectionString)
        {

            // Rows whose GCRecord is set are not matched, so a work order that has one set reads
            // as missing.
            string vStrSQL = "select * from \"WorkOrder\" where \"Oid\"='" + EscapeSql(Oid) + "' and \"GCRecord\" is null";
            DataRow workOrderRow = fb.Satir(vStrSQL, GelenConnectionString);
            if (workOrderRow != null)
            {
                // Database nulls become null strings. A null CreateDate becomes the current time
                // rather than DateTime.MinValue, so callers cannot tell a stored date from a
                // filled-in one.
                return new WorkOrder()
                {
                    Barcode = workOrderRow["Barcode"] == DBNull.Value ? null : workOrderRow["Barcode"].ToString(),
                    Code = workOrderRow["Code"] == DBNull.Value ? null : workOrderRow["Code"].ToString(),
                    CreateDate = workOrderRow["CreateDate"] == DBNull.Value ? DateTime.Now : Convert.ToDateTime(workOrderRow["CreateDate"])
                };
            }
            else
            {
                // No matching live row.
                return null;
            }
        }

        /// <summary>
        /// Returns true once the command has run and false if anything on the way throws.
        /// </summary>
        public bool SetWorkOrder(string GelenConnectionString)
        {
            try
            {
                string sql = "insert into WorkOrder (Oid, CreateDate, CreateUser, PlaningForm, PlaningFormProduct, Date, Number, Code, IsActive, Product, Variant, ProductTree, WorkQuantity, WorkOderStatu, Store, Currency, CurrencyStatu, Rate, StartDateTime, FinishDateTime, GetOrderLine, Description, ProductDocumentValue, QuantityProduced, WorkOrderWokType, Barcode, CuttingModel, CuttingPackage, CuttingPieces, UstLot, PrintStatus) values (@Oid, @CreateDate, @CreateUser, @PlaningForm, @PlaningFormProduct, @Date, @Number, @Code, @IsActive, @Product, @Variant, @ProductTree, @WorkQuantity, @WorkOderStatu, @Store, @Currency, @CurrencyStatu, @Rate, @StartDateTime, @FinishDateTime, @GetOrderLine, @Description, @ProductDocumentValue, @QuantityProduced, @WorkOrderWokType, @Barcode, @CuttingModel, @CuttingPackage, @CuttingPieces, @UstLot, @PrintStatus);";

                FbCommand sqlcom = new FbCommand(sql);
                sqlcom.CommandType = CommandType.Text;

                sqlcom.Parameters.Add("@id", 123);
                sqlcom.Parameters.Add("@text", "my string");

                // The using block disposes the connection whether ExecuteNonQuery succeeds or
                // throws, so the Close inside only runs on the success path.
                using (sqlcom.Connection = new FbConnection(GelenConnectionString))
                {
                    sqlcom.Connection.Open();
                    sqlcom.ExecuteNonQuery();
                    sqlcom.Connection.Close();
                }
                return true;

            }
            catch (Exception)
            {

                // Every exception is folded into false, so callers get no reason for the failure.
                return false;
            }


        }


        /// <summary>
        /// Reads the counter of this prefix and type and stores it raised by one, in one transaction
        /// that locks the counter row and waits while another caller holds it, so callers at the
        /// same time each get their own number. Returns the raised value, or null when the prefix
        /// has no counter row yet.
        /// </summary>
        private int? NextCounter(string Prf, string Type, string GelenConnectionString)
        {
            using (FbConnection connection = new FbConnection(GelenConnectionString))
            {
                connection.Open();
                // ReadCommitted with RecVersion reads the latest committed counter value. Wait
                // makes a second caller block on the locked row until the first commits, instead
                // of failing at once.
                using (FbTransaction transaction = connection.BeginTransaction(new FbTransactionOptions() { TransactionBehavior = FbTransactionBehavior.ReadCommitted | FbTransactionBehavior.RecVersion | FbTransactionBehavior.Wait }))
                {
                    // "with lock" locks the row as it is read, so no other caller can read and
                    // raise the same value between this read and the update below.
                    FbCommand sqlcom = new FbCommand("select first 1 \"Oid\" from \"IDGeneratorTable\" where \"Prefix\"=@Prefix and \"Type\"=@Type with lock", connection, transaction);
                    // A null prefix or type is searched as an empty value. That matches what the
                    // seeding inserts write for a null prefix, since concatenating null there also
                    // leaves the value empty.
                    sqlcom.Parameters.Add("@Prefix", Prf ?? "");
                    sqlcom.Parameters.Add("@Type", Type ?? "");
                    object counter = sqlcom.ExecuteScalar();
                    if (counter == null)
                    {
                        // No counter row for this prefix and type: nothing was changed, so the
                        // transaction is left without a commit and the caller seeds a new row.
                        return null;
                    }
                    // The stored value is raised before it is written back: stored 41 gives 42,
                    // which is both saved and returned. Convert.ToInt32 throws when the stored
                    // value does not fit in an int.
                    int BarkodOid = Convert.ToInt32(counter) + 1;
                    // The same command is reused, so @Prefix and @Type stay attached and the
                    // update targets the row that was just locked. Only @Oid is new.
                    sqlcom.CommandText = "update \"IDGeneratorTable\" set \"Oid\"=@Oid where \"Prefix\"=@Prefix and \"Type\"=@Type";
                    sqlcom.Parameters.Add("@Oid", BarkodOid);
                    sqlcom.ExecuteNonQuery();
                    // Commit writes the raised value and releases the row lock, letting a waiting
                    // caller read 42 and hand out 43.
                    transaction.Commit();
                    return BarkodOid;
                }
            }
        }

        /// <summary>
        /// Raises the counter for this prefix under the WorkOrder type and returns Start followed
        /// by it padded to nine digits. Example: Start "W", stored 41, gives "W000000042" and
        /// stores 42.
        /// </summary>
        public string WorkGenerateBarkod(string Start, string Prf, string GelenConnectionString)
        {

            // WorkGenerateBarkodNoStart uses the same type string, so for the same prefix both
            // methods draw from one sequence.
            string Type = "IxvoLia.Module.BusinessObjects.WorkOrder";
            int? counter = NextCounter(Prf, Type, GelenConnectionString);
            if (counter != null)
            {
                int BarkodOid = counter.Value;
                // Stored 7 with Start "W" gives "W000000007". D9 only sets a minimum width, so a
                // ten-digit counter prints in full.
                return Start + string.Format("{0:D9}", BarkodOid);
            }
            else
            {
                // First use of this prefix and type: a counter row holding 1 is written and 1 is
                // returned, so the next call reads 1 and hands out 2.
                int BarkodOidA = 1;
                // The new row gets a fresh GUID as its ID and 0 as OptimisticLockField. The type
                // is written exactly as the constant above, which NextCounter looks up later.
                fb.Satir("insert into \"IDGeneratorTable\" (\"ID\",\"Type\",\"Prefix\",\"Oid\",\"OptimisticLockField\") values ('" + System.Guid.NewGuid().ToString() + "', '" + Type + "','" + EscapeSql(Prf) + "'," + BarkodOidA.ToString() + ",0) ", GelenConnectionString);
                return Start + string.Format("{0:D9}", BarkodOidA);
            }



        }


        /// <summary>
        /// Same flow as WorkGenerateBarkod, but it is keyed by its own type string. Its numbers
        /// therefore run independently of work order numbers even under the same prefix.
        /// </summary>
        public string WorkPackageBarcodeSerail(string Start, string Prf, string GelenConnectionString)
        {

            string Type = "IxvoLia.Module.CuttingObjects.WorkPackage";
            int? counter = NextCounter(Prf, Type, GelenConnectionString);
            if (counter != null)
            {
                int BarkodOid = counter.Value;
                // Start "P" and counter 12 give "P000000012".
                return Start + string.Format("{0:D9}", BarkodOid);
            }
            else
            {
                // First use seeds the counter at 1 and returns Start followed by "000000001".
                int BarkodOidA = 1;
                fb.Satir("insert into \"IDGeneratorTable\" (\"ID\",\"Type\",\"Prefix\",\"Oid\",\"OptimisticLockField\") values ('" + System.Guid.NewGuid().ToString() + "', '" + Type + "','" + EscapeSql(Prf) + "'," + BarkodOidA.ToString() + ",0) ", GelenConnectionString);
                return Start + string.Format("{0:D9}", BarkodOidA);
            }



        }

        /// <summary>
        /// Shares the work order counter with WorkGenerateBarkod. The result is "I" and the raw
        /// number with no padding.
        /// </summary>
        public string WorkGenerateBarkodNoStart(string Start, string Prf, string GelenConnectionString)
        {

            string Type = "IxvoLia.Module.BusinessObjects.WorkOrder";
            int? counter = NextCounter(Prf, Type, GelenConnectionString);
            if (counter != null)
            {
                int BarkodOid = counter.Value;
                // Counter 42 gives "I42". There is no fixed width, so numbers of different lengths
                // sort as text differently from their numeric order.
                return "I" + BarkodOid.ToString();
            }
            else
            {
                int BarkodOidA = 1;
                fb.Satir("insert into \"IDGeneratorTable\" (\"ID\",\"Type\",\"Prefix\",\"Oid\",\"OptimisticLockField\") values ('" + System.Guid.NewGuid().ToString() + "', '" + Type + "','" + EscapeSql(Prf) + "'," + BarkodOidA.ToString() + ",0) ", GelenConnectionString);
                // First use of the prefix gives "I1".
                return  "I"+BarkodOidA.ToString();
            }



        }


        /// <summary>
        /// Builds the next number for the first active, live series whose CompanyEinvoiceType is 3.
        /// It reads TheNumber and returns it plus one; this method stores nothing back.
        /// </summary>
        public string GetEWaybillNumber(string GelenConnectionString)
        {


            string vStrSQL = "select first 1  \"InvoiceSeri\", \"TheNumber\", \"Year\" from \"CompanyEinvoiceSeri\" where \"CompanyEinvoiceType\"=3 and \"GCRecord\" is null and \"Active\"=1  ";
            DataRow seriesRow = fb.Satir(vStrSQL, GelenConnectionString);
            if (seriesRow != null)
            {
                // TheNumber 41 becomes 42.
                int TheNumber = Convert.ToInt32(seriesRow["TheNumber"]) + 1;

                // Series text, then the Year column as text, then the raised number padded to nine
                // digits: 42 gives the series, the year and "000000042".
                return seriesRow["InvoiceSeri"].ToString() + seriesRow["Year"].ToString() + string.Format("{0:D9}", TheNumber);
            }
            else
            {
                // No active series of that type.
                return null;
            }


        }



        /// <summary>
        /// Returns only the counter padded to two digits; Start does not appear in the result.
        /// </summary>
        public string GetIDGeneratorTableCostTable(string Start, string Prf, string GelenConnectionString)
        {

            string Type = "IxvoLia.Module.BusinessObjects.ProductCostTable";
            int? counter = NextCounter(Prf, Type, GelenConnectionString);
            if (counter != null)
            {
                int BarkodOid = counter.Value;
                // D2 is a minimum width: 7 gives "07" and 123 gives "123".
                return string.Format("{0:D2}", BarkodOid);
            }
            else
            {
                int BarkodOidA = 1;
                fb.Satir("insert into \"IDGeneratorTable\" (\"ID\",\"Type\",\"Prefix\",\"Oid\",\"OptimisticLockField\") values ('" + System.Guid.NewGuid().ToString() + "', '" + Type + "','" + EscapeSql(Prf) + "'," + BarkodOidA.ToString() + ",0) ", GelenConnectionString);
                // First use of the prefix gives "01".
                return string.Format("{0:D2}", BarkodOidA);
            }



        }

        /// <summary>
        /// Returns the raised counter as a plain int, with no text around it.
        /// </summary>
        public int GetIdNumberWorkPackStoreAdd(string Prf, string GelenConnectionString)
        {

            string Type = "IxvoLia.Module.BusinessObjects.WorkProductStoreAdd";
            int? counter = NextCounter(Prf, Type, GelenConnectionString);
            if (counter != null)
            {
                int BarkodOid = counter.Value;
                return  BarkodOid;
            }
            else
            {
                // First use of the prefix seeds the row and returns 1.
                int BarkodOidA = 1;
                fb.Satir("insert into \"IDGeneratorTable\" (\"ID\",\"Type\",\"Prefix\",\"Oid\",\"OptimisticLockField\") values ('" + System.Guid.NewGuid().ToString() + "', '" + Type + "','" + EscapeSql(Prf) + "'," + BarkodOidA.ToString() + ",0) ", GelenConnectionString);
                return  BarkodOidA;
            }



        }



        /// <summary>
        /// Inserts one WorkProductStoreAdd row with a new GUID as Oid and a Number drawn from the
        /// WPSD counter. Returns true on success and false on any exception.
        /// </summary>
        public bool SetWorkProductAdd(string barcode, string pkBarcode, string productId, string variantId, string orderlineId, int type, string workPack, string serialBarcode, string partiNo, DateTime date, DateTime update, int status,int WorkType, string GelenConnectionString)
        {
            try
            {
                string sql = "INSERT INTO WorkProductStoreAdd (\"Barcode\", \"PkBarcode\", \"Product\",\"Variant\", \"Getorderline\", \"Type\", \"WorkPack\", \"SerialBarcode\", \"Partino\", \"Date\", \"Update\", \"Status\", \"Number\", \"Oid\", \"WorkType\") VALUES (@Barcode, @PkBarcode, @Product, @Variant, @Getorderline, @Type, @WorkPack, @SerialBarcode, @Partino, @Date, @Update, @Status, @Number, @Oid, @WorkType)";

                FbCommand sqlcom = new FbCommand(sql);
                sqlcom.CommandType = CommandType.Text;                
                // Each call gets a fresh GUID string as the row key.
                sqlcom.Parameters.AddWithValue("@Oid", System.Guid.NewGuid().ToString());
                sqlcom.Parameters.AddWithValue("@Barcode", barcode);
                sqlcom.Parameters.AddWithValue("@PkBarcode", pkBarcode);
                sqlcom.Parameters.AddWithValue("@Product", productId);
                sqlcom.Parameters.AddWithValue("@Variant", variantId);
                sqlcom.Parameters.AddWithValue("@Getorderline", orderlineId);
                sqlcom.Parameters.AddWithValue("@Type", type);
                sqlcom.Parameters.AddWithValue("@WorkPack", workPack);
                sqlcom.Parameters.AddWithValue("@SerialBarcode", serialBarcode);
                sqlcom.Parameters.AddWithValue("@Partino", partiNo);
                sqlcom.Parameters.AddWithValue("@Date", date);
                sqlcom.Parameters.AddWithValue("@Update", update);
                sqlcom.Parameters.AddWithValue("@Status", status);
                sqlcom.Parameters.AddWithValue("@WorkType", WorkType);
                // The counter is raised and committed in its own transaction before the insert
                // runs, so a failed insert still uses up that number. A counter failure here lands
                // in the catch below and gives false.
                sqlcom.Parameters.AddWithValue("@Number", GetIdNumberWorkPackStoreAdd("WPSD",GelenConnectionString));
                // The insert runs on a new connection, separate from the one NextCounter used.
                using (sqlcom.Connection = new FbConnection(GelenConnectionString))
                {
                    sqlcom.Connection.Open();
                    sqlcom.ExecuteNonQuery();
                    sqlcom.Connection.Close();
                }


                return true;

            }
            catch (Exception)
            {

                // Any failure, including one in the number lookup, comes back as false.
                return false;
            }


        }



        /// <summary>
        /// Draws from the counter under a fixed type and pads it to a width chosen by x. x of 5
        /// gives four digits, x of 6 gives three, and any other value, including the default 4,
        /// gives five.
        /// </summary>
        public string GetUniversalBarcode(string Prf, string GelenConnectionString,int x=4)
        {

            string Type = "IxvoLia.Module.BusinessObjects.CompanyInformation";
            int? counter = NextCounter(Prf, Type, GelenConnectionString);
            if (counter != null)
            {
                int BarkodOid = counter.Value;
                // Counter 7 gives "0007" for x 5, "007" for x 6 and "00007" otherwise. Larger
                // numbers are never cut: 123456 stays "123456".
                if (x == 5)
                {
                    return string.Format("{0:D4}", BarkodOid);
                }
                else if (x == 6)
                {
                    return string.Format("{0:D3}", BarkodOid);
                }
                else
                {
                    return string.Format("{0:D5}", BarkodOid);
                }
                
            }
            else
            {
                // First use of the prefix seeds the row at 1 and applies the same width rule to
                // it.
                int BarkodOidA = 1;
                fb.Satir("insert into \"IDGeneratorTable\" (\"ID\",\"Type\",\"Prefix\",\"Oid\",\"OptimisticLockField\") values ('" + System.Guid.NewGuid().ToString() + "', '" + Type + "','" + EscapeSql(Prf) + "'," + BarkodOidA.ToString() + ",0) ", GelenConnectionString);
                if (x == 5)
                {
                    return string.Format("{0:D4}", BarkodOidA);
                }
                else if (x == 6)
                {
                    return string.Format("{0:D3}", BarkodOidA);
                }
                else
                {
                    return string.Format("{0:D5}", BarkodOidA);
                }



                
            }



        }

        /// <summary>
        /// The ProductDocument type counter is shared with ProductGenerateBarkod2 and with the
        /// fiche numbers ProductDocumentAdd draws, so for the same prefix all three consume one
        /// sequence.
        /// </summary>
        public string ProductGenerateBarkod(string Start, string Prf, string GelenConnectionString)
        {

            string Type = "IxvoLia.Module.BusinessObjects.ProductDocument";
            int? counter = NextCounter(Prf, Type, GelenConnectionString);
            if (counter != null)
            {
                int BarkodOid = counter.Value;
                // Start "D" and counter 5 give "D000000005".
                return Start + string.Format("{0:D9}", BarkodOid);
            }
            else
            {
                int BarkodOidA = 1;
                fb.Satir("insert into \"IDGeneratorTable\" (\"ID\",\"Type\",\"Prefix\",\"Oid\",\"OptimisticLockField\") values ('" + System.Guid.NewGuid().ToString() + "', '" + Type + "','" + EscapeSql(Prf) + "'," + BarkodOidA.ToString() + ",0) ", GelenConnectionString);
                return Start + string.Format("{0:D9}", BarkodOidA);
            }



        }

        /// <summary>
        /// Same counter as ProductGenerateBarkod, formatted to six digits instead of nine.
        /// </summary>
        public string ProductGenerateBarkod2(string Start, string Prf, string GelenConnectionString)
        {

            string Type = "IxvoLia.Module.BusinessObjects.ProductDocument";
            int? counter = NextCounter(Prf, Type, GelenConnectionString);
            if (counter != null)
            {
                int BarkodOid = counter.Value;
                // Start "D" and counter 5 give "D000005". Past 999999 the number simply grows
                // longer.
                return Start + string.Format("{0:D6}", BarkodOid);
            }
            else
            {
                int BarkodOidA = 1;
                fb.Satir("insert into \"IDGeneratorTable\" (\"ID\",\"Type\",\"Prefix\",\"Oid\",\"OptimisticLockField\") values ('" + System.Guid.NewGuid().ToString() + "', '" + Type + "','" + EscapeSql(Prf) + "'," + BarkodOidA.ToString() + ",0) ", GelenConnectionString);
                return Start + string.Format("{0:D6}", BarkodOidA);
            }



        }

        /// <summary>
        /// The caller picks the counter type and the width. The prefix is both the counter key and
        /// the leading text of the result.
        /// </summary>
        public string GenerateBarkodOptions(string Prf, int Lenght, string Type, string GelenConnectionString)
        {

           
            int? counter = NextCounter(Prf, Type, GelenConnectionString);
            if (counter != null)
            {
                int BarkodOid = counter.Value;
                // The width is put into the format at run time. Prf "PK", Lenght 4 and counter 12
                // give "{0:D4}" and "PK0012".
                return Prf + string.Format("{0:D" + Lenght.ToString() + "}", BarkodOid);
            }
            else
            {
                int BarkodOidA = 1;
                // Here the caller's type passes through EscapeSql as well as the prefix.
                fb.Satir("insert into \"IDGeneratorTable\" (\"ID\",\"Type\",\"Prefix\",\"Oid\",\"OptimisticLockField\") values ('" + System.Guid.NewGuid().ToString() + "', '" + EscapeSql(Type) + "','" + EscapeSql(Prf) + "'," + BarkodOidA.ToString() + ",0) ", GelenConnectionString);
                return Prf + string.Format("{0:D" + Lenght.ToString() + "}", BarkodOidA);
            }



        }

        /// <summary>
        /// Reads one product by Oid with a fixed column list. There is no GCRecord condition, so
        /// rows that have one set are matched too.
        /// </summary>
        public DataRow GetProduct(string Oid, string GelenConnectionString)
        {


            string vStrSQL = "SELECT  \"Oid\" ,\"CreateDate\" ,\"CreateUser\" ,\"PrdoductType\" ,\"Barcode\" ,\"Code\" ,\"Name\" ,\"Name2\" ,\"OtherName\" ,\"UnitSet\" ,\"UnitSet2\" ,\"NumberOfFloors\" ,\"IsActive\" ,\"ProductGroup\" ,\"ProductSubGroup\" ,\"ProductSpecialCode\" ,\"Description\" ,\"InputQuantity\" ,\"OutputQuantity\" ,\"Balance\" ,\"PurchaseAccountingCode\" ,\"PurchaseReturnAccountingCode\" ,\"SalesAccountingCode\" ,\"SalesReturnAccountingCode\" ,\"ProductionAccountingCode\" ,\"ConsumableAccountingCode\" ,\"FireAccountingCode\" ,\"WithholdingSaleAccountingCode\" ,\"WithholdingSaleCAccountingCode\" ,\"WithholdingBuyAccountingCode\" ,\"CostMethod\" ,\"MinimumLevel\" ,\"MaximumLevel\" ,\"ProductLevelActive\" ,\"Length\" ,\"Size\" ,\"Thick\" ,\"CompanyBranch\" ,\"ProcessAreaM2Constant\" ,\"ProcessAreaM2\" ,\"ProcessVolumeM3Constant\" ,\"ProcessVolumeM3\" ,\"GrossWeight\" ,\"NetWeight\" ,\"Withhold\" ,\"Withholding\" ,\"ValueTax\" ,\"OnlineOrderActive\" ,\"BuyPrice\" ,\"BuyPriceCurrency\" ,\"SalePrice\" ,\"SalePriceCurrency\" ,\"TwoBuyPrice\" ,\"TwoBuyPriceCurrency\" ,\"TwoSalePrice\" ,\"TwoSalePriceCurrency\" ,\"ExpenseCenter\" ,\"ProductPartsBool\" ,\"ProductPuan\" ,\"SarfOrani\" ,\"SatinalmaIskontoOrani\" ,\"CardId\" ,\"OcId\" ,\"ProductSacsan\" ,\"CuttingModel\" ,\"CuttingPieces\" ,\"CuttingPackage\" ,\"GtipCode\" ,\"Customer\" ,\"DuDay\" ,\"CuttingSeri\" ,\"NewPurchaseReceipt\" ,\"Amortizationtype\" ,\"AmortizationRate\" ,\"ProductBarcodeType\" ,\"MinSetOrderQuantity\" ,\"SetOrderFoldQuantity\" ,\"MinGetOrderQuantity\" ,\"GetOrderFoldQuantity\" ,\"RackNumber\" ,\"Denier\" ,\"RawWidth\" ,\"DewTop\" ,\"Total\" ,\"OfficialName\" ,\"OldCode\" ,\"ProductColor\" ,\"ProductModel\" ,\"Store\" ,\"OptimisticLockField\" ,\"GCRecord\" ,\"OperationTypes\" ,\"TransactionMethod\" ,\"RefCode\" ,\"File1\" ,\"AmortizationDate\" ,\"ContractService\" ,\"UPC\" ,\"EAN\" ,\"MPN\" ,\"Stoppage\" ,\"PrivateContactTax\" ,\"InternationalSalesAccounting\" ,\"ExportSalesAccounting\" ,\"AccountingCodewithWithholding\" ,\"PrivateContactAccountingCode\" ,\"Scope1\" ,\"Scope2\" ,\"Scope3\" ,\"Scope4\" ,\"Scope5\" ,\"Scope6\" ,\"ProductAccountancyGroup\" ,\"ProductSpecialCodeTwo\" ,\"ProductSpecialCodeTree\" ,\"ProductSpecialCodeFor\" ,\"ProductSpecialCodeFive\" ,\"ExceptionalCode\" ,\"CombineDescription\" ,\"ConsumptionWarehouse\" FROM \"Product\" where \"Oid\"='" + EscapeSql(Oid) + "'";
            return  fb.Satir(vStrSQL, GelenConnectionString);
        }

        /// <summary>
        /// Reads every column of one product subgroup by Oid, again without a GCRecord condition.
        /// </summary>
        public DataRow GetProductSubGroup(string Oid, string GelenConnectionString)
        {


            string vStrSQL = "select * from \"ProductSubGroup\" where \"Oid\"='" + EscapeSql(Oid) + "' ";
            return fb.Satir(vStrSQL, GelenConnectionString);
        }
        /// <summary>
        /// Returns the Oid of the live currency with this code, or null when there is none.
        /// </summary>
        private string GetCurrencyOid(string Code, string GelenConnectionString)
        {


            string vStrSQL = "select \"Oid\",\"Code\",\"Description\" from \"Currency\" where \"GCRecord\" is null and \"Code\"='" + EscapeSql(Code) + "'";
            DataRow currencyRow = fb.Satir(vStrSQL, GelenConnectionString);
            if (currencyRow != null)
            {


                return currencyRow["Oid"].ToString();
            }
            else
            {
                return null;
            }

        }


        /// <summary>
        /// Returns the Oid of the live currency flagged Default = 1, or null when none is flagged.
        /// </summary>
        private string GetDefaultCurrencyOid(string GelenConnectionString)
        {


            string vStrSQL = "select \"Oid\",\"Code\",\"Description\" from \"Currency\" where \"GCRecord\" is null and \"Default\"=1";
            DataRow currencyRow = fb.Satir(vStrSQL, GelenConnectionString);
            if (currencyRow != null)
            {


                return currencyRow["Oid"].ToString();
            }
            else
            {
                return null;
            }

        }


        /// <summary>
        /// Writes a stock document and then each of its lines. The passed object is changed in
        /// place and returned: a new Oid, CreateDate and Date set to now, Rate forced to 1 and
        /// CurrencyStatu to 0. The default currency is used when Currency is null, and a fiche
        /// number is drawn when FicheNo is null. When the header insert fails, null is returned.
        /// </summary>
        public clsProductDocument ProductDocumentAdd(clsProductDocument row, string GelenConnectionString)
        {
            Guid rowguid = System.Guid.NewGuid();

            // newRow and row are the same object, so every change below is visible to the caller
            // even when null is returned.
            var newRow = row;

            newRow.Oid = rowguid.ToString();
            newRow.CreateDate = DateTime.Now;
            newRow.Date = DateTime.Now;

            if(newRow.Currency == null)
            {
                // If no default currency exists, Currency stays null and the header and every line
                // are written with that.
                newRow.Currency = GetDefaultCurrencyOid(GelenConnectionString);

            }
            newRow.Rate = 1;
            newRow.CurrencyStatu = 0;
            // A FicheNo supplied by the caller is kept; only null triggers a new one.
            if (newRow.FicheNo == null) {

                // The fiche number is the nine-digit ProductDocument counter with no leading text.
                // The currency lookup and this counter run before the try, so their exceptions
                // reach the caller instead of giving null.
                newRow.FicheNo = ProductGenerateBarkod("", "MyServerPrefix", GelenConnectionString);
                }
            string sql = "insert into \"ProductDocument\" (" +
                     "     \"Oid\"" +
                     "     ,\"CreateDate\" " +
                     "	,\"CreateUser\" " +
                     "	,\"ProductDocumentFicheType\" " +
                     "	,\"FicheNo\" " +
                     "	,\"FicheType\" " +
                     "	,\"Statu\" " +
                     "	,\"Date\" " +
                     "	 " +
                     "	,\"Customer\" " +
                     "	,\"Doc\" " +
                     "	,\"DocNo\" " +
                     "	,\"ProductionOrder\" " +
                     "	,\"WorkOrder\" " +
                     "	,\"WorkOrderDetail\" " +
                     "	,\"Description\" " +
                     "	,\"Store\" " +
                     "	,\"DoStore\" " +
                     "	,\"Currency\" " +
                     "	,\"CurrencyStatu\" " +
                     "	,\"Rate\" " +
                     "	,\"Total\" " +
                     "	,\"TaxTotal\" " +
                     "	,\"NetTotal\" " +
                     "	,\"TRTotal\" " +
                     "	,\"TRTaxTotal\" " +
                     "	,\"TRNetTotal\") values (" +
                     "@Oid" +
                     "     , @CreateDate" +
                     "     , @CreateUser" +
                     "     , @ProductDocumentFicheType" +
                     "     , @FicheNo" +
                     "     , @FicheType" +
                     "     , @Statu" +
                     "     , @Date" +
                     "      " +
                     "     , @Customer" +
                     "     , @Doc" +
                     "     , @DocNo" +
                     "     , @ProductionOrder" +
                     "     , @WorkOrder" +
                     "     , @WorkOrderDetail" +
                     "     , @Description" +
                     "     , @Store" +
                     "     , @DoStore" +
                     "     , @Currency" +
                     "     , @CurrencyStatu" +
                     "     , @Rate" +
                     "     , @Total" +
                     "     , @TaxTotal" +
                     "     , @NetTotal" +
                     "     , @TRTotal" +
                     "     , @TRTaxTotal" +
                     "     , @TRNetTotal)";




            // The try covers the header insert and every line.
            try
            {




                FbCommand sqlcom = new FbCommand(sql);
                sqlcom.CommandType = CommandType.Text;
                sqlcom.Parameters.Add("@Oid", newRow.Oid);
                sqlcom.Parameters.Add("@CreateDate", newRow.CreateDate);
                sqlcom.Parameters.Add("@CreateUser", newRow.CreateUser);
                sqlcom.Parameters.Add("@ProductDocumentFicheType", newRow.ProductDocumentFicheType);
                sqlcom.Parameters.Add("@FicheNo", newRow.FicheNo);
                sqlcom.Parameters.Add("@FicheType", newRow.FicheType);
                sqlcom.Parameters.Add("@Statu", newRow.Statu);
                sqlcom.Parameters.Add("@Date", newRow.Date);
                sqlcom.Parameters.Add("@Customer", newRow.Customer);
                sqlcom.Parameters.Add("@Doc", newRow.Doc);
                sqlcom.Parameters.Add("@DocNo", newRow.DocNo);
                sqlcom.Parameters.Add("@ProductionOrder", newRow.ProductionOrder);
                sqlcom.Parameters.Add("@WorkOrder", newRow.WorkOrder);
                sqlcom.Parameters.Add("@WorkOrderDetail", newRow.WorkOrderDetail);
                sqlcom.Parameters.Add("@Description", newRow.Description);
                sqlcom.Parameters.Add("@Store", newRow.Store);
                sqlcom.Parameters.Add("@DoStore", newRow.DoStore);
                sqlcom.Parameters.Add("@Currency", newRow.Currency);
                sqlcom.Parameters.Add("@CurrencyStatu", newRow.CurrencyStatu);
                sqlcom.Parameters.Add("@Rate", newRow.Rate);
                sqlcom.Parameters.Add("@Total", newRow.Total);
                sqlcom.Parameters.Add("@TaxTotal", newRow.TaxTotal);
                sqlcom.Parameters.Add("@NetTotal", newRow.NetTotal);
                sqlcom.Parameters.Add("@TRTotal", newRow.TRTotal);
                sqlcom.Parameters.Add("@TRTaxTotal", newRow.TRTaxTotal);
                sqlcom.Parameters.Add("@TRNetTotal", newRow.TRNetTotal);

                // The header is committed on its own connection before any line is written, so a
                // later failure does not remove it.
                using (sqlcom.Connection = new FbConnection(GelenConnectionString))
                {
                    sqlcom.Connection.Open();
                    sqlcom.ExecuteNonQuery();
                    sqlcom.Connection.Close();
                }

                // A null line list writes the header alone.
                if (row.ProductLine != null)
                {
                    foreach (var r in row.ProductLine)
                    {
                        // The incoming line itself is the one being changed and written.
                        var newProductLineRow = r;
                        // Each line takes the header's currency, so a currency set on a line is
                        // replaced. CurrencyStatu is forced to 0 to match the header.
                        newProductLineRow.Currency = newRow.Currency;
                        newProductLineRow.CurrencyStatu = 0;
                        //Fiche numarasını üstten almasını istiyelim
                        newProductLineRow.FicheNo = newRow.FicheNo;
                        // Links the line to the header through the Oid generated above.
                        newProductLineRow.ProductDocument = newRow.Oid;
                        // The line date matches the header date set above.
                        newProductLineRow.Date = newRow.Date;
                        // The result is ignored. A line whose insert fails returns null, the loop
                        // moves on, and the document is still returned as written.
                        ProductLineAdd(newProductLineRow, GelenConnectionString);

                    }
                }



                // Returns the same object the caller passed, now carrying the new Oid, dates and
                // fiche number.
                return newRow;



            }
            catch (Exception e)
            {


                string hata = e.ToString();

                // Any exception gives null, even when the header or some lines were already
                // written before it was thrown.
                return null;

            }



        }


        /// <summary>
        /// Gives the row a new Oid and sets its date to now, then inserts it. Returns null when the
        /// insert fails.
        /// </summary>
        public clsPlanFormProductDetail PlanFormProductDetailAdd(clsPlanFormProductDetail row, string GelenConnectionString)
        {
            Guid rowguid = System.Guid.NewGuid();
            var newRow = row;

            // The new Oid and the current time replace whatever the caller set.
            newRow.Oid = rowguid.ToString();
            newRow.Date = DateTime.Now;





            string sql = "insert into \"PlanFormProductDetail\" ( \"Oid\" " +
                "	,\"Date\" " +
                "	,\"PlaningForm\" " +
                "	,\"Product\" " +
                "	,\"UnitSet\" " +
                "	,\"UnitSet2\" " +
                "	,\"OutQuantity\" " +
                "	,\"OutBaseUnitQuantity\"  ) values (@Oid " +
                "	,@Date" +

                "	,@PlaningForm " +
                "	,@Product " +
                "	,@UnitSet " +
                "	,@UnitSet2 " +
                "	,@OutQuantity " +
                "	,@OutBaseUnitQuantity)";




            try
            {


                FbCommand sqlcom = new FbCommand(sql);
                sqlcom.CommandType = CommandType.Text;
                sqlcom.Parameters.Add("@Oid", newRow.Oid);
                sqlcom.Parameters.Add("@Date", newRow.Date);
                sqlcom.Parameters.Add("@PlaningForm", newRow.PlaningForm);
                sqlcom.Parameters.Add("@Product", newRow.Product);
                sqlcom.Parameters.Add("@UnitSet", newRow.UnitSet);
                sqlcom.Parameters.Add("@UnitSet2", newRow.UnitSet2);
                sqlcom.Parameters.Add("@OutQuantity", newRow.OutQuantity);
                sqlcom.Parameters.Add("@OutBaseUnitQuantity", newRow.OutBaseUnitQuantity);

                // The row is written on its own connection; the using block disposes it on success
                // or failure.
                using (sqlcom.Connection = new FbConnection(GelenConnectionString))
                {
                    sqlcom.Connection.Open();
                    sqlcom.ExecuteNonQuery();
                    sqlcom.Connection.Close();
                }




                return newRow;



            }
            catch (Exception e)
            {


                string hata = e.ToString();

                // Any failure during the insert gives null, though the row object already carries
                // its new Oid.
                return null;

            }



        }

        /// <summary>
        /// Returns the product's consumption warehouse Oid. It returns null when the product has no
        /// live row or the column is null or empty.
        /// </summary>
        private string GetSarfStoreOid(string GelenConnectionString, string ProductOid)
        {


            string Store = null;

            string vStrSQL = "select \"ConsumptionWarehouse\" from \"Product\" where \"Oid\"='" + EscapeSql(ProductOid) + "' and \"GCRecord\" is null";
            DataRow productRow = fb.Satir(vStrSQL, GelenConnectionString);
            if (productRow != null)
            {
                // DBNull.Value.ToString() gives an empty string, so a null column and empty text
                // both leave Store null.
                if (productRow["ConsumptionWarehouse"].ToString() != "")
                {
                    Store = productRow["ConsumptionWarehouse"].ToString();
                }

            }
            else
            {

            }

            return Store;
        }



        /// <summary>
        /// Gives the line a new Oid and inserts it as passed. CreateDate and Rate are not set here,
        /// so callers must fill them. Returns null when the insert fails.
        /// </summary>
        public clsProductLine ProductLineAdd(clsProductLine row, string GelenConnectionString)
        {

            Guid rowguid = System.Guid.NewGuid();
            // Same object as the argument, so the caller's line gets the new Oid.
            var newRow = row;

            newRow.Oid = rowguid.ToString();
            string sql = "insert into \"ProductLine\" ( \"Oid\" " +
                "	,\"CreateDate\" " +
                "	,\"CreateUser\" " +
                "	,\"FicheNo\" " +
                "	,\"FicheType\" " +
                "	,\"Statu\" " +
                "	,\"Date\" " +
                "	,\"Customer\" " +
                "	,\"Doc\" " +
                "	,\"DocNo\" " +
                "	,\"Description\" " +
                "	,\"Store\" " +
                "	,\"Barcode\" " +
                "	,\"PrdoductType\" " +
                "	,\"Product\" " +
                "	,\"Variant\" " +
                "	,\"ProductTree\" " +
                "	,\"ExpenseCenter\" " +
                "	,\"Tax\" " +
                "	,\"Currency\" " +
                "	,\"CurrencyStatu\" " +
                "	,\"Rate\" " +
                "	,\"UnitSet\" " +
                "	,\"UnitSet2\" " +
                "	,\"Quantity\" " +
                "	,\"BaseUnitQuantity\" " +
                "	,\"Price\" " +
                "	,\"Discount\" " +
                "	,\"Total\" " +
                "	,\"DiscountTotal\" " +
                "	,\"DiscountNotTotal\" " +
                "	,\"TaxTotal\" " +
                "	,\"Withhold\" " +
                "	,\"Withholding\" " +
                "	,\"Numerator\" " +
                "	,\"Denominator\" " +
                "	,\"WithholdAmount\" " +
                "	,\"WithholdTrAmount\" " +
                "	,\"NetTotal\" " +
                "	,\"TRTotal\" " +
                "	,\"TRTaxTotal\" " +
                "	,\"TRNetTotal\" " +
                "	,\"SetOrder\" " +
                "	,\"SetOrderLine\" " +
                "	,\"GetOrder\" " +
                "	,\"GetOrderLine\" " +
                "	,\"Invoice\" " +
                "	,\"ProductDocument\" " +
                "	,\"InputAndOutput\" " +
                "	,\"Waybill\" " +
                "	,\"DuStoreGuid\" " +
                "	,\"PackageCount\" " +
                "	,\"InvoiceLine\" "+
                "	,\"TaxStatu\" "+
                "	,\"LotNo\" " +
                 "	,\"VatPrice\" "+
                 " ,\"Scope2\") values (@Oid " +
                "	, @CreateDate" +
                "	, @CreateUser" +
                "	, @FicheNo" +
                "	, @FicheType" +
                "	, @Statu" +
                "	, @Date" +
                "	, @Customer" +
                "	, @Doc" +
                "	, @DocNo" +
                "	, @Description" +
                "	, @Store" +
                "	, @Barcode" +
                "	, @PrdoductType" +
                "	, @Product" +
                "	, @Variant" +
                "	, @ProductTree" +
                "	, @ExpenseCenter" +
                "	, @Tax" +
                "	, @Currency" +
                "	, @CurrencyStatu" +
                "	, @Rate" +
                "	, @UnitSet" +
                "	, @UnitSet2" +
                "	, @Quantity" +
                "	, @BaseUnitQuantity" +
                "	, @Price" +
                "	, @Discount" +
                "	, @Total" +
                "	, @DiscountTotal" +
                "	, @DiscountNotTotal" +
                "	, @TaxTotal" +
                "	, @Withhold" +
                "	, @Withholding" +
                "	, @Numerator" +
                "	, @Denominator" +
                "	, @WithholdAmount" +
                "	, @WithholdTrAmount" +
                "	, @NetTotal" +
                "	, @TRTotal" +
                "	, @TRTaxTotal" +
                "	, @TRNetTotal" +
                "	, @SetOrder" +
                "	, @SetOrderLine" +
                "	, @GetOrder" +
                "	, @GetOrderLine" +
                "	, @Invoice" +
                "	, @ProductDocument" +
                "	, @InputAndOutput" +
                "	, @Waybill" +
                "	, @DuStoreGuid" +
                "	, @PackageCount" +
                 "	, @InvoiceLine" +
                 "	, @TaxStatu" +
                 "	, @LotNo" +
                 "	, @VatPrice" +
                 "	, @Scope2)";




            try
            {




                FbCommand sqlcom = new FbCommand(sql);
                sqlcom.CommandType = CommandType.Text;
                sqlcom.Parameters.Add("@Oid", newRow.Oid);
                sqlcom.Parameters.Add("@CreateDate", newRow.CreateDate);
                sqlcom.Parameters.Add("@CreateUser", newRow.CreateUser);
                sqlcom.Parameters.Add("@FicheNo", newRow.FicheNo);
                sqlcom.Parameters.Add("@FicheType", newRow.FicheType);
                sqlcom.Parameters.Add("@Statu", newRow.Statu);
                sqlcom.Parameters.Add("@Date", newRow.Date);
                sqlcom.Parameters.Add("@Customer", newRow.Customer);
                sqlcom.Parameters.Add("@Doc", newRow.Doc);
                sqlcom.Parameters.Add("@DocNo", newRow.DocNo);
                sqlcom.Parameters.Add("@Description", newRow.Description);
                sqlcom.Parameters.Add("@Scope2", newRow.Scope2);
                if (newRow.FicheType == 20) // sarftan geliyorsa
                {
                    // Fiche type 20 keeps a non-empty Store. A null or empty one is replaced by
                    // the product's consumption warehouse, which may itself be null. For example,
                    // Store "" and a product whose warehouse is W gives W.
                    sqlcom.Parameters.Add("@Store", newRow.Store != null ? newRow.Store != "" ? newRow.Store : GetSarfStoreOid(GelenConnectionString, newRow.Product) : GetSarfStoreOid(GelenConnectionString, newRow.Product));
                }
                else
                {
                    // Every other fiche type writes Store exactly as passed.
                    sqlcom.Parameters.Add("@Store", newRow.Store);
                }

                
                sqlcom.Parameters.Add("@Barcode", newRow.Barcode);
                sqlcom.Parameters.Add("@PrdoductType", newRow.PrdoductType);
                sqlcom.Parameters.Add("@Product", newRow.Product);
                sqlcom.Parameters.Add("@Variant", newRow.Variant);
                sqlcom.Parameters.Add("@ProductTree", newRow.ProductTree);
                sqlcom.Parameters.Add("@ExpenseCenter", newRow.ExpenseCenter);
                sqlcom.Parameters.Add("@Tax", newRow.Tax);
                sqlcom.Parameters.Add("@Currency", newRow.Currency);
                sqlcom.Parameters.Add("@CurrencyStatu", newRow.CurrencyStatu);
                sqlcom.Parameters.Add("@Rate", newRow.Rate);
                sqlcom.Parameters.Add("@UnitSet", newRow.UnitSet);
                sqlcom.Parameters.Add("@UnitSet2", newRow.UnitSet2);
                sqlcom.Parameters.Add("@Quantity", newRow.Quantity);
                sqlcom.Parameters.Add("@BaseUnitQuantity", newRow.BaseUnitQuantity);
                sqlcom.Parameters.Add("@Price", newRow.Price);
                sqlcom.Parameters.Add("@Discount", newRow.Discount);
                sqlcom.Parameters.Add("@Total", newRow.Total);
                sqlcom.Parameters.Add("@DiscountTotal", newRow.DiscountTotal);
                sqlcom.Parameters.Add("@DiscountNotTotal", newRow.DiscountNotTotal);
                sqlcom.Parameters.Add("@TaxTotal", newRow.TaxTotal);
                sqlcom.Parameters.Add("@Withhold", newRow.Withhold);
                sqlcom.Parameters.Add("@Withholding", newRow.Withholding);
                sqlcom.Parameters.Add("@Numerator", newRow.Numerator);
                sqlcom.Parameters.Add("@Denominator", newRow.Denominator);
                sqlcom.Parameters.Add("@WithholdAmount", newRow.WithholdAmount);
                sqlcom.Parameters.Add("@WithholdTrAmount", newRow.WithholdTrAmount);
                sqlcom.Parameters.Add("@NetTotal", newRow.NetTotal);
                sqlcom.Parameters.Add("@TRTotal", newRow.TRTotal);
                sqlcom.Parameters.Add("@TRTaxTotal", newRow.TRTaxTotal);
                sqlcom.Parameters.Add("@TRNetTotal", newRow.TRNetTotal);
                sqlcom.Parameters.Add("@SetOrder", newRow.SetOrder);
                sqlcom.Parameters.Add("@SetOrderLine", newRow.SetOrderLine);
                sqlcom.Parameters.Add("@GetOrder", newRow.GetOrder);
                sqlcom.Parameters.Add("@GetOrderLine", newRow.GetOrderLine);
                sqlcom.Parameters.Add("@Invoice", newRow.Invoice);
                sqlcom.Parameters.Add("@ProductDocument", newRow.ProductDocument);
                sqlcom.Parameters.Add("@InputAndOutput", newRow.InputAndOutput);
                sqlcom.Parameters.Add("@Waybill", newRow.Waybill);
                sqlcom.Parameters.Add("@DuStoreGuid", newRow.DuStoreGuid);
                sqlcom.Parameters.Add("@PackageCount", newRow.PackageCount);
                sqlcom.Parameters.Add("@InvoiceLine", newRow.InvoiceLine);
                sqlcom.Parameters.Add("@TaxStatu", newRow.TaxStatu);
                sqlcom.Parameters.Add("@LotNo", newRow.LotNo);
                sqlcom.Parameters.Add("@VatPrice", newRow.VatPrice);

                // The line is committed here, before the order status step below runs.
                using (sqlcom.Connection = new FbConnection(GelenConnectionString))
                {
                    sqlcom.Connection.Open();
                    sqlcom.ExecuteNonQuery();
                    sqlcom.Connection.Close();
                }

                // Errors in the status update are swallowed, so the line insert still counts as a
                // success and the row is returned.
                try
                {



                    // Both a null and an empty order line reference skip the status update.
                    if (newRow.GetOrderLine != null)
                    {

                        if (newRow.GetOrderLine != "")
                        {
                            // Only lines with InputAndOutput 0 can change the order line's status.
                            if (newRow.InputAndOutput == 0)

                            {
                                // Computes a figure from the FicheType 19, InputAndOutput 0, live
                                // ProductLine quantities booked on this order line for each part
                                // product of the ordered product's cutting packages. It takes the
                                // smallest per-part total and subtracts a count-based term. When
                                // the result reaches the order line's Quantity, OrderStatus
                                // becomes 4; otherwise it is written back unchanged. Order lines
                                // already at status 5 or 6 are not touched.
                                string orderStatusSql = "UPDATE \"GetOrderLine\" as ss SET ss.\"OrderStatus\" = CASE WHEN ( (select MIN(( select sum(\"Quantity\") from \"ProductLine\" where \"FicheType\" = 19 and \"GCRecord\" is null and \"InputAndOutput\" = 0 and \"GetOrderLine\" = ss.\"Oid\" and \"Product\" = cpp.\"Oid\" )) - (count(cp.\"Oid\") *  ss.\"Quantity\") from \"Product\" as np LEFT JOIN \"CuttingPackage\" as cp on cp.\"CuttingModel\" = np.\"CuttingModel\" LEFT JOIN \"Product\" as cpp on cpp.\"CuttingPackage\" = cp.\"Oid\" where np.\"Oid\" = ss.\"Product\" and cp.\"GCRecord\" is null and np.\"GCRecord\" is null and cpp.\"GCRecord\" is null) >= ss.\"Quantity\") THEN 4 ELSE ss.\"OrderStatus\" END where ss.\"Oid\" = '" + EscapeSql(newRow.GetOrderLine) + "' and ss.\"OrderStatus\" not in (5,6)";
                                fb.Isle(orderStatusSql, GelenConnectionString);
                            }
                        }
                    }
                }catch (Exception)
                {


                }


               





                // The caller gets the same object back, now with its new Oid.
                return newRow;



            }
            catch (Exception e)
            {


                string hata = e.ToString();

                // Any failure in the line insert gives null.
                return null;

            }

        }

        /// <summary>
        /// Created with each ErpTool instance and used by every method here that passes SQL text
        /// together with a connection string.
        /// </summary>
        private sqlFirebird fb = new sqlFirebird();



        /// <summary>
        /// Its fields map one to one onto the ProductDocument header columns. ProductLine is the
        /// exception: it is not a column, and its items are written one by one through
        /// ProductLineAdd.
        /// </summary>
        public class clsProductDocument
        {
            public clsProductDocument()
            {
            }

            public string Oid;

            public System.DateTime CreateDate;

            public string CreateUser;

            public int ProductDocumentFicheType;

            public string FicheNo;

            public int FicheType;

            public int Statu;

            public System.DateTime Date;
            public string Customer;

            public string Doc;

            public string DocNo;

            public string ProductionOrder;

            public string WorkOrder;

            public string WorkOrderDetail;

            public string Description;

            public string Store;
            public string DoStore;

            public string Currency;

            public int CurrencyStatu;

            public double Rate;

            public double Total;
            public double TaxTotal;
            public double NetTotal;
            public double TRTotal;
            public double TRTaxTotal;
            public double TRNetTotal;

            /// <summary>
            /// May be null, in which case only the header is written.
            /// </summary>
            public List<clsProductLine> ProductLine;


        }

        /// <summary>
        /// Its fields map one to one onto the PlanFormProductDetail columns. Oid and Date are
        /// overwritten on insert.
        /// </summary>
        public class clsPlanFormProductDetail
        {
            public clsPlanFormProductDetail()
            {
            }

            public string Oid;
            public System.DateTime Date ;
            public string PlaningForm;
            public string Product ;
            public string UnitSet ;
            public string UnitSet2;
            public double OutQuantity;
            public double OutBaseUnitQuantity ;

        }


        /// <summary>
        /// Holds only the three columns GetWorkOrder maps.
        /// </summary>
        public class WorkOrder
        {

            public string Barcode;
            public string Code;
            public DateTime CreateDate;
        }

        /// <summary>
        /// Every field is sent as an insert parameter. FicheType, Store, InputAndOutput and
        /// GetOrderLine also steer the store fallback and the order status update in
        /// ProductLineAdd.
        /// </summary>
        public class clsProductLine
        {
            public string Oid;

            public System.DateTime CreateDate;

            public string CreateUser;

            public string FicheNo;

            /// <summary>
            /// 20 makes ProductLineAdd fall back to the product's consumption warehouse when Store
            /// is null or empty.
            /// </summary>
            public int FicheType;

            public int Statu;

            public System.DateTime Date;
            public string Customer;

            public string Doc;

            public string DocNo;

            public string Description;

            public string Store;

            public string Barcode;

            public int PrdoductType;

            public string Product;

            public string Variant;

            public string ProductTree;

            public string ExpenseCenter;

            public double Tax;

            public string Currency;

            public int CurrencyStatu;

            public double Rate;

            public string UnitSet;

            public string UnitSet2;

            public double Quantity;

            public double BaseUnitQuantity;

            public double Price;
            public double Discount;
            public double Total;
            public double DiscountTotal;
            public double DiscountNotTotal;
            public double TaxTotal;
            public int Withhold;
            public string Withholding;
            public int Numerator;
            public int Denominator;
            public double WithholdAmount;
            public double WithholdTrAmount;
            public double NetTotal;
            public double TRTotal;
            public double TRTaxTotal;
            public double TRNetTotal;
            public string SetOrder;
            public string SetOrderLine;
            public string GetOrder;
            /// <summary>
            /// When set, together with InputAndOutput 0, the insert is followed by a status
            /// recomputation on that order line.
            /// </summary>
            public string GetOrderLine;
            public string Invoice;
            public string ProductDocument;
            /// <summary>
            /// Only 0 allows the order status update after insert.
            /// </summary>
            public int InputAndOutput;
            public string Waybill;
            public string DuStoreGuid;
            public int PackageCount;

            public string InvoiceLine;
            public int TaxStatu;
            public string LotNo;
            public double VatPrice;
            public string Scope2;

        }
    }
}
