using CFS;
using System;
using System.Collections.Generic;

using CFS.Nodes;
using CFS.Nodes.Snapshots;
using IBardCoreStructure;
using IBardCoreStructure.FunctionalSubsystems.CachedFileSystem;
using IBardCoreStructure.RemoteCommunication;

/// <summary>
/// Cached folder that mirrors a server listing. Children are read and changed under childLock, the
/// caching status under statusLock; when both are needed, childLock is always taken first.
/// </summary>
internal abstract class CachedDirectory : CachedElement, IDirectory
{
	private IRemoteDataProvider mRemoteService;
	/// <summary>
	/// Starts at MinValue, and SetLastUpdated refuses earlier times, so the value can only move
	/// forward.
	/// </summary>
	private DateTime m_lastUpdateTime;//this does not mirror anything server
	private int m_revision;
	private List<IDirectory> m_subdirs;
	private List<IFile> m_files;

	private readonly ElementIndex m_index;
	private bool m_isDirty;
	protected CachingStatus cachingStatus;

	/// <summary>
	/// Downloads the directory contents and updates the structure.
	/// </summary>
	/// <returns>Does something change after the cache is updated?</returns>
	protected abstract bool RefreshFromSource();

	public abstract CachedElement CreateChildNode(string name);

	protected object childLock = new object();
	protected object statusLock = new object();

	protected CachedDirectory(IRemoteDataProvider dataProvider, FileSystemCache cache, CachedDirectory parent, IRemoteFileData remoteData):base(cache, parent, remoteData)
	{
		setUp(dataProvider);
		m_index = new ElementIndex(this);
	}

	protected CachedDirectory( IRemoteDataProvider dataProvider, FileSystemCache cache, ulong internalId, CachedDirectory parent, IRemoteFileData remoteData):base(cache, internalId, parent, remoteData)
	{
		setUp(dataProvider);
		m_index = new ElementIndex(this);
	}

	/// <summary>
	/// A directory whose last update equals this date never counts as expired.
	/// </summary>
	internal static readonly DateTime UnsetDate = DateTime.MaxValue;

	internal object GetChildLock()
	{
		return childLock;
	}

	internal ElementIndex GetIndex()
	{
		return m_index;
	}

	internal List<IDirectory> GetSubdirectoryList()
	{
		return m_subdirs;
	}

	internal List<IFile> GetFileList()
	{
		return m_files;
	}

	public DateTime GetLastUpdated()
	{
		return m_lastUpdateTime;
	}

	/// <summary>
	/// Changes the time at which this element was last updated. Updates are forced manually, so naturally speaking, this also
	/// means probable update.
	/// </summary>
	/// <param name="timeOfUpdate">The actual time this element was forced to update</param>
	public void SetLastUpdated(DateTime timeOfUpdate)
	{
		// An equal time is accepted, so two refreshes in the same clock tick do not throw.
		if (timeOfUpdate < m_lastUpdateTime)
			throw new ArgumentException("timeOfUpdate should be greater or equal than m_lastUpdateTime!");
		m_lastUpdateTime = timeOfUpdate;
	}

	public bool IsDirty()
	{
		return m_isDirty;
	}

	protected void SetDirty(bool dirty)
	{
		m_isDirty = dirty;
	}

	/// <summary>
	/// Checks whether the last update occured at least timeDistance ago.
	/// </summary>
	/// <param name="timeDistance">Does the last time of update occured earlier than timeDistance backward?</param>
	/// <returns></returns>
	public bool IsExpired(TimeSpan timeDistance)
	{
		if (UnsetDate == m_lastUpdateTime)
			return false;
		// With m_lastUpdateTime still at MinValue, adding a normal span stays far in the past, so
		// a new directory is expired at once. A span large enough to pass DateTime.MaxValue throws
		// instead.
		return m_lastUpdateTime.Add(timeDistance) <= DateTime.Now;
	}

	/// <summary>
	/// Checks if the directory is valid
	/// </summary>
	/// <returns></returns>
	public bool IsValid()
	{
		return GetCachingStatus() == CachingStatus.Valid;
	}

	internal int GetRevision()
	{
		return m_revision;
	}

	internal void SetRevision(int revision)
	{
		m_revision = revision;
	}

	public virtual CachingStatus GetCachingStatus()
	{
		lock (statusLock)
		{
			return cachingStatus;
		}
	}

	public virtual void SetCachingStatus(CachingStatus status)
	{
		lock (statusLock)
		{
			cachingStatus = status;
		}
	}

	protected IRemoteDataProvider GetDataProvider()
	{
		return mRemoteService;
	}

	private void setUp(IRemoteDataProvider dataProvider)
	{
		mRemoteService = dataProvider;

		m_subdirs = new List<IDirectory>();
		m_files = new List<IFile>();

		//force refresh whenever accessed first time
		m_lastUpdateTime = DateTime.MinValue;

		SetRevision(0);
		// A new directory is neither Valid nor Obsolete until its first successful refresh.
		cachingStatus = CachingStatus.NotObsolete;
	}

	public IList<IFile> Files
	{
		get { return GetFileList(); }
	}

	public IList<IDirectory> Subdirectories
	{
		get { return GetSubdirectoryList(); }
	}

	public bool IsSpecialType
	{
		get { return remoteData.SpecialType != SpecialFileType.Undefined; }
	}

	public IFileSystemElement GetChildIfExists(string name)
	{
		throw new NotSupportedException(StringDecoder.DecodeString(-293777795));
	}

	public IFileSystemElement GetChildIfExists(ulong id)
	{
		throw new NotSupportedException(StringDecoder.DecodeString(-293777795));
	}

	public DateTime? LastChildRemovalDate
	{
		get { return GetRemoteData().LastChildRemovalDate; }
	}

	/// <summary>
	/// Puts the counter before the extension: with this prefix, the first try uses 0, the next 1,
	/// and so on. GetChildIfExists always throws NotSupportedException here, so this only returns
	/// if a subclass overrides it.
	/// </summary>
	public string CreateNewFileName(string fileName)
	{
		int counter = 0;
		string candidate;
		do
		{
			candidate = System.IO.Path.ChangeExtension(fileName, StringDecoder.DecodeString(-293777781) + counter.ToString() + System.IO.Path.GetExtension(fileName));
			counter++;
		} while (GetChildIfExists(candidate) != null);
		return candidate;
	}

	/// <summary>
	/// The list and the index must change together, because SynchronizeChildren looks children up
	/// by Id through the index only.
	/// </summary>
	internal void AddSubdirectory(IDirectory directory)
	{
		GetSubdirectoryList().Add(directory);
		GetIndex().AddDirectory(directory);
	}

	internal void AddFile(IFile file)
	{
		GetFileList().Add(file);
		GetIndex().AddFile(file);
	}

	internal void RemoveSubdirectory(IDirectory directory)
	{
		GetSubdirectoryList().Remove(directory);
		GetIndex().RemoveDirectory(directory);
	}

	internal void RemoveFile(IFile file)
	{
		GetFileList().Remove(file);
		GetIndex().RemoveFile(file);
	}

	public IDirectory GetLockedSnapshot()
	{
		// Same lock order as TryRefresh, so a locked snapshot never sees a refresh that is only
		// half applied.
		lock (childLock)
			lock (statusLock)
			{
				return new DirectorySnapshot(this, true);
			}
	}

	public IDirectory GetSnapshot()
	{
		lock (statusLock)
		{
			return new DirectorySnapshot(this, false);
		}
	}

	private bool HasChanged(IRemoteFileData cachedFile, IRemoteFileData serverFile)
	{
		// Only a rename counts as a change. Other new server data is still stored but does not
		// report a change.
		return !cachedFile.Name.Equals(serverFile.Name);
	}

	/// <summary>
	/// Adds the children the server reports and updates the data of the known ones.
	/// </summary>
	/// <param name="serverChildren">The children as listed by the server</param>
	/// <returns>Does something change?</returns>
	protected bool SynchronizeChildren(ICollection<IRemoteFileData> serverChildren)
	{
		// A null listing reports no change and leaves the children as they are. Children the
		// server no longer lists are never removed here.
		if (serverChildren == null)
			return false;

		bool somethingChanged = false;
		IDirectory directoryFoundInCache;
		IFile fileFoundInCache;
		DirectoryNode subDir;
		CachedFile cachedFile;

		//Which one is in server currently? Update existing and create new
		foreach (IRemoteFileData serverFile in serverChildren)
		{
			if (serverFile.IsFolder)
			{
				// The cast assumes a folder Id never maps to a file in the index. If it did, this
				// line would throw InvalidCastException.
				directoryFoundInCache = (IDirectory)GetIndex().GetElement(serverFile.Id);

				//the element does not exist in the cache
				if (directoryFoundInCache == null)
				{
					subDir = new DirectoryNode(GetDataProvider(), cache, this, serverFile, IsSharedWithMeElement, true, null);
					AddSubdirectory(subDir);
					somethingChanged = true;
				}
				else
				{
					subDir = (DirectoryNode)directoryFoundInCache;
					if (HasChanged(subDir.GetRemoteData(), serverFile))
						somethingChanged = true;
					subDir.SetRemoteData(serverFile);
					//update existing
				}
			}
			else
			{
				fileFoundInCache = (IFile)GetIndex().GetElement(serverFile.Id);

				//new element
				if (fileFoundInCache == null)
				{
					cachedFile = new CachedFile(cache, this, serverFile);
					AddFile(cachedFile);
					somethingChanged = true;
				}
				else
				{
					// With "as", a cached element that is not a CachedFile becomes null, and the
					// next line then throws.
					cachedFile = fileFoundInCache as CachedFile;
					if (HasChanged(cachedFile.GetRemoteData(), serverFile))
						somethingChanged = true;
					cachedFile.SetRemoteData(serverFile);
					//update existing
				}
			}
		}

		return somethingChanged;
	}

	public virtual bool TryRefresh()
	{
		// A mark made before this update began is cleared by it, as a path walk through the folder
		// clears it; only a mark made while the update runs is left for the check below.
		lock (statusLock)
			if (GetCachingStatus() == CachingStatus.Obsolete)
				SetCachingStatus(CachingStatus.NotObsolete);
		try
		{
			// Runs without any lock held, so status changes made during the download can still be
			// seen by the check below.
			var somethingChanged = RefreshFromSource();

			lock (childLock)
				lock (statusLock)
				{
					SetLastUpdated(DateTime.Now);

					//a status set to obsolete while this update was running wins over this update
					if (GetCachingStatus() != CachingStatus.Obsolete)
						SetCachingStatus(CachingStatus.Valid);
				}

			return somethingChanged;
		}
		catch (RefreshFailedException)
		{
			// Only RefreshFailedException marks the folder obsolete and leaves the update time
			// unchanged. Any other exception goes up to the caller.
			SetCachingStatus(CachingStatus.Obsolete);

			return false;
		}
	}

	public override void Accept(IFileSystemElementVisitor visitor)
	{
		visitor.Visit(this); //do not Accept children!
	}

	/// <summary>
	/// Clears the known children of an obsolete directory, so that the next update provides them anew.
	/// </summary>
	public void Reset()
	{
		lock (childLock)
		{
			// Only an obsolete folder is cleared. Going back to NotObsolete means the next refresh
			// fills it again from scratch.
			if (GetCachingStatus() != CachingStatus.Obsolete)
				return;

			GetFileList().Clear();
			GetSubdirectoryList().Clear();
			SetCachingStatus(CachingStatus.NotObsolete);
			GetIndex().Clear();
		}
	}
}
