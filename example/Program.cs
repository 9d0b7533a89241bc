using System;
using CFS;
using CFS.Facades;
using IBardCommon.Paths;
using IBardCoreStructure.FunctionalSubsystems.CachedFileSystem;
using IBardCoreStructure.FunctionalSubsystems.Exceptions;
using Stubs;

/// <summary>
/// Lists the root of the cached file system over a local folder, or the element that the names
/// lead to: example &lt;folder&gt; [name ...]
/// </summary>
internal static class Program
{
	private static int Main(string[] args)
	{
		if (args.Length == 0)
		{
			Console.Error.WriteLine("usage: example <folder> [name ...]");
			return 2;
		}
		LocalUserContext user = new LocalUserContext();
		CachedFileSystem fileSystem = new CachedFileSystem(new LocalFolderServer(args[0]), user, null);
		FileSystemHandlesManager manager = new FileSystemHandlesManager(fileSystem, user);
		try
		{
			IBardVisualRemotePath path = new IBardVisualRemotePath();
			for (int i = 1; i < args.Length; i++)
				path = path.Combine(args[i]);
			using (IFileSystemHandle handle = args.Length == 1 ? manager.ObtainHandle(new InternalPath()) : manager.ObtainHandle(path))
			{
				IFileSystemElement element = handle.GetElement();
				if (element is IFile)
				{
					Print(element);
					return 0;
				}
				IDirectory contents = handle.GetContents();
				foreach (IDirectory directory in contents.Subdirectories)
					Print(directory);
				foreach (IFile file in contents.Files)
					Print(file);
				return 0;
			}
		}
		catch (FileSystemElementNotFoundException e)
		{
			Console.Error.WriteLine("not found: " + e.Message);
			return 1;
		}
		finally
		{
			manager.Terminate();
		}
	}

	private static void Print(IFileSystemElement element)
	{
		IFile file = element as IFile;
		if (file == null)
			Console.WriteLine("folder\t{0}", element.Name);
		else
			Console.WriteLine("file\t{0}\t{1}\t{2}", element.Name, file.Size, file.IsDamaged ? "damaged" : "ok");
	}
}
