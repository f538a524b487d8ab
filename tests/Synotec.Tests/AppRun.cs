extern alias server;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Synotec.Headless;
using Xunit;

// The app and the Android stand-in are static: one app runs at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Synotec.Tests
{
	/// <summary>
	/// One job run: the replacement server in-process on a free loopback port, and the app started through the device
	/// program's Phone, each with its own temporary data folder.
	/// </summary>
	public sealed class AppRun : IDisposable
	{
		public readonly string Root = Directory.CreateTempSubdirectory("synotec-job-").FullName;
		public readonly WebApplication Web;
		public readonly Phone Phone = new Phone();
		public readonly string ApiUrl;
		/// <summary>What the Phone sets for the app, put back on Dispose for the other tests in this process.</summary>
		static readonly string[] PhoneEnvironment = { "HOME", "XDG_DOCUMENTS_DIR", "SYNOTEC_API_URL" };
		readonly string[] _environment = Array.ConvertAll(PhoneEnvironment, Environment.GetEnvironmentVariable);

		/// <summary>The screen as the Phone printed it after the last command.</summary>
		public string Screen { get; private set; }

		public AppRun()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			var port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			Web = server::Synotec.Server.Server.Build(new[] { "--urls", $"http://127.0.0.1:{port}", "--data", Path.Combine(Root, "server") });
			Web.Start();
			ApiUrl = $"http://127.0.0.1:{port}/api/mobile/v2/";
			Launch();
		}

		/// <summary>The app's data folder (files/ is its personal folder).</summary>
		public string DataDir => Path.Combine(Root, "device");

		public string Files => Path.Combine(DataDir, "files");

		public server::Synotec.Server.State ServerState => Web.Services.GetRequiredService<server::Synotec.Server.Server>().State;

		/// <summary>Starts the app from the launcher on the same data folder, as after the app was closed.</summary>
		public string Launch() => Screen = Phone.Start(null, DataDir, ApiUrl);

		/// <summary>Runs the device commands in turn and returns the last screen.</summary>
		public string Run(params string[] commands)
		{
			foreach (var command in commands)
				Screen = Phone.Run(command);
			return Screen;
		}

		public void Dispose()
		{
			Web.StopAsync().GetAwaiter().GetResult();
			((IDisposable)Web).Dispose();
			// the app's process would end here: nobody stays signed in for the next test
			Synotec.Mobile.AppConfig.SetUser(null);
			for (int i = 0; i < PhoneEnvironment.Length; i++)
				Environment.SetEnvironmentVariable(PhoneEnvironment[i], _environment[i]);
			try
			{
				Directory.Delete(Root, true);
			}
			catch (IOException)
			{
			}
		}
	}
}
