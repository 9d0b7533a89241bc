// Stand-in for the cloud server (the remote data provider): it serves a local folder tree as the
// user's storage, the top-level folders of a second local folder as the Shared with me list, and
// the storage folders marked with SetShared as the Shared by me list. Ids are handed out per path
// on first sight and stay with it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IBardCore.Communication.WebServices;
using IBardCoreStructure.RemoteCommunication;
using IBardCoreStructure.RemoteCommunication.Exceptions.RemoteFileSystemExceptions;

namespace Stubs
{
	public sealed class LocalFolderServer : IRemoteDataProvider
	{
		private readonly string storageFolder;

		private readonly string sharedWithMeFolder;

		private readonly Dictionary<string, long> ids = new Dictionary<string, long>();

		private readonly Dictionary<long, string> paths = new Dictionary<long, string>();

		private readonly Dictionary<long, HashSet<string>> knownChildren = new Dictionary<long, HashSet<string>>();

		private readonly Dictionary<long, DateTime> removalDates = new Dictionary<long, DateTime>();

		private readonly HashSet<string> sharedByMe = new HashSet<string>();

		private readonly object sync = new object();

		public LocalFolderServer(string storageFolder, string sharedWithMeFolder = null)
		{
			this.storageFolder = Path.GetFullPath(storageFolder).TrimEnd(Path.DirectorySeparatorChar);
			if (sharedWithMeFolder != null)
				this.sharedWithMeFolder = Path.GetFullPath(sharedWithMeFolder).TrimEnd(Path.DirectorySeparatorChar);
		}

		/// <summary>
		/// Puts a storage folder, given relative to the storage folder, on the Shared by me list or
		/// takes it off.
		/// </summary>
		public void SetShared(string relativePath, bool shared)
		{
			lock (sync)
			{
				string path = Path.Combine(storageFolder, relativePath);
				if (shared)
					sharedByMe.Add(path);
				else
					sharedByMe.Remove(path);
			}
		}

		public IRemoteFileData GetRootFolder()
		{
			lock (sync)
				return Record(storageFolder);
		}

		public DirectoryData GetDirectoryChildren(long directoryId)
		{
			return GetRecentlyModifiedDirectoryChildren(directoryId, DateTime.MinValue);
		}

		public DirectoryData GetRecentlyModifiedDirectoryChildren(long directoryId, DateTime modifiedAfter)
		{
			lock (sync)
			{
				List<IRemoteFileData> files = Entries(directoryId).Select(Record).Where(r => r.LastModificationDate > modifiedAfter).ToList<IRemoteFileData>();
				return new DirectoryData { Files = files };
			}
		}

		public ICollection<long> GetDirectoryChildIds(long directoryId)
		{
			lock (sync)
				return Entries(directoryId).Select(IdOf).ToList();
		}

		public IRemoteFileData GetFile(long id)
		{
			lock (sync)
				return Record(PathOf(id));
		}

		public IRemoteFileData GetChild(long directoryId, string name, bool throwIfMissing)
		{
			lock (sync)
			{
				string path = Find(Entries(directoryId), name);
				if (path != null)
					return Record(path);
				if (throwIfMissing)
					throw new WebServiceFileNotFoundException("No element named " + name + " in folder " + directoryId);
				return null;
			}
		}

		public ICollection<IRemoteFileData> GetSharedWithMe()
		{
			lock (sync)
				return SharedWithMeFolders().Select(Record).ToList<IRemoteFileData>();
		}

		public ICollection<IRemoteFileData> GetSharedByMe()
		{
			lock (sync)
				return sharedByMe.Where(Directory.Exists).Select(Record).ToList<IRemoteFileData>();
		}

		public IRemoteFileData GetSharedWithMeFileData(long? parentId, string name)
		{
			if (parentId.HasValue)
				return GetChild(parentId.Value, name, false);
			lock (sync)
			{
				string path = Find(SharedWithMeFolders(), name);
				return path == null ? null : Record(path);
			}
		}

		public IRemoteFileData GetSharedByMeFileData(long? parentId, string name)
		{
			if (parentId.HasValue)
				return GetChild(parentId.Value, name, false);
			lock (sync)
			{
				string path = Find(sharedByMe.Where(Directory.Exists), name);
				return path == null ? null : Record(path);
			}
		}

		private IEnumerable<string> SharedWithMeFolders()
		{
			return sharedWithMeFolder == null ? new string[0] : Directory.GetDirectories(sharedWithMeFolder);
		}

		private static string Find(IEnumerable<string> candidates, string name)
		{
			return candidates.FirstOrDefault(p => string.Equals(Path.GetFileName(p), name, StringComparison.OrdinalIgnoreCase));
		}

		private long IdOf(string path)
		{
			long id;
			if (!ids.TryGetValue(path, out id))
			{
				id = ids.Count + 1;
				ids.Add(path, id);
				paths.Add(id, path);
			}
			return id;
		}

		private string PathOf(long id)
		{
			string path;
			if (!paths.TryGetValue(id, out path) || !(Directory.Exists(path) || File.Exists(path)))
				throw new RemoteFileSystemException("No element with id " + id);
			return path;
		}

		/// <summary>
		/// The entries of a folder, noting any that went away since the folder was last read.
		/// </summary>
		private string[] Entries(long directoryId)
		{
			string path = PathOf(directoryId);
			if (!Directory.Exists(path))
				throw new RemoteFileSystemException("Element " + directoryId + " is not a folder");
			string[] entries = Directory.GetFileSystemEntries(path);
			Array.Sort(entries, StringComparer.Ordinal);
			HashSet<string> known;
			if (knownChildren.TryGetValue(directoryId, out known) && !known.IsSubsetOf(entries))
				removalDates[directoryId] = DateTime.Now;
			knownChildren[directoryId] = new HashSet<string>(entries);
			return entries;
		}

		private ServerRecord Record(string path)
		{
			bool isFolder = Directory.Exists(path);
			FileSystemInfo info = isFolder ? (FileSystemInfo)new DirectoryInfo(path) : new FileInfo(path);
			string parent = Path.GetDirectoryName(path);
			bool isTop = path == storageFolder || parent == sharedWithMeFolder;
			long id = IdOf(path);
			if (isFolder)
				Entries(id);
			DateTime removalDate;
			return new ServerRecord
			{
				Id = id,
				ParentId = isTop ? 0 : IdOf(parent),
				IsParentSpecified = !isTop,
				LastChildRemovalDate = removalDates.TryGetValue(id, out removalDate) ? removalDate : (DateTime?)null,
				Name = info.Name,
				AdditionDate = info.CreationTime,
				LastModificationDate = info.LastWriteTime,
				LocalModificationDate = info.LastWriteTime,
				Attributes = info.Attributes,
				Size = isFolder ? 0 : ((FileInfo)info).Length,
				IsFolder = isFolder,
				HasWritePrivilege = true,
				IsSharingRoot = sharedByMe.Contains(path)
			};
		}
	}
}
