using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using CFS.Facades;
using CFS.Nodes;
using IBardCoreStructure.FunctionalSubsystems.CachedFileSystem;
using IBardCoreStructure.HighLevelLogic;
using IBardCoreStructure.HighLevelLogic.GUI;
using IBardCoreStructure.RemoteCommunication;
using Xunit;

namespace CFS.Tests
{
	public class HandlesManagerTests
	{
		private sealed class DirectoryVisitor : IFileSystemElementVisitor
		{
			public IDirectory Visited;
			public void Visit(IFile file) { }
			public void Visit(IDirectory directory) { Visited = directory; }
		}

		private sealed class TesterForm : Form, ICFSTester, IFileSystemHandleReference
		{
			private readonly TextBox messageBox = new TextBox { Multiline = true };
			private readonly TreeView cacheView = new TreeView();

			public TesterForm()
			{
				Controls.Add(messageBox);
				Controls.Add(cacheView);
			}

			public TextBox MessageBox { get { return messageBox; } }
			public TreeView CacheView { get { return cacheView; } }
			public ulong InternalComponent { get { return 7; } }
			public IntPtr WindowComponent { get { return new IntPtr(9); } }
		}

		/// <summary>
		/// Listens with the given frequency and gives the first change that names the path.
		/// </summary>
		private static Func<string> Listen(FileSystemHandlesManager manager, ListenerWakeupFrequency frequency, InternalPath path)
		{
			ManualResetEvent got = new ManualResetEvent(false);
			manager.AddChangeListener(changes =>
			{
				if (changes.Any(c => c.ParentAffected.ToString() == path.ToString()))
					got.Set();
			}, frequency);
			return () => got.WaitOne(15000) ? path.ToString() : "nothing";
		}

		[Fact]
		public void HandlesCountReferencesAlongThePathAndTheLastReleaseMarksItObsolete()
		{
			using (ServerTree tree = new ServerTree())
			{
				FileSystemHandlesManager manager = new FileSystemHandlesManager(tree.FileSystem, tree.User);
				IFileSystemHandle sub = manager.ObtainHandle(ServerTree.Visual("store", "Docs", "Sub"));
				IFileSystemHandle docs = manager.ObtainHandle(sub.GetInternalPath().GetParent());
				InternalPath subPath = sub.GetInternalPath();

				Assert.Equal(new[] { 2, 2, 1 }, manager.Tester.GetReferenceAmountList(subPath));
				sub.Dispose();
				sub.Close();
				Assert.Equal(new[] { 1, 1, 0 }, manager.Tester.GetReferenceAmountList(subPath));
				Assert.Equal(CachingStatus.Obsolete, tree.FileSystem.GetFolder(subPath).GetCachingStatus());
				Assert.NotEqual(CachingStatus.Obsolete, tree.FileSystem.GetFolder(docs.GetInternalPath()).GetCachingStatus());
				Assert.True(manager.CheckPath(subPath));

				docs.Close();
				Assert.False(manager.CheckPath(subPath));
				Assert.Equal(CachingStatus.Obsolete, tree.FileSystem.GetFolder(new InternalPath(new[] { 5uL })).GetCachingStatus());
				manager.Terminate();
			}
		}

		[Fact]
		public void RefreshClearsAnEarlierObsoleteMarkSoGetElementByIdPathEnds()
		{
			using (ServerTree tree = new ServerTree())
			{
				FileSystemHandlesManager manager = new FileSystemHandlesManager(tree.FileSystem, tree.User);
				InternalPath sub;
				using (IFileSystemHandle handle = manager.ObtainHandle(ServerTree.Visual("store", "Docs", "Sub")))
				{
					handle.GetContents();
					sub = handle.GetInternalPath();
				}
				CachedDirectory docs = tree.FileSystem.GetFolder(sub.GetParent());
				// Each release of the last handle marks Docs obsolete before the next listing begins;
				// the second listing comes a moment after the first.
				Func<bool> listedDocsIsValid = () =>
				{
					using (IFileSystemHandle handle = manager.ObtainHandle(sub.GetParent()))
					{
						handle.GetContents();
						return docs.IsValid();
					}
				};

				Assert.True(listedDocsIsValid());
				Assert.True(listedDocsIsValid());
				using (IFileSystemHandle handle = manager.ObtainHandle(sub))
					Assert.Equal("Sub", handle.GetElement().Name);

				// Docs is obsolete again and its listing fails; were the lookup to retry it without
				// end, the server would come back after five more listings, with no failure left.
				int listings = tree.Probe.Listings;
				tree.Probe.Failure = new RefreshFailedException("server busy");
				new Thread(() => { SpinWait.SpinUntil(() => tree.Probe.Listings > listings + 5, 5000); tree.Probe.Failure = null; }).Start();
				using (IFileSystemHandle handle = manager.ObtainHandle(sub))
					Assert.Equal("Sub", handle.GetElement().Name);
				Assert.NotNull(tree.Probe.Failure);
				manager.Terminate();
			}
		}

		[Fact]
		public void HandleReadsRefreshesAndVisitsItsPath()
		{
			using (ServerTree tree = new ServerTree())
			{
				FileSystemHandlesManager manager = new FileSystemHandlesManager(tree.FileSystem, tree.User);
				using (IFileSystemHandle docs = manager.ObtainHandle(ServerTree.Visual("store", "Docs")))
				using (IFileSystemHandle file = manager.ObtainHandle(ServerTree.Visual("store", "Docs", "a.txt")))
				{
					Assert.Equal(2, docs.GetContents().Files.Count);
					Assert.False(docs.Refresh(RefreshPriority.Immediate));
					Assert.True(docs.Refresh(RefreshPriority.CalledExplicitlyOnTheList));
					Assert.True(docs.RefreshAsync(RefreshPriority.Immediate).WaitOne(5000));
					Assert.Equal("/store/Docs", docs.GetRemotePath().ToString());
					Assert.Equal(5, ((IFile)docs.GetChildIfExists("a.txt")).Size);
					Assert.Null(docs.GetChildIfExists("zz"));
					Assert.Equal("Docs", docs.GetElement().Name);
					DirectoryVisitor visitor = new DirectoryVisitor();
					docs.Accept(visitor);
					Assert.Equal(2, visitor.Visited.Files.Count);

					Thread.Sleep(50);
					tree.Write("store/Docs/a.txt", "hello world");
					tree.Write("store/Docs/d.txt", "");
					Assert.Equal(5, ((IFile)file.GetElement()).Size);
					Assert.IsNotType<CachedFile>(file.GetElement());
					Assert.Equal(11, ((IFile)file.GetElement(RefreshPriority.Immediate)).Size);
					Assert.Equal(3, docs.GetContents(RefreshPriority.Immediate).Files.Count);
					tree.Write("store/Docs/e.txt", "");
					Assert.Equal(3, docs.GetContents(RefreshPriority.Immediate, DateTime.MinValue).Files.Count);
				}
				manager.Terminate();
			}
		}

		[Fact]
		public void ImmediateAndMarkedOnlyListenersHearOfChangedFolders()
		{
			using (ServerTree tree = new ServerTree())
			{
				FileSystemHandlesManager manager = new FileSystemHandlesManager(tree.FileSystem, tree.User);
				InternalPath sub = tree.Resolve("store", "Docs", "Sub");
				Func<string> immediately = Listen(manager, ListenerWakeupFrequency.Immediately, sub);
				Func<string> marked = Listen(manager, ListenerWakeupFrequency.MarkedOnly, sub);

				tree.FileSystem.GetFolderContents(sub.GetParent());

				Assert.Equal(sub.ToString(), immediately());
				Assert.Equal(sub.ToString(), marked());
				manager.Terminate();
			}
		}

		[Fact]
		public void SharingStatusChangeReachesListenersWithSharedByMe()
		{
			using (ServerTree tree = new ServerTree())
			{
				FileSystemHandlesManager manager = new FileSystemHandlesManager(tree.FileSystem, tree.User);
				InternalPath sharedByMe = new InternalPath(new[] { 3uL });
				Func<string> heard = Listen(manager, ListenerWakeupFrequency.Immediately, sharedByMe);

				manager.NotifySharingStatusChange(tree.Resolve("store", "Docs"));

				Assert.Equal(sharedByMe.ToString(), heard());
				manager.Terminate();
			}
		}

		[Fact]
		public void ChangeInNotSharingParentIsRefreshedSecondsLater()
		{
			using (ServerTree tree = new ServerTree())
			{
				FileSystemHandlesManager manager = new FileSystemHandlesManager(tree.FileSystem, tree.User);
				InternalPath docs = tree.Resolve("store", "Docs");
				tree.FileSystem.GetFolderContents(docs);
				Func<string> heard = Listen(manager, ListenerWakeupFrequency.Immediately, docs);

				Thread.Sleep(50);
				tree.Write("store/Docs/late.txt", "");
				manager.NotifyChangeInNotSharingParent(ServerTree.Visual("store", "Docs"));

				Assert.Equal(docs.ToString(), heard());
				Assert.Contains("late.txt", tree.FileSystem.GetFolder(docs).Files.Select(f => f.Name));
				manager.Terminate();
			}
		}

		[Fact]
		public void TesterLogsReferencesAndDrawsTheCountTree()
		{
			using (ServerTree tree = new ServerTree())
			using (TesterForm form = new TesterForm())
			{
				FileSystemHandlesManager manager = new FileSystemHandlesManager(tree.FileSystem, tree.User);
				form.Show();
				manager.SetTester(new FileSystemHandlesManagerTester(form));

				IFileSystemHandle docs = manager.ObtainHandle(ServerTree.Visual("store", "Docs"));
				string path = docs.GetInternalPath().ToString();
				manager.Tester.DebugToTree();
				manager.Tester.ReservationDebugInfo(docs.GetInternalPath(), form);
				docs.Close();

				Assert.Contains("Path referenced: " + path, form.MessageBox.Text);
				Assert.Contains(path + " - [1;1;] handleReference added: 7 - 9", form.MessageBox.Text);
				Assert.Contains("Path no longer referenced: /5", form.MessageBox.Text);
				TreeNode root = form.CacheView.Nodes[0];
				Assert.Equal("ROOT(1)", root.Text);
				Assert.Equal("5(1)", root.Nodes[0].Text);
				Assert.Equal(docs.GetInternalPath().Last + "(1)", root.Nodes[0].Nodes[0].Text);
				manager.Terminate();
			}
		}
	}
}
