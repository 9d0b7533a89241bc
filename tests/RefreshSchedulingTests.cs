using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using CFS;
using CFS.Nodes;
using CFS.Refreshing;
using IBardCoreStructure.FunctionalSubsystems.CachedFileSystem;
using IBardCoreStructure.FunctionalSubsystems.CachedFileSystem.Exceptions;
using IBardCoreStructure.RemoteCommunication;
using Xunit;

namespace CFS.Tests
{
	public class RefreshSchedulingTests
	{
		[Fact]
		public void RequestsForOneFolderShareOneListing()
		{
			using (ServerTree tree = new ServerTree())
			{
				InternalPath pics = tree.Resolve("store", "Pics");
				tree.Probe.Gate.Reset();

				RefreshResult first = tree.FileSystem.RefreshFolderAsync(pics, null, RefreshPriority.CalledExplicitlyOnTheList);
				tree.Probe.ListingStarted.WaitOne();
				RefreshResult[] joined = Enumerable.Range(0, 4).AsParallel()
					.Select(_ => tree.FileSystem.RefreshFolderAsync(pics, null, RefreshPriority.Immediate)).ToArray();
				tree.Probe.Gate.Set();

				foreach (RefreshResult result in joined.Concat(new[] { first }))
				{
					Assert.True(result.Refreshed.WaitOne(5000));
					Assert.False(result.WasIgnored);
				}
				Assert.Equal(1, tree.Probe.Listings);
			}
		}

		[Fact]
		public void RequestInsideTheIntervalIsIgnored()
		{
			using (ServerTree tree = new ServerTree())
			{
				InternalPath pics = tree.Resolve("store", "Pics");
				tree.FileSystem.GetFolderContents(pics);

				RefreshResult ignored = new RefreshResult();
				tree.FileSystem.RefreshFolder(pics, RefreshPriority.CalledExplicitlyOnTheList, ignored);

				Assert.True(ignored.Refreshed.WaitOne(0));
				Assert.True(ignored.WasIgnored);
				Assert.False(tree.Refresh(pics).WasIgnored);
				Assert.Equal(2, tree.Probe.Listings);
			}
		}

		[Fact]
		public void UnknownScheduleOrPriorityIsRefused()
		{
			using (ServerTree tree = new ServerTree())
			{
				RefreshScheduler scheduler = new RefreshScheduler(null, new ThreadSchedule[0]);
				CachedDirectory pics = tree.FileSystem.GetFolder(tree.Resolve("store", "Pics"));

				Assert.Throws<UnknownPriorityException>(() => scheduler.RefreshFolder(pics, new ThreadSchedule(1, TimeSpan.Zero, ThreadPriority.Normal), new RefreshResult()));
				Assert.Throws<ArgumentException>(() => tree.FileSystem.RefreshFolder(pics.GetInternalPath(), (RefreshPriority)42, new RefreshResult()));
			}
		}

		[Fact]
		public void ChildrenAreRefreshedAfterTheirFolderAndChangesAreReported()
		{
			using (ServerTree tree = new ServerTree())
			{
				InternalPath docs = tree.Resolve("store", "Docs");
				FolderRefreshedEventArgs reported = null;
				ManualResetEvent raised = new ManualResetEvent(false);
				tree.FileSystem.FolderRefreshed += (sender, e) => { reported = e; raised.Set(); };

				IDirectory contents = tree.FileSystem.GetFolderContents(docs);

				Assert.True(raised.WaitOne(10000));
				InternalPath sub = new InternalPath(docs, contents.Subdirectories[0].InternalId);
				Assert.Equal(new[] { sub.ToString() }, reported.FoldersChanged.Select(p => p.ToString()));
				Assert.Equal("c.bin", tree.FileSystem.GetFolder(sub).Files.Single().Name);
			}
		}

		[Fact]
		public void SubfoldersRemovedWhileTheirChecksAreQueuedLeaveNoCheckUnset()
		{
			using (ServerTree tree = new ServerTree())
			{
				for (int i = 0; i < 10000; i++)
					Directory.CreateDirectory(tree.Store("Big/d" + i));
				InternalPath big = tree.Resolve("store", "Big");
				long bigId = tree.FileSystem.GetFolder(big).DatabaseId.Value;
				int started = 0;
				tree.Probe.AfterListing = id =>
				{
					if (id == bigId)
						for (int i = 10; i < 10000; i++)
							Directory.Delete(tree.Store("Big/d" + i));
					else if (Interlocked.Exchange(ref started, 1) == 0)
						// Big is listed again, and loses its subfolders, while they are still queued.
						tree.FileSystem.RefreshFolderAsync(big, DateTime.Now, RefreshPriority.Immediate).Refreshed.WaitOne();
				};
				int raised = 0;
				tree.FileSystem.FolderRefreshed += (sender, e) => Interlocked.Increment(ref raised);

				tree.FileSystem.GetFolderContents(big);

				// Each of the two listings checks its subfolders and reports.
				Assert.True(SpinWait.SpinUntil(() => raised == 2, 30000));
				Assert.Equal(10, tree.FileSystem.GetFolder(big).Subdirectories.Count);
			}
		}

		[Fact]
		public void FailedRefreshesRaiseOrLeaveTheFolderObsolete()
		{
			using (ServerTree tree = new ServerTree())
			{
				InternalPath pics = tree.Resolve("store", "Pics");
				InternalPath docs = tree.Resolve("store", "Docs");
				Directory.Delete(tree.Store("Pics"));

				Assert.Throws<CannotRetrieveFolderDataException>(() => tree.FileSystem.GetFolderContents(pics));

				tree.Probe.Failure = new RefreshFailedException("server busy");
				Assert.Null(tree.Refresh(docs).ExceptionRaised);
				Assert.Equal(CachingStatus.Obsolete, tree.FileSystem.GetFolder(docs).GetCachingStatus());
			}
		}

		[Fact]
		public void MarkAsObsoleteTurnsTheSubtreeObsoleteAndWinsOverARunningRefresh()
		{
			using (ServerTree tree = new ServerTree())
			{
				InternalPath sub = tree.Resolve("store", "Docs", "Sub");
				InternalPath docs = sub.GetParent();
				tree.FileSystem.GetFolderContents(sub);
				Assert.True(tree.FileSystem.GetFolder(sub).IsValid());

				tree.Probe.Gate.Reset();
				tree.Probe.ListingStarted.Reset();
				RefreshResult running = tree.FileSystem.RefreshFolderAsync(docs, null, RefreshPriority.Immediate);
				tree.Probe.ListingStarted.WaitOne();
				tree.FileSystem.MarkAsObsolete(docs);
				Assert.Equal(CachingStatus.Obsolete, tree.FileSystem.GetFolder(sub).GetCachingStatus());
				tree.Probe.Gate.Set();
				running.Refreshed.WaitOne();

				Assert.Equal(CachingStatus.Obsolete, tree.FileSystem.GetFolder(docs).GetCachingStatus());
				Assert.Equal(CachingStatus.NotObsolete, tree.FileSystem.GetFolder(docs.GetParent()).GetCachingStatus());
			}
		}

		[Fact]
		public void UntouchedObsoleteSubtreeIsResetAfter180Ticks()
		{
			using (ServerTree tree = new ServerTree())
			{
				FileSystemCache cache = new FileSystemCache(tree.Probe, null);
				try
				{
					InternalPath docs = cache.ResolvePath(ServerTree.Visual("store", "Docs"));
					CachedDirectory folder = cache.GetDirectory(docs);
					folder.TryRefresh();
					cache.InvalidateSubtree(docs);
					FieldInfo ticks = typeof(FileSystemCache).GetField("_TicksCounter", BindingFlags.NonPublic | BindingFlags.Instance);

					Action<int> passTicks = count =>
					{
						ticks.SetValue(cache, folder.GetRevision() + count - 1);
						while ((int)ticks.GetValue(cache) == folder.GetRevision() + count - 1)
							Thread.Sleep(50);
						Thread.Sleep(200);
						lock (cache.GetSyncRoot()) { }
					};

					passTicks(180);
					Assert.Equal(CachingStatus.Obsolete, folder.GetCachingStatus());
					passTicks(181);
					Assert.Equal(CachingStatus.NotObsolete, folder.GetCachingStatus());
					Assert.Empty(folder.Files);
					Assert.Empty(folder.Subdirectories);
				}
				finally
				{
					cache.RequestStop();
				}
			}
		}
	}
}
