/*
 * Reads production-process summaries and writes material reservations for cutting pieces, cutting
 * packages, cutting models and cutting series, all through the Firebird helper and the given
 * Provider. Each of the four process readers builds one grouped SQL query over
 * CuttingPiecesProses, sums process minutes and man-minutes per process, and copies the result
 * into a new DataTable with the same nine columns. SetWorkRezerveProcess resolves a work order
 * detail to its planning form, its process and the cutting record linked to the product, then
 * calls SetRezerve. SetRezerve walks that record's product tree and writes planning-form details
 * and one product document of consumable lines.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Mobile_Socket.UretimGiris
{
    public static partial class ProductTreeClass
    {
        /// <summary>
        /// Returns one row per process for a cutting package, with operation and process code and
        /// name, summed minutes (ISLEMSURESI, and ISLEM as a TimeSpan), man-minutes, process user
        /// count and the number of machines assigned to the process.
        /// </summary>
        public static DataTable GetCuttingCuttingPackageProsess(string Provider, string PaketOid)
        {
            sqlFirebird sqlFirebirdDb = new sqlFirebird();
            string SQLStr = "";




            // The correlated subqueries look up operation and process fields for kpp.Process, so
            // grouping by that one column is enough; rows with a GCRecord value are left out, and
            // MAKINAADET counts only ProcessMachines rows without one.
            SQLStr = @"SELECT (
         select ""Code""
        from ""Operations""
        where ""Oid"" = (
                select ""Operations""
                from ""Process""
                where ""Oid"" = kpp.""Process""
			)
	) as OPCODE
	,(
        select ""Name""
        from ""Operations""
        where ""Oid"" = (
                select ""Operations""
                from ""Process""
                where ""Oid"" = kpp.""Process""
			)

		) as OPNAME
	,kpp.""Process""
	,(
        select ""Code""
        from ""Process""
        where ""Oid"" = kpp.""Process""
		) AS PCODE
    ,(
		select ""Name""
        from ""Process""
        where ""Oid"" = kpp.""Process""
		) AS PNAME
    ,(
		select ""UserCount""
        from ""Process""
        where ""Oid"" = kpp.""Process""
		) as CALISANSAYISI
	,SUM(kpp.""ProsesSuresi"") AS ISLEM
    , SUM(kpp.""AdamDakika"") AS ADAMDAKIKA
    , (
        SELECT count(""ProcessMachines"".""Oid"")
        FROM ""ProcessMachines""
        where ""ProcessMachines"".""Process"" = kpp.""Process""
            and ""ProcessMachines"".""GCRecord"" is null
        ) as MAKINAADET FROM ""CuttingPiecesProses"" as kpp  where kpp.""CuttingPackage"" = '" + (PaketOid ?? "").Replace("'", "''") + "'     and kpp.\"GCRecord\" is null GROUP BY kpp.\"Process\"";
            // The second half collects process rows reached through CuttingPieces whose
            // CuttingPackage matches. UNION ALL keeps duplicates, so a process found both directly
            // and through a piece appears as two rows with separate sums. The `kpp."Oid" is not
            // null` test drops the unmatched pieces that the RIGHT JOIN would otherwise add.
            SQLStr = SQLStr + " UNION ALL ";
            SQLStr = SQLStr + @"SELECT(select ""Code""
        from ""Operations""
        where ""Oid"" = (
                select ""Operations""
                from ""Process""
                where ""Oid"" = kpp.""Process""
			)
	) as OPCODE
	,(
        select ""Name""
        from ""Operations""
        where ""Oid"" = (
                select ""Operations""
                from ""Process""
                where ""Oid"" = kpp.""Process""
			)

		) as OPNAME
	,kpp.""Process""
	,(
        select ""Code""
        from ""Process""
        where ""Oid"" = kpp.""Process""
		) AS PCODE
    ,(
		select ""Name""
        from ""Process""
        where ""Oid"" = kpp.""Process""
		) AS PNAME
    ,(
		select ""UserCount""
        from ""Process""
        where ""Oid"" = kpp.""Process""
		) as CALISANSAYISI
	,SUM(kpp.""ProsesSuresi"") AS ISLEM
    , SUM(kpp.""AdamDakika"") AS ADAMDAKIKA
    , (
        SELECT count(""ProcessMachines"".""Oid"")
        FROM ""ProcessMachines""
        where ""ProcessMachines"".""Process"" = kpp.""Process""
            and ""ProcessMachines"".""GCRecord"" is null
        ) as MAKINAADET FROM ""CuttingPiecesProses"" as kpp RIGHT JOIN ""CuttingPieces"" as cp on kpp.""CuttingPieces"" = cp.""Oid"" where  cp.""CuttingPackage"" = '" + (PaketOid ?? "").Replace("'", "''") + "'     and kpp.\"GCRecord\" is null and kpp.\"Oid\" is not null GROUP BY kpp.\"Process\"";



            // Output schema shared by all four process readers; the ISLEM and ISLEMSURESI columns
            // hold the same minutes in two forms.
            DataTable processTable = new DataTable();
            processTable.Columns.Add("OPCODE", typeof(string));
            processTable.Columns.Add("OPNAME", typeof(string));

            processTable.Columns.Add("PCODE", typeof(string));
            processTable.Columns.Add("PNAME", typeof(string));

            processTable.Columns.Add("ISLEM", typeof(TimeSpan));
            processTable.Columns.Add("ISLEMSURESI", typeof(double));
            processTable.Columns.Add("ADAMDAKIKA", typeof(double));
            processTable.Columns.Add("CALISANSAYISI", typeof(double));
            processTable.Columns.Add("MAKINAADET", typeof(double));

            // Any quote in PaketOid was doubled when the SQL was built, so the value stays inside
            // its string literal.
            DataTable tbl = sqlFirebirdDb.TabloCek(SQLStr, Provider);
            for (int i = 0; i < tbl.Rows.Count; i++)
            {
                try
                {
                    DataRow processRow = processTable.NewRow();
                    processRow["OPCODE"] = tbl.Rows[i]["OPCODE"].ToString();
                    processRow["OPNAME"] = tbl.Rows[i]["OPNAME"].ToString();
                    processRow["PCODE"] = tbl.Rows[i]["PCODE"].ToString();
                    processRow["PNAME"] = tbl.Rows[i]["PNAME"].ToString();
                    double Islemsuresi = Convert.ToDouble(tbl.Rows[i]["ISLEM"].ToString());
                    processRow["ISLEMSURESI"] = Islemsuresi;
                    processRow["ADAMDAKIKA"] = Convert.ToDouble(tbl.Rows[i]["ADAMDAKIKA"].ToString());
                    processRow["CALISANSAYISI"] = tbl.Rows[i]["CALISANSAYISI"] is DBNull ? 0 : Convert.ToDouble(tbl.Rows[i]["CALISANSAYISI"].ToString());
                    processRow["MAKINAADET"] = Convert.ToDouble(tbl.Rows[i]["MAKINAADET"].ToString());


                    // The summed minutes become a duration: 90 minutes gives 01:30:00 and 1500
                    // minutes gives 1.01:00:00.
                    TimeSpan time1 = TimeSpan.FromMinutes(Islemsuresi);
                    processRow["ISLEM"] = time1.ToString();



                    processTable.Rows.Add(processRow);
                }
                catch (Exception)
                {

                }
            }
            return processTable;
        }

        /// <summary>
        /// Same result shape as the package reader, but it filters process rows on their own
        /// CuttingModel column. The LEFT JOIN to CuttingPieces plays no part in the filter or the
        /// output.
        /// </summary>
        public static DataTable GetCuttingCuttingModulProsess(string Provider, string ModulOids)
        {
            sqlFirebird sqlFirebirdDb = new sqlFirebird();
            string SQLStr = "";




            SQLStr = @"
SELECT 
       (select ""Code"" from ""Operations"" where ""Oid""= (select ""Operations"" from ""Process"" where ""Oid""=kpp.""Process"")) as OPCODE
       , (select ""Name"" from ""Operations"" where ""Oid""= (select ""Operations"" from ""Process"" where ""Oid""=kpp.""Process"")) as OPNAME
      , kpp.""Process""
      , (select ""Code"" from ""Process"" where ""Oid""=kpp.""Process"") AS PCODE
      , (select ""Name"" from ""Process"" where ""Oid""=kpp.""Process"") AS PNAME
      , (select ""UserCount"" from ""Process"" where ""Oid""=kpp.""Process"") as CALISANSAYISI
     , SUM(kpp.""ProsesSuresi"") AS ISLEM
     , SUM(kpp.""AdamDakika"") AS ADAMDAKIKA
     , (
         SELECT count(""ProcessMachines"".""Oid"")
         FROM ""ProcessMachines""
         where ""ProcessMachines"".""Process"" = kpp.""Process""
             and ""ProcessMachines"".""GCRecord"" is null
         ) as MAKINAADET FROM ""CuttingPiecesProses"" as kpp LEFT JOIN ""CuttingPieces"" as cp on kpp.""CuttingPieces"" = cp.""Oid"" where kpp.""CuttingModel"" = '" + (ModulOids ?? "").Replace("'", "''") + @"'
    and kpp.""GCRecord"" is null GROUP BY kpp.""Process""";



            DataTable processTable = new DataTable();
            processTable.Columns.Add("OPCODE", typeof(string));
            processTable.Columns.Add("OPNAME", typeof(string));

            processTable.Columns.Add("PCODE", typeof(string));
            processTable.Columns.Add("PNAME", typeof(string));

            processTable.Columns.Add("ISLEM", typeof(TimeSpan));
            processTable.Columns.Add("ISLEMSURESI", typeof(double));
            processTable.Columns.Add("ADAMDAKIKA", typeof(double));
            processTable.Columns.Add("CALISANSAYISI", typeof(double));
            processTable.Columns.Add("MAKINAADET", typeof(double));

            // ModulOids is compared as one quoted value. A comma-separated list would match only a
            // CuttingModel equal to that whole string.
            DataTable tbl = sqlFirebirdDb.TabloCek(SQLStr, Provider);
            for (int i = 0; i < tbl.Rows.Count; i++)
            {
                // As in the package reader, a row that cannot be converted is skipped silently.
                try
                {
                    DataRow processRow = processTable.NewRow();
                    processRow["OPCODE"] = tbl.Rows[i]["OPCODE"].ToString();
                    processRow["OPNAME"] = tbl.Rows[i]["OPNAME"].ToString();
                    processRow["PCODE"] = tbl.Rows[i]["PCODE"].ToString();
                    processRow["PNAME"] = tbl.Rows[i]["PNAME"].ToString();
                    double Islemsuresi = Convert.ToDouble(tbl.Rows[i]["ISLEM"].ToString());
                    processRow["ISLEMSURESI"] = Islemsuresi;
                    processRow["ADAMDAKIKA"] = Convert.ToDouble(tbl.Rows[i]["ADAMDAKIKA"].ToString());
                    processRow["CALISANSAYISI"] = tbl.Rows[i]["CALISANSAYISI"] is DBNull ? 0 : Convert.ToDouble(tbl.Rows[i]["CALISANSAYISI"].ToString());
                    processRow["MAKINAADET"] = Convert.ToDouble(tbl.Rows[i]["MAKINAADET"].ToString());


                    TimeSpan time1 = TimeSpan.FromMinutes(Islemsuresi);
                    processRow["ISLEM"] = time1.ToString();



                    processTable.Rows.Add(processRow);
                }
                catch (Exception)
                {

                }
            }
            return processTable;
        }

        /// <summary>
        /// Process summary for a single cutting piece. Here Process and Operations are joined
        /// rather than looked up per row, so the GROUP BY lists every selected non-aggregate
        /// column.
        /// </summary>
        public static DataTable GetCuttingCuttingPiecesProsess(string Provider, string ParcaOids)
        {
            sqlFirebird sqlFirebirdDb = new sqlFirebird();
            string SQLStr = "";
            // Because Process is LEFT JOINed, a process row whose Process has no match still forms
            // a group, with empty codes and names and a machine count of 0.
            SQLStr = @"SELECT 
 op.""Code"" as OPCODE, op.""Name"" AS OPNAME, p.""Code"" AS PCODE
, p.""UserCount"" CALISANSAYISI, p.""Name"" AS PNAME, SUM(kpp.""ProsesSuresi"") AS ISLEM
,SUM(kpp.""AdamDakika"") AS ADAMDAKIKA
,(SELECT count(""ProcessMachines"".""Oid"")
 FROM ""ProcessMachines""
 where ""ProcessMachines"".""Process""=p.""Oid"" and ""ProcessMachines"".""GCRecord"" is null) as MAKINAADET
 FROM ""CuttingPiecesProses"" as kpp
 left join ""CuttingPieces"" as cp on kpp.""CuttingPieces"" = cp.""Oid""
left join ""Process"" as p on kpp.""Process"" = p.""Oid""
left join ""Operations"" as op on p.""Operations"" = op.""Oid"" 
where kpp.""CuttingPieces"" ='" + (ParcaOids ?? "").Replace("'", "''") + @"'
and kpp.""GCRecord"" is null
GROUP BY p.""Oid"",p.""UserCount"",op.""Code"", op.""Name"", p.""Code"", p.""Name""";



            DataTable processTable = new DataTable();
            processTable.Columns.Add("OPCODE", typeof(string));
            processTable.Columns.Add("OPNAME", typeof(string));

            processTable.Columns.Add("PCODE", typeof(string));
            processTable.Columns.Add("PNAME", typeof(string));

            processTable.Columns.Add("ISLEM", typeof(TimeSpan));
            processTable.Columns.Add("ISLEMSURESI", typeof(double));
            processTable.Columns.Add("ADAMDAKIKA", typeof(double));
            processTable.Columns.Add("CALISANSAYISI", typeof(double));
            processTable.Columns.Add("MAKINAADET", typeof(double));

            DataTable tbl = sqlFirebirdDb.TabloCek(SQLStr, Provider);
            for (int i = 0; i < tbl.Rows.Count; i++)
            {
                // Conversion failures drop only the affected row.
                try
                {
                    DataRow processRow = processTable.NewRow();
                    processRow["OPCODE"] = tbl.Rows[i]["OPCODE"].ToString();
                    processRow["OPNAME"] = tbl.Rows[i]["OPNAME"].ToString();
                    processRow["PCODE"] = tbl.Rows[i]["PCODE"].ToString();
                    processRow["PNAME"] = tbl.Rows[i]["PNAME"].ToString();
                    double Islemsuresi = Convert.ToDouble(tbl.Rows[i]["ISLEM"].ToString());
                    processRow["ADAMDAKIKA"] = Convert.ToDouble(tbl.Rows[i]["ADAMDAKIKA"].ToString());
                    processRow["ISLEMSURESI"] = Islemsuresi;
                    processRow["CALISANSAYISI"] = tbl.Rows[i]["CALISANSAYISI"] is DBNull ? 0 : Convert.ToDouble(tbl.Rows[i]["CALISANSAYISI"].ToString());
                    processRow["MAKINAADET"] = Convert.ToDouble(tbl.Rows[i]["MAKINAADET"].ToString());


                    TimeSpan time1 = TimeSpan.FromMinutes(Islemsuresi);
                    processRow["ISLEM"] = time1.ToString();



                    processTable.Rows.Add(processRow);
                }
                catch (Exception)
                {

                }
            }
            return processTable;
        }

        /// <summary>
        /// Process summary for a cutting series, built like the piece reader but filtered on
        /// kpp.CuttingSeri. Unlike the other three readers, this loop has no try/catch, so a value
        /// that fails to convert throws out of the method and no table is returned.
        /// </summary>
        public static DataTable GetCuttingCuttingSeriesProsess(string Provider, string SeriOids)
        {
            sqlFirebird sqlFirebirdDb = new sqlFirebird();
            string SQLStr = "";
            SQLStr = @"SELECT 
 op.""Code"" as OPCODE, op.""Name"" AS OPNAME, p.""Code"" AS PCODE
, p.""Name"" AS PNAME, p.""UserCount"" CALISANSAYISI, SUM(kpp.""ProsesSuresi"") AS ISLEM
 , SUM(kpp.""AdamDakika"") AS ADAMDAKIKA 
,(SELECT count(""ProcessMachines"".""Oid"")
 FROM ""ProcessMachines""
 where ""ProcessMachines"".""Process""=p.""Oid"" and ""ProcessMachines"".""GCRecord"" is null) as MAKINAADET
 FROM ""CuttingPiecesProses"" as kpp
 left join ""CuttingPieces"" as cp on kpp.""CuttingPieces"" = cp.""Oid""
left join ""Process"" as p on kpp.""Process"" = p.""Oid""
left join ""Operations"" as op on p.""Operations"" = op.""Oid"" 
where kpp.""CuttingSeri"" ='" + (SeriOids ?? "").Replace("'", "''") + @"'
and kpp.""GCRecord"" is null
GROUP BY  p.""Oid"", p.""UserCount"",op.""Code"", op.""Name"", p.""Code"", p.""Name""";


            DataTable processTable = new DataTable();
            processTable.Columns.Add("OPCODE", typeof(string));
            processTable.Columns.Add("OPNAME", typeof(string));

            processTable.Columns.Add("PCODE", typeof(string));
            processTable.Columns.Add("PNAME", typeof(string));

            processTable.Columns.Add("ISLEM", typeof(TimeSpan));
            processTable.Columns.Add("ISLEMSURESI", typeof(double));
            processTable.Columns.Add("ADAMDAKIKA", typeof(double));
            processTable.Columns.Add("CALISANSAYISI", typeof(double));
            processTable.Columns.Add("MAKINAADET", typeof(double));

            DataTable tbl = sqlFirebirdDb.TabloCek(SQLStr, Provider);
            for (int i = 0; i < tbl.Rows.Count; i++)
            {
                DataRow processRow = processTable.NewRow();
                processRow["OPCODE"] = tbl.Rows[i]["OPCODE"].ToString();
                processRow["OPNAME"] = tbl.Rows[i]["OPNAME"].ToString();
                processRow["PCODE"] = tbl.Rows[i]["PCODE"].ToString();
                processRow["PNAME"] = tbl.Rows[i]["PNAME"].ToString();
                double Islemsuresi = Convert.ToDouble(tbl.Rows[i]["ISLEM"].ToString());
                processRow["ISLEMSURESI"] = Islemsuresi;
                processRow["ADAMDAKIKA"] = Convert.ToDouble(tbl.Rows[i]["ADAMDAKIKA"].ToString());
                processRow["CALISANSAYISI"] = tbl.Rows[i]["CALISANSAYISI"] is DBNull ? 0 : Convert.ToDouble(tbl.Rows[i]["CALISANSAYISI"].ToString());
                processRow["MAKINAADET"] = Convert.ToDouble(tbl.Rows[i]["MAKINAADET"].ToString());


                TimeSpan time1 = TimeSpan.FromMinutes(Islemsuresi);
                processRow["ISLEM"] = time1.ToString();



                processTable.Rows.Add(processRow);
            }
            return processTable;
        }


        /// <summary>
        /// Reports whether the product is linked, through VariantVariant_ProductProduct, to at
        /// least one Variant with IsActive = 1 and no GCRecord. With no such links the count is 0
        /// and the result is false.
        /// </summary>
        public static bool GetVariantBool(string Provider, string ProductOid)
        {
            sqlFirebird sqlFirebirdDb = new sqlFirebird();
            bool hasVariant = false;
            string sqlVariantVariant_Product = @"select 
Count(v.""Oid"") as TOTAL
from ""Product"" as p
 inner join ""VariantVariant_ProductProduct"" as vp on vp.""Product""=p.""Oid""
inner join ""Variant""
 as v on v.""Oid""=vp.""Variant""
where v.""GCRecord"" is null and p.""Oid""='" + (ProductOid ?? "").Replace("'", "''") + "' and v.\"IsActive\"=1";

            // A null row from Satir is treated the same as a count of zero.
            DataRow row = sqlFirebirdDb.Satir(sqlVariantVariant_Product, Provider);
            if (row != null)
            {
                if (Convert.ToInt32(row["TOTAL"]) > 0)
                {
                    hasVariant = true;
                }
            }
            return hasVariant;
        }

        /// <summary>
        /// Writes reservations for the product-tree rows of one cutting record whose
        /// ProcessNameTobeReserved equals Process. Type selects the tree: 0 for a piece, 1 for a
        /// package, 2 for a model. Any other value leaves the tree empty, so nothing is written.
        /// Matching rows with ProcessTobeReserved "1" each add one planning-form detail at once.
        /// Matching rows that also have ProcessConsumablesActive "1" become output lines of a
        /// single product document.
        /// </summary>
        public static void SetRezerve(string Provider, string Process, int Type, string Oid, string PlanOid, double Quantity)
        {
            ErpTool erpTool = new ErpTool();
            DataTable product = new DataTable();

            // Header of the document that collects the consumable lines. It is saved only after
            // the loop, and only if at least one line was added.
            ErpTool.clsProductDocument newProductDocument = new ErpTool.clsProductDocument();
            newProductDocument.CreateDate = DateTime.Now;
            newProductDocument.ProductDocumentFicheType = 2;
            newProductDocument.FicheType = 20;
            newProductDocument.CurrencyStatu = 0;
            List<ErpTool.clsProductLine> productLine = new List<ErpTool.clsProductLine>();

            // Only the piece tree receives Quantity. The package and model trees are built with an
            // empty third argument, and their row quantities are multiplied by Quantity further
            // down.
            if (Type == 0)
            {
                product = GetCuttingCuttingPiecesProductTree(Provider, Oid, Quantity);
            }
            if (Type == 1)
            {
                product = GetCuttingCuttingPackageProductTree(Provider, Oid, "");
            }
            if (Type == 2)
            {
                product = GetCuttingModulProductTree(Provider, Oid, "");
            }
            for (int i = 0; i < product.Rows.Count; i++)
            {
                // The consumables check sits inside this test, so a row needs ProcessTobeReserved
                // "1" before it can produce a document line.
                if (product.Rows[i]["ProcessTobeReserved"].ToString() == "1")
                {
                    if (product.Rows[i]["ProcessNameTobeReserved"].ToString() == Process)
                    {
                        ErpTool.clsPlanFormProductDetail planFormProductDetail = new ErpTool.clsPlanFormProductDetail();
                        planFormProductDetail.Date = DateTime.Now;
                        planFormProductDetail.PlaningForm = PlanOid;
                        planFormProductDetail.Product = product.Rows[i]["POID"].ToString();
                        planFormProductDetail.UnitSet2 = product.Rows[i]["UNITSET2"].ToString();
                        planFormProductDetail.UnitSet = product.Rows[i]["UNITSET"].ToString();
                        // For a piece, the tree's QUANTITY and HOMEQUANTITY are used as they
                        // stand. For a package or model they are scaled: Quantity 5 with QUANTITY
                        // 2 gives OutQuantity 10.
                        if (Type == 0)
                        {
                            planFormProductDetail.OutQuantity = Convert.ToDouble(product.Rows[i]["QUANTITY"]);
                            planFormProductDetail.OutBaseUnitQuantity = Convert.ToDouble(product.Rows[i]["HOMEQUANTITY"]);
                        }
                        else
                        {
                            planFormProductDetail.OutBaseUnitQuantity= (Quantity * Convert.ToDouble(product.Rows[i]["HOMEQUANTITY"]));
                            planFormProductDetail.OutQuantity = (Quantity * Convert.ToDouble(product.Rows[i]["QUANTITY"]));
                        }
                        // Each detail is saved as soon as it is built, so details can be written
                        // even when no product document follows.
                        erpTool.PlanFormProductDetailAdd(planFormProductDetail, Provider);
                    }
                    if (product.Rows[i]["ProcessConsumablesActive"].ToString() == "1")
                    {
                        if (product.Rows[i]["ProcessNameTobeReserved"].ToString() == Process)
                        {
                            ErpTool.clsProductLine productLineAdd = new ErpTool.clsProductLine();


                            // The product record supplies UnitSet, the product type and
                            // NumberOfFloors for the line. The line's UnitSet therefore comes from
                            // the product, while UnitSet2 comes from the tree row.
                            DataRow rowproduct = erpTool.GetProduct(product.Rows[i]["POID"].ToString(), Provider);
                            productLineAdd.CurrencyStatu = 0;
                            productLineAdd.Date = DateTime.Now;
                            productLineAdd.FicheType = 20;
                            productLineAdd.Product = product.Rows[i]["POID"].ToString();
                            productLineAdd.UnitSet2 = product.Rows[i]["UNITSET2"].ToString();
                            productLineAdd.UnitSet = rowproduct["UnitSet"].ToString();
                            productLineAdd.PrdoductType = Convert.ToInt32(rowproduct["PrdoductType"].ToString());
                            // Multiplier for the line quantity. For a piece, Quantity / Quantity
                            // is 1 for any nonzero Quantity, so the tree's QUANTITY is used
                            // directly; for a package or model the full Quantity is applied.
                            double Quantitys = 1;
                            if (Type == 0)
                            {
                                Quantitys = (Quantity / Quantity);
                            }
                            else
                            {
                                Quantitys = Quantity;
                            }
                            productLineAdd.Quantity = Quantitys * Convert.ToDouble(product.Rows[i]["QUANTITY"]);
                            // When the two unit sets are equal, the base quantity is the same as
                            // the line quantity.
                            if (productLineAdd.UnitSet == productLineAdd.UnitSet2)
                            {
                                productLineAdd.BaseUnitQuantity = Quantitys * Convert.ToDouble(product.Rows[i]["QUANTITY"]);
                            }
                            else
                            {
                                if (productLineAdd.UnitSet2 != null)
                                {
                                    if (productLineAdd.UnitSet2 != "")
                                    {
                                        try
                                        {
                                            // With a different, non-empty second unit set, the
                                            // line quantity is divided by the product's
                                            // NumberOfFloors, and 0 is treated as 1: quantity 12
                                            // with NumberOfFloors 4 gives 3. If the conversion
                                            // throws, BaseUnitQuantity keeps whatever value it
                                            // already had.
                                            productLineAdd.BaseUnitQuantity = (Quantitys * Convert.ToDouble(product.Rows[i]["QUANTITY"])) / ((Convert.ToDouble(rowproduct["NumberOfFloors"]) == 0) ? 1 : Convert.ToDouble(rowproduct["NumberOfFloors"]));
                                        }
                                        catch (Exception)
                                        {
                                        }
                                    }
                                    else
                                    {
                                        productLineAdd.BaseUnitQuantity = Quantitys * Convert.ToDouble(product.Rows[i]["QUANTITY"]);
                                    }
                                }
                                else
                                {
                                    productLineAdd.BaseUnitQuantity = Quantitys * Convert.ToDouble(product.Rows[i]["QUANTITY"]);
                                }
                            }
                            // Every consumable line is written with InputAndOutput 1 and the same
                            // FicheType 20 as the document header.
                            productLineAdd.InputAndOutput = 1;
                            productLine.Add(productLineAdd);
                        }
                    }
                }
            }
            // The list is never null at this point, so the Count test alone decides whether the
            // document is created.
            newProductDocument.ProductLine = productLine;
            if (newProductDocument.ProductLine != null)
            {
                if (newProductDocument.ProductLine.Count > 0)
                {
                    erpTool.ProductDocumentAdd(newProductDocument, Provider);
                }
            }
        }
        /// <summary>
        /// Starts the reservation for one work order detail. It reads the detail's Process, its
        /// work order's PlaningForm, and the CuttingPieces, CuttingPackage and CuttingModel links
        /// on the work order's product. Nothing happens if the detail is not found, has a GCRecord,
        /// or has no Process.
        /// </summary>
        public static void SetWorkRezerveProcess(string Provider, string Oid, double Quantity)
        {
            sqlFirebird sqlFirebirdDb = new sqlFirebird();
            // FIRST 1 is Firebird's row limit, so at most one detail row is read even if the joins
            // would return more.
            string sqlstrr = @"SELECT FIRST 1
wo.""PlaningForm"",p.""Oid"",p.""CuttingPieces"",p.""CuttingPackage"",p.""CuttingModel"",wod.""Process""
FROM ""WorkOrderDetail"" as wod
  inner join ""WorkOrder"" as wo on wo.""Oid""=wod.""WorkOrder""
 inner join ""Product"" as p on p.""Oid""=wo.""Product""
where wod.""GCRecord"" is null and wod.""Oid""='" + (Oid ?? "").Replace("'", "''") + @"'";
            DataRow row = sqlFirebirdDb.Satir(sqlstrr, Provider);
            if (row != null)
            {
                if (row["Process"].ToString() != "")
                {
                    // Only one link is used, in the order piece, then package, then model. Each
                    // maps to SetRezerve Type 0, 1 or 2. A product with none of them gets no
                    // reservation.
                    if (row["CuttingPieces"].ToString() != "")
                    {
                        ProductTreeClass.SetRezerve(Provider, row["Process"].ToString(), 0, row["CuttingPieces"].ToString(), row["PlaningForm"].ToString(), Quantity);
                    }
                    else if (row["CuttingPackage"].ToString() != "")
                    {
                        ProductTreeClass.SetRezerve(Provider, row["Process"].ToString(), 1, row["CuttingPackage"].ToString(), row["PlaningForm"].ToString(), Quantity);
                    }
                    else if (row["CuttingModel"].ToString() != "")
                    {
                        ProductTreeClass.SetRezerve(Provider, row["Process"].ToString(), 2, row["CuttingModel"].ToString(), row["PlaningForm"].ToString(), Quantity);
                    }
                }
            }
        }
    }
}
