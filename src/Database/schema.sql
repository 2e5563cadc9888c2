-- Firebird 3 schema for the tables and columns that the SQL in src/ uses.
-- Tables and columns only, no foreign keys, indexes or triggers.

CREATE TABLE "Bidding" (
    "Oid"           VARCHAR(38) NOT NULL PRIMARY KEY,
    "Date"          TIMESTAMP,
    "Customer"      VARCHAR(38),
    "BiddingStatus" INTEGER,
    "BiddingType"   INTEGER,
    "Rate"          DOUBLE PRECISION
);

CREATE TABLE "BiddingLine" (
    "Oid"              VARCHAR(38) NOT NULL PRIMARY KEY,
    "Bidding"          VARCHAR(38),
    "Product"          VARCHAR(38),
    "Currency"         VARCHAR(38),
    "Quantity"         DOUBLE PRECISION,
    "BaseUnitQuantity" DOUBLE PRECISION,
    "Price"            DOUBLE PRECISION,
    "DisCount"         DOUBLE PRECISION DEFAULT 0 NOT NULL,
    "GCRecord"         INTEGER
);

CREATE TABLE "Budget" (
    "Oid"              VARCHAR(38) NOT NULL PRIMARY KEY,
    "EmployeeMinTotal" DOUBLE PRECISION DEFAULT 0 NOT NULL,
    "Active"           SMALLINT DEFAULT 0 NOT NULL,
    "GCRecord"         INTEGER
);

CREATE TABLE "CompanyEinvoiceSeri" (
    "Oid"                 VARCHAR(38) NOT NULL PRIMARY KEY,
    "CompanyEinvoiceType" INTEGER,
    "InvoiceSeri"         VARCHAR(100),
    "Year"                INTEGER,
    "TheNumber"           INTEGER DEFAULT 0 NOT NULL,
    "Active"              SMALLINT DEFAULT 0 NOT NULL,
    "GCRecord"            INTEGER
);

CREATE TABLE "Currency" (
    "Oid"         VARCHAR(38) NOT NULL PRIMARY KEY,
    "Code"        VARCHAR(100),
    "Description" VARCHAR(1000),
    "Default"     SMALLINT DEFAULT 0 NOT NULL,
    "GCRecord"    INTEGER
);

CREATE TABLE "CurrencyLine" (
    "Oid"           VARCHAR(38) NOT NULL PRIMARY KEY,
    "Currency"      VARCHAR(38),
    "Date"          TIMESTAMP,
    "Rate"          DOUBLE PRECISION DEFAULT 0 NOT NULL,
    "CurrencyStatu" INTEGER DEFAULT 0 NOT NULL
);

CREATE TABLE "Customer" (
    "Oid"      VARCHAR(38) NOT NULL PRIMARY KEY,
    "Discount" DOUBLE PRECISION
);

CREATE TABLE "CuttingModel" (
    "Oid"         VARCHAR(38) NOT NULL PRIMARY KEY,
    "CuttingSeri" VARCHAR(38),
    "SubProduct"  SMALLINT DEFAULT 0 NOT NULL,
    "Standart"    SMALLINT DEFAULT 0 NOT NULL,
    "GCRecord"    INTEGER
);

CREATE TABLE "CuttingPackage" (
    "Oid"             VARCHAR(38) NOT NULL PRIMARY KEY,
    "CuttingModel"    VARCHAR(38),
    "PackageQuantity" DOUBLE PRECISION DEFAULT 0 NOT NULL,
    "InpackQuantity"  DOUBLE PRECISION DEFAULT 0 NOT NULL,
    "Length"          DOUBLE PRECISION,
    "Size"            DOUBLE PRECISION,
    "Long"            DOUBLE PRECISION,
    "Weight"          DOUBLE PRECISION,
    "GCRecord"        INTEGER
);

CREATE TABLE "CuttingPieces" (
    "Oid"            VARCHAR(38) NOT NULL PRIMARY KEY,
    "CuttingModel"   VARCHAR(38),
    "CuttingPackage" VARCHAR(38),
    "Quantity"       DOUBLE PRECISION DEFAULT 0 NOT NULL,
    "GCRecord"       INTEGER
);

CREATE TABLE "CuttingPiecesProses" (
    "Oid"            VARCHAR(38) NOT NULL PRIMARY KEY,
    "Process"        VARCHAR(38),
    "CuttingSeri"    VARCHAR(38),
    "CuttingModel"   VARCHAR(38),
    "CuttingPackage" VARCHAR(38),
    "CuttingPieces"  VARCHAR(38),
    "ProsesSuresi"   DOUBLE PRECISION DEFAULT 0 NOT NULL,
    "AdamDakika"     DOUBLE PRECISION DEFAULT 0 NOT NULL,
    "GCRecord"       INTEGER
);

CREATE TABLE "CuttingProduct" (
    "Oid"              VARCHAR(38) NOT NULL PRIMARY KEY,
    "Product"          VARCHAR(38),
    "CuttingSeri"      VARCHAR(38),
    "CuttingModel"     VARCHAR(38),
    "CuttingPackage"   VARCHAR(38),
    "CuttingPieces"    VARCHAR(38),
    "UnitSet"          VARCHAR(38),
    "UnitSet2"         VARCHAR(38),
    "Quantity"         DOUBLE PRECISION DEFAULT 0 NOT NULL,
    "BaseUnitQuantity" DOUBLE PRECISION DEFAULT 0 NOT NULL,
    "GCRecord"         INTEGER
);

CREATE TABLE "CuttingProductTree" (
    "Oid"            VARCHAR(38) NOT NULL PRIMARY KEY,
    "ProductTree"    VARCHAR(38),
    "CuttingSeri"    VARCHAR(38),
    "CuttingPackage" VARCHAR(38),
    "CuttingPieces"  VARCHAR(38),
    "Carpan"         DOUBLE PRECISION DEFAULT 0 NOT NULL,
    "Quantity"       DOUBLE PRECISION DEFAULT 0 NOT NULL,
    "GCRecord"       INTEGER
);

CREATE TABLE "CuttingProductVaryant" (
    "Oid"              VARCHAR(38) NOT NULL PRIMARY KEY,
    "Product"          VARCHAR(38),
    "Variant"          VARCHAR(38),
    "CuttingModel"     VARCHAR(38),
    "CuttingPackage"   VARCHAR(38),
    "UnitSet"          VARCHAR(38),
    "UnitSet2"         VARCHAR(38),
    "Quantity"         DOUBLE PRECISION DEFAULT 0 NOT NULL,
    "BaseUnitQuantity" DOUBLE PRECISION DEFAULT 0 NOT NULL,
    "GCRecord"         INTEGER
);

CREATE TABLE "CuttingSeri" (
    "Oid" VARCHAR(38) NOT NULL PRIMARY KEY
);

CREATE TABLE "GetOrderLine" (
    "Oid"                 VARCHAR(38) NOT NULL PRIMARY KEY,
    "Product"             VARCHAR(38),
    "PlaningFormProduct"  VARCHAR(38),
    "Quantity"            DOUBLE PRECISION DEFAULT 0 NOT NULL,
    "OrderStatus"         INTEGER,
    "CutomerNameLastName" VARCHAR(250),
    "CustomerOrderNumber" VARCHAR(100),
    "Description"         VARCHAR(1000),
    "CombineDescription"  VARCHAR(1000),
    "GCRecord"            INTEGER
);

CREATE TABLE "IDGeneratorTable" (
    "ID"                  VARCHAR(38) NOT NULL PRIMARY KEY,
    "Type"                VARCHAR(100),
    "Prefix"              VARCHAR(100),
    "Oid"                 INTEGER DEFAULT 0 NOT NULL,
    "OptimisticLockField" INTEGER
);

CREATE TABLE "InvoiceLine" (
    "Oid"              VARCHAR(38) NOT NULL PRIMARY KEY,
    "FicheType"        INTEGER,
    "Date"             TIMESTAMP,
    "Product"          VARCHAR(38),
    "Currency"         VARCHAR(38),
    "Rate"             DOUBLE PRECISION,
    "Quantity"         DOUBLE PRECISION,
    "BaseUnitQuantity" DOUBLE PRECISION,
    "Price"            DOUBLE PRECISION,
    "Discount"         DOUBLE PRECISION DEFAULT 0 NOT NULL,
    "GCRecord"         INTEGER
);

CREATE TABLE "LoadingForm" (
    "Oid"               VARCHAR(38) NOT NULL PRIMARY KEY,
    "LoadingFormStatus" INTEGER
);

CREATE TABLE "LoadingFormDetail" (
    "Oid"            VARCHAR(38) NOT NULL PRIMARY KEY,
    "LoadingForm"    VARCHAR(38),
    "Product"        VARCHAR(38),
    "Variant"        VARCHAR(38),
    "GetOrderLine"   VARCHAR(38),
    "Quantity"       DOUBLE PRECISION DEFAULT 0 NOT NULL,
    "LoadedQuantity" DOUBLE PRECISION DEFAULT 0 NOT NULL,
    "GCRecord"       INTEGER
);

CREATE TABLE "LoadingFormPack" (
    "Oid"                 VARCHAR(38) NOT NULL PRIMARY KEY,
    "YUKLEMEEMRIOID"      VARCHAR(38),
    "YUKLEMEEMRIDETAYOID" VARCHAR(38),
    "URUNOID"             VARCHAR(38),
    "VARIANTOID"          VARCHAR(38),
    "YUKLENECEKMIKTAR"    DOUBLE PRECISION DEFAULT 0 NOT NULL,
    "YUKLENENMIKTAR"      DOUBLE PRECISION DEFAULT 0 NOT NULL,
    "GCRecord"            INTEGER
);

CREATE TABLE "LoadingFormProduct" (
    "Oid"               VARCHAR(38) NOT NULL PRIMARY KEY,
    "LoadingForm"       VARCHAR(38),
    "LoadingFormDetail" VARCHAR(38),
    "Date"              TIMESTAMP,
    "Barcode"           VARCHAR(100),
    "Product"           VARCHAR(38),
    "Variant"           VARCHAR(38),
    "Quantity"          DOUBLE PRECISION DEFAULT 0 NOT NULL,
    "GCRecord"          INTEGER
);

CREATE TABLE "Operations" (
    "Oid"      VARCHAR(38) NOT NULL PRIMARY KEY,
    "Code"     VARCHAR(100),
    "Name"     VARCHAR(250),
    "GCRecord" INTEGER
);

CREATE TABLE "PlanFormProductDetail" (
    "Oid"                 VARCHAR(38) NOT NULL PRIMARY KEY,
    "Date"                TIMESTAMP,
    "PlaningForm"         VARCHAR(38),
    "Product"             VARCHAR(38),
    "UnitSet"             VARCHAR(38),
    "UnitSet2"            VARCHAR(38),
    "OutQuantity"         DOUBLE PRECISION,
    "OutBaseUnitQuantity" DOUBLE PRECISION
);

CREATE TABLE "PlaningFormProduct" (
    "Oid"            VARCHAR(38) NOT NULL PRIMARY KEY,
    "Product"        VARCHAR(38),
    "Quantity"       DOUBLE PRECISION DEFAULT 0 NOT NULL,
    "FinishQuantity" DOUBLE PRECISION DEFAULT 0 NOT NULL,
    "WorkOderStatu"  INTEGER,
    "GCRecord"       INTEGER
);

CREATE TABLE "Process" (
    "Oid"        VARCHAR(38) NOT NULL PRIMARY KEY,
    "Code"       VARCHAR(100),
    "Name"       VARCHAR(250),
    "Operations" VARCHAR(38),
    "UserCount"  INTEGER DEFAULT 0 NOT NULL,
    "GCRecord"   INTEGER
);

CREATE TABLE "ProcessMachines" (
    "Oid"      VARCHAR(38) NOT NULL PRIMARY KEY,
    "Process"  VARCHAR(38),
    "GCRecord" INTEGER
);

CREATE TABLE "Product" (
    "Oid"                            VARCHAR(38) NOT NULL PRIMARY KEY,
    "CreateDate"                     TIMESTAMP,
    "CreateUser"                     VARCHAR(38),
    "PrdoductType"                   INTEGER DEFAULT 0 NOT NULL,
    "Barcode"                        VARCHAR(100),
    "Code"                           VARCHAR(100),
    "Name"                           VARCHAR(250),
    "Name2"                          VARCHAR(250),
    "OtherName"                      VARCHAR(250),
    "UnitSet"                        VARCHAR(38),
    "UnitSet2"                       VARCHAR(38),
    "NumberOfFloors"                 DOUBLE PRECISION DEFAULT 0 NOT NULL,
    "IsActive"                       SMALLINT DEFAULT 0 NOT NULL,
    "ProductGroup"                   VARCHAR(38),
    "ProductSubGroup"                VARCHAR(38),
    "ProductSpecialCode"             VARCHAR(38),
    "Description"                    VARCHAR(1000),
    "InputQuantity"                  DOUBLE PRECISION,
    "OutputQuantity"                 DOUBLE PRECISION,
    "Balance"                        DOUBLE PRECISION,
    "PurchaseAccountingCode"         VARCHAR(100),
    "PurchaseReturnAccountingCode"   VARCHAR(100),
    "SalesAccountingCode"            VARCHAR(100),
    "SalesReturnAccountingCode"      VARCHAR(100),
    "ProductionAccountingCode"       VARCHAR(100),
    "ConsumableAccountingCode"       VARCHAR(100),
    "FireAccountingCode"             VARCHAR(100),
    "WithholdingSaleAccountingCode"  VARCHAR(100),
    "WithholdingSaleCAccountingCode" VARCHAR(100),
    "WithholdingBuyAccountingCode"   VARCHAR(100),
    "CostMethod"                     INTEGER,
    "MinimumLevel"                   DOUBLE PRECISION,
    "MaximumLevel"                   DOUBLE PRECISION,
    "ProductLevelActive"             SMALLINT DEFAULT 0 NOT NULL,
    "Length"                         DOUBLE PRECISION,
    "Size"                           DOUBLE PRECISION,
    "Thick"                          DOUBLE PRECISION,
    "CompanyBranch"                  VARCHAR(38),
    "ProcessAreaM2Constant"          DOUBLE PRECISION,
    "ProcessAreaM2"                  DOUBLE PRECISION,
    "ProcessVolumeM3Constant"        DOUBLE PRECISION,
    "ProcessVolumeM3"                DOUBLE PRECISION,
    "GrossWeight"                    DOUBLE PRECISION,
    "NetWeight"                      DOUBLE PRECISION DEFAULT 0 NOT NULL,
    "Withhold"                       INTEGER,
    "Withholding"                    VARCHAR(100),
    "ValueTax"                       DOUBLE PRECISION,
    "OnlineOrderActive"              SMALLINT DEFAULT 0 NOT NULL,
    "BuyPrice"                       DOUBLE PRECISION DEFAULT 0 NOT NULL,
    "BuyPriceCurrency"               VARCHAR(38),
    "SalePrice"                      DOUBLE PRECISION,
    "SalePriceCurrency"              VARCHAR(38),
    "TwoBuyPrice"                    DOUBLE PRECISION,
    "TwoBuyPriceCurrency"            VARCHAR(38),
    "TwoSalePrice"                   DOUBLE PRECISION,
    "TwoSalePriceCurrency"           VARCHAR(38),
    "ExpenseCenter"                  VARCHAR(38),
    "ProductPartsBool"               SMALLINT DEFAULT 0 NOT NULL,
    "ProductPuan"                    DOUBLE PRECISION,
    "SarfOrani"                      DOUBLE PRECISION DEFAULT 0,
    "SatinalmaIskontoOrani"          DOUBLE PRECISION,
    "CardId"                         VARCHAR(100),
    "OcId"                           VARCHAR(100),
    "ProductSacsan"                  SMALLINT DEFAULT 0 NOT NULL,
    "CuttingModel"                   VARCHAR(38),
    "CuttingPieces"                  VARCHAR(38),
    "CuttingPackage"                 VARCHAR(38),
    "GtipCode"                       VARCHAR(100),
    "Customer"                       VARCHAR(38),
    "DuDay"                          INTEGER,
    "CuttingSeri"                    VARCHAR(38),
    "NewPurchaseReceipt"             SMALLINT DEFAULT 0 NOT NULL,
    "Amortizationtype"               INTEGER,
    "AmortizationRate"               DOUBLE PRECISION,
    "ProductBarcodeType"             INTEGER,
    "MinSetOrderQuantity"            DOUBLE PRECISION,
    "SetOrderFoldQuantity"           DOUBLE PRECISION,
    "MinGetOrderQuantity"            DOUBLE PRECISION,
    "GetOrderFoldQuantity"           DOUBLE PRECISION,
    "RackNumber"                     VARCHAR(100),
    "Denier"                         DOUBLE PRECISION,
    "RawWidth"                       DOUBLE PRECISION,
    "DewTop"                         DOUBLE PRECISION,
    "Total"                          DOUBLE PRECISION,
    "OfficialName"                   VARCHAR(250),
    "OldCode"                        VARCHAR(100),
    "ProductColor"                   VARCHAR(38),
    "ProductModel"                   VARCHAR(38),
    "Store"                          VARCHAR(38),
    "OptimisticLockField"            INTEGER,
    "GCRecord"                       INTEGER,
    "OperationTypes"                 INTEGER,
    "TransactionMethod"              INTEGER,
    "RefCode"                        VARCHAR(100),
    "File1"                          VARCHAR(38),
    "AmortizationDate"               TIMESTAMP,
    "ContractService"                SMALLINT DEFAULT 0 NOT NULL,
    "UPC"                            VARCHAR(100),
    "EAN"                            VARCHAR(100),
    "MPN"                            VARCHAR(100),
    "Stoppage"                       DOUBLE PRECISION,
    "PrivateContactTax"              DOUBLE PRECISION,
    "InternationalSalesAccounting"   VARCHAR(100),
    "ExportSalesAccounting"          VARCHAR(100),
    "AccountingCodewithWithholding"  VARCHAR(100),
    "PrivateContactAccountingCode"   VARCHAR(100),
    "Scope1"                         VARCHAR(250),
    "Scope2"                         VARCHAR(250),
    "Scope3"                         VARCHAR(250),
    "Scope4"                         VARCHAR(250),
    "Scope5"                         VARCHAR(250),
    "Scope6"                         VARCHAR(250),
    "ProductAccountancyGroup"        VARCHAR(38),
    "ProductSpecialCodeTwo"          VARCHAR(38),
    "ProductSpecialCodeTree"         VARCHAR(38),
    "ProductSpecialCodeFor"          VARCHAR(38),
    "ProductSpecialCodeFive"         VARCHAR(38),
    "ExceptionalCode"                VARCHAR(100),
    "CombineDescription"             VARCHAR(1000),
    "ConsumptionWarehouse"           VARCHAR(38)
);

CREATE TABLE "ProductDocument" (
    "Oid"                      VARCHAR(38) NOT NULL PRIMARY KEY,
    "CreateDate"               TIMESTAMP,
    "CreateUser"               VARCHAR(38),
    "ProductDocumentFicheType" INTEGER,
    "FicheNo"                  VARCHAR(100),
    "FicheType"                INTEGER,
    "Statu"                    INTEGER,
    "Date"                     TIMESTAMP,
    "Customer"                 VARCHAR(38),
    "Doc"                      VARCHAR(100),
    "DocNo"                    VARCHAR(100),
    "ProductionOrder"          VARCHAR(38),
    "WorkOrder"                VARCHAR(38),
    "WorkOrderDetail"          VARCHAR(38),
    "Description"              VARCHAR(1000),
    "Store"                    VARCHAR(38),
    "DoStore"                  VARCHAR(38),
    "Currency"                 VARCHAR(38),
    "CurrencyStatu"            INTEGER,
    "Rate"                     DOUBLE PRECISION,
    "Total"                    DOUBLE PRECISION,
    "TaxTotal"                 DOUBLE PRECISION,
    "NetTotal"                 DOUBLE PRECISION,
    "TRTotal"                  DOUBLE PRECISION,
    "TRTaxTotal"               DOUBLE PRECISION,
    "TRNetTotal"               DOUBLE PRECISION,
    "GCRecord"                 INTEGER
);

CREATE TABLE "ProductGroup" (
    "Oid"  VARCHAR(38) NOT NULL PRIMARY KEY,
    "Name" VARCHAR(250)
);

CREATE TABLE "ProductLine" (
    "Oid"              VARCHAR(38) NOT NULL PRIMARY KEY,
    "CreateDate"       TIMESTAMP,
    "CreateUser"       VARCHAR(38),
    "FicheNo"          VARCHAR(100),
    "FicheType"        INTEGER,
    "Statu"            INTEGER,
    "Date"             TIMESTAMP,
    "Customer"         VARCHAR(38),
    "Doc"              VARCHAR(100),
    "DocNo"            VARCHAR(100),
    "Description"      VARCHAR(1000),
    "Store"            VARCHAR(38),
    "Barcode"          VARCHAR(100),
    "PrdoductType"     INTEGER,
    "Product"          VARCHAR(38),
    "Variant"          VARCHAR(38),
    "ProductTree"      VARCHAR(38),
    "ExpenseCenter"    VARCHAR(38),
    "Tax"              DOUBLE PRECISION,
    "Currency"         VARCHAR(38),
    "CurrencyStatu"    INTEGER,
    "Rate"             DOUBLE PRECISION,
    "UnitSet"          VARCHAR(38),
    "UnitSet2"         VARCHAR(38),
    "Quantity"         DOUBLE PRECISION DEFAULT 0 NOT NULL,
    "BaseUnitQuantity" DOUBLE PRECISION DEFAULT 0 NOT NULL,
    "Price"            DOUBLE PRECISION,
    "Discount"         DOUBLE PRECISION,
    "Total"            DOUBLE PRECISION,
    "DiscountTotal"    DOUBLE PRECISION,
    "DiscountNotTotal" DOUBLE PRECISION,
    "TaxTotal"         DOUBLE PRECISION,
    "Withhold"         INTEGER,
    "Withholding"      VARCHAR(100),
    "Numerator"        INTEGER,
    "Denominator"      INTEGER,
    "WithholdAmount"   DOUBLE PRECISION,
    "WithholdTrAmount" DOUBLE PRECISION,
    "NetTotal"         DOUBLE PRECISION,
    "TRTotal"          DOUBLE PRECISION,
    "TRTaxTotal"       DOUBLE PRECISION,
    "TRNetTotal"       DOUBLE PRECISION,
    "SetOrder"         VARCHAR(38),
    "SetOrderLine"     VARCHAR(38),
    "GetOrder"         VARCHAR(38),
    "GetOrderLine"     VARCHAR(38),
    "Invoice"          VARCHAR(38),
    "ProductDocument"  VARCHAR(38),
    "InputAndOutput"   INTEGER,
    "Waybill"          VARCHAR(38),
    "DuStoreGuid"      VARCHAR(38),
    "PackageCount"     INTEGER,
    "InvoiceLine"      VARCHAR(38),
    "TaxStatu"         INTEGER,
    "LotNo"            VARCHAR(100),
    "VatPrice"         DOUBLE PRECISION,
    "Scope2"           VARCHAR(250),
    "GCRecord"         INTEGER
);

CREATE TABLE "ProductSubGroup" (
    "Oid"                            VARCHAR(38) NOT NULL PRIMARY KEY,
    "Name"                           VARCHAR(250),
    "WarehouseEntryWillBeConsumable" VARCHAR(10),
    "ProcessTobeReserved"            VARCHAR(10),
    "ProcessNameTobeReserved"        VARCHAR(250),
    "ProcessConsumablesActive"       VARCHAR(10)
);

CREATE TABLE "ProductTreeDetail" (
    "Oid"              VARCHAR(38) NOT NULL PRIMARY KEY,
    "ProductTree"      VARCHAR(38),
    "Product"          VARCHAR(38),
    "UnitSet"          VARCHAR(38),
    "UnitSet2"         VARCHAR(38),
    "Quantity"         DOUBLE PRECISION DEFAULT 0 NOT NULL,
    "BaseUnitQuantity" DOUBLE PRECISION DEFAULT 0 NOT NULL,
    "GCRecord"         INTEGER
);

CREATE TABLE "UnitSet" (
    "Oid"  VARCHAR(38) NOT NULL PRIMARY KEY,
    "Code" VARCHAR(100)
);

CREATE TABLE "Variant" (
    "Oid"      VARCHAR(38) NOT NULL PRIMARY KEY,
    "Name"     VARCHAR(250),
    "Default"  SMALLINT DEFAULT 0 NOT NULL,
    "IsActive" SMALLINT DEFAULT 0 NOT NULL,
    "GCRecord" INTEGER
);

CREATE TABLE "VariantVariant_ProductProduct" (
    "Oid"     VARCHAR(38) NOT NULL PRIMARY KEY,
    "Product" VARCHAR(38),
    "Variant" VARCHAR(38)
);

CREATE TABLE "WorkOrder" (
    "Oid"                VARCHAR(38) NOT NULL PRIMARY KEY,
    "CreateDate"         TIMESTAMP,
    "Code"               VARCHAR(100),
    "Barcode"            VARCHAR(100),
    "PlaningForm"        VARCHAR(38),
    "PlaningFormProduct" VARCHAR(38),
    "Product"            VARCHAR(38),
    "Variant"            VARCHAR(38),
    "Currency"           VARCHAR(38),
    "Rate"               DOUBLE PRECISION DEFAULT 1 NOT NULL,
    "WorkQuantity"       DOUBLE PRECISION,
    "QuantityProduced"   DOUBLE PRECISION,
    "WorkOrderWokType"   INTEGER,
    "GCRecord"           INTEGER
);

CREATE TABLE "WorkOrderDetail" (
    "Oid"       VARCHAR(38) NOT NULL PRIMARY KEY,
    "WorkOrder" VARCHAR(38),
    "Process"   VARCHAR(38),
    "GCRecord"  INTEGER
);

CREATE TABLE "WorkPackage" (
    "Oid"             VARCHAR(38) NOT NULL PRIMARY KEY,
    "Barcode"         VARCHAR(100),
    "WorkBarcode"     VARCHAR(100),
    "WorkOrder"       VARCHAR(38),
    "GetorderLineOid" VARCHAR(38),
    "IntputSTore"     SMALLINT DEFAULT 0 NOT NULL
);

CREATE TABLE WorkProductStoreAdd (
    "Oid"           VARCHAR(38) NOT NULL PRIMARY KEY,
    "Barcode"       VARCHAR(100),
    "PkBarcode"     VARCHAR(100),
    "Product"       VARCHAR(38),
    "Variant"       VARCHAR(38),
    "Getorderline"  VARCHAR(38),
    "Type"          INTEGER,
    "WorkPack"      VARCHAR(100),
    "SerialBarcode" VARCHAR(100),
    "Partino"       VARCHAR(100),
    "Date"          TIMESTAMP,
    "Update"        TIMESTAMP,
    "Status"        INTEGER,
    "Number"        INTEGER,
    "WorkType"      INTEGER
);
