/*
 * Hands out reference-counted handles to folders of a cached remote file system and tells
 * registered listeners when cached folders change. Each handle obtained adds one count along its
 * id path in a tree of nodes. Closing a handle removes that count, and when a node's count drops
 * to zero the cache is told that prefix is obsolete. Folder-refresh events, sharing changes and
 * rechecked damaged paths become change descriptions, delivered at once to immediate listeners or
 * queued for a thread that flushes them every five seconds. A second thread refreshes damaged
 * paths more than five seconds after they were reported.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using CFS.Facades.Descriptions;
using CFS.Refreshing;
using IBardCommon.Paths;
using IBardCoreStructure.FunctionalSubsystems;
using IBardCoreStructure.FunctionalSubsystems.CachedFileSystem;
using IBardCoreStructure.FunctionalSubsystems.CachedFileSystem.Exceptions;
using IBardCoreStructure.FunctionalSubsystems.Exceptions;
using IBardCoreStructure.HighLevelLogic;
using IBardCoreStructure.RemoteCommunication.Exceptions.RemoteFileSystemExceptions;
using Utils;

namespace CFS.Facades
{
	public class FileSystemHandlesManager
	{
		/// <summary>
		/// A remotable handle bound to one internal path. Every query goes through the manager's
		/// cached file system, and Close or Dispose gives the path reference back to the manager.
		/// </summary>
		private sealed class FileSystemHandle : MarshalByRefObject, IFileSystemHandle, IDisposable
		{
			private readonly InternalPath internalPath;

			private readonly FileSystemHandlesManager manager;

			/// <summary>
			/// Set by ReleaseHandle so that a second Close or Dispose does not remove the path
			/// reference twice.
			/// </summary>
			public bool isReleased;

			public FileSystemHandle(InternalPath idPath, FileSystemHandlesManager fileSystemHandlesManager)
			{
				internalPath = idPath;
				manager = fileSystemHandlesManager;
			}

			public void Close()
			{
				manager.ReleaseHandle(this);
			}

			public IFileSystemElement GetChildIfExists(string name)
			{
				return manager.fileSystem.GetChildIfExists(internalPath, name);
			}

			public InternalPath GetInternalPath()
			{
				return internalPath;
			}

			public IDirectory GetContents(RefreshPriority refreshPriority)
			{
				// Blocks until the folder refresh finishes and throws if it failed, so the
				// contents read next reflect that refresh.
				Refresh(refreshPriority);
				return manager.fileSystem.GetFolderContents(internalPath);
			}

			public void Dispose()
			{
				Close();
			}

			/// <summary>
			/// If the parent folder is not valid, its contents are loaded first and the lookup runs
			/// once more with no refresh, taking the parent as refreshed even if its listing failed.
			/// This keeps the recursion to a single extra step.
			/// </summary>
			private IFileSystemElement GetElementCore(bool refreshed, RefreshPriority? refreshPriority)
			{
				if (internalPath.IsRoot())
				{
					return manager.fileSystem.GetRoot();
				}
				InternalPath parent = internalPath.GetParent();
				CachedDirectory parentDirectory = manager.fileSystem.GetFolder(parent);
				// Only GetElement with a priority passes a value here; the recursive retry passes
				// null, so the parent is not refreshed a second time.
				if (refreshed && refreshPriority.HasValue)
				{
					// A temporary handle holds the parent's path reference while it is refreshed
					// and releases it on leaving the block.
					using (IFileSystemHandle parentHandle = manager.ObtainHandle(parent))
					{
						parentHandle.Refresh(refreshPriority.Value);
					}
				}
				ElementType elementType;
				IFileSystemElement element = manager.fileSystem.GetElementByIdPath(internalPath, out elementType);
				// A file is returned as a snapshot without checking whether its parent is valid.
				if (elementType == ElementType.FileEntry)
				{
					return ((CachedFile)element).CreateSnapshot();
				}
				// A snapshot from the parent is returned only when the parent was refreshed, is valid
				// or is the root. Otherwise the parent's contents are read first.
				if (refreshed || parentDirectory.IsValid() || parent.IsRoot())
				{
					return ((CachedDirectory)element).GetSnapshot();
				}
				using (IFileSystemHandle parentHandle = manager.ObtainHandle(parent))
				{
					// Loads the parent's listing so the retry can read this element from it.
					parentHandle.GetContents();
					return GetElementCore(refreshed: true, null);
				}
			}

			/// <summary>
			/// Reads the cached contents without any refresh.
			/// </summary>
			public IDirectory GetContents()
			{
				return manager.fileSystem.GetFolderContents(internalPath);
			}

			public IFileSystemElement GetElement()
			{
				return GetElementCore(refreshed: false, null);
			}

			public IFileSystemElement GetElement(RefreshPriority refreshPriority)
			{
				return GetElementCore(refreshed: true, refreshPriority);
			}

			public bool Refresh(RefreshPriority refreshPriority)
			{
				// RefreshFolder signals Refreshed when it is done, so waiting on it makes this
				// call synchronous. A failure is rethrown wrapped, and otherwise the result's
				// WasIgnored flag is returned.
				RefreshResult refreshResult = new RefreshResult();
				manager.fileSystem.RefreshFolder(internalPath, refreshPriority, refreshResult);
				refreshResult.Refreshed.WaitOne();
				if (refreshResult.ExceptionRaised != null)
				{
					throw new CannotRetrieveFolderDataException(refreshResult.ExceptionRaised);
				}
				return refreshResult.WasIgnored;
			}

			public IDirectory GetContents(RefreshPriority refreshPriority, DateTime? lastSessionThreshold)
			{
				return manager.fileSystem.GetFolderContents(internalPath, lastSessionThreshold);
			}

			public IBardVisualRemotePath GetRemotePath()
			{
				return manager.fileSystem.GetVisualRemotePath(internalPath);
			}

			public void Accept(IFileSystemElementVisitor fileSystemElementVisitor)
			{
				IFileSystemElement element = GetElement();
				// If the helper visitor invokes its delegate, element is replaced by this folder's
				// contents before the caller's visitor runs.
				element.Accept(new FSEVisitor(delegate
				{
					element = GetContents();
				}));
				element.Accept(fileSystemElementVisitor);
			}

			public WaitHandle RefreshAsync(RefreshPriority refreshPriority)
			{
				RefreshResult refreshResult = manager.fileSystem.RefreshFolderAsync(internalPath, DateTime.MinValue, refreshPriority);
				// When the cache returns no result, an already-signalled event is returned so that
				// callers waiting on it do not block.
				if (refreshResult != null)
				{
					return refreshResult.Refreshed;
				}
				return new ManualResetEvent(initialState: true);
			}
		}

		private readonly CachedFileSystem fileSystem;

		private readonly Thread cacheChangeListenerThread;

		private readonly Thread damagedNotifyListenerThread;

		/// <summary>
		/// Incremented once per five-second pass; each listener stores the value at its last flush.
		/// </summary>
		private int pollCounter;

		private readonly List<ListenerOptions> listeners = new List<ListenerOptions>();

		private readonly object listenersLock = new object();

		private readonly ManualResetEvent terminateEvent = new ManualResetEvent(initialState: false);

		private readonly ManualResetEvent damagedNotifyTerminateEvent = new ManualResetEvent(initialState: false);

		private ILoggedUserContext userContext;

		private FileSystemHandlesManagerTester currentTester;

		/// <summary>
		/// The root of the reference-count tree. Its count equals the number of live handles, and
		/// each child is keyed by one id of an internal path.
		/// </summary>
		private readonly FileSystemHandlesManagerNode rootNode = new FileSystemHandlesManagerNode();

		/// <summary>
		/// Guards the node tree and is also handed to the tester.
		/// </summary>
		private readonly object nodesLock = new object();

		/// <summary>
		/// Maps a reported path to the time it was first reported.
		/// </summary>
		private Dictionary<IBardVisualRemotePath, DateTime> damagedPaths = new Dictionary<IBardVisualRemotePath, DateTime>();

		private object damagedPathsLock = new object();

		public FileSystemHandlesManagerTester Tester
		{
			get
			{
				return currentTester;
			}
			set
			{
				currentTester = value;
				// The tester receives the tree and its lock so it can inspect the reference
				// counts.
				currentTester.SetRootNode(rootNode, nodesLock);
			}
		}

		public FileSystemHandlesManager(CachedFileSystem cachedFileSystem, ILoggedUserContext loggedUserContext)
		{
			userContext = loggedUserContext;
			fileSystem = cachedFileSystem;
			currentTester = new FileSystemHandlesManagerTester(null);
			currentTester.SetRootNode(rootNode, nodesLock);
			// Folders changed by a cache refresh are reported as external changes.
			fileSystem.FolderRefreshed += delegate(object _, FolderRefreshedEventArgs eventArgs)
			{
				foreach (InternalPath item in eventArgs.FoldersChanged)
				{
					MarkChangeInPath(item, false);
				}
			};
			cacheChangeListenerThread = new Thread((ThreadStart)delegate
			{
				// Wakes every 5000 ms until terminateEvent is set.
				while (!terminateEvent.WaitOne(5000, exitContext: false))
				{
					Interlocked.Increment(ref pollCounter);
					lock (listenersLock)
					{
						List<ListenerOptions> droppedListeners = new List<ListenerOptions>();
						foreach (ListenerOptions item in listeners)
						{
							// pollCounter grows by one each pass and PollCount is updated after
							// each successful flush. Because of this, a marked-only listener is
							// called on every pass, even when nothing is queued.
							if (item.WakeupFrequency == ListenerWakeupFrequency.MarkedOnly && pollCounter - item.PollCount >= 1)
							{
								try
								{
									item.ChangedCallback(item.ChangeDescriptions);
									item.ChangeDescriptions.Clear();
									item.PollCount = pollCounter;
								}
								catch (RemoteFileSystemException ex)
								{
									Logger.WriteException(userContext, ex);
								}
								catch (System.Net.Sockets.SocketException ex)
								{
									Logger.WriteException(userContext, ex);
									droppedListeners.Add(item);
								}
								catch (System.Runtime.Remoting.RemotingException ex)
								{
									Logger.WriteException(userContext, ex);
									droppedListeners.Add(item);
								}
							}
						}
						// Removal waits until after the loop because a List cannot be changed
						// while it is being enumerated.
						foreach (ListenerOptions item in droppedListeners)
						{
							listeners.Remove(item);
						}
					}
				}
			});
			cacheChangeListenerThread.Name = "FSHandlesManager Cache Change Listener";
			cacheChangeListenerThread.IsBackground = true;
			cacheChangeListenerThread.Start();
			damagedNotifyListenerThread = new Thread((ThreadStart)delegate
			{
				// Checks the damaged paths once a second.
				while (!terminateEvent.WaitOne(1000, exitContext: false))
				{
					lock (damagedPathsLock)
					{
						List<IBardVisualRemotePath> handledPaths = new List<IBardVisualRemotePath>();
						foreach (IBardVisualRemotePath key in damagedPaths.Keys)
						{
							// A path reported at time t is handled on the first one-second pass
							// after t plus 5 s.
							if ((DateTime.Now - damagedPaths[key]).TotalSeconds > 5)
							{
								try
								{
									// Obtaining a handle by remote path may create the internal id
									// path; the handle is released on leaving the block.
									using (IFileSystemHandle fileSystemHandle = ObtainHandle(key))
									{
										fileSystemHandle.Refresh(RefreshPriority.FullContents);
										MarkChangeInPath(fileSystemHandle.GetInternalPath(), false);
									}
								}
								catch (FileSystemElementIsNotDirectory)
								{
								}
								catch (CannotRetrieveFolderDataException)
								{
								}
								catch (FileSystemElementNotFoundException ex)
								{
									Logger.WriteException(userContext, ex);
								}
								catch (RemoteFileSystemException ex)
								{
									Logger.WriteException(userContext, ex);
								}
								catch (Exception ex)
								{
									Logger.WriteException(userContext, ex);
								}
								// The path is dropped even when its refresh failed, so it is
								// retried only if it is reported again.
								handledPaths.Add(key);
							}
						}
						// Keys are removed after enumeration because a Dictionary cannot be
						// changed while its keys are enumerated.
						foreach (IBardVisualRemotePath item in handledPaths)
						{
							damagedPaths.Remove(item);
						}
					}
				}
			});
			damagedNotifyListenerThread.Name = "FSHandlesManager Damaged Notify Listener";
			damagedNotifyListenerThread.IsBackground = true;
			damagedNotifyListenerThread.Start();
		}

		/// <summary>
		/// Immediate listeners are called on the caller's thread while listenersLock is held, each
		/// with a one-item list. All other listeners get the description queued for the polling
		/// thread.
		/// </summary>
		private void MarkChangeInPath(InternalPath idPath, bool internalChange)
		{
			lock (listenersLock)
			{
				CacheChangeDescription cacheChangeDescription = new CacheChangeDescription(idPath, internalChange);
				List<ICacheChangeDescription> changes = new List<ICacheChangeDescription>();
				changes.Add(cacheChangeDescription);
				foreach (ListenerOptions item in listeners)
				{
					if (item.WakeupFrequency == ListenerWakeupFrequency.Immediately)
					{
						item.ChangedCallback(changes);
					}
					else
					{
						item.ChangeDescriptions.Add(cacheChangeDescription);
					}
				}
			}
		}

		private void AddPathReference(InternalPath idPath)
		{
			lock (nodesLock)
			{
				// Every level from the root along the path gains one count, and missing nodes are
				// created with count 1. For example, two handles on [4,7] give root 2, node 4
				// count 2 and node 7 count 2.
				rootNode.referenceAmount++;
				FileSystemHandlesManagerNode node = rootNode;
				foreach (ulong item in idPath.IdPath)
				{
					if (node.subNodes.TryGetValue(item, out var child))
					{
						child.referenceAmount++;
						node = child;
						continue;
					}
					FileSystemHandlesManagerNode newNode = new FileSystemHandlesManagerNode();
					newNode.referenceAmount = 1;
					node.subNodes.Add(item, newNode);
					node = newNode;
				}
				// A count of 1 at the last node means no other live handle is on this path or
				// below it.
				if (node.referenceAmount == 1)
				{
					currentTester.DebugToText("Path referenced: " + idPath);
				}
			}
		}

		/// <summary>
		/// Returns false when an id before the last is missing or its node has count zero; the last
		/// id may be missing or at zero. For example, with only [4] referenced, [4,9] gives true
		/// but [5,9] gives false. An empty path gives true.
		/// </summary>
		public bool CheckPath(InternalPath idPath)
		{
			FileSystemHandlesManagerNode node;
			lock (nodesLock)
			{
				node = rootNode;
				for (int i = 0; i < idPath.IdPath.Count; i++)
				{
					ulong key = idPath.IdPath[i];
					if (node.subNodes.ContainsKey(key))
					{
						node = node.subNodes[key];
						if (node.referenceAmount != 0 || i == idPath.IdPath.Count - 1)
						{
							continue;
						}
						return false;
					}
					if (i != idPath.IdPath.Count - 1)
					{
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Walks the same path as AddPathReference, subtracting one at each level; an id missing
		/// from the tree throws. Nodes stay in the tree at count zero.
		/// </summary>
		private void RemovePathReference(InternalPath idPath)
		{
			lock (nodesLock)
			{
				rootNode.referenceAmount--;
				FileSystemHandlesManagerNode node = rootNode;
				List<ulong> unreferencedPrefix = new List<ulong>();
				bool reachedZero = false;
				foreach (ulong item in idPath.IdPath)
				{
					if (node.subNodes.ContainsKey(item))
					{
						node = node.subNodes[item];
						node.referenceAmount--;
						if (!reachedZero)
						{
							// Ids are collected up to and including the first node whose count
							// reaches zero.
							unreferencedPrefix.Add(item);
						}
						if (node.referenceAmount == 0)
						{
							reachedZero = true;
							continue;
						}
						if (node.referenceAmount < 0)
						{
							node.referenceAmount = 0;
							throw new InvalidOperationException("Path reference not found");
						}
						continue;
					}
					throw new InvalidOperationException("Path reference not found");
				}
				// For example, releasing the only handle on [4,7,9] while another handle holds [4]
				// marks [4,7] obsolete.
				if (reachedZero)
				{
					InternalPath internalPath = new InternalPath(unreferencedPrefix);
					fileSystem.MarkAsObsolete(internalPath);
					currentTester.DebugToText("Path no longer referenced: " + internalPath);
				}
			}
		}

		public void SetTester(FileSystemHandlesManagerTester tester)
		{
			currentTester = tester;
			currentTester.SetRootNode(rootNode, nodesLock);
		}

		public void AddChangeListener(CacheChangedCallback listener, ListenerWakeupFrequency frequency)
		{
			lock (listenersLock)
			{
				// A new listener starts from the current poll count, so a marked-only listener is
				// first flushed on the next pass.
				ListenerOptions item = new ListenerOptions
				{
					ChangedCallback = listener,
					PollCount = pollCounter,
					WakeupFrequency = frequency
				};
				listeners.Add(item);
			}
		}

		public IFileSystemHandle ObtainHandle(InternalPath idPath)
		{
			AddPathReference(idPath);
			return new FileSystemHandle(idPath, this);
		}

		public IFileSystemHandle ObtainHandle(IBardVisualRemotePath remotePath)
		{
			// Resolves the internal id path, creating it if needed.
			InternalPath idPath = fileSystem.GetOrCreateFullInternalIdPath(remotePath);
			return ObtainHandle(idPath);
		}

		private void ReleaseHandle(IFileSystemHandle fileSystemHandle)
		{
			// Only handles made by this manager are accepted.
			if (!(fileSystemHandle is FileSystemHandle handle))
			{
				throw new ArgumentException("Unknown handle type");
			}
			if (!handle.isReleased)
			{
				handle.isReleased = true;
				RemovePathReference(handle.GetInternalPath());
			}
		}

		public void NotifySharingStatusChange(InternalPath idPath)
		{
			// Any sharing change is reported as an internal change on the single-id path of the
			// shared-by-me root folder.
			MarkChangeInPath(new InternalPath(new ulong[] { RemoteRootDirectory.SharedByMeId }), internalChange: true);
		}

		public void NotifyChangeInNotSharingParent(IBardVisualRemotePath path)
		{
			lock (damagedPathsLock)
			{
				// Only the first report time is kept, so repeated reports do not put off the
				// refresh.
				if (!damagedPaths.ContainsKey(path))
				{
					damagedPaths.Add(path, DateTime.Now);
				}
			}
		}

		public void Terminate()
		{
			// Both worker threads wait on terminateEvent. Each thread is joined before the cache
			// itself is terminated.
			terminateEvent.Set();
			cacheChangeListenerThread.Join();
			damagedNotifyTerminateEvent.Set();
			damagedNotifyListenerThread.Join();
			fileSystem.Terminate();
		}
	}
}
