using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace Mobile_Socket.Tests
{
    [Collection("Form1")]
    public class Form1Tests
    {
        internal static T Field<T>(object form, string name) =>
            (T)form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);

        internal static void Call(object form, string name, params object[] args) =>
            form.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, args);

        [Fact]
        public void MainWindowShowsSavedLogin()
        {
            var key = Registry.CurrentUser.CreateSubKey("LANVONO");
            key.SetValue("username", "ali");
            key.SetValue("tax", "1234567890");
            key.SetValue("password", "gizli");

            using (var form = new Form1())
            {
                Call(form, "Form1_Load", form, EventArgs.Empty);
                Assert.Equal("VALRERA Socket", form.Text);
                Assert.NotNull(form.Icon);
                Assert.Equal("Çalıştır", Field<Button>(form, "btnTestStart").Text);
                Assert.Equal("ali", Field<TextBox>(form, "textBox1").Text);
                Assert.Equal("1234567890", Field<TextBox>(form, "textBox2").Text);
                Assert.Equal("gizli", Field<TextBox>(form, "textBox3").Text);
            }
        }
    }
}
