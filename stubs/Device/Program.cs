// The device program, standing in for the phone's launcher and input: one command a line on standard input, the screen after each on standard output.
using System;
using System.IO;

namespace Synotec.Headless
{
	static class Program
	{
		static int Main(string[] args)
		{
			string Arg(string name) => Array.IndexOf(args, name) is int i && i >= 0 && i + 1 < args.Length ? args[i + 1] : null;
			if (Arg("--data") is not string data || Arg("--api") is not string api)
			{
				Console.Error.WriteLine("usage: Device --data <app data folder> --api <API base URL> [--app <path of Synotec.dll>]");
				return 2;
			}
			var phone = new Phone();
			try
			{
				Console.WriteLine(phone.Start(Arg("--app"), data, api));
			}
			catch (FileNotFoundException e)
			{
				Console.Error.WriteLine(e.Message + " (give --app)");
				return 1;
			}
			for (string line; (line = Console.ReadLine()?.Trim()) != null && line != "quit";)
			{
				if (line.Length == 0)
					continue;
				if (Console.IsInputRedirected)
					Console.WriteLine("> " + line);
				Console.WriteLine(phone.Run(line));
			}
			return 0;
		}
	}
}
