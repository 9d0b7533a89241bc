/*
 * A folder node that loads its children through a data provider. The first refresh fetches the
 * full listing, and later ones fetch only children modified after the newest date seen so far. A
 * refresh also drops children that the provider no longer lists once the folder's removal date
 * says something was deleted. Setting the status to NotObsolete clears childrenLoaded, so the next
 * refresh fetches the full listing again. RefreshFromSource reports whether anything changed.
 */
using System;
using System.Collections.Generic;
using IBardCoreStructure.FunctionalSubsystems.CachedFileSystem;
using IBardCoreStructure.FunctionalSubsystems.Exceptions;
using IBardCoreStructure.RemoteCommunication;
using IBardCoreStructure.RemoteCommunication.Exceptions.RemoteFileSystemExceptions;

namespace CFS
{
	internal sealed class DirectoryNode : CachedDirectory
	{
		/// <summary>
		/// While false, the next refresh fetches the full listing instead of only recent changes.
		/// </summary>
		private bool childrenLoaded;

		private readonly bool isSharedWithMe;

		private readonly bool isVisible;

		/// <summary>
		/// Newest child modification date seen so far; it only moves forward.
		/// </summary>
		private DateTime lastChildModification = DateTime.MinValue;

		public DirectoryNode(IRemoteDataProvider dataProvider, FileSystemCache cache, CachedDirectory parent, IRemoteFileData remoteData, bool isSharedWithMe, bool isVisible = true, string internalName = null) : 
			base(dataProvider, cache, parent, remoteData)
		{
			// Rejects non-folder records after the base constructor has already run.
			if (!remoteData.IsFolder)
			{
				throw new ArgumentException(StringDecoder.DecodeString(-293779140));
			}
			this.isSharedWithMe = isSharedWithMe;
			this.isVisible = isVisible;
			SetInternalName(internalName);
		}

		public override bool IsSharedWithMeElement
		{
			get
			{
				return this.isSharedWithMe;
			}
		}

		public override bool IsVisible
		{
			get
			{
				return this.isVisible;
			}
		}

		public override CFS.Nodes.CachingStatus GetCachingStatus()
		{
			lock (this.statusLock)
			{
				return this.cachingStatus;
			}
		}

		public override void SetCachingStatus(CFS.Nodes.CachingStatus status)
		{
			lock (this.statusLock)
			{
				this.cachingStatus = status;
				if (this.cachingStatus == CFS.Nodes.CachingStatus.NotObsolete)
				{
					this.childrenLoaded = false;
				}
			}
		}

		/// <summary>
		/// Returns the larger of the stored date and each file's date. For example, stored 10:00
		/// with files at 09:00 and 11:00 gives 11:00.
		/// </summary>
		private DateTime GetLatestModificationDate(ICollection<IRemoteFileData> files)
		{
			DateTime dateTime = this.lastChildModification;
			foreach (IRemoteFileData current in files)
			{
				if (current.LastModificationDate > dateTime)
				{
					dateTime = current.LastModificationDate;
				}
			}
			return dateTime;
		}

		/// <summary>
		/// Every child must have a database id, since each DatabaseId.Value is read. Children to
		/// drop are collected first and removed after each loop, so nothing is removed while its
		/// list is being enumerated. Returns true if any child was removed.
		/// </summary>
		private bool RemoveDeletedChildren()
		{
			bool result = false;
			ICollection<long> directoryChildIds = GetDataProvider().GetDirectoryChildIds(DatabaseId.Value);
			ICollection<IDirectory> removedDirectories = new List<IDirectory>();
			foreach (IDirectory current in GetSubdirectoryList())
			{
				if (!directoryChildIds.Contains(current.DatabaseId.Value))
				{
					removedDirectories.Add(current);
					result = true;
				}
			}
			foreach (IDirectory current in removedDirectories)
			{
				RemoveSubdirectory(current);
			}
			ICollection<IFile> removedFiles = new List<IFile>();
			foreach (IFile current in GetFileList())
			{
				if (!directoryChildIds.Contains(current.DatabaseId.Value))
				{
					removedFiles.Add(current);
					result = true;
				}
			}
			foreach (IFile current in removedFiles)
			{
				RemoveFile(current);
			}
			return result;
		}

		protected override bool RefreshFromSource()
		{
			DirectoryData directoryData;
			// The listing is fetched before childLock is taken, so the remote call does not hold
			// the child lists.
			if (!this.childrenLoaded)
			{
				directoryData = this.GetDataProvider().GetDirectoryChildren(this.DatabaseId.Value);
				this.childrenLoaded = true;
			}
			else
			{
				directoryData = this.GetDataProvider().GetRecentlyModifiedDirectoryChildren(this.DatabaseId.Value, this.lastChildModification);
			}
			bool result = false;
			lock (this.childLock)
			{
				IRemoteFileData remoteFileData = this.GetDataProvider().GetFile(this.DatabaseId.Value);
				// Reconciles only if the server has a removal date and this node has none or an
				// older or equal one. Equal dates still trigger a check.
				if (remoteFileData.LastChildRemovalDate != null && (this.LastChildRemovalDate == null || remoteFileData.LastChildRemovalDate >= this.LastChildRemovalDate) && this.RemoveDeletedChildren())
				{
					result = true;
				}
				// An empty listing skips SynchronizeChildren and leaves the stored date as it was.
				if (directoryData.Files.Count > 0 && this.SynchronizeChildren(directoryData.Files))
				{
					result = true;
				}
				// The dirty flag holds the listing's DirectorySynchronized value, so a change in
				// it counts as a change to the folder.
				if (this.IsDirty() != directoryData.DirectorySynchronized)
				{
					this.SetDirty(directoryData.DirectorySynchronized);
					result = true;
				}
				// The record and the stored date are replaced under statusLock, together with the
				// dirty flag.
				lock (this.statusLock)
				{
					this.SetRemoteData(remoteFileData);
					this.SetDirty(directoryData.DirectorySynchronized);
					if (directoryData.Files.Count > 0)
					{
						this.lastChildModification = this.GetLatestModificationDate(directoryData.Files);
					}
				}
				return result;
			}
		}

		public override void Accept(IFileSystemElementVisitor visitor)
		{
			visitor.Visit(this);
		}

		/// <summary>
		/// Asks the provider for the named child. A folder becomes a DirectoryNode that inherits
		/// this folder's shared-with-me flag and is visible; anything else becomes a CachedFile.
		/// Either way the new node is added to this directory. A RemoteFileSystemException from the
		/// provider is rethrown as FileSystemElementNotFoundException for the child's visual path,
		/// and in that case nothing is added.
		/// </summary>
		public override CachedElement CreateChildNode(string name)
		{
			CachedElement result;
			try
			{
				IRemoteFileData remoteFileData = this.GetDataProvider().GetChild(DatabaseId.Value, name, true);
				if (remoteFileData.IsFolder)
				{
					DirectoryNode directoryNode = new DirectoryNode(this.GetDataProvider(), this.cache, this, remoteFileData, this.isSharedWithMe, true, null);
					this.AddSubdirectory(directoryNode);
					result = directoryNode;
				}
				else
				{
					CachedFile cachedFile = new CachedFile(this.cache, this, remoteFileData);
					this.AddFile(cachedFile);
					result = cachedFile;
				}
			}
			catch (RemoteFileSystemException innerException)
			{
				throw new FileSystemElementNotFoundException(this.GetVisualPath().Combine(name), innerException);
			}
			return result;
		}
	}
}
