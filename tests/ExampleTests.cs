using System.Diagnostics;
using System.IO;
using Xunit;

namespace CFS.Tests
{
	public class ExampleTests
	{
		private static string Run(string arguments, out int exitCode)
		{
			string example = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Example.exe");
			ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + example + "\" " + arguments)
			{
				UseShellExecute = false,
				RedirectStandardOutput = true,
				RedirectStandardError = true
			};
			using (Process process = Process.Start(start))
			{
				string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
				process.WaitForExit();
				exitCode = process.ExitCode;
				return output.Replace("\r", "");
			}
		}

		[Fact]
		public void ExamplePrintsWhatTheHandleHolds()
		{
			using (ServerTree tree = new ServerTree())
			{
				int exitCode;
				string store = "\"" + tree.Store("") + "\"";

				Assert.Equal("folder\tstore\nfolder\tShared with me\nfolder\tShared by me\n", Run(store, out exitCode));
				Assert.Equal("folder\tDocs\nfolder\tPics\nfile\ttop.txt\t1\tok\n", Run(store + " store", out exitCode));
				Assert.Equal("folder\tSub\nfile\ta.txt\t5\tok\nfile\tb.txt\t10\tok\n", Run(store + " store docs", out exitCode));
				Assert.Equal(0, exitCode);
				Assert.Equal("not found: Element not found: /store/Nope\n", Run(store + " store Nope", out exitCode));
				Assert.Equal(1, exitCode);
			}
		}
	}
}
