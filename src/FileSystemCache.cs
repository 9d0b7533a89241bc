/*
 * Keeps an in-memory tree of remote directories and files, rooted in a RemoteRootDirectory, and
 * maps between name-based visual paths and InternalPath lists of internal ids. ResolvePath walks
 * names down the tree and creates missing nodes. GetFileSystemElement follows ids back to nodes
 * and can pass each visited node to a callback. InvalidateSubtree marks directories Obsolete and
 * stamps them with the current tick. A background thread started by the constructor advances that
 * tick every five seconds and resets obsolete branches that have aged enough.
 */
using CFS;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using IBardCore.Communication.WebServices;
using IBardCoreStructure.FunctionalSubsystems.CachedFileSystem;
using IBardCoreStructure.FunctionalSubsystems.CachedFileSystem.Exceptions;
using IBardCoreStructure.FunctionalSubsystems.Exceptions;
using IBardCoreStructure.RemoteCommunication;
using IBardRemoteActions.EventServer;
using Language;
using IBardCommon.Paths;

internal sealed class FileSystemCache
{
    private readonly Thread threadSynchronization;
    private readonly IRemoteDataProvider _RemoteDataProvider;
    private readonly SpringApiClient _EventServerClient;

    /// <summary>
    /// Cache-wide lock, also returned by GetSyncRoot. Every tree walk here takes it before any
    /// directory's child lock, and the synchronization thread holds it for each pass.
    /// </summary>
    private readonly object _LockObject = new object();
    /// <summary>
    /// Signalled by RequestStop. The synchronization loop also uses its wait as the five-second
    /// timer.
    /// </summary>
    private readonly ManualResetEvent _ExitEvent = new ManualResetEvent(false);
    private readonly RemoteRootDirectory _RootDirectory;
    /// <summary>
    /// Clock in five-second ticks, advanced only by the synchronization thread. Invalidated
    /// directories store it as their revision so their age can be measured.
    /// </summary>
    private int _TicksCounter = 0;

    /// <summary>
    /// Next id to hand out. AllocateInternalId returns the current value and then increments it, so
    /// the first id given is 5.
    /// </summary>
    internal ulong lastInternalId = 5;
    private readonly object _NextIdLockObject = new object();

    public FileSystemCache(IRemoteDataProvider RemoteDataProvider, SpringApiClient EventServerClient)
    {
        _RemoteDataProvider = RemoteDataProvider;
        _EventServerClient = EventServerClient;

        // The root is built before the thread starts, because the loop reads _RootDirectory from
        // its first pass.
        _RootDirectory = new RemoteRootDirectory(RemoteDataProvider, this);

        // The refresh thread is a background thread, so it does not keep the process alive, and it
        // runs below normal priority. It starts at once, so refreshing is live as soon as
        // construction returns.
        threadSynchronization = new Thread(SynchronizationLoop);
        threadSynchronization.Name = StringDecoder.DecodeString(-293778103);
        threadSynchronization.IsBackground = true;
        threadSynchronization.Priority = ThreadPriority.BelowNormal;
        threadSynchronization.Start();
    }

    internal ulong AllocateInternalId()
    {
        lock (_NextIdLockObject)
        {
            // Post-increment under checked: if the value is already ulong.MaxValue the increment
            // throws, and that exception is rewrapped with a localized message.
            try { return checked(lastInternalId++); }
            catch (OverflowException e) { throw new OverflowException(Resource.FSE_OverflowException, e); }
        }
    }

    internal RemoteRootDirectory GetRootNode()
    {
        return _RootDirectory;
    }

    /// <summary>
    /// The server's side of the Shared with me and Shared by me lists.
    /// </summary>
    internal IRemoteDataProvider GetCoreManager()
    {
        return _RemoteDataProvider;
    }

    internal SpringApiClient GetApiClient()
    {
        return _EventServerClient;
    }

    public void InvalidateSubtree(InternalPath p)
    {
        IFileSystemElement element;
        CFS.ElementType elementType;

        // A missing path is ignored and a file path does nothing. Only a directory starts the
        // breadth-first walk.
        lock (_LockObject)
        {
            try
            {
                element = GetElementWithKind(p, out elementType);
            }
            catch (FileSystemElementNotFoundException) { return; }

            if (elementType == CFS.ElementType.FileEntry) return;
            CachedDirectory root = (CachedDirectory)element;

            Queue<CachedDirectory> queue = new Queue<CachedDirectory>();
            queue.Enqueue(root);

            while (queue.Count > 0)
            {
                CachedDirectory dir = queue.Dequeue();
                // Marking Obsolete with the current tick lets CheckElementStatusInCache reset this
                // directory once more than 180 ticks pass without ResolvePath reviving it.
                dir.SetCachingStatus(CFS.Nodes.CachingStatus.Obsolete);
                dir.SetRevision(_TicksCounter);

                // The child list is read under the directory's own lock, taken after the cache
                // lock as elsewhere.
                lock (dir.GetChildLock())
                {
                    foreach (var el in dir.GetSubdirectoryList())
                    {
                        queue.Enqueue((CachedDirectory)el);
                    }
                }
            }
        }
    }

    internal object GetSyncRoot()
    {
        return _LockObject;
    }

    public InternalPath ResolvePath(IBardVisualRemotePath path)
    {
        // Each segment is looked up in the current directory. Special segments match by numeric
        // InternalId or else by InternalName. Plain segments match by case-insensitive name among
        // subdirectories, then among files. For a two-segment path naming a then b, the result
        // holds a's id then b's id, without the root's id.
        string[] split = path.Split();
        lock (_LockObject)
        {
            CachedDirectory currentDirectory = _RootDirectory;
            List<ulong> ids = new List<ulong>();
            for (int i = 0; i < split.Length; i++)
            {
                lock (currentDirectory.GetChildLock())
                {
                    bool isLastPart = i == split.Length - 1;
                    IFileSystemElement next = null;
                    if (path.IsSpecialSegment(i))
                    {
                        ulong id;
                        if (ulong.TryParse(path.GetSpecialName(i), out id))
                        {
                            next = currentDirectory.GetSubdirectoryList().SingleOrDefault(x => x.InternalId == id);
                            // Special segments must already be cached. Unlike plain names, they
                            // are never created.
                            if (next == null) throw new ArgumentException("Name with id in cache not found");
                        }
                        else
                        {
                            next = currentDirectory.GetSubdirectoryList().SingleOrDefault(
                                x => x.InternalName == path.GetSpecialName(i));
                            if (next == null) throw new ArgumentException("Name with id in cache not found");
                        }
                    }
                    else
                    {
                        next = currentDirectory.GetSubdirectoryList().SingleOrDefault(x => string.Compare(x.Name, path[i], true) == 0);
                        if (next == null)
                        {
                            next = currentDirectory.GetFileList().SingleOrDefault(x => string.Compare(x.Name, path[i], true) == 0);
                            // A file may only match the final segment.
                            if (next != null && !isLastPart) throw new ArgumentException("Part of the path which is not a file was not found");
                        }
                    }

                    CachedDirectory nextDirectory = null;
                    if (next != null)
                    {
                        ids.Add(next.InternalId);
                        next.Accept(new FSEVisitor((IDirectory x) =>
                        {
                            nextDirectory = (CachedDirectory)next;
                            // Revisiting an obsolete directory returns it to NotObsolete, which
                            // keeps the synchronization loop from resetting it. Its revision is
                            // left unchanged.
                            if (nextDirectory.GetCachingStatus() == CFS.Nodes.CachingStatus.Obsolete)
                            {
                                nextDirectory.SetCachingStatus(CFS.Nodes.CachingStatus.NotObsolete);
                            }
                        }));
                    }
                    else
                    {
                        // Unknown plain names become new child nodes of the current directory.
                        next = currentDirectory.CreateChildNode(path[i]);
                        next.Accept(new FSEVisitor((IDirectory x) => { nextDirectory = (CachedDirectory)next; }));
                        ids.Add(next.InternalId);
                    }
                    // nextDirectory is set only by the directory callback, so it stays null when
                    // the segment matched a file. That happens only on the last segment, so the
                    // loop ends before it is used.
                    currentDirectory = nextDirectory;
                }
            }

            return new InternalPath(ids);
        }
    }

    public CachedDirectory GetDirectory(InternalPath p)
    {
        try
        {
            return (CachedDirectory)GetElement(p);
        }
        catch (InvalidCastException e)
        {
            // Not-found exceptions from GetElement pass through. Only a wrong kind is translated,
            // reported with p.Last.
            throw new FileSystemElementIsNotDirectory(p.Last, e);
        }
    }
    public CachedFile GetFile(InternalPath p)
    {
        try
        {
            return (CachedFile)GetElement(p);
        }
        catch (InvalidCastException e)
        {
            throw new FileSystemElementIsNotFile(p.Last, e);
        }
    }
    public IFileSystemElement GetElement(InternalPath p)
    {
        CFS.ElementType elementType;
        return GetElementWithKind(p, out elementType);
    }

    public IFileSystemElement GetElementWithKind(InternalPath p, out CFS.ElementType elementType)
    {
        // No-op visitor: only the element and its kind are wanted.
        return GetFileSystemElement(p, _ => { }, out elementType);
    }

    public IBardVisualRemotePath GetVisualPath(InternalPath p)
    {
        IBardVisualRemotePath path = new IBardVisualRemotePath();
        // The visitor sees the root first and then each node down the path, combining each with
        // the path built so far.
        GetFileSystemElement(p, (x) => { path = x.Combine(path); });
        return path;
    }

    public ICollection<CachedDirectory> GetAllCachedFolders()
    {
        lock (_LockObject)
        {
            // The root itself is not in the result, only valid directories below it.
            return GetDescendantsRecursivelyOfRootDirectory(GetRootNode(), null);
        }
    }

    public IFileSystemElement GetOrCreateChild(InternalPath p, string name)
    {
        CachedDirectory parent = GetDirectory(p);

        IRemoteFileData data;
        try
        {
            // DatabaseId is read through Value, so the parent needs a database id. A null answer,
            // a missing remote file or unreadable folder data all yield null.
            data = _RemoteDataProvider.GetChild(parent.DatabaseId.Value, name, false);
            if (data == null) return null;

            if (data.IsFolder)
            {
                return new DirectoryNode(_RemoteDataProvider, this, parent, data, false, true, null).GetLockedSnapshot();
            }
            else
            {
                return new CachedFile(this, parent, data);
            }
        }
        catch (WebServiceFileNotFoundException)
        {
            return null;
        }
        catch (CannotRetrieveFolderDataException)
        {
            return null;
        }
    }

    public void RequestStop()
    {
        // The loop sees this at its next wait, which then returns at once.
        _ExitEvent.Set();
    }

    private IFileSystemElement GetFileSystemElement(InternalPath p, Action<IFileSystemElement> visitorElement)
    {
        CFS.ElementType elementType;
        return GetFileSystemElement(p, visitorElement, out elementType);
    }

    private IFileSystemElement GetFileSystemElement(InternalPath p, Action<IFileSystemElement> visitorElement, out CFS.ElementType elementType)
    {
        lock (_LockObject)
        {
            // Starts as a directory, and only the file branch changes it. An empty IdPath returns
            // the root.
            elementType = CFS.ElementType.DirectoryEntry;
            CachedDirectory currentElement = _RootDirectory;
            visitorElement(currentElement);

            for (int i = 0; i < p.IdPath.Count; i++)
            {
                ulong currentId = p.IdPath[i];
                // Each id must be a direct child of the current directory, found through that
                // directory's index.
                IDirectory dirChild = currentElement.GetIndex().GetDirectoryByInternalId(currentId);

                if (dirChild != null)
                {
                    // Case 1: The element is a CachedDirectory yet:
                    currentElement = (CachedDirectory)dirChild;
                    visitorElement(currentElement);
                }
                else
                {
                    bool isLast = i == p.IdPath.Count - 1;
                    // Files have no children, so an id that is not a cached directory is allowed
                    // only at the end.
                    if (!isLast) throw new FileSystemElementNotFoundException("One of the path nodes is not cached and no files can be followed");

                    IFile fileChild = currentElement.GetIndex().GetFileByInternalId(currentId);
                    if (fileChild == null) throw new FileSystemElementNotFoundException("Path does not exist");

                    visitorElement(fileChild);
                    elementType = CFS.ElementType.FileEntry;
                    return fileChild;
                }
            }

            return currentElement;
        }
    }

    /// <summary>
    /// Obtains the valid descendants of a directory, walking its whole subtree.
    /// </summary>
    private static List<CachedDirectory> GetDescendantsRecursivelyOfRootDirectory(
        CachedDirectory parent, List<CachedDirectory> accumulator)
    {
        // Depth-first, each parent before its subtree. An invalid directory is left out, but its
        // descendants are still checked.
        if (accumulator == null) accumulator = new List<CachedDirectory>();

        lock (parent.GetChildLock())
        {
            foreach (CachedDirectory child in parent.GetSubdirectoryList())
            {
                if (child.IsValid()) accumulator.Add(child);
                GetDescendantsRecursivelyOfRootDirectory(child, accumulator);
            }
        }

        return accumulator;
    }

    /// <summary>
    /// Method that checks the status of the cache to watch if there is any FileSystemNode that should be
    /// refreshed: Any cached path of the application is eligible for refresh after a certain time.
    /// </summary>
    /// <param name="element"></param>
    private bool CheckElementStatusInCache(CachedDirectory element)
    {
        lock (element.GetChildLock())
        {
            // Stays true when there are no subdirectories, so a leaf depends only on its own
            // status and age.
            bool allChildrenExceptParentAreObsolete = true;

            foreach (CachedDirectory child in element.GetSubdirectoryList())
            {
                // Every child is checked with no early exit, so each obsolete branch gets its
                // chance to reset.
                if (!CheckElementStatusInCache(child))
                    allChildrenExceptParentAreObsolete = false;
            }

            if (element.GetCachingStatus() == CFS.Nodes.CachingStatus.Obsolete)
            {
                // Example: a revision of 10 resets at tick 191 (181 > 180) but not at tick 190, a
                // little over fifteen minutes at five-second ticks. Returning true lets the parent
                // count this branch as reset.
                if (allChildrenExceptParentAreObsolete && (_TicksCounter - element.GetRevision()) > 3 * 60)
                {
                    element.Reset();
                    return true;
                }
            }

            return false;
        }
    }

    /// <summary>
    /// This is the main loop of the cache refreshing algorithm. It relies on a time lapse of 5s.
    /// </summary>
    private void SynchronizationLoop()
    {
        // WaitOne returns false on each five-second timeout and true once RequestStop sets the
        // event, which ends the loop.
        while (!_ExitEvent.WaitOne(5000, false))
        {
            Interlocked.Increment(ref _TicksCounter);
            // The tick is advanced first, then the whole tree is checked under the cache lock, so
            // invalidation and path resolution wait until the pass ends.
            lock (_LockObject) CheckElementStatusInCache(_RootDirectory);
        }
    }
}
