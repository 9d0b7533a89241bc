using CFS;
using IBardCommon.Paths;
using IBardCoreStructure.FunctionalSubsystems.Exceptions;
using IBardCoreStructure.RemoteCommunication;

/// <summary>
/// The root of every path: internal id 0 and an empty visual path. Its children are fixed and
/// present from the start: the user's storage folder, Shared with me and Shared by me.
/// </summary>
internal sealed class RemoteRootDirectory : CachedDirectory
{
	internal const ulong RootId = 0;

	internal const ulong SharedWithMeId = 2;

	internal const ulong SharedByMeId = 3;

	public RemoteRootDirectory(IRemoteDataProvider dataProvider, FileSystemCache cache)
		: base(dataProvider, cache, RootId, null, new SharedRootFileData(string.Empty))
	{
		AddSubdirectory(new DirectoryNode(dataProvider, cache, this, dataProvider.GetRootFolder(), false));
		AddSubdirectory(new DocumentElement(dataProvider, cache, SharedWithMeId, this, "Shared with me"));
		AddSubdirectory(new SharedByMeFolder(dataProvider, cache, SharedByMeId, this, "Shared by me"));
	}

	/// <summary>
	/// The children are fixed, so there is nothing to fetch.
	/// </summary>
	protected override bool RefreshFromSource()
	{
		return false;
	}

	public override CachedElement CreateChildNode(string name)
	{
		throw new FileSystemElementNotFoundException(new IBardVisualRemotePath().Combine(name), null);
	}

	public override IBardVisualRemotePath GetVisualPath()
	{
		return new IBardVisualRemotePath();
	}

	public override IBardVisualRemotePath Combine(IBardVisualRemotePath path)
	{
		return path;
	}
}
