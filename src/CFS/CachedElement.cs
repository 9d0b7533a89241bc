/*
 * Wraps a remote file record as a node in an in-memory tree. Each node carries an internal id and
 * a parent, and its internal path is the parent's path extended by its own id. Most properties
 * read straight through to the current remote record, turning sentinel values into null: an Id of
 * 0, an unspecified parent, or a date equal to DateTime.MinValue. SetRemoteData swaps the record,
 * so later reads reflect the newest data, while the id, parent and path are fixed at construction.
 */
using System;
using System.IO;
using IBardCommon.Paths;
using IBardCoreStructure.FunctionalSubsystems.CachedFileSystem;
using IBardCoreStructure.FunctionalSubsystems.Crypt;
using IBardCoreStructure.RemoteCommunication;

namespace CFS
{
	internal abstract class CachedElement : IFileSystemElement
	{
		/// <summary>
		/// SetRemoteData rejects null, but the constructor stores whatever it is given.
		/// </summary>
		protected IRemoteFileData remoteData;

		private readonly ulong internalId;

		private readonly CachedDirectory parent;

		private readonly InternalPath internalPath;
		
		protected readonly FileSystemCache cache;

		private string internalName;

		/// <summary>
		/// Sentinel for an unset remote date; the date properties turn it into null.
		/// </summary>
		internal static readonly DateTime MinDate = DateTime.MinValue;

		public string InternalName
		{
			get
			{
				return this.internalName;
			}
		}

		protected void SetInternalName(string name)
		{
			this.internalName = name;
		}

		internal InternalPath GetInternalPath()
		{
			return this.internalPath;
		}

		internal IRemoteFileData GetRemoteData()
		{
			return this.remoteData;
		}

		internal void SetRemoteData(IRemoteFileData data)
		{
			if (data == null)
			{
				throw new ArgumentNullException(StringDecoder.DecodeString(-293777730));
			}
			this.remoteData = data;
		}

		/// <summary>
		/// Appends this node's Name to the given path.
		/// </summary>
		public virtual IBardVisualRemotePath Combine(IBardVisualRemotePath path)
		{
			return path.Combine(this.Name);
		}

		/// <summary>
		/// A node with no parent becomes a root with an empty path. Any other node gets its
		/// parent's path plus its own id, so the path's Last is the node's own id, which
		/// CacheWorker matches on.
		/// </summary>
		protected CachedElement(FileSystemCache cache, ulong internalId, CachedDirectory parent, IRemoteFileData remoteData)
		{
			this.internalId = internalId;
			this.parent = parent;
			this.remoteData = remoteData;
			this.cache = cache;
			if (parent == null)
			{
				this.internalPath = new InternalPath();
				return;
			}
			this.internalPath = new InternalPath(parent.GetInternalPath(), this.internalId);
		}

		/// <summary>
		/// A node whose internal id is the next one that the cache hands out.
		/// </summary>
		protected CachedElement(FileSystemCache cache, CachedDirectory parent, IRemoteFileData remoteData)
			: this(cache, cache.AllocateInternalId(), parent, remoteData)
		{
		}

		public ulong InternalId
		{
			get
			{
				return this.internalId;
			}
		}

		/// <summary>
		/// 0 stands for "no parent", so a root reports 0.
		/// </summary>
		public ulong InternalParentId
		{
			get
			{
				if (this.parent == null)
				{
					return 0uL;
				}
				return this.parent.InternalId;
			}
		}

		/// <summary>
		/// A remote Id of 0 means the record has no database row, and IsVirtualElement is true
		/// exactly then.
		/// </summary>
		public long? DatabaseId
		{
			get
			{
				if (this.remoteData.Id == 0L)
				{
					return null;
				}
				return this.remoteData.Id;
			}
		}

		public string Name
		{
			get
			{
				return this.remoteData.Name;
			}
		}

		public long? DatabaseParentId
		{
			get
			{
				if (!this.remoteData.IsParentSpecified)
				{
					return null;
				}
				return this.remoteData.ParentId;
			}
		}

		public FileAttributes Attributes
		{
			get
			{
				return this.remoteData.Attributes;
			}
		}

		public SpecialFileType FileType
		{
			get
			{
				return this.remoteData.SpecialType;
			}
		}

		public bool HasParentInDatabase
		{
			get
			{
				return this.DatabaseParentId.HasValue;
			}
		}

		public bool IsVirtualElement
		{
			get
			{
				return !this.DatabaseId.HasValue;
			}
		}

		public bool IsSynchronized
		{
			get
			{
				// The parent's dirty flag holds its listing's DirectorySynchronized value (see
				// DirectoryNode.RefreshFromSource), so a child of a synchronized folder counts as
				// synchronized before its own flags are looked at.
				if (this.parent != null && this.parent.IsDirty())
				{
					return true;
				}
				// A synchronization root counts as synchronized whatever its own flag says.
				if (this.remoteData.IsSynchronizationRoot)
				{
					return true;
				}
				return this.remoteData.IsSynchronized;
			}
		}

		/// <summary>
		/// For example, a record whose AdditionDate was never set reads as null here, not as year
		/// 1.
		/// </summary>
		public DateTime? AdditionDate
		{
			get
			{
				if (this.remoteData.AdditionDate == CachedElement.MinDate)
				{
					return null;
				}
				return this.remoteData.AdditionDate;
			}
		}

		public DateTime? LastModificationDate
		{
			get
			{
				if (this.remoteData.LastModificationDate == CachedElement.MinDate)
				{
					return null;
				}
				return this.remoteData.LastModificationDate;
			}
		}

		public DateTime? LocalModificationDate
		{
			get
			{
				if (this.remoteData.LocalModificationDate == CachedElement.MinDate)
				{
					return null;
				}
				return this.remoteData.LocalModificationDate;
			}
		}

		public bool HasWritePrivilege
		{
			get
			{
				return this.remoteData.HasWritePrivilege;
			}
		}

		public bool IsSharingRoot
		{
			get
			{
				return this.remoteData.IsSharingRoot;
			}
		}

		/// <summary>
		/// Always throws NotSupportedException.
		/// </summary>
		public IElementDescriptor GetDescriptor()
		{
			throw new NotSupportedException(StringDecoder.DecodeString(-293777749));
		}

		public EncryptionType Encryption
		{
			get
			{
				return this.remoteData.Encryption;
			}
		}

		public bool IsVersioned
		{
			get
			{
				return this.remoteData.IsVersioned;
			}
		}

		/// <summary>
		/// Walks up through the parents and stops at the root (false) or at a DocumentElement
		/// parent (true). Because DirectoryNode overrides this with its stored flag, the walk also
		/// stops at the first DirectoryNode ancestor.
		/// </summary>
		public virtual bool IsSharedWithMeElement
		{
			get
			{
				if (this.parent == null)
				{
					return false;
				}
				if (this.parent is DocumentElement)
				{
					return true;
				}
				return this.parent.IsSharedWithMeElement;
			}
		}

		public ISharingInfo SharedBy
		{
			get
			{
				return this.remoteData.SharedBy;
			}
		}

		public ISharedTo SharedTo
		{
			get
			{
				return this.remoteData.SharedTo;
			}
		}

		public ISharedByLink SharedByLink
		{
			get
			{
				return this.remoteData.SharedByLink;
			}
		}

		public long Revision
		{
			get
			{
				return this.remoteData.Revision;
			}
		}

		public virtual bool IsVisible
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Builds the visible path recursively through the parents, then appends this node's Name.
		/// </summary>
		public virtual IBardVisualRemotePath GetVisualPath()
		{
			IBardVisualRemotePath parentPath = this.parent.GetVisualPath();
			return parentPath.Combine(this.Name);
		}

		public abstract void Accept(IFileSystemElementVisitor visitor);
	}
}
