/*
 * Base of the file and directory snapshots. It reads every element property it exposes once, in
 * the constructor, into readonly fields, and each getter returns the stored value. Later changes
 * to the source element are not reflected. Subclasses add their own fields and the descriptor and
 * visitor members on top of these.
 */
using System;
using IBardCoreStructure.FunctionalSubsystems.CachedFileSystem;
using IBardCommon.Paths;
using CFS.Descriptors;
using System.IO;
using IBardCoreStructure.FunctionalSubsystems.Crypt;
using IBardCoreStructure.RemoteCommunication;

namespace CFS.Nodes.Snapshots
{
    /// <summary>
    /// Both subclasses are serializable too; the base must carry the attribute for the fields
    /// declared here to be serialized with them.
    /// </summary>
    [Serializable]
    class FileElementSnapshot
    {
        readonly private string _name;
        readonly private string _internalName;
        readonly private ulong _internalId;
        readonly private ulong _internalParentId;
        /// <summary>
        /// Backs DatabaseId; a null value is what makes IsVirtualElement true.
        /// </summary>
        readonly private long? _id;
        readonly private long? _parentId;
        readonly private FileAttributes _attributes;
        readonly private bool _isSynchronized;
        readonly private DateTime? _additionDate;
        readonly private DateTime? _lastModificationDate;
        readonly private DateTime? _localModificationDate;
        readonly private bool _hasWritePrivilege;
        readonly private bool _isSharingRoot;
        /// <summary>
        /// Copied from HasParentInDatabase rather than computed from _parentId.
        /// </summary>
        readonly private bool _hasDatabaseParentId;
        readonly private EncryptionType _encryption;
        readonly private bool _isVersioned;
        readonly private bool _isSharedWithMeElement;
        readonly private long _revision;
        /// <summary>
        /// Backs the virtual IsVisible getter.
        /// </summary>
        readonly private bool _isVisible;
        readonly private ISharingInfo _sharedBy;
        readonly private ISharedTo _sharedTo;
        readonly private ISharedByLink _sharedByLink;
        readonly private SpecialFileType _fileType;
        
        /// <summary>
        /// Throws ArgumentNullException for a null element before any property is read; subclass
        /// constructors rely on this check running before their own bodies.
        /// </summary>
        internal FileElementSnapshot(IFileSystemElement element)
        {
            if (element == null)
                throw new ArgumentNullException("element");

            this._name = element.Name;
            // Both the display name and the internal name are kept; DirectorySnapshot's name
            // lookup compares only Name.
            this._internalName = element.InternalName;
            this._internalId = element.InternalId;
            this._internalParentId = element.InternalParentId;
            // DatabaseId and DatabaseParentId are nullable, and a null value is kept as null.
            this._id = element.DatabaseId;
            this._parentId = element.DatabaseParentId;
            this._attributes = element.Attributes;
            this._isSynchronized = element.IsSynchronized;
            this._additionDate = element.AdditionDate;
            this._lastModificationDate = element.LastModificationDate;
            this._localModificationDate = element.LocalModificationDate;
            this._hasWritePrivilege = element.HasWritePrivilege;
            this._isSharingRoot = element.IsSharingRoot;
            this._hasDatabaseParentId = element.HasParentInDatabase;
            this._encryption = element.Encryption;
            this._isVersioned = element.IsVersioned;
            this._isSharedWithMeElement = element.IsSharedWithMeElement;
            this._revision = element.Revision;
            this._isVisible = element.IsVisible;
            // The three sharing values are stored as the element returns them, with no null check.
            this._sharedBy = element.SharedBy;
            this._sharedTo = element.SharedTo;
            this._sharedByLink = element.SharedByLink;
            this._fileType = element.FileType;
        }

        #region IFileSystemElement Members

        /// <summary>
        /// InternalId and InternalParentId are the ulong ids that DirectorySnapshot matches in its
        /// id lookup.
        /// </summary>
        public ulong InternalId
        {
            get
            {
                return _internalId;
            }
        }

        public ulong InternalParentId
        {
            get
            {
                return _internalParentId;
            }
        }

        public long? DatabaseId
        {
            get
            {
                return _id;
            }
        }

        /// <summary>
        /// Not stored: it is true exactly when the captured DatabaseId has no value.
        /// </summary>
        public bool IsVirtualElement
        {
            get
            {
                return !DatabaseId.HasValue;
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }
        }

        public string InternalName
        {
            get
            {
                return _internalName;
            }
        }

        public long? DatabaseParentId
        {
            get
            {
                return _parentId;
            }
        }

        public bool HasParentInDatabase
        {
            get
            {
                return _hasDatabaseParentId;
            }
        }

        public FileAttributes Attributes
        {
            get
            {
                return _attributes;
            }
        }

        public bool IsSynchronized
        {
            get
            {
                return _isSynchronized;
            }
        }

        public DateTime? AdditionDate
        {
            get
            {
                return _additionDate;
            }
        }

        public DateTime? LastModificationDate
        {
            get
            {
                return _lastModificationDate;
            }
        }

        public DateTime? LocalModificationDate
        {
            get
            {
                return _localModificationDate;
            }
        }

        public bool HasWritePrivilege
        {
            get
            {
                return _hasWritePrivilege;
            }
        }

        public bool IsSharingRoot
        {
            get
            {
                return _isSharingRoot;
            }
        }

        public EncryptionType Encryption
        {
            get
            {
                return _encryption;
            }
        }

        public bool IsVersioned
        {
            get
            {
                return _isVersioned;
            }
        }

        public bool IsSharedWithMeElement
        {
            get
            {
                return _isSharedWithMeElement;
            }
        }

        public long Revision
        {
            get
            {
                return _revision;
            }
        }

        /// <summary>
        /// Virtual, unlike the other getters; neither DirectorySnapshot nor FileSnapshot overrides
        /// it.
        /// </summary>
        public virtual bool IsVisible
        {
            get
            {
                return _isVisible;
            }
        }

        /// <summary>
        /// A snapshot cannot build paths: this always throws NotSupportedException, whatever
        /// subPath is.
        /// </summary>
        public IBardVisualRemotePath Combine(IBardVisualRemotePath subPath)
        {
            throw new NotSupportedException("non supportato");
        }

        public ISharingInfo SharedBy
        {
            get
            {
                return _sharedBy;
            }
        }

        public ISharedTo SharedTo
        {
            get
            {
                return _sharedTo;
            }
        }

        public ISharedByLink SharedByLink
        {
            get
            {
                return _sharedByLink;
            }
        }

        public SpecialFileType FileType
        {
            get
            {
                return _fileType;
            }
        }

        #endregion
    }
}
