// Stand-in for the game server ("Mayhem"), written from the client's calls: the command line start.
using System;
using System.Threading;

namespace MayhemServer
{
	public static class Program
	{
		/// <summary>dotnet run --project stubs/MayhemServer -- [port]; serves until Ctrl+C.</summary>
		public static int Main(string[] args)
		{
			int port = Server.DefaultPort;
			if (args.Length > 0 && !int.TryParse(args[0], out port))
			{
				Console.Error.WriteLine("usage: MayhemServer [port]");
				return 2;
			}
			using (Server server = new Server())
			{
				server.Log = Console.WriteLine;
				Console.WriteLine("MayhemServer listening on " + server.Start(port) + "/ (static files: " + server.StaticRoot + ")");
				ManualResetEventSlim stop = new ManualResetEventSlim();
				Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
				AppDomain.CurrentDomain.ProcessExit += (sender, e) => stop.Set();
				stop.Wait();
			}
			return 0;
		}
	}
}
