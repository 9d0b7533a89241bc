/*
 * Base for directories whose children mirror a flat list fetched from the remote side. A refresh
 * holds the child and status locks, asks the subclass for the current list, and drops cached
 * subdirectories and files whose database id is not in that list. It then lets SynchronizeChildren
 * reconcile what remains, and reports a change if either step changed anything.
 */
using CFS;
using IBardCommon.Paths;
using IBardCoreStructure.FunctionalSubsystems.CachedFileSystem;
using IBardCoreStructure.FunctionalSubsystems.Exceptions;
using IBardCoreStructure.RemoteCommunication;
using System.Collections.Generic;


internal abstract class RemoteListSyncDirectory : RemoteDirectoryElement
{
    protected RemoteListSyncDirectory(IRemoteDataProvider dataProvider, FileSystemCache cache, ulong internalId, CachedDirectory parent, string name)
        : base(dataProvider, cache, internalId, parent, name)
    {
    }

    protected abstract ICollection<IRemoteFileData> FetchRemoteItems();


    /// <summary>
    /// Matching is by database id with a nested scan, so cost grows with children times remote
    /// items; an empty list removes every cached child and returns true if there were any.
    /// </summary>
    private bool SyncRemoteFilesWhenUpdated( ICollection<IRemoteFileData> files)
    {
        // Removals are collected here and applied after the loop, so the subdirectory list is not
        // modified while it is being enumerated.
        List<IDirectory> toRemove = new List<IDirectory>();
        bool result = false;
        foreach (IDirectory dir in GetSubdirectoryList())
        {
            bool found = false;
            foreach (IRemoteFileData file in files)
            {
                if (dir.DatabaseId == file.Id)
                {
                    found = true;
                    break;
                }
            }
            if (!found)
            {
                toRemove.Add(dir);
                result = true;
            }
        }
        foreach (IDirectory dir in toRemove)
        {
            RemoveSubdirectory(dir);
        }
        List<IFile> toRemoveFiles = new List<IFile>();
        foreach (IFile file in GetFileList())
        {
            bool found = false;
            foreach (IRemoteFileData fileData in files)
            {
                if (file.DatabaseId == fileData.Id)
                {
                    found = true;
                    break;
                }
            }
            if (!found)
            {
                toRemoveFiles.Add(file);
                result = true;
            }
        }
        foreach (IFile file in toRemoveFiles)
        {
            RemoveFile(file);
        }
        return result;
    }


    protected override bool RefreshFromSource()
    {
        // Both locks stay held across the fetch, the prune and the sync, with childLock taken
        // first.
        lock (childLock)
        lock (statusLock)
        {
            ICollection<IRemoteFileData> files = FetchRemoteItems();
            bool res = SyncRemoteFilesWhenUpdated(files);
            // SynchronizeChildren is the left operand, so it runs on every refresh even when
            // pruning already found a change.
            return (SynchronizeChildren(files) || res);
        }
    }


    public override IBardVisualRemotePath Combine(IBardVisualRemotePath first)
    {
        // The path is extended with this directory's internal id through CombineSpecial, not with
        // its name.
        return first.CombineSpecial(InternalId);
    }
}
