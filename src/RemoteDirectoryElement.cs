using CFS;
using IBardCoreStructure.RemoteCommunication;

/// <summary>
/// A folder under the root with a fixed internal id and no server counterpart; its record holds
/// only its name.
/// </summary>
internal abstract class RemoteDirectoryElement : CachedDirectory
{
	protected RemoteDirectoryElement(IRemoteDataProvider dataProvider, FileSystemCache cache, ulong internalId, CachedDirectory parent, string name)
		: base(dataProvider, cache, internalId, parent, new SharedRootFileData(name))
	{
	}
}
