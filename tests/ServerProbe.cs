using System;
using System.Collections.Generic;
using System.Threading;
using IBardCoreStructure.RemoteCommunication;

namespace CFS.Tests
{
	/// <summary>
	/// Passes every call on to the server, counting folder listings; a listing can be held at a gate,
	/// made to fail, or followed by a step of the test's.
	/// </summary>
	internal sealed class ServerProbe : IRemoteDataProvider
	{
		private readonly IRemoteDataProvider server;
		private int listings;
		private int deltaListings;

		public readonly ManualResetEvent Gate = new ManualResetEvent(true);
		public readonly ManualResetEvent ListingStarted = new ManualResetEvent(false);
		public volatile Exception Failure;
		public Action<long> AfterListing;

		public ServerProbe(IRemoteDataProvider server)
		{
			this.server = server;
		}

		public int Listings { get { return listings; } }
		public int DeltaListings { get { return deltaListings; } }

		private void BeforeListing()
		{
			Interlocked.Increment(ref listings);
			ListingStarted.Set();
			Gate.WaitOne();
			if (Failure != null)
				throw Failure;
		}

		public DirectoryData GetDirectoryChildren(long directoryId)
		{
			BeforeListing();
			DirectoryData data = server.GetDirectoryChildren(directoryId);
			if (AfterListing != null)
				AfterListing(directoryId);
			return data;
		}

		public DirectoryData GetRecentlyModifiedDirectoryChildren(long directoryId, DateTime modifiedAfter)
		{
			Interlocked.Increment(ref deltaListings);
			BeforeListing();
			return server.GetRecentlyModifiedDirectoryChildren(directoryId, modifiedAfter);
		}

		public IRemoteFileData GetRootFolder() { return server.GetRootFolder(); }
		public ICollection<long> GetDirectoryChildIds(long directoryId) { return server.GetDirectoryChildIds(directoryId); }
		public IRemoteFileData GetFile(long id) { return server.GetFile(id); }
		public IRemoteFileData GetChild(long directoryId, string name, bool throwIfMissing) { return server.GetChild(directoryId, name, throwIfMissing); }
		public ICollection<IRemoteFileData> GetSharedWithMe() { return server.GetSharedWithMe(); }
		public ICollection<IRemoteFileData> GetSharedByMe() { return server.GetSharedByMe(); }
		public IRemoteFileData GetSharedWithMeFileData(long? parentId, string name) { return server.GetSharedWithMeFileData(parentId, name); }
		public IRemoteFileData GetSharedByMeFileData(long? parentId, string name) { return server.GetSharedByMeFileData(parentId, name); }
	}
}
