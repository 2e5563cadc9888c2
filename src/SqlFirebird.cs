using System.Data;
using FirebirdSql.Data.FirebirdClient;

namespace Mobile_Socket
{
    public class sqlFirebird
    {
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
                FbConnection fb = new FbConnection(provider);
                FbConnection.ClearPool(fb);
                if (fb.State == ConnectionState.Closed) fb.Open();
                DataTable dt = new DataTable();
                FbDataAdapter fbAdap = new FbDataAdapter(sql, fb);

                fbAdap.SelectCommand.CommandTimeout = 30000;
                fbAdap.Fill(dt);
                if (fb.State == ConnectionState.Open) fb.Close();
                GC.Collect(999, GCCollectionMode.Optimized);
                GC.WaitForPendingFinalizers();
                return dt;
            }
            catch (Exception ex)
            {
                return null;
            }

        }
        public DataSet DataSetCek(string sql, string Tablo, string provider)
        {
            try
            {
                FbConnection fb = new FbConnection(provider);
                FbConnection.ClearPool(fb);
                if (fb.State == ConnectionState.Closed) fb.Open();
                DataSet ds = new DataSet();
                FbDataAdapter fbAdap = new FbDataAdapter(sql, fb);
                fbAdap.Fill(ds, Tablo);
                fbAdap.SelectCommand.CommandTimeout = 30000;
                if (fb.State == ConnectionState.Open) fb.Close();
                GC.Collect(999, GCCollectionMode.Optimized);
                GC.WaitForPendingFinalizers();
                return ds;
            }
            catch (Exception ex)
            {
                return null;

            }

        }
        public DataRow Satir(string sql, string provider)
        {
            try
            {
                DataRow dr = TabloCek(sql, provider).Rows[0];
                return dr;
            }
            catch (Exception ex)
            {
                return null;
            }
        }
        public void Isle(string sql, string provider)
        {

            try
            {
                FbConnection fb = new FbConnection(provider);
                FbConnection.ClearPool(fb);
                if (fb.State == ConnectionState.Closed) fb.Open();
                FbCommand fbcmd = new FbCommand(sql, fb);
                fbcmd.CommandTimeout = 500;
                fbcmd.ExecuteNonQuery();

                if (fb.State == ConnectionState.Open) fb.Close();
                GC.Collect(999, GCCollectionMode.Optimized);
                GC.WaitForPendingFinalizers();
            }
            catch (Exception ex)
            {

            }


        }
    }
}
