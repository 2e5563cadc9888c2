// STAND-IN for the remote socket service (see SocketService.cs). Usage:
//   mono SocketService.exe <port> <user> <password> <tax> <company_id> <tasks.json> [answers.txt]
namespace SocketServiceStub
{
    static class Program
    {
        static void Main(string[] args)
        {
            var service = new SocketService("http://127.0.0.1:" + args[0] + "/socket/", args[1], args[2], args[3], args[4],
                args[5], args.Length > 6 ? args[6] : null);
            service.Start();
            Console.WriteLine("Socket servis yer tutucusu: http://127.0.0.1:" + args[0] + "/socket/");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
