/*
 * Copies the site and its stubs to a temp folder, adds hosts to the relay list in the copy's
 * Web.config, runs the copy through bash and blocks until the home page returns 200. Dispose stops
 * the process and deletes the copy. SiteCollection makes xUnit build one instance for every test
 * class in the "site" collection.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace Azure.Online.Tests
{
	// Starts the web site with the README's start command on a free loopback port and stops it after the tests.
	// The site runs from a copy whose Web.config also lets it relay to the tests' upstream and to an unknown host.
	public class SiteFixture : IDisposable
	{
		public readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
		private readonly Process _process;
		private readonly string _copy = Path.Combine(Path.GetTempPath(), "azure-online-" + Guid.NewGuid());

		public SiteFixture()
		{
			var port = FreePort();
			// The port after the chosen one must also be free, so pick again until both are.
			while (!IsFree(port + 1))
			{
				port = FreePort();
			}
			Client.BaseAddress = new Uri("http://127.0.0.1:" + port + "/");
			foreach (var file in new[] { "002_AzureOnlineWeb", "stubs" }.SelectMany(dir => Directory.GetFiles(Path.Combine(RepoRoot, dir), "*", SearchOption.AllDirectories)))
			{
				// This is the path relative to the repo root, and the bin and obj checks expect
				// forward slashes.
				var path = file.Substring(RepoRoot.Length + 1);
				if (!path.Contains("/bin/") && !path.Contains("/obj/"))
				{
					Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(_copy, path)));
					File.Copy(file, Path.Combine(_copy, path));
				}
			}
			var config = Path.Combine(_copy, "002_AzureOnlineWeb", "Web.config");
			// Replace changes nothing if the quoted host is absent, and the config is then left as
			// it was.
			File.WriteAllText(config, File.ReadAllText(config).Replace("\"core.windows.net\"", "\"core.windows.net,127.0.0.1,storage.invalid\""));
			_process = Process.Start("bash", Path.Combine(_copy, "002_AzureOnlineWeb", "start.sh") + " " + port);
			// Polls the home page once a second. A failed request is swallowed only while the
			// three-minute deadline holds and the process is alive; after that its exception
			// escapes the constructor.
			for (var deadline = DateTime.Now.AddMinutes(3); ; Thread.Sleep(1000))
			{
				try
				{
					if (Client.GetAsync("/").Result.StatusCode == HttpStatusCode.OK)
					{
						return;
					}
				}
				catch (AggregateException) when (DateTime.Now < deadline && !_process.HasExited)
				{
				}
			}
		}

		public static string RepoRoot
		{
			get
			{
				var dir = AppDomain.CurrentDomain.BaseDirectory;
				while (!Directory.Exists(Path.Combine(dir, "002_AzureOnlineWeb")))
				{
					// Trimming first matters: GetDirectoryName of /a/b/ gives /a/b, so without it
					// the first step would not climb.
					dir = Path.GetDirectoryName(dir.TrimEnd('/'));
				}
				return dir;
			}
		}

		public static int FreePort()
		{
			// Port 0 lets the OS choose a port. The port is released on return, so another process
			// could take it before it is used.
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			var port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		private static bool IsFree(int port)
		{
			try
			{
				var listener = new TcpListener(IPAddress.Loopback, port);
				listener.Start();
				listener.Stop();
				return true;
			}
			catch (SocketException)
			{
				return false;
			}
		}

		public void Dispose()
		{
			// SIGTERM goes to the bash process, and the copy is deleted only after waiting up to
			// 30 s for it to exit.
			Process.Start("kill", "-TERM " + _process.Id).WaitForExit();
			_process.WaitForExit(30000);
			Directory.Delete(_copy, true);
		}
	}

	[CollectionDefinition("site")]
	public class SiteCollection : ICollectionFixture<SiteFixture>
	{
	}
}
