// Stand-in for the Outpost backend (game server not rebuilt): the running backend, as tests start it in-process and the
// console program starts it. Binds the web service (HTTP), the game server (WebSocket over TCP) and its UDP socket to the
// loopback address; port 0 takes a free port. Stop (or Dispose) closes them.
using System;
using System.Net;

namespace OutpostServer
{
    public sealed class BackendOptions
    {
        public int HttpPort = 0;
        public int TcpPort = 0;
        public int UdpPort = 0;

        // The data folder (null: the Data folder beside the program)
        public string DataFolder;

        // Where users are kept between runs (null: in memory only)
        public string UsersFile;

        // Writes one line per request and per match event to the console
        public bool Verbose;
    }

    public sealed class Backend : IDisposable
    {
        private readonly HttpServer http;
        private readonly GameServer game;

        private Backend(BackendOptions options)
        {
            Options = options;
            Data = new GameData(options.DataFolder ?? GameData.DefaultFolder());
            Users = new UserStore(options.UsersFile);
            Economy = new Economy(Data);
            var web = new WebService(this);
            http = new HttpServer(IPAddress.Loopback, options.HttpPort, request =>
            {
                HttpResponse response = web.Handle(request);
                if (options.Verbose)
                {
                    Console.WriteLine($"[http] {request.Method} {request.Target} -> {response.Status}");
                }

                return response;
            });

            try
            {
                game = new GameServer(this, IPAddress.Loopback, options.TcpPort, options.UdpPort);
            }
            catch
            {
                http.Dispose();
                throw;
            }
        }

        public BackendOptions Options { get; }
        public GameData Data { get; }
        public UserStore Users { get; }
        internal Economy Economy { get; }
        internal Match LastMatch => game.LastMatch;

        public int HttpPort => http.EndPoint.Port;
        public int TcpPort => game.TcpEndPoint.Port;
        public int UdpPort => game.UdpEndPoint.Port;

        // The address clients reach the game server at: the one it is bound to
        public string GameHost => game.TcpEndPoint.Address.ToString();

        // What the client's AdminModel environment URI points at
        public string HttpBaseUri => $"http://{http.EndPoint.Address}:{HttpPort}";

        public static Backend Start(int httpPort = 0, int tcpPort = 0, int udpPort = 0) =>
            Start(new BackendOptions { HttpPort = httpPort, TcpPort = tcpPort, UdpPort = udpPort });

        public static Backend Start(BackendOptions options) => new Backend(options);

        public void Stop()
        {
            game.Dispose();
            http.Dispose();
        }

        public void Dispose() => Stop();
    }
}
