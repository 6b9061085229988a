// Stand-in for the remote application server, which cannot be had here: it answers the
// IRemoteDataService contract over net.tcp on 127.0.0.1 only, from each call's own input.
namespace AppServer {
    using System;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading;
    
    
    public class Program {
        
        /// <summary>
        /// Arguments: PORT IDLE_SECONDS [PROVIDER...].
        /// </summary>
        public static void Main(string[] args) {
            TcpListener listener = Start(int.Parse(args[0]), int.Parse(args[1]), args.Skip(2).ToArray());
            Console.WriteLine("Listening on " + listener.LocalEndpoint);
            Thread.Sleep(Timeout.Infinite);
        }
        
        /// <summary>
        /// Listens on 127.0.0.1:port (0 takes a free port) and serves each connection as one session
        /// on a thread of its own. A session idle for idleSeconds is closed, and its login is lost.
        /// </summary>
        public static TcpListener Start(int port, int idleSeconds, string[] providers) {
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(() => {
                while (true) {
                    TcpClient client = listener.AcceptTcpClient();
                    client.ReceiveTimeout = idleSeconds * 1000;
                    new Thread(() => new Session(client, providers).Run()) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
            return listener;
        }
    }
}
