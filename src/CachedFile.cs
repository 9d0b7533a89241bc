/*
 * A file node in the cache that reads its size and damage status from the remote data each time
 * they are asked for, creates a snapshot wrapper of itself, and passes itself to visitors.
 */
using CFS;
using CFS.Nodes.Snapshots;
using IBardCoreStructure.FunctionalSubsystems.CachedFileSystem;
using IBardCoreStructure.RemoteCommunication;


internal sealed class CachedFile : CachedElement, IFile, IFileSystemElement
{
    public CachedFile(FileSystemCache cache, CachedDirectory parent, IRemoteFileData remoteData)
        : base(cache, parent, remoteData)
    {
    }

    public long Size
    {
        get
        {
            return GetRemoteData().Size;
        }
    }

    /// <summary>
    /// Any recovery state other than Correct or Deleted counts as damaged, so a deleted file is not
    /// reported as damaged.
    /// </summary>
    public bool IsDamaged
    {
        get
        {
            return GetRemoteData().RecoveryState != DatabaseFileRecoveryState.Correct
                && GetRemoteData().RecoveryState != DatabaseFileRecoveryState.Deleted;
        }
    }

    public IFile CreateSnapshot()
    {
        return new FileSnapshot(this);
    }

    public override void Accept(IFileSystemElementVisitor visitor)
    {
        visitor.Visit(this);
    }
}
