/*
 * Applies the project's Windows Forms configuration, then runs Form1 on an STA thread until the
 * form closes.
 */
namespace Mobile_Socket
{
    internal static class Program
    {

        [STAThread]
        static void Main()
        {
            ApplicationConfiguration.Initialize();
            Application.Run(new Form1());
        }
    }
}
