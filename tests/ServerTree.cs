using System;
using System.IO;
using CFS;
using CFS.Refreshing;
using IBardCommon.Paths;
using IBardCoreStructure.FunctionalSubsystems.CachedFileSystem;
using Stubs;

namespace CFS.Tests
{
	/// <summary>
	/// A folder tree made for one test, served by the stubs/ server through a probe, with the cached
	/// file system over it: store/{Docs/{a.txt, b.txt, Sub/c.bin}, Pics/, top.txt}, and a second tree
	/// whose top folders are shared with the user.
	/// </summary>
	internal sealed class ServerTree : IDisposable
	{
		public readonly string Root = Path.Combine(Path.GetTempPath(), "cfs-" + Guid.NewGuid().ToString("N"));
		public readonly LocalFolderServer Server;
		public readonly ServerProbe Probe;
		public readonly LocalUserContext User = new LocalUserContext();
		public readonly CachedFileSystem FileSystem;

		public ServerTree()
		{
			Write("store/Docs/a.txt", "hello");
			Write("store/Docs/b.txt", "0123456789");
			Write("store/Docs/Sub/c.bin", "");
			Directory.CreateDirectory(Store("Pics"));
			Write("store/top.txt", "x");
			Directory.CreateDirectory(Path.Combine(Root, "others/Team"));
			Directory.CreateDirectory(Path.Combine(Root, "others/Friend"));
			Server = new LocalFolderServer(Store(""), Path.Combine(Root, "others"));
			Probe = new ServerProbe(Server);
			FileSystem = new CachedFileSystem(Probe, User, null);
		}

		public string Store(string relative)
		{
			return Path.Combine(Root, "store", relative);
		}

		public void Write(string relative, string text)
		{
			string path = Path.Combine(Root, relative);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, text);
		}

		public InternalPath Resolve(params string[] names)
		{
			return FileSystem.GetOrCreateFullInternalIdPath(Visual(names));
		}

		/// <summary>
		/// Refreshes the folder at once and waits for the result.
		/// </summary>
		public RefreshResult Refresh(InternalPath path)
		{
			RefreshResult result = new RefreshResult();
			FileSystem.RefreshFolder(path, RefreshPriority.Immediate, result);
			result.Refreshed.WaitOne();
			return result;
		}

		public static IBardVisualRemotePath Visual(params string[] names)
		{
			IBardVisualRemotePath path = new IBardVisualRemotePath();
			foreach (string name in names)
				path = path.Combine(name);
			return path;
		}

		public void Dispose()
		{
			FileSystem.Terminate();
			Directory.Delete(Root, true);
		}
	}
}
