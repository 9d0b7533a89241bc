/*
 * A directory of items the current user has shared, filled from the core manager's shared-by-me
 * query. It follows the same fetch and child-creation pattern as the shared-with-me directory but
 * does not override IsSharedWithMeElement.
 */
using CFS;
using CFS.Nodes.Snapshots;
using System.Collections.Generic;
using IBardCoreStructure;
using IBardCoreStructure.FunctionalSubsystems.CachedFileSystem;
using IBardCoreStructure.FunctionalSubsystems.Exceptions;
using IBardCoreStructure.HighLevelLogic;
using IBardCoreStructure.RemoteCommunication;


internal sealed class SharedByMeFolder : RemoteListSyncDirectory
{
    public SharedByMeFolder(IRemoteDataProvider dataProvider, FileSystemCache cache, ulong internalId, CachedDirectory parent, string name)
        : base(dataProvider, cache, internalId, parent, name)
    {
    }

    protected override ICollection<IRemoteFileData> FetchRemoteItems()
    {
        return cache.GetCoreManager().GetSharedByMe();
    }


    public override CachedElement CreateChildNode(string name)
    {
        // A name with no remote entry raises FileSystemElementNotFoundException. A found entry
        // becomes a DirectoryNode with both flags true, added under this folder.
        IRemoteFileData file = cache.GetCoreManager().GetSharedByMeFileData(null, name);
        if (file == null)
            throw new FileSystemElementNotFoundException("Cannot find " + name);
        DirectoryNode res = new DirectoryNode(GetDataProvider(), cache, this, file, true, true, null);
        AddSubdirectory(res);
        return res;
    }
}
