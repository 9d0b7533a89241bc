using System;
using System.Collections.Generic;

namespace IBardCoreStructure.FunctionalSubsystems.CachedFileSystem
{
	public interface IDirectory : IFileSystemElement
	{
		bool IsSpecialType { get; }
		IList<IFile> Files { get; }
		IList<IDirectory> Subdirectories { get; }
		DateTime? LastChildRemovalDate { get; }
		IFileSystemElement GetChildIfExists(string name);
		IFileSystemElement GetChildIfExists(ulong internalId);
		string CreateNewFileName(string name);
	}
}
