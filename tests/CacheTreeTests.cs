using System;
using System.IO;
using System.Linq;
using System.Threading;
using CFS;
using CFS.Nodes.Snapshots;
using IBardCoreStructure.FunctionalSubsystems.CachedFileSystem;
using IBardCoreStructure.FunctionalSubsystems.Exceptions;
using IBardCoreStructure.RemoteCommunication;
using Stubs;
using Xunit;

namespace CFS.Tests
{
	public class CacheTreeTests
	{
		[Fact]
		public void GetRootListsStorageAndBothSharedFolders()
		{
			using (ServerTree tree = new ServerTree())
			{
				IDirectory root = tree.FileSystem.GetRoot();

				Assert.Equal(new[] { "store", "Shared with me", "Shared by me" }, root.Subdirectories.Select(d => d.Name));
				Assert.Equal(new[] { 5uL, 2uL, 3uL }, root.Subdirectories.Select(d => d.InternalId));
			}
		}

		[Fact]
		public void VisualPathResolvesToIdsAndBackCaseInsensitively()
		{
			using (ServerTree tree = new ServerTree())
			{
				InternalPath file = tree.Resolve("store", "Docs", "a.txt");
				ElementType kind;

				Assert.Equal("/store/Docs/a.txt", tree.FileSystem.GetVisualRemotePath(file).ToString());
				Assert.Equal("a.txt", tree.FileSystem.GetElementByIdPath(file, out kind).Name);
				Assert.Equal(ElementType.FileEntry, kind);
				Assert.Equal("Docs", tree.FileSystem.GetElementByIdPath(file.GetParent(), out kind).Name);
				Assert.Equal(ElementType.DirectoryEntry, kind);
				Assert.Equal(file.IdPath, tree.Resolve("STORE", "docs", "A.TXT").IdPath);
				Assert.Equal(5uL, file.IdPath[0]);
				Assert.Equal(3, file.IdPath.Distinct().Count());
			}
		}

		[Fact]
		public void UnknownNamesAndUncachedIdsAreNotFound()
		{
			using (ServerTree tree = new ServerTree())
			{
				Assert.Throws<FileSystemElementNotFoundException>(() => tree.Resolve("store", "Nope"));
				Assert.Throws<FileSystemElementNotFoundException>(() => tree.Resolve("nope"));
				ElementType kind;
				Assert.Throws<FileSystemElementNotFoundException>(() => tree.FileSystem.GetElementByIdPath(new InternalPath(new ulong[] { 5, 999 }), out kind));
			}
		}

		[Fact]
		public void GetFolderContentsFollowsAdditionsAndRemovalsOnTheServer()
		{
			using (ServerTree tree = new ServerTree())
			{
				InternalPath docs = tree.Resolve("store", "Docs");
				InternalPath removed = tree.Resolve("store", "Docs", "a.txt");

				IDirectory contents = tree.FileSystem.GetFolderContents(docs);
				Assert.Equal(new[] { "Sub" }, contents.Subdirectories.Select(d => d.Name));
				Assert.Equal(new[] { "a.txt:5", "b.txt:10" }, contents.Files.Select(f => f.Name + ":" + f.Size).OrderBy(n => n));

				Thread.Sleep(50);
				tree.Write("store/Docs/new.txt", "abc");
				File.Delete(tree.Store("Docs/a.txt"));
				tree.Refresh(docs);

				contents = tree.FileSystem.GetFolderContents(docs);
				Assert.Equal(new[] { "b.txt", "new.txt" }, contents.Files.Select(f => f.Name).OrderBy(n => n));
				Assert.NotNull(contents.LastChildRemovalDate);
				Assert.True(tree.Probe.DeltaListings > 0);
				ElementType kind;
				Assert.Throws<FileSystemElementNotFoundException>(() => tree.FileSystem.GetElementByIdPath(removed, out kind));
			}
		}

		[Fact]
		public void GetChildIfExistsAsksTheServer()
		{
			using (ServerTree tree = new ServerTree())
			{
				InternalPath docs = tree.Resolve("store", "Docs");

				Assert.Equal(5, ((IFile)tree.FileSystem.GetChildIfExists(docs, "a.txt")).Size);
				Assert.IsAssignableFrom<IDirectory>(tree.FileSystem.GetChildIfExists(docs, "sub"));
				Assert.Null(tree.FileSystem.GetChildIfExists(docs, "zz"));
			}
		}

		[Fact]
		public void SnapshotsFindChildrenAndMakeFreeFileNames()
		{
			using (ServerTree tree = new ServerTree())
			{
				InternalPath docs = tree.Resolve("store", "Docs");
				IDirectory contents = tree.FileSystem.GetFolderContents(docs);

				Assert.Equal("a._0.txt", contents.CreateNewFileName("a.txt"));
				Assert.IsAssignableFrom<IFile>(contents.GetChildIfExists("A.TXT"));
				Assert.Equal("Sub", contents.GetChildIfExists(contents.Subdirectories[0].InternalId).Name);
				Assert.Null(contents.GetChildIfExists("zz"));
				Assert.Empty(tree.FileSystem.GetFolder(docs).GetSnapshot().Files);

				Thread.Sleep(50);
				tree.Write("store/Docs/a._0.txt", "");
				tree.Refresh(docs);
				Assert.Equal("a._1.txt", tree.FileSystem.GetFolderContents(docs).CreateNewFileName("a.txt"));
			}
		}

		[Fact]
		public void DescriptorsTellSizeDownloadDamageAndSpecialFolders()
		{
			using (ServerTree tree = new ServerTree())
			{
				IDirectory root = tree.FileSystem.GetRoot();
				IDirectory docs = tree.FileSystem.GetFolderContents(tree.Resolve("store", "Docs"));
				IElementDescriptor file = DescriptorsFactory.CreateDescriptor(docs.GetChildIfExists("b.txt"));
				IElementDescriptor folder = DescriptorsFactory.CreateDescriptor(docs);
				IElementDescriptor storage = DescriptorsFactory.CreateDescriptor(root.Subdirectories[0]);
				IElementDescriptor shared = DescriptorsFactory.CreateDescriptor(root.Subdirectories[1]);

				Assert.Equal(new object[] { 10L, true, false, false }, new object[] { file.FileSize, file.IsDownloadable, file.IsDamaged, file.IsSpecialFolder });
				Assert.Equal(new object[] { null, true, false, false }, new object[] { folder.FileSize, folder.IsDownloadable, folder.IsDamaged, folder.IsSpecialFolder });
				Assert.False(storage.IsDownloadable);
				Assert.Equal(new object[] { null, false, true }, new object[] { shared.FileSize, shared.IsDownloadable, shared.IsSpecialFolder });

				FileSystemCache cache = new FileSystemCache(tree.Probe, null);
				try
				{
					foreach (DatabaseFileRecoveryState state in Enum.GetValues(typeof(DatabaseFileRecoveryState)))
					{
						CachedFile damaged = new CachedFile(cache, cache.GetRootNode(), new ServerRecord { Id = 1, RecoveryState = state });
						Assert.Equal(state == DatabaseFileRecoveryState.Damaged, DescriptorsFactory.CreateDescriptor(damaged.CreateSnapshot()).IsDamaged);
					}
				}
				finally
				{
					cache.RequestStop();
				}
			}
		}

		[Fact]
		public void SharedFoldersListWhatTheServerReports()
		{
			using (ServerTree tree = new ServerTree())
			{
				InternalPath withMe = new InternalPath(new[] { 2uL });
				InternalPath byMe = new InternalPath(new[] { 3uL });
				tree.Server.SetShared("Docs", true);

				Assert.Equal(new[] { "Friend", "Team" }, tree.FileSystem.GetFolderContents(withMe).Subdirectories.Select(d => d.Name).OrderBy(n => n));
				Assert.Equal(new[] { "Docs" }, tree.FileSystem.GetFolderContents(byMe).Subdirectories.Select(d => d.Name));
				Assert.True(tree.FileSystem.GetFolderContents(byMe).Subdirectories[0].IsSharingRoot);

				Directory.Delete(Path.Combine(tree.Root, "others/Team"));
				tree.Server.SetShared("Docs", false);
				tree.Refresh(withMe);
				tree.Refresh(byMe);

				Assert.Equal(new[] { "Friend" }, tree.FileSystem.GetFolderContents(withMe).Subdirectories.Select(d => d.Name));
				Assert.Empty(tree.FileSystem.GetFolderContents(byMe).Subdirectories);
			}
		}

		[Fact]
		public void SpecialSegmentsLeadIntoSharedFoldersAndLookNamesUp()
		{
			using (ServerTree tree = new ServerTree())
			{
				tree.Server.SetShared("Pics", true);
				InternalPath friend = tree.FileSystem.GetOrCreateFullInternalIdPath(new IBardCommon.Paths.IBardVisualRemotePath().CombineSpecial(2).Combine("friend"));
				InternalPath pics = tree.FileSystem.GetOrCreateFullInternalIdPath(new IBardCommon.Paths.IBardVisualRemotePath().CombineSpecial(3).Combine("Pics"));

				Assert.Equal("/{2}/Friend", tree.FileSystem.GetVisualRemotePath(friend).ToString());
				Assert.True(tree.FileSystem.GetFolderContents(friend).IsSharedWithMeElement);
				Assert.Equal("/{3}/Pics", tree.FileSystem.GetVisualRemotePath(pics).ToString());
				Assert.Equal(pics.IdPath, tree.Resolve("Shared by me", "PICS").IdPath);
				Assert.Throws<FileSystemElementNotFoundException>(() => tree.Resolve("Shared with me", "Stranger"));
				Assert.Throws<ArgumentException>(() => tree.FileSystem.GetOrCreateFullInternalIdPath(new IBardCommon.Paths.IBardVisualRemotePath().CombineSpecial(99)));
			}
		}
	}
}
