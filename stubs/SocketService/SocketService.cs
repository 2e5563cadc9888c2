// STAND-IN: a small local replacement for the remote socket service that commands the clients. It is not
// that service: it serves one account and the tasks of a JSON file, on 127.0.0.1 only, so the client's login,
// task polling and answers can run on this machine.
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SocketServiceStub
{
    public class SocketService
    {
        readonly HttpListener listener = new HttpListener();
        readonly string user, password, tax, companyId, answerFile;
        readonly List<JObject> tasks;

        /// <param name="prefix">e.g. http://127.0.0.1:5080/socket/</param>
        /// <param name="tasksFile">JSON array of tasks, each with its company_id; %VAR% is expanded from the environment</param>
        /// <param name="answerFile">where answers are appended too, or null</param>
        public SocketService(string prefix, string user, string password, string tax, string companyId, string tasksFile, string answerFile)
        {
            this.user = user; this.password = password; this.tax = tax; this.companyId = companyId; this.answerFile = answerFile;
            tasks = tasksFile == null ? new List<JObject>()
                : JArray.Parse(Environment.ExpandEnvironmentVariables(File.ReadAllText(tasksFile))).Cast<JObject>().ToList();
            listener.Prefixes.Add(prefix);
        }

        public void Start()
        {
            listener.Start();
            new Thread(() => { while (listener.IsListening) Serve(); }) { IsBackground = true }.Start();
        }

        public void Stop() => listener.Close();

        void Serve()
        {
            HttpListenerContext ctx;
            try { ctx = listener.GetContext(); } catch (Exception) { return; }
            try
            {
                var body = JObject.Parse(new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd());
                var path = ctx.Request.Url.AbsolutePath;
                object answer;
                if (path.EndsWith("/Client/SocketLogin")) answer = Login(body);
                else if (path.EndsWith("/Service/Get")) answer = NextTask((string)body["company_id"]);
                else if (path.EndsWith("/Service/Set")) answer = Record((string)body["post_guid"], (string)body["json_data"]);
                else { ctx.Response.StatusCode = 404; answer = new { success = false }; }
                var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(answer));
                ctx.Response.ContentType = "application/json";
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            }
            catch (Exception ex)
            {
                ctx.Response.StatusCode = 400;
                Console.Error.WriteLine(ex.Message);
            }
            ctx.Response.Close();
        }

        object Login(JObject body)
        {
            if ((string)body["username"] == user && (string)body["password"] == password && (string)body["tax"] == tax)
                return new { success = true, msg = "Giriş başarılı", content = new { token = new { user_token = Guid.NewGuid().ToString(), company_id = companyId } } };
            return new { success = false, msg = "Kullanıcı bilgileri yanlış", content = (object)null };
        }

        object NextTask(string company)
        {
            JObject task;
            lock (tasks)
            {
                task = tasks.FirstOrDefault(t => (string)t["company_id"] == company);
                if (task == null) return new { status = 0 };
                tasks.Remove(task);
            }
            return new
            {
                postguid = (string)task["postguid"],
                sqlconnection = (string)task["sqlconnection"],
                sqlstring = (string)task["sqlstring"],
                status = 1,
                type = (int)task["type"],
                dataclass = (string)task["dataclass"],
                datavalue = (string)task["datavalue"],
            };
        }

        object Record(string postGuid, string jsonData)
        {
            var line = postGuid + " " + jsonData;
            lock (listener)
            {
                Console.WriteLine(line);
                if (answerFile != null) File.AppendAllText(answerFile, line + Environment.NewLine);
            }
            return new { success = true };
        }
    }
}
