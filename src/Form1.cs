/*
 * Logs a user in to a remote socket service and then polls that service for tasks, which it runs
 * against Firebird databases before posting the results back. On load the form fills the three
 * input boxes from the current user's registry, and the stored password is unprotected with DPAPI.
 * The button calls Login, which sets company_id and saves the credentials. Only after that does it
 * start the background worker, whose loop passes company_id to GetTask. GetTask chooses an action
 * by the task's type and answers through SetTask under the task's postguid. Minimizing the window
 * hides it to the tray icon, and clicking the icon restores it.
 */
using Mobile_Socket.UretimGiris;
using Newtonsoft.Json;
using System.ComponentModel;
using System.Data;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Mobile_Socket
{


    public partial class Form1 : Form
    {
        private static readonly HttpClient client = new HttpClient();
        /// <summary>
        /// Written by Login from the token's company_id and read by the worker loop; it stays 0
        /// until a login succeeds, and the worker starts only after that write.
        /// </summary>
        private int company_id = 0;
        // Soket servisinin adresi: SOCKET_SERVICE_URL ortam değişkeni, yoksa asıl servis.
        private static string ServiceUrl => Environment.GetEnvironmentVariable("SOCKET_SERVICE_URL") ?? "https://socket-service.example/socket/";
        public Form1()
        {
            InitializeComponent();
            // The tray icon reuses the form's icon and stays hidden until the form is minimized;
            // this must follow InitializeComponent, which sets Visible to true.
            notifyIcon1.Icon = Icon;
            notifyIcon1.Visible = false;
            notifyIcon1.Click += NotifyIcon1_Click;
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            try
            {
                // ReadFromRegistry returns null when the value is absent, so on a first run the
                // boxes stay empty.
                textBox1.Text = ReadFromRegistry("username") != null ? ReadFromRegistry("username").ToString() : "";
                textBox2.Text = ReadFromRegistry("tax") != null ? ReadFromRegistry("tax").ToString() : "";
                // The password is kept as Base64 of DPAPI-protected UTF-8 bytes bound to the
                // current Windows user; bad Base64 or a blob another user protected throws, and
                // the catch below then leaves the password box empty.
                textBox3.Text = ReadFromRegistry("password") != null ? Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(ReadFromRegistry("password").ToString()), null, DataProtectionScope.CurrentUser)) : "";
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Undoes each step of Form1_Resize: shows the window, restores it, hides the tray icon and
        /// puts the form back in the taskbar.
        /// </summary>
        private void NotifyIcon1_Click(object? sender, EventArgs e)
        {
            Show();
            WindowState = FormWindowState.Normal;
            notifyIcon1.Visible = false;
            ShowInTaskbar = true;
        }

        private void btnTestStart_Click(object sender, EventArgs e)
        {
            // Login blocks the UI thread until the service replies; the button stays disabled
            // afterwards, so RunWorkerAsync, which throws while the worker is busy, is called
            // once.
            if (Login())
            {
                btnTestStart.Enabled = false;
                btnTestStart.Text = "Çalışıyor";
                backgroundWorker1.RunWorkerAsync();
            }
            else
            {
                MessageBox.Show("Kullanıcı Bilgileri Yanlış");
            }
        }

        #region Sistem Protokol Kontrolcülerim
        /// <summary>
        /// Returns the value as a string, or null when the subkey or value is missing; OpenSubKey
        /// and GetValue then return null, and the resulting exception is caught here.
        /// </summary>
        public object ReadFromRegistry(string keyName)
        {
            try
            {
                return Microsoft.Win32.Registry.CurrentUser.OpenSubKey("LANVONO").GetValue(keyName).ToString();
            }
            catch (Exception)
            {
                return null;
            }
        }

        public void SaveToRegistry(string keyName, object value)
        {
            // CreateSubKey opens the subkey or creates it first, so the first successful login
            // creates it.
            Microsoft.Win32.Registry.CurrentUser.CreateSubKey("LANVONO").SetValue(keyName, value);
        }

        private bool Login()
        {

            try
            {
                // Posts username, password and tax as JSON and waits for the reply synchronously;
                // any exception, such as a network failure, a non-JSON body or a missing content
                // or token, counts as a failed login.
                string url = ServiceUrl + "Client/SocketLogin";
                var content = new
                {
                    username = textBox1.Text,
                    password = textBox3.Text,
                    tax = textBox2.Text
                };
                var jsonString = System.Text.Json.JsonSerializer.Serialize(content);
                using (var httpContent = new StringContent(jsonString, Encoding.UTF8, "application/json"))
                {
                    using (var httpClient = new HttpClient())
                    {
                        var response = httpClient.PostAsync(url, httpContent).GetAwaiter().GetResult();
                        var responseString = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                        var jsonResponse = System.Text.Json.JsonSerializer.Deserialize<JsonResponse>(responseString);

                        if (jsonResponse.success)
                        {
                            // company_id arrives as a string; a non-numeric value throws here, so
                            // the login fails before any credential is saved.
                            company_id = Convert.ToInt32(jsonResponse.content.token.company_id);
                            SaveToRegistry("username", textBox1.Text);
                            SaveToRegistry("tax", textBox2.Text);
                            // Form1_Load reads these values back on the next start, using the same
                            // DPAPI CurrentUser scope for the password.
                            SaveToRegistry("password", Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(textBox3.Text), null, DataProtectionScope.CurrentUser)));
                            return jsonResponse.success;
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
        }


        /// <summary>
        /// Makes one poll: asks Service/Get for the company's next task, runs it and reports the
        /// output through SetTask. It is static and uses only its argument and ServiceUrl, so it
        /// touches no form state from the worker thread.
        /// </summary>
        private static void GetTask(int xCompanyİd)
        {
            // Declared outside the try so that the catch can tell whether a task arrived and can
            // report its failure under that task's postguid.
            ResponseData jsonResponse = null;
            try
            {


                string url = ServiceUrl + "Service/Get";
                var content = new
                {
                    company_id = xCompanyİd
                };
                var jsonString = System.Text.Json.JsonSerializer.Serialize(content);
                using (var httpContent = new StringContent(jsonString, Encoding.UTF8, "application/json"))
                {
                    using (var httpClient = new HttpClient())
                    {
                        var response = httpClient.PostAsync(url, httpContent).GetAwaiter().GetResult();
                        var responseString = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                        // A literal null body means there is no task; an invalid body throws while
                        // jsonResponse is still null, so the catch reports nothing.
                        jsonResponse = System.Text.Json.JsonSerializer.Deserialize<ResponseData>(responseString);
                        if (jsonResponse != null)
                        {
                            sqlFirebird Db = new sqlFirebird();
                            //tur1 sql insert
                            //tur2 sql update

                            //tur3 sql table data postguid göre guid ile gitsin
                            //tur4 sql control data _post guid göre guid ile gitsin
                            //tur5 data aktrastion
                            if (jsonResponse.status == 1)
                            {
                                // Types 1 and 2 run the SQL as a non-query and send no reply
                                // unless the statement throws, in which case the catch reports the
                                // failure.
                                if (jsonResponse.type == 1)
                                {
                                    Db.Isle(jsonResponse.sqlstring, jsonResponse.sqlconnection);
                                }
                                if (jsonResponse.type == 2)
                                {
                                    Db.Isle(jsonResponse.sqlstring, jsonResponse.sqlconnection);
                                }
                                if (jsonResponse.type == 3)
                                {
                                    DataTable dt = Db.TabloCek(jsonResponse.sqlstring, jsonResponse.sqlconnection);
                                    // Newtonsoft writes a DataTable as an array of row objects
                                    // keyed by column name, for example [{"ID":1,"NAME":"x"}].
                                    string tableJson = JsonConvert.SerializeObject(dt);
                                    SetTask(jsonResponse.postguid, tableJson);
                                }
                                if (jsonResponse.type == 4)
                                {
                                    DataTable dt = Db.TabloCek(jsonResponse.sqlstring, jsonResponse.sqlconnection);
                                    string tableJson = JsonConvert.SerializeObject(dt);
                                    SetTask(jsonResponse.postguid, tableJson);
                                }
                                if (jsonResponse.type == 5)
                                {

                                    // Type 5 matches dataclass exactly; an unknown name runs
                                    // nothing and sends no reply. The chosen handler gets
                                    // datavalue, the connection string and sqlstring, and its
                                    // return value is sent back serialized.
                                    if (jsonResponse.dataclass == "UretimdenDepoGiris")
                                    {
                                        ClassUretimDepoGiris uretimgiris = new ClassUretimDepoGiris();
                                        var mesaj = uretimgiris.SetUretimdenGiris(jsonResponse.datavalue, jsonResponse.sqlconnection, jsonResponse.sqlstring);
                                        SetTask(jsonResponse.postguid, JsonConvert.SerializeObject(mesaj));
                                    }
                                    if (jsonResponse.dataclass == "DepoCikis")
                                    {
                                        DepoCikis.DepoCikis depocikis = new DepoCikis.DepoCikis();
                                        var mesaj = depocikis.DepoCikisSave(jsonResponse.datavalue, jsonResponse.sqlconnection, jsonResponse.sqlstring);
                                        SetTask(jsonResponse.postguid, JsonConvert.SerializeObject(mesaj));
                                    }

                                }

                            }
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                // İşlenemeyen görev servise başarısız olarak bildirilir
                if (jsonResponse?.status == 1) SetTask(jsonResponse.postguid, JsonConvert.SerializeObject(new { success = false, msg = ex.Message }));
                // This pause keeps a failing service or database from being retried at the loop's
                // 100 ms rate.
                Thread.Sleep(1000);
            }
        }
        /// <summary>
        /// Posts one result string under the task's postguid. The reply is read but not checked,
        /// and a failure is dropped after a one-second pause, so each result is sent at most once.
        /// </summary>
        private static void SetTask(string xpost_guid, string xjson_data)
        {
            try
            {
                string url = ServiceUrl + "Service/Set";
                var content = new
                {
                    post_guid = xpost_guid,
                    json_data = xjson_data
                };
                var jsonString = System.Text.Json.JsonSerializer.Serialize(content);
                using (var httpContent = new StringContent(jsonString, Encoding.UTF8, "application/json"))
                {
                    using (var httpClient = new HttpClient())
                    {
                        var response = httpClient.PostAsync(url, httpContent).GetAwaiter().GetResult();
                        var responseString = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();


                    }
                }
            }
            catch
            {
                Thread.Sleep(1000);
            }
        }


        #endregion


        private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            // Worker threads come from the thread pool and are background threads, so closing the
            // form ends the process and stops this loop. Each pass makes one GetTask call and
            // waits 100 ms, plus one second for each exception caught.
            while (true)
            {

                GetTask(company_id);
                Thread.Sleep(100);
            }

        }

        private void Form1_Resize(object sender, EventArgs e)
        {
            // Minimizing moves the form to the tray: it leaves the taskbar and hides, and the icon
            // is the only way back.
            if (WindowState == FormWindowState.Minimized)
            {
                ShowInTaskbar = false;
                notifyIcon1.Visible = true;
                Hide();
            }
        }
    }

    public class ResponseData
    {
        /// <summary>
        /// The shape of a task from Service/Get. By default System.Text.Json matches names
        /// case-sensitively, so these lower-case names must match the service's keys exactly.
        /// </summary>
        public string postguid { get; set; }
        public string sqlconnection { get; set; }
        public string sqlstring { get; set; }
        /// <summary>
        /// Only status 1 marks a task to run; type then selects action 1 to 5 in GetTask.
        /// </summary>
        public int status { get; set; }
        public int type { get; set; }
        public string dataclass { get; set; }
        public string datavalue { get; set; }
    }


    #region Json Data Controller
    public partial class Content
    {
        public Token token { get; set; }

    }

    public partial class JsonResponse
    {
        /// <summary>
        /// The reply from Client/SocketLogin; Login reads only success and
        /// content.token.company_id.
        /// </summary>
        public bool success { get; set; }
        public string msg { get; set; }
        public Content content { get; set; }
    }

    public partial class Token
    {
        public string user_token { get; set; }
        /// <summary>
        /// Held as text and converted to int by Login.
        /// </summary>
        public string company_id { get; set; }
    }
    #endregion

}
