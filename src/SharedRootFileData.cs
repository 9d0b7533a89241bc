/*
 * Fixed remote metadata for a folder root that has no server record. Only the name varies; ids and
 * revision are zero and dates are CachedElement.MinDate. It reports as a read-only folder with no
 * sharing, encryption or versioning, whose special type is ClonedDirectory.
 */
using CFS;
using System;
using System.IO;
using IBardCoreStructure.FunctionalSubsystems.Crypt;
using IBardCoreStructure.FunctionalSubsystems.Exceptions;
using IBardCoreStructure.RemoteCommunication;


internal sealed class SharedRootFileData : IRemoteFileData
{
    private readonly string name;


    public SharedRootFileData(string name)
    {
        this.name = name;
    }


    /// <summary>
    /// Id and ParentId are both zero while IsParentSpecified is false, so this element has no
    /// parent record.
    /// </summary>
    public long Id
    {
        get
        {
            return 0;
        }
    }

    public long ParentId
    {
        get
        {
            return 0;
        }
    }

    public bool IsParentSpecified
    {
        get
        {
            return false;
        }
    }

    public DateTime? LastChildRemovalDate
    {
        get
        {
            return null;
        }
    }

    public string Name
    {
        get
        {
            return name;
        }
    }

    /// <summary>
    /// Every date property returns the same MinDate, including the nullable LocalModificationDate,
    /// which is never null here.
    /// </summary>
    public DateTime AdditionDate
    {
        get
        {
            return CachedElement.MinDate;
        }
    }

    public DateTime LastModificationDate { get { return CachedElement.MinDate; } }
    public DateTime? LocalModificationDate { get { return CachedElement.MinDate; } }
    public FileAttributes Attributes { get { return FileAttributes.Directory; } }

    /// <summary>
    /// Every read of Size throws InvalidOperationException, so callers must check IsFolder, which
    /// is always true, before asking for it.
    /// </summary>
    public long Size
    {
        get
        {
            throw new InvalidOperationException();
        }
    }

    public bool IsFolder
    {
        get
        {
            return true;
        }
    }

    public bool IsSynchronized
    {
        get
        {
            return false;
        }
    }

    public bool IsSynchronizationRoot
    {
        get
        {
            return false;
        }
    }

    /// <summary>
    /// With no write privilege and no synchronization flags set, the root is reported as read-only
    /// and outside any sync set.
    /// </summary>
    public bool HasWritePrivilege
    {
        get
        {
            return false;
        }
    }

    public bool IsSharingRoot
    {
        get
        {
            return false;
        }
    }

    public DatabaseFileRecoveryState RecoveryState
    {
        get
        {
            return DatabaseFileRecoveryState.Correct;
        }
    }

    public EncryptionType Encryption
    {
        get
        {
            return EncryptionType.None;
        }
    }

    public bool IsVersioned
    {
        get
        {
            return false;
        }
    }

    public long Revision
    {
        get
        {
            return 0;
        }
    }

    /// <summary>
    /// The special type is ClonedDirectory, and the three sharing properties below all return null.
    /// </summary>
    public SpecialFileType SpecialType
    {
        get
        {
            return SpecialFileType.ClonedDirectory;
        }
    }

    public ISharingInfo SharedBy
    {
        get
        {
            return null;
        }
    }

    public ISharedTo SharedTo
    {
        get
        {
            return null;
        }
    }

    public ISharedByLink SharedByLink
    {
        get
        {
            return null;
        }
    }
}
