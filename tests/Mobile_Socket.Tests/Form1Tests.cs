/*
 * Drives the main window Form1 without user input. Private controls, fields and event handlers are
 * reached by reflection through Field and Call, and the saved login lives under the LANVONO key of
 * HKEY_CURRENT_USER. Tests that log in start a ServiceRun with tasks and get a logged-in form from
 * ServiceRun.LoggedIn. They then wait for the database change or read the answer the form posted
 * back. Sharing the Form1 collection with DepoCikisTests keeps tests that use the registry key and
 * the local service from running at the same time.
 */
using System.ComponentModel;
using System.Reflection;
using Microsoft.Win32;
using Xunit;

namespace Mobile_Socket.Tests
{
    [Collection("Form1")]
    public class Form1Tests
    {
        /// <summary>
        /// Reads a non-public instance field by name. A wrong name makes GetField return null, and
        /// the call then throws NullReferenceException.
        /// </summary>
        internal static T Field<T>(object form, string name) =>
            (T)form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);

        /// <summary>
        /// Invokes a non-public instance method. An exception inside it arrives wrapped in
        /// TargetInvocationException.
        /// </summary>
        internal static void Call(object form, string name, params object[] args) =>
            form.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, args);

        [Fact]
        public void MainWindowShowsSavedLogin()
        {
            // The password is written here as plain text, and the empty textBox3 below shows that
            // Form1_Load does not display such a value.
            var key = Registry.CurrentUser.CreateSubKey("LANVONO");
            key.SetValue("username", "ali");
            key.SetValue("tax", "1234567890");
            key.SetValue("password", "gizli");

            using (var form = new Form1())
            {
                // Form1_Load is called by hand, with the form as sender, because the form is never
                // shown.
                Call(form, "Form1_Load", form, EventArgs.Empty);
                Assert.Equal("VALRERA Socket", form.Text);
                Assert.NotNull(form.Icon);
                Assert.Equal("Çalıştır", Field<Button>(form, "btnTestStart").Text);
                Assert.Equal("ali", Field<TextBox>(form, "textBox1").Text);
                Assert.Equal("1234567890", Field<TextBox>(form, "textBox2").Text);
                Assert.Equal("", Field<TextBox>(form, "textBox3").Text);
            }
        }

        [Fact]
        public void LoginSavesCredentialsAndStartsPolling()
        {
            // The false argument lets the delete pass when the key is missing, so the test starts
            // with no saved login.
            Registry.CurrentUser.DeleteSubKeyTree("LANVONO", false);
            using (new ServiceRun())
            using (var form = ServiceRun.LoggedIn())
            {
                var key = Registry.CurrentUser.OpenSubKey("LANVONO");
                Assert.Equal("ali", key.GetValue("username"));
                Assert.Equal("1234567890", key.GetValue("tax"));
                // The password is not stored as typed, yet a new form's Form1_Load fills textBox3
                // with it again, so it is saved in a form that loading turns back.
                Assert.DoesNotContain("gizli", (string)key.GetValue("password"));
                using (var fresh = new Form1())
                {
                    Call(fresh, "Form1_Load", fresh, EventArgs.Empty);
                    Assert.Equal("gizli", Field<TextBox>(fresh, "textBox3").Text);
                }
                var button = Field<Button>(form, "btnTestStart");
                // Once logged in, the start button shows its running text and is disabled, and
                // backgroundWorker1 is busy.
                Assert.Equal("Çalışıyor", button.Text);
                Assert.False(button.Enabled);
                Assert.True(Field<BackgroundWorker>(form, "backgroundWorker1").IsBusy);
            }
        }

        [Fact]
        public void WrongCredentialsAreRefusedAndNotSaved()
        {
            // Deletes any saved login, so a null from ReadFromRegistry below can only mean the
            // failed login saved nothing.
            Registry.CurrentUser.DeleteSubKeyTree("LANVONO", false);
            using (new ServiceRun())
            using (var form = new Form1())
            {
                Field<TextBox>(form, "textBox1").Text = "ali";
                Field<TextBox>(form, "textBox2").Text = "1234567890";
                Field<TextBox>(form, "textBox3").Text = "yanlis";
                // Login is private and takes no arguments. Invoked directly with a wrong password,
                // it returns false and the button keeps its start text.
                var login = typeof(Form1).GetMethod("Login", BindingFlags.NonPublic | BindingFlags.Instance);
                Assert.False((bool)login.Invoke(form, null));
                Assert.Null(form.ReadFromRegistry("username"));
                Assert.Equal("Çalıştır", Field<Button>(form, "btnTestStart").Text);
            }
        }

        [Fact]
        public void MinimisingHidesToTrayAndTrayClickRestores()
        {
            using (var form = new Form1())
            {
                // The form must be shown before minimising can hide it. WaitFor pumps
                // Application.DoEvents so the window messages behind the hide are handled on this
                // thread.
                form.Show();
                form.WindowState = FormWindowState.Minimized;
                var tray = Field<NotifyIcon>(form, "notifyIcon1");
                Assert.True(ServiceRun.WaitFor(() => { Application.DoEvents(); return !form.Visible; }, 10));
                Assert.True(tray.Visible);

                // A click on the tray icon shows the form again in Normal state and hides the
                // icon.
                Call(form, "NotifyIcon1_Click", tray, EventArgs.Empty);
                Assert.True(form.Visible);
                Assert.Equal(FormWindowState.Normal, form.WindowState);
                Assert.False(tray.Visible);
            }
        }

        [Fact]
        public void InsertAndUpdateTasksChangeTheDatabase()
        {
            var cs = TestDb.Create();
            var oid = Guid.NewGuid().ToString();
            // The update finds its row only after the insert has run, so seeing Dolar shows that
            // both task types 1 and 2 reached the database.
            using (new ServiceRun(
                new { postguid = "t1", type = 1, sqlconnection = cs, sqlstring = "insert into \"Currency\" (\"Oid\",\"Code\") values ('" + oid + "','USD')" },
                new { postguid = "t2", type = 2, sqlconnection = cs, sqlstring = "update \"Currency\" set \"Description\"='Dolar' where \"Oid\"='" + oid + "'" }))
            using (ServiceRun.LoggedIn())
            {
                Assert.True(ServiceRun.WaitFor(() => "Dolar".Equals(TestDb.Scalar(cs, "select \"Description\" from \"Currency\" where \"Oid\"=@p0", oid))));
            }
        }

        [Fact]
        public void QueryTasksPostRowsBackAsJson()
        {
            var cs = TestDb.Create();
            TestDb.Exec(cs, "insert into \"Currency\" (\"Oid\",\"Code\") values (@p0,'EUR')", Guid.NewGuid().ToString());
            var select = "select \"Code\" from \"Currency\"";
            using (var run = new ServiceRun(
                new { postguid = "q3", type = 3, sqlconnection = cs, sqlstring = select },
                new { postguid = "q4", type = 4, sqlconnection = cs, sqlstring = select }))
            using (ServiceRun.LoggedIn())
            {
                // Task types 3 and 4 both post the rows back as a JSON array of objects keyed by
                // column name.
                Assert.Equal("[{\"Code\":\"EUR\"}]", run.Answer("q3"));
                Assert.Equal("[{\"Code\":\"EUR\"}]", run.Answer("q4"));
            }
        }

        [Fact]
        public void FailingTasksPostAFailureAnswer()
        {
            var cs = TestDb.Create();
            // TestDb.Insert returns the Oid it wrote, so task f1 inserts a second row with that
            // same Oid. Task f3 selects a column Currency does not have. Each answer is a JSON
            // object that begins with success false.
            var oid = TestDb.Insert(cs, "Currency", "Code", "EUR");
            using (var run = new ServiceRun(
                new { postguid = "f1", type = 1, sqlconnection = cs, sqlstring = "insert into \"Currency\" (\"Oid\",\"Code\") values ('" + oid + "','USD')" },
                new { postguid = "f3", type = 3, sqlconnection = cs, sqlstring = "select \"Kod\" from \"Currency\"" }))
            using (ServiceRun.LoggedIn())
            {
                Assert.StartsWith("{\"success\":false,", run.Answer("f1"));
                Assert.StartsWith("{\"success\":false,", run.Answer("f3"));
            }
        }
    }
}
