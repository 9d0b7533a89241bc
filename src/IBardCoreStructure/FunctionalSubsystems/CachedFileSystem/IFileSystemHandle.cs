using System;
using System.Threading;
using IBardCommon.Paths;

namespace IBardCoreStructure.FunctionalSubsystems.CachedFileSystem
{
	/// <summary>
	/// A counted reference to a path of the cached file system; Close or Dispose releases it.
	/// </summary>
	public interface IFileSystemHandle : IDisposable
	{
		void Close();
		IFileSystemElement GetChildIfExists(string name);
		InternalPath GetInternalPath();
		IDirectory GetContents();
		IDirectory GetContents(RefreshPriority refreshPriority);
		IDirectory GetContents(RefreshPriority refreshPriority, DateTime? lastSessionThreshold);
		IFileSystemElement GetElement();
		IFileSystemElement GetElement(RefreshPriority refreshPriority);
		bool Refresh(RefreshPriority refreshPriority);
		WaitHandle RefreshAsync(RefreshPriority refreshPriority);
		IBardVisualRemotePath GetRemotePath();
		void Accept(IFileSystemElementVisitor fileSystemElementVisitor);
	}
}
