using System;
using System.IO;
using System.Linq;
using System.Threading;
using CFS.Facades;
using Xunit;

namespace CFS.Tests
{
	[CollectionDefinition("Alone", DisableParallelization = true)]
	public class AloneCollection
	{
	}

	[Collection("Alone")]
	public class TerminateTests
	{
		/// <summary>
		/// The library's threads by the names they carry on Linux (cut to 15 characters).
		/// </summary>
		private static int LibraryThreads()
		{
			string[] names = { "-293779250", "-293778103", "CFS - Backgroun", "FSHandlesManage" };
			return Directory.GetDirectories("/proc/self/task")
				.Select(task => { try { return File.ReadAllText(Path.Combine(task, "comm")).Trim(); } catch (IOException) { return ""; } })
				.Count(names.Contains);
		}

		private static void WaitForNoLibraryThread()
		{
			DateTime deadline = DateTime.Now.AddSeconds(5);
			while (LibraryThreads() > 0 && DateTime.Now < deadline)
				Thread.Sleep(50);
		}

		[Fact]
		public void TerminateEndsEveryLibraryThread()
		{
			// Threads of the other tests' instances may still be ending.
			WaitForNoLibraryThread();
			using (ServerTree tree = new ServerTree())
			{
				FileSystemHandlesManager manager = new FileSystemHandlesManager(tree.FileSystem, tree.User);
				tree.FileSystem.GetFolderContents(tree.Resolve("store", "Docs"));
				Assert.Equal(10 + 2 + 15 + 1 + 1 + 2, LibraryThreads());

				manager.Terminate();

				WaitForNoLibraryThread();
				Assert.Equal(0, LibraryThreads());
			}
		}
	}
}
