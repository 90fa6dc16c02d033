using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace Azure.Online.Tests
{
	// Starts the web site with the README's start command on a free loopback port and stops it after the tests.
	public class SiteFixture : IDisposable
	{
		public readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
		private readonly Process _process;

		public SiteFixture()
		{
			var port = FreePort();
			while (!IsFree(port + 1))
			{
				port = FreePort();
			}
			Client.BaseAddress = new Uri("http://127.0.0.1:" + port + "/");
			_process = Process.Start("bash", Path.Combine(RepoRoot, "002_AzureOnlineWeb", "start.sh") + " " + port);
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
					dir = Path.GetDirectoryName(dir.TrimEnd('/'));
				}
				return dir;
			}
		}

		public static int FreePort()
		{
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
			Process.Start("kill", "-TERM " + _process.Id).WaitForExit();
			_process.WaitForExit(30000);
		}
	}

	[CollectionDefinition("site")]
	public class SiteCollection : ICollectionFixture<SiteFixture>
	{
	}
}
