using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SocketServiceStub;

namespace Mobile_Socket.Tests
{
    /// <summary>
    /// Starts the socket service stand-in in-process on a free port with the account ali / 1234567890 /
    /// gizli and the given tasks under a company id of its own, and points Form1 at it.
    /// </summary>
    internal sealed class ServiceRun : IDisposable
    {
        public readonly string Company = new Random().Next(1000, 999999).ToString();
        readonly string answerFile = Path.GetTempFileName();
        readonly SocketService service;

        public ServiceRun(params object[] tasks)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var taskFile = Path.GetTempFileName();
            File.WriteAllText(taskFile, JsonConvert.SerializeObject(tasks.Select(t =>
            {
                var task = JObject.FromObject(t);
                task["company_id"] = Company;
                return task;
            })));
            var url = "http://127.0.0.1:" + port + "/socket/";
            service = new SocketService(url, "ali", "gizli", "1234567890", Company, taskFile, answerFile);
            service.Start();
            Environment.SetEnvironmentVariable("SOCKET_SERVICE_URL", url);
        }

        /// <summary>Fills the three fields and presses "Çalıştır" as a user does.</summary>
        public static Form1 LoggedIn()
        {
            var form = new Form1();
            Form1Tests.Field<TextBox>(form, "textBox1").Text = "ali";
            Form1Tests.Field<TextBox>(form, "textBox2").Text = "1234567890";
            Form1Tests.Field<TextBox>(form, "textBox3").Text = "gizli";
            Form1Tests.Call(form, "btnTestStart_Click", form, EventArgs.Empty);
            return form;
        }

        /// <summary>The json_data the client posted back for postguid, waiting up to 60 s.</summary>
        public string Answer(string postguid)
        {
            string line = null;
            WaitFor(() => (line = File.ReadAllLines(answerFile).FirstOrDefault(l => l.StartsWith(postguid + " "))) != null);
            return line?.Substring(postguid.Length + 1);
        }

        public static bool WaitFor(Func<bool> done, int seconds = 60)
        {
            var end = DateTime.Now.AddSeconds(seconds);
            while (!done())
            {
                if (DateTime.Now > end) return false;
                Thread.Sleep(200);
            }
            return true;
        }

        public void Dispose() => service.Stop();
    }
}
