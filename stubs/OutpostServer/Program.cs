// Stand-in for the Outpost backend (game server not rebuilt): the console program. Starts the backend on loopback and
// prints the bound ports; Ctrl+C or the end of standard input stops it.
//   --http PORT   web service port (OUTPOST_HTTP_PORT; default 5080, where the client's AdminModel points)
//   --tcp PORT    game server WebSocket port (OUTPOST_TCP_PORT; default 0: a free port, told to clients by game/server)
//   --udp PORT    game server UDP port (OUTPOST_UDP_PORT; default 0)
//   --data DIR    data folder (OUTPOST_SERVER_DATA; default: Data beside the program)
//   --users FILE  where users are kept between runs (OUTPOST_USERS; default: OutpostServer/users.json in the user's
//                 local application data folder; "none" keeps them in memory only)
//   --verbose     one line per request and match event
//   --keep-running  ignore the end of standard input (for a start with no input, e.g. in the background)
using System;
using System.IO;
using System.Threading;

namespace OutpostServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var options = new BackendOptions
            {
                HttpPort = 5080,
                UsersFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create),
                    "OutpostServer", "users.json")
            };

            try
            {
                options.HttpPort = Setting(args, "--http", "OUTPOST_HTTP_PORT", options.HttpPort);
                options.TcpPort = Setting(args, "--tcp", "OUTPOST_TCP_PORT", options.TcpPort);
                options.UdpPort = Setting(args, "--udp", "OUTPOST_UDP_PORT", options.UdpPort);
                options.DataFolder = Setting(args, "--data", "OUTPOST_SERVER_DATA", null);
                string users = Setting(args, "--users", "OUTPOST_USERS", options.UsersFile);
                options.UsersFile = string.Equals(users, "none", StringComparison.OrdinalIgnoreCase) ? null : users;
                options.Verbose = Array.IndexOf(args, "--verbose") >= 0;
            }
            catch (FormatException e)
            {
                Console.Error.WriteLine(e.Message);
                return 2;
            }

            using (Backend backend = Backend.Start(options))
            {
                Console.WriteLine($"OutpostServer web service {backend.HttpBaseUri}/ (http port {backend.HttpPort})");
                Console.WriteLine($"OutpostServer game server {backend.GameHost} tcp port {backend.TcpPort} udp port {backend.UdpPort}");
                Console.WriteLine($"OutpostServer data {backend.Data.Folder}; users {options.UsersFile ?? "in memory"}");
                Console.WriteLine(Array.IndexOf(args, "--keep-running") < 0 ? "Ctrl+C or end of input stops it." : "Ctrl+C stops it.");

                var stopped = new ManualResetEventSlim();
                Console.CancelKeyPress += (sender, e) =>
                {
                    e.Cancel = true;
                    stopped.Set();
                };
                if (Array.IndexOf(args, "--keep-running") < 0)
                {
                    var input = new Thread(() =>
                    {
                        while (Console.In.ReadLine() != null)
                        {
                        }

                        stopped.Set();
                    }) { IsBackground = true };
                    input.Start();
                }

                stopped.Wait();
                Console.WriteLine("OutpostServer stopping");
            }

            return 0;
        }

        private static int Setting(string[] args, string flag, string variable, int fallback)
        {
            string value = Setting(args, flag, variable, (string)null);
            if (value == null)
            {
                return fallback;
            }

            return int.TryParse(value, out int port) && port >= 0 && port <= 65535 ? port : throw new FormatException($"{flag}: not a port: {value}");
        }

        private static string Setting(string[] args, string flag, string variable, string fallback)
        {
            int index = Array.IndexOf(args, flag);
            if (index >= 0)
            {
                return index + 1 < args.Length ? args[index + 1] : throw new FormatException($"{flag} needs a value");
            }

            return Environment.GetEnvironmentVariable(variable) ?? fallback;
        }
    }
}
