// Stand-in for the maker's licence server, reached through the app's http_proxy setting: listens on 127.0.0.1 at the
// port it is given and prints each request. The bare host answers 200, version.php the version it was started with;
// activation.php, validate.php and deactivation.php always refuse.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

public static class LicenceServer
{
    // dotnet LicenceServer.dll <port> [version]
    public static void Main(string[] args) => Serve(int.Parse(args[0]), args.Length > 1 ? args[1] : "1.1", CancellationToken.None).Wait();

    // Listening when it returns; serves until stopped.
    public static Task Serve(int port, string version, CancellationToken stop)
    {
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        stop.Register(listener.Stop);
        Console.WriteLine("Licence server stand-in on 127.0.0.1:" + port);
        return Task.Run(() => Run(listener, version, stop));
    }

    static void Run(TcpListener listener, string version, CancellationToken stop)
    {
        while (!stop.IsCancellationRequested)
        {
            try
            {
                using (var client = listener.AcceptTcpClient())
                {
                    var stream = client.GetStream();
                    var reader = new StreamReader(stream);
                    var target = reader.ReadLine().Split(' ')[1];
                    while (!string.IsNullOrEmpty(reader.ReadLine()))
                    {
                    }
                    Console.WriteLine(WebUtility.UrlDecode(target));
                    var body = new Uri(new Uri("http://apps.licensing.example"), target).AbsolutePath switch
                    {
                        "/" => "",
                        "/version.php" => version,
                        "/activation.php" or "/validate.php" or "/deactivation.php" => "refused",
                        _ => null,
                    };
                    var bytes = Encoding.UTF8.GetBytes(body ?? "");
                    stream.Write(Encoding.ASCII.GetBytes("HTTP/1.1 " + (body == null ? "404 Not Found" : "200 OK")
                        + "\r\nContent-Length: " + bytes.Length + "\r\nConnection: close\r\n\r\n"));
                    stream.Write(bytes);
                }
            }
            catch (Exception e) when (e is SocketException || e is IOException || e is NullReferenceException)
            {
            }
        }
    }
}
