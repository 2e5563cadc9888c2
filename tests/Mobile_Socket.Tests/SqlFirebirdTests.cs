/*
 * Tests the sqlFirebird helper against a new database from TestDb.Create. They open a connection
 * with Baglan, write rows with Isle, and read them back with TabloCek, DataSetCek and Satir. Satir
 * must yield null when no row matches, and Firebird errors must reach the caller as FbException.
 * ClassConvertToDataTable must turn a list of anonymous objects into a table with one typed column
 * per property, storing nulls as DBNull.
 */
using System.Data;
using FirebirdSql.Data.FirebirdClient;
using Mobile_Socket.UretimGiris;
using Xunit;

namespace Mobile_Socket.Tests
{
    public class SqlFirebirdTests
    {
        [Fact]
        public void WritesAndReadsThroughEveryCall()
        {
            var cs = TestDb.Create();
            var fb = new sqlFirebird();
            // Only the state is checked; the using disposes the connection that Baglan returns.
            using (var con = fb.Baglan(cs))
                Assert.Equal(ConnectionState.Open, con.State);

            fb.Isle("insert into \"Currency\" (\"Oid\",\"Code\",\"Description\",\"Default\") values ('c1','TL','Lira',1)", cs);
            // Two rows, only one with Default 1, so the filtered queries below can tell a match
            // from the rest.
            fb.Isle("insert into \"Currency\" (\"Oid\",\"Code\",\"Description\",\"Default\") values ('c2','USD','Dolar',0)", cs);

            var dt = fb.TabloCek("select \"Code\" from \"Currency\" order by \"Code\"", cs);
            Assert.Equal(new[] { "TL", "USD" }, dt.AsEnumerable().Select(r => r["Code"].ToString()));

            var ds = fb.DataSetCek("select \"Oid\",\"Description\" from \"Currency\" where \"Default\"=1", "Para", cs);
            Assert.Equal("Lira", ds.Tables["Para"].Rows.Cast<DataRow>().Single()["Description"]);

            Assert.Equal("c2", fb.Satir("select \"Oid\" from \"Currency\" where \"Code\"='USD'", cs)["Oid"]);
            // No EUR row exists, so Satir must return null rather than throw.
            Assert.Null(fb.Satir("select \"Oid\" from \"Currency\" where \"Code\"='EUR'", cs));
        }

        [Fact]
        public void FailingStatementsReachTheCaller()
        {
            var cs = TestDb.Create();
            var fb = new sqlFirebird();
            var insert = "insert into \"Currency\" (\"Oid\",\"Code\") values ('c1','TL')";
            fb.Isle(insert, cs);
            // The test expects running the same insert again, with Oid 'c1', to raise FbException.
            Assert.ThrowsAny<FbException>(() => fb.Isle(insert, cs));
            Assert.ThrowsAny<FbException>(() => fb.TabloCek("select * from \"NoSuchTable\"", cs));
            Assert.ThrowsAny<FbException>(() => fb.DataSetCek("select * from \"NoSuchTable\"", "T", cs));
            Assert.ThrowsAny<FbException>(() => fb.Satir("select * from \"NoSuchTable\"", cs));
        }

        [Fact]
        public void ConvertToDataTableMakesOneColumnPerProperty()
        {
            // The second element has a null string and a null double?, so the DBNull conversion is
            // checked for both a reference type and a nullable value type.
            var list = new[] { new { Name = "a", Qty = (double?)2.5, When = new DateTime(2024, 1, 2) },
                               new { Name = (string)null, Qty = (double?)null, When = new DateTime(2024, 1, 3) } };
            var dt = new ClassConvertToDataTable().ConvertToDataTable(list);
            Assert.Equal(new[] { "Name", "Qty", "When" }, dt.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            // Qty is declared double?, yet the column must be plain double, because a DataColumn
            // cannot hold a Nullable type.
            Assert.Equal(typeof(double), dt.Columns["Qty"].DataType);
            Assert.Equal(typeof(DateTime), dt.Columns["When"].DataType);
            Assert.Equal(2.5, dt.Rows[0]["Qty"]);
            Assert.Equal(DBNull.Value, dt.Rows[1]["Name"]);
            Assert.Equal(DBNull.Value, dt.Rows[1]["Qty"]);
            Assert.Equal(new DateTime(2024, 1, 3), dt.Rows[1]["When"]);
        }
    }
}
