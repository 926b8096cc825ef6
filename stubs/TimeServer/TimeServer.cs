// Stand-in for the game's time server and for the outside site the connection check reaches: a
// tiny HTTP server on this machine (127.0.0.1). The time request (/index.php?index=get_time) is
// answered with the current time in whole seconds since 1970 (UTC), any other path with 200. The
// WWW stand-in sends every request here when WWW_HOST=127.0.0.1:PORT is set.
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

public sealed class TimeServer : IDisposable
{
    private readonly HttpListener listener = new HttpListener();

    public int Port { get; }

    /// <summary>The value for WWW_HOST.</summary>
    public string Host => "127.0.0.1:" + Port;

    /// <summary>Starts listening at once; port 0 takes a free one.</summary>
    public TimeServer(int port = 0)
    {
        Port = port != 0 ? port : FreePort();
        listener.Prefixes.Add("http://" + Host + "/");
        listener.Start();
        new Thread(Serve) { IsBackground = true }.Start();
    }

    /// <summary>Usage: TimeServer [PORT] (8080 when left out); runs until stopped.</summary>
    public static void Main(string[] args)
    {
        using TimeServer server = new TimeServer(args.Length > 0 ? int.Parse(args[0]) : 8080);
        Console.WriteLine("Listening on " + server.Host + "; start the game with WWW_HOST=" + server.Host);
        Thread.Sleep(Timeout.Infinite);
    }

    private static int FreePort()
    {
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    private void Serve()
    {
        while (true)
        {
            HttpListenerContext context;
            try
            {
                context = listener.GetContext();
            }
            catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is InvalidOperationException)
            {
                // Stopped by Dispose.
                return;
            }

            bool isTimeRequest = context.Request.Url.AbsolutePath == "/index.php" && context.Request.QueryString["index"] == "get_time";
            byte[] body = Encoding.UTF8.GetBytes(isTimeRequest ? DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString() : "OK");
            context.Response.StatusCode = 200;
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
    }

    public void Dispose()
    {
        listener.Close();
    }
}
