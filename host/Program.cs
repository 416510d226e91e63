// The start program: plays the part of the engine's player and of the scene files. It builds a
// fresh game (HostGame.Start), then reads typed commands one a line from standard input or from
// a file given as an argument, and prints what each command prints.
//
//   dotnet run --project host [--data DIR] [--server URL] [--test] [COMMANDS_FILE]
using System;
using System.IO;

public static class Program
{
	public static int Main(string[] args)
	{
		HostOptions options = new HostOptions();
		string commandFile = null;
		for (int i = 0; i < args.Length; i++)
		{
			string a = args[i];
			if ((a == "--data" || a == "--server") && i + 1 >= args.Length)
			{
				Console.Error.WriteLine(a + " needs a value");
				return 2;
			}
			if (a == "--data") options.DataPath = args[++i];
			else if (a == "--server") options.Server = args[++i];
			else if (a == "--test") options.TestMode = true;
			else if (a == "--help" || a == "-h")
			{
				Console.WriteLine("usage: Host [--data DIR] [--server URL] [--test] [COMMANDS_FILE]");
				return 0;
			}
			else if (a.StartsWith("--"))
			{
				Console.Error.WriteLine("unknown option " + a);
				return 2;
			}
			else commandFile = a;
		}

		Commands commands = HostGame.Start(options);
		TextReader input = commandFile != null ? new StreamReader(commandFile) : Console.In;
		string line;
		while (!commands.HasQuit && (line = input.ReadLine()) != null)
		{
			string output = commands.Run(line);
			if (output.Length > 0) Console.Write(output.EndsWith("\n") ? output : output + "\n");
			Console.Out.Flush();
		}
		return 0;
	}
}
