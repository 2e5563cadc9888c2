namespace Mobile_Socket
{
    /// <summary>
    /// Uygulama başlangıç ayarları: görsel stiller açılır, varsayılan metin çizimi kullanılır.
    /// </summary>
    internal static class ApplicationConfiguration
    {
        public static void Initialize()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
        }
    }
}
