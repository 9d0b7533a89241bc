using System;
using System.Collections.Generic;

namespace IBardCoreStructure.RemoteCommunication
{
	/// <summary>
	/// The cloud server, handed in by the caller.
	/// </summary>
	public interface IRemoteDataProvider
	{
		/// <summary>
		/// The record of the user's own storage folder, the top of every storage path.
		/// </summary>
		IRemoteFileData GetRootFolder();

		DirectoryData GetDirectoryChildren(long directoryId);

		/// <summary>
		/// Only the children modified after the given date.
		/// </summary>
		DirectoryData GetRecentlyModifiedDirectoryChildren(long directoryId, DateTime modifiedAfter);

		ICollection<long> GetDirectoryChildIds(long directoryId);

		IRemoteFileData GetFile(long id);

		/// <summary>
		/// A missing child raises WebServiceFileNotFoundException when throwIfMissing is set, and
		/// gives null otherwise.
		/// </summary>
		IRemoteFileData GetChild(long directoryId, string name, bool throwIfMissing);

		ICollection<IRemoteFileData> GetSharedWithMe();

		ICollection<IRemoteFileData> GetSharedByMe();

		/// <summary>
		/// The named item of the Shared with me list, below parentId or, with null, at its top; null
		/// when there is none.
		/// </summary>
		IRemoteFileData GetSharedWithMeFileData(long? parentId, string name);

		IRemoteFileData GetSharedByMeFileData(long? parentId, string name);
	}
}
