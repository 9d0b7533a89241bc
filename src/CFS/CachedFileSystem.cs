namespace CFS
{
	using System;
	using System.Collections.Generic;
	using System.Threading;

	using CFS.Refreshing;
	using Utils;
	using IBardCommon.Paths;
	using IBardCoreStructure.FunctionalSubsystems;
	using IBardCoreStructure.FunctionalSubsystems.CachedFileSystem;
	using IBardCoreStructure.RemoteCommunication;

	/// <summary>
	/// A class implementing an interface of a Cached File System.
	/// </summary>
	public partial class CachedFileSystem
	{
		/// <summary>
		/// Waits on any number of refresh handles and returns one event that is set once every
		/// handle has signalled. WaitHandle.WaitAll accepts at most 64 handles, so the handles are
		/// split into blocks of 64, each waited on by its own thread-pool work item.
		/// </summary>
		private static System.Threading.EventWaitHandle BuildRefreshingHandlesArray( RefreshEntry [] refreshResults )
		{
			//split refreshing handles into several arrays and performa a loop waiting for all handles
			int blocksCount = ( refreshResults.Length - 1 ) / 64 + 1;
			System.Threading.ManualResetEvent finishedHandle = new System.Threading.ManualResetEvent( false );
			int finishedCountdown = 0;

			// The last block holds the remainder, for example 130 % 64 = 2. An exact multiple such
			// as 128 gives 0, which means a full block of 64.
			int lastBlockLength = refreshResults.Length % 64;
			if ( lastBlockLength == 0 )
				lastBlockLength = 64;

			for ( int currBlock = 0; currBlock < blocksCount; currBlock++ )
			{
				int currBlockLength = currBlock == blocksCount - 1 ? lastBlockLength : 64;
				System.Threading.EventWaitHandle [] finishedHandles = new System.Threading.EventWaitHandle [ currBlockLength ];

				for ( int i = 0; i < currBlockLength; i++ )
					finishedHandles[ i ] = refreshResults[ currBlock * 64 + i ].Request.Refreshed;

				// Each block waits on its own thread-pool thread, so the caller needs only a
				// single handle for all blocks.
				System.Threading.ThreadPool.QueueUserWorkItem( ( e ) =>
					{
						System.Threading.WaitHandle.WaitAll( finishedHandles );
						// The counter is shared by all block callbacks, so it is updated under the
						// lock. The event is set only by the callback that completes the last
						// block.
						lock ( finishedHandle )
							if ( ++finishedCountdown == blocksCount )
								finishedHandle.Set();
					}, currBlock );
			}

			return finishedHandle;
		}
	}

	public partial class CachedFileSystem
	{
		/// <summary>
		/// Set by Terminate. The timer loop stops on it, and any pending wait in
		/// HandleRefreshResults gives up on it.
		/// </summary>
		private readonly System.Threading.ManualResetEvent m_backgroundThreadFinishEvent;
		private readonly Dictionary<RefreshPriority, ThreadSchedule> m_refreshStrategies;
		private readonly RefreshScheduler m_fileActionDispatcher;
		private readonly FileSystemCache m_cache;
		private readonly System.Threading.Thread m_backgroundTimerThread;
		private readonly ILoggedUserContext m_loggedUserContext;
		private ThreadSafeEventWrapper<IBardCoreStructure.FunctionalSubsystems.CachedFileSystem.FolderRefreshedEventArgs> m_folderRefreshed = new ThreadSafeEventWrapper<IBardCoreStructure.FunctionalSubsystems.CachedFileSystem.FolderRefreshedEventArgs>();

		/// <summary>
		/// A constructor of CachedFileSystem class.
		/// </summary>
		/// <param name="dataProvider">An object providing remote data access methods used to update cached data.</param>
		/// <param name="loggedUserContext">A logged user context.</param>
		/// <param name="springApiClient">An object providing remote changes notification.</param>
		public CachedFileSystem( IRemoteDataProvider dataProvider, ILoggedUserContext loggedUserContext, IBardRemoteActions.EventServer.SpringApiClient springApiClient )
		{
			if ( dataProvider == null )
				throw new System.ArgumentNullException( "dataProvider" );
			if ( loggedUserContext == null )
				throw new System.ArgumentNullException( "loggedUserContext" );

			m_loggedUserContext = loggedUserContext;
			m_cache = new FileSystemCache( dataProvider, springApiClient );
			m_refreshStrategies = new Dictionary<RefreshPriority, ThreadSchedule>();
			InitializeRefreshStrategies();

			m_backgroundThreadFinishEvent = new System.Threading.ManualResetEvent( false );
			// The dispatcher receives every schedule, so the strategies must be filled in before
			// this line.
			m_fileActionDispatcher = new RefreshScheduler( m_cache, m_refreshStrategies.Values );
			// Started last, so the timer loop never sees fields that are not yet assigned.
			m_backgroundTimerThread = new System.Threading.Thread( BackgroundTimerLoop );
			m_backgroundTimerThread.Name = "CFS - Background thread";
			m_backgroundTimerThread.IsBackground = true;
			m_backgroundTimerThread.Priority = System.Threading.ThreadPriority.BelowNormal;
			m_backgroundTimerThread.Start();
		}

		/// <summary>
		/// Each priority has a thread count, an interval and a thread priority. RefreshFolder
		/// rejects any priority that is not added here.
		/// </summary>
		private void InitializeRefreshStrategies()
		{
			m_refreshStrategies[ RefreshPriority.CalledExplicitlyOnTheList ] = new ThreadSchedule( 10, TimeSpan.FromSeconds( 5 ), System.Threading.ThreadPriority.Normal );
			m_refreshStrategies[ RefreshPriority.ChildretChecking ] = new ThreadSchedule( 2, TimeSpan.FromSeconds( 60 ), System.Threading.ThreadPriority.Lowest );
			m_refreshStrategies[ RefreshPriority.Immediate ] = new ThreadSchedule( 15, TimeSpan.FromSeconds( 0 ), System.Threading.ThreadPriority.AboveNormal );
			m_refreshStrategies[ RefreshPriority.FullContents ] = m_refreshStrategies[ RefreshPriority.Immediate ];
		}
	}

	public partial class CachedFileSystem
	{
		/// <summary>
		/// A method returning an internal structure cloud meta data of the root folder.
		/// </summary>
		public IDirectory GetRoot()
		{
			return m_cache.GetRootNode().GetLockedSnapshot();
		}

		/// <summary>
		/// A method returning an internal structure cloud meta data of the folder with the given path.
		/// </summary>
		public IDirectory GetFolderContents( InternalPath path )
		{
			if ( path == null )
				throw new System.ArgumentNullException( "path" );

			// DateTime.MinValue forces a refresh only when the cached data is invalid, because no
			// valid update date is earlier than that.
			return GetFolderContents( path, DateTime.MinValue );
		}

		/// <summary>
		/// A method returning an internal structure cloud meta data of the folder with the given path.
		/// The method allows to set a minimal date - if the last refresh date is lower that the given one, or never happened,
		/// a synchronous folder refresh will be performed. If the last refresh date is greater or equal, the method will return
		/// the cached version.
		/// </summary>
		public IDirectory GetFolderContents( InternalPath path, DateTime? minDate )
		{
			try
			{
				CFS.Refreshing.RefreshResult refreshingHandles = RefreshFolderAsync( path, minDate, RefreshPriority.CalledExplicitlyOnTheList );

				if ( refreshingHandles != null )
				{
					// Blocks the caller until the refresh completes. A failed refresh is rethrown
					// as CannotRetrieveFolderDataException.
					refreshingHandles.Refreshed.WaitOne();

					if ( refreshingHandles.ExceptionRaised != null )
						throw new IBardCoreStructure.FunctionalSubsystems.CachedFileSystem.Exceptions.CannotRetrieveFolderDataException( refreshingHandles.ExceptionRaised );
				}

				return m_cache.GetDirectory( path ).GetLockedSnapshot();
			}
			catch ( IBardCoreStructure.FunctionalSubsystems.Exceptions.FileSystemElementNotFoundException )
			{
				throw;
			}
		}

		/// <summary>
		/// A method covering remote refresh of the folder at the given path, with the given priority.
		/// The method allows to set a minimal date - if the last refresh date is lower that the given one, or never happened,
		/// a synchronous folder refresh will be performed. If the last refresh date is greater or equal, the method will return
		/// null immediatelly.
		/// </summary>
		public RefreshResult RefreshFolderAsync( InternalPath path, DateTime? minDate, RefreshPriority priority )
		{
			try
			{
				CachedDirectory folder = m_cache.GetDirectory( path );

				if ( !folder.IsValid() || // cached data not valid
					 // or it is cached, but the refresh needs to be done as it is below minimal refresh date
					folder.GetLastUpdated() < minDate )
				{
					RefreshResult result = new RefreshResult();
					RefreshFolder( path, priority, result );
					return result;
				}
				else
				{
					// Null means the cached data is fresh enough and no refresh was queued.
					return null;
				}
			}
			catch ( IBardCoreStructure.FunctionalSubsystems.Exceptions.FileSystemElementNotFoundException )
			{
				throw;
			}
		}

		/// <summary>
		/// A method covering remote refresh of the folder at the given path, with the given priority.
		/// </summary>
		public void RefreshFolder( InternalPath path, RefreshPriority priority, IRefreshRequestResult refreshResult )
		{
			if ( path == null )
				throw new System.ArgumentNullException( "path" );
			if ( refreshResult == null )
				throw new System.ArgumentNullException( "refreshResult" );
			if ( refreshResult.Refreshed == null )
				throw new System.ArgumentException( "refreshResult.Refreshed" );
			if ( !m_refreshStrategies.ContainsKey( priority ) )
				throw new System.ArgumentException( String.Format( "{0} '{1}'", Language.Resource.EX_UnknownPriorityExceptionMessage, priority.ToString() ) );

			try
			{
				CachedDirectory folder = m_cache.GetDirectory( path );

				//wait in callback so it will avoid infinite recursive loops in case of anything being wrong
				System.Threading.ThreadPool.RegisterWaitForSingleObject( refreshResult.Refreshed, ( e, v ) =>
				{
					IRefreshRequestResult result = (IRefreshRequestResult)e;
					// Children are refreshed only after a successful refresh that was not ignored.
					if ( !result.WasIgnored && result.ExceptionRaised == null )
						AfterSuccessfulRefresh( folder ); // try to cache children under refreshed folders on individual threads
				}, refreshResult, System.Threading.Timeout.Infinite, true );

				m_fileActionDispatcher.RefreshFolder( folder, m_refreshStrategies[ priority ], refreshResult );
			}
			catch ( Exception e )
			{
				Logger.WriteException( m_loggedUserContext, e );
				throw;
			}
		}

		private struct RefreshEntry
		{
			public CachedDirectory Folder;
			public IRefreshRequestResult Request;
		}

		/// <summary>
		/// Queues every child of a refreshed folder at the low-priority ChildretChecking level,
		/// then blocks until those refreshes finish.
		/// </summary>
		private void AfterSuccessfulRefresh( CachedDirectory folder )
		{
			// A copy taken under the folder's child lock, so a refresh that adds or removes
			// subfolders while this loop runs leaves no entry unset.
			List<IDirectory> subdirectories;
			lock ( folder.GetChildLock() )
				subdirectories = new List<IDirectory>( folder.GetSubdirectoryList() );
			RefreshEntry [] resultArray = new RefreshEntry [ subdirectories.Count ];
			for ( int i = 0; i < subdirectories.Count; i++ )
			{
				resultArray[ i ].Folder = (CachedDirectory)subdirectories[ i ];
				resultArray[ i ].Request = new CFS.Refreshing.RefreshResult();
				m_fileActionDispatcher.RefreshFolder(
					resultArray[ i ].Folder,
					m_refreshStrategies[ RefreshPriority.ChildretChecking ],
					resultArray[ i ].Request );
			}

			HandleRefreshResults( resultArray );
		}

		/// <summary>
		/// Waits for all refreshes or for termination, whichever comes first, then raises
		/// FolderRefreshed with the folders that changed.
		/// </summary>
		private void HandleRefreshResults( RefreshEntry [] resultArray )
		{
			if ( resultArray.Length == 0 )
				return;

			System.Threading.EventWaitHandle refreshingMonitor = BuildRefreshingHandlesArray( resultArray );

			System.Threading.WaitHandle [] handles = new System.Threading.WaitHandle[ 2 ];
			handles[ 0 ] = m_backgroundThreadFinishEvent;
			handles[ 1 ] = refreshingMonitor;
			int result = System.Threading.WaitHandle.WaitAny( handles );
			// On termination, no event is raised.
			if ( result == 0 ) //finish, so quit
				return;
			// Set by the last block's callback, so nothing uses it any more.
			refreshingMonitor.Close();

			uint refreshingExceptionsCounter = 0;
			IBardCoreStructure.FunctionalSubsystems.CachedFileSystem.FolderRefreshedEventArgs refreshedFolderArgs = new IBardCoreStructure.FunctionalSubsystems.CachedFileSystem.FolderRefreshedEventArgs();
			for ( int i = 0; i < resultArray.Length; i++ )
			{
				IRefreshRequestResult currentResult = resultArray[ i ].Request;
				CachedDirectory currentAffectedFolder = resultArray[ i ].Folder;

				if ( currentResult.SomethingChanged )
					refreshedFolderArgs.FoldersChanged.Add( currentAffectedFolder.GetInternalPath() );

				if ( currentResult.ExceptionRaised != null )
				{
					refreshingExceptionsCounter++;
				}
			}

			// The event is raised unless every refresh failed. It may carry an empty
			// FoldersChanged list.
			if ( refreshingExceptionsCounter < resultArray.Length )
				OnFolderRefreshed( refreshedFolderArgs );
		}

		/// <summary>
		/// An event fired by the CachedFilesystem when a folder or a group of folders changed remotelly.
		/// </summary>
		public event EventHandler<IBardCoreStructure.FunctionalSubsystems.CachedFileSystem.FolderRefreshedEventArgs> FolderRefreshed
		{
			add
			{
				m_folderRefreshed.AddHandler( value );
			}

			remove
			{
				m_folderRefreshed.RemoveHandler( value );
			}
		}

		/// <summary>
		/// A method raising an event about remotelly changed folders.
		/// </summary>
		protected virtual void OnFolderRefreshed( IBardCoreStructure.FunctionalSubsystems.CachedFileSystem.FolderRefreshedEventArgs e )
		{
			m_folderRefreshed.Raise( this, e );
		}
	}

	public partial class CachedFileSystem
	{
		internal CachedDirectory GetFolder( InternalPath path )
		{
			return m_cache.GetDirectory( path );
		}

		/// <summary>
		/// A method returning an IFileSystemElement object from the CFS under the given idPath. If an element cannot be found, null will be returned.
		/// The method provides also a choosen elements type - file or folder.
		/// </summary>
		public IFileSystemElement GetElementByIdPath( InternalPath path, out ElementType foundElementType )
		{
			return m_cache.GetElementWithKind( path, out foundElementType );
		}

		/// <summary>
		/// A method for marking the element with the given path as obsolete so it will require remote refresh.
		/// </summary>
		public void MarkAsObsolete( InternalPath path )
		{
			if ( path == null )
				throw new System.ArgumentNullException( "path" );

			m_cache.InvalidateSubtree( path );
		}

		/// <summary>
		/// A method returning an internal path with ids instead of names from the given path.
		/// </summary>
		public InternalPath GetOrCreateFullInternalIdPath( IBardVisualRemotePath path )
		{
			if ( path == null )
				throw new System.ArgumentNullException( "path" );

			InternalPath result;

			// The path is resolved under the cache's sync root, so the tree cannot change during
			// resolution.
			object syncRoot = m_cache.GetSyncRoot();
			bool lockTaken = false;
			try
			{
				// The lockTaken overload lets the finally block release the lock only if it was
				// actually taken.
				System.Threading.Monitor.Enter( syncRoot, ref lockTaken );

				result = m_cache.ResolvePath( path );
			}
			finally
			{
				if ( lockTaken )
					System.Threading.Monitor.Exit( syncRoot );
			}

			return result;
		}

		/// <summary>
		/// A method returning a visual path for the folder as if it was a remote structure organised by names from the one organised by ids.
		/// It will throw an exceptoin if the path cannot be returned by any reason, so if is is a key containing root folder, should be
		/// always perfomed after refreshing of that root folder.
		/// </summary>
		/// <param name="idPath"></param>
		public IBardVisualRemotePath GetVisualRemotePath( InternalPath idPath )
		{
			if ( idPath == null )
				throw new System.ArgumentNullException( "idPath" );

			return m_cache.GetVisualPath( idPath );
		}

		/// <summary>
		/// A method terminatig all internal threads, and flushing data to the persistent store.
		/// Once invoked, the method ends all refreshing and flushing operations.
		/// Method should be invoked every time before the object destruction.
		/// </summary>
		public void Terminate()
		{
			m_backgroundThreadFinishEvent.Set();
			m_backgroundTimerThread.Join();
			m_fileActionDispatcher.Finish();
			m_cache.RequestStop();
		}

		/// <summary>
		/// A thread safe method searching for a child of a given folder in the CachedFilesystem. If the element will not be found, null will be returned.
		/// </summary>
		public IFileSystemElement GetChildIfExists( InternalPath parentId, string name )
		{
			return m_cache.GetOrCreateChild( parentId, name );
		}
	}

	public partial class CachedFileSystem
	{
		private void BackgroundTimerLoop()
		{
			// Wakes every 60 seconds and exits as soon as the finish event is set.
			while ( !m_backgroundThreadFinishEvent.WaitOne( 60000, false ) ) //60s
			{
				// Every cached folder is requeued at the ChildretChecking priority.
				// HandleRefreshResults then blocks this thread until the batch completes or
				// termination is requested.
				System.Collections.Generic.ICollection<CachedDirectory> cachedFolders = m_cache.GetAllCachedFolders();

				if ( cachedFolders.Count > 0 )
				{
					RefreshEntry [] resultArray = new RefreshEntry [ cachedFolders.Count ];

					int currIndex = 0;
					foreach ( CachedDirectory internalFolder in cachedFolders )
					{
						resultArray[ currIndex ].Request = new CFS.Refreshing.RefreshResult();
						resultArray[ currIndex ].Folder = internalFolder;

						m_fileActionDispatcher.RefreshFolder(
							resultArray[ currIndex ].Folder,
							m_refreshStrategies[ RefreshPriority.ChildretChecking ],
							resultArray[ currIndex ].Request );

						currIndex++;
					}

					HandleRefreshResults( resultArray );
				}
			}
		}
	}
}
