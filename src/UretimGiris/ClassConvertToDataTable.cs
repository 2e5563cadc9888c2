/*
 * Builds a DataTable by reflection: the columns come from the public properties of the first
 * element's runtime type, and each element becomes one row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;

namespace Mobile_Socket.UretimGiris
{
    internal class ClassConvertToDataTable
    {
        public DataTable ConvertToDataTable<T>(IEnumerable<T> varlist)
        {
            DataTable dtReturn = new DataTable();

            // column names 
            PropertyInfo[] oProps = null;

            // A null sequence gives the same result as an empty one: a table with no columns and
            // no rows.
            if (varlist == null) return dtReturn;

            foreach (T rec in varlist)
            {
                // Use reflection to get property names, to create table, Only first time, others 
                if (oProps == null)
                {
                    oProps = rec.GetType().GetProperties();
                    foreach (PropertyInfo pi in oProps)
                    {
                        Type colType = pi.PropertyType;

                        // DataColumn rejects Nullable types, so a property of type int? becomes an
                        // int column and its nulls are stored as DBNull.
                        if ((colType.IsGenericType) && (colType.GetGenericTypeDefinition() == typeof(Nullable<>)))
                        {
                            colType = colType.GetGenericArguments()[0];
                        }

                        dtReturn.Columns.Add(new DataColumn(pi.Name, colType));
                    }
                }

                DataRow dr = dtReturn.NewRow();

                // Later elements are read with the first element's PropertyInfo objects, so every
                // element must share that type.
                foreach (PropertyInfo pi in oProps)
                {
                    dr[pi.Name] = pi.GetValue(rec, null) == null ? DBNull.Value : pi.GetValue
                    (rec, null);
                }

                dtReturn.Rows.Add(dr);
            }
            return dtReturn;
        }
    }
}
