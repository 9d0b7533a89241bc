using System.Linq;
using CFS;
using IBardCoreStructure.FunctionalSubsystems.CachedFileSystem;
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
				Assert.Equal(3uL, root.Subdirectories[2].InternalId);
			}
		}
	}
}
