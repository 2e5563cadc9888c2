/*
 * Helpers for Firebird that open their own connection from the given connection string on each
 * call, run one statement, close the connection and return the result, so nothing is kept between
 * calls. GetTask uses Isle for non-queries and TabloCek for queries, and Satir builds on TabloCek.
 * Errors are rethrown, so callers see the Firebird exception.
 */
using System.Data;
using FirebirdSql.Data.FirebirdClient;

namespace Mobile_Socket
{
    public class sqlFirebird
    {
        /// <summary>
        /// Returns a connection that is already open; the caller owns it and must dispose it.
        /// </summary>
        public FbConnection Baglan(string provider)
        {
            FbConnection fb = new FbConnection(provider);
            fb.Open();
            return fb;
        }

        public DataTable TabloCek(string sql, string provider)
        {
            try
            {
                using FbConnection fb = new FbConnection(provider);
                // Clearing the pool for this connection string before Open means each call gets a
                // new physical connection rather than a pooled one.
                FbConnection.ClearPool(fb);
                if (fb.State == ConnectionState.Closed) fb.Open();
                DataTable dt = new DataTable();
                using FbDataAdapter fbAdap = new FbDataAdapter(sql, fb);

                // CommandTimeout is in seconds, so 30000 lets a query run about 8 hours 20
                // minutes; Isle uses 500 seconds.
                fbAdap.SelectCommand.CommandTimeout = 30000;
                fbAdap.Fill(dt);
                if (fb.State == ConnectionState.Open) fb.Close();
                GC.Collect(999, GCCollectionMode.Optimized);
                GC.WaitForPendingFinalizers();
                return dt;
            }
            catch (Exception)
            {
                throw;
            }

        }
        /// <summary>
        /// Works like TabloCek but fills a DataSet and names the filled table after Tablo.
        /// </summary>
        public DataSet DataSetCek(string sql, string Tablo, string provider)
        {
            try
            {
                using FbConnection fb = new FbConnection(provider);
                FbConnection.ClearPool(fb);
                if (fb.State == ConnectionState.Closed) fb.Open();
                DataSet ds = new DataSet();
                using FbDataAdapter fbAdap = new FbDataAdapter(sql, fb);
                fbAdap.SelectCommand.CommandTimeout = 30000;
                fbAdap.Fill(ds, Tablo);
                if (fb.State == ConnectionState.Open) fb.Close();
                GC.Collect(999, GCCollectionMode.Optimized);
                GC.WaitForPendingFinalizers();
                return ds;
            }
            catch (Exception)
            {
                throw;

            }

        }
        public DataRow Satir(string sql, string provider)
        {
            try
            {
                // An empty result makes Rows[0] throw IndexOutOfRangeException, which becomes
                // null; any other error propagates.
                return TabloCek(sql, provider).Rows[0];
            }
            catch (IndexOutOfRangeException)
            {
                return null;
            }
        }
        public void Isle(string sql, string provider)
        {

            try
            {
                using FbConnection fb = new FbConnection(provider);
                FbConnection.ClearPool(fb);
                if (fb.State == ConnectionState.Closed) fb.Open();
                using FbCommand fbcmd = new FbCommand(sql, fb);
                // Runs one non-query in its own connection with a 500-second timeout and discards
                // the affected row count.
                fbcmd.CommandTimeout = 500;
                fbcmd.ExecuteNonQuery();

                if (fb.State == ConnectionState.Open) fb.Close();
                GC.Collect(999, GCCollectionMode.Optimized);
                GC.WaitForPendingFinalizers();
            }
            catch (Exception)
            {
                throw;
            }


        }
    }
}
