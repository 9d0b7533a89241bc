using System;

namespace IBardCoreStructure.FunctionalSubsystems.CachedFileSystem
{
	/// <summary>
	/// Who holds a handle, as the host reports it.
	/// </summary>
	public interface IFileSystemHandleReference
	{
		ulong InternalComponent { get; }
		IntPtr WindowComponent { get; }
	}
}
