/*
 * A directory of items shared with the current user. Its child list comes from the core manager's
 * shared-with-me query, and each child looked up by name becomes a directory node registered under
 * it.
 */
using CFS;
using System.Collections.Generic;
using CFS.Nodes.Snapshots;
using IBardCoreStructure;
using IBardCoreStructure.FunctionalSubsystems.CachedFileSystem;
using IBardCoreStructure.FunctionalSubsystems.Exceptions;
using IBardCoreStructure.HighLevelLogic;
using IBardCoreStructure.RemoteCommunication;


internal sealed class DocumentElement : RemoteListSyncDirectory
{
    public DocumentElement(IRemoteDataProvider dataProvider, FileSystemCache cache, ulong internalId, CachedDirectory parent, string name)
        : base(dataProvider, cache, internalId, parent, name)
    {
    }

    protected override ICollection<IRemoteFileData> FetchRemoteItems()
    {
        return cache.GetCoreManager().GetSharedWithMe();
    }


    public override CachedElement CreateChildNode(string name)
    {
        // The lookup passes null and the name; a missing entry raises
        // FileSystemElementNotFoundException rather than returning null to the caller.
        IRemoteFileData file = cache.GetCoreManager().GetSharedWithMeFileData(null, name);
        if (file == null)
            throw new FileSystemElementNotFoundException("Cannot find " + name);
        // Every child is built as a DirectoryNode with both flags true and added to this
        // directory's subdirectory list before it is returned.
        DirectoryNode res = new DirectoryNode(GetDataProvider(), cache, this, file, true, true, null);
        AddSubdirectory(res);
        return res;
    }

    public override bool IsSharedWithMeElement
    {
        get
        {
            return true;
        }
    }
}
