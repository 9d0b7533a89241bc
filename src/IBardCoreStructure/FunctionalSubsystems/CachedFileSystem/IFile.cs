namespace IBardCoreStructure.FunctionalSubsystems.CachedFileSystem
{
	public interface IFile : IFileSystemElement
	{
		long Size { get; }
		bool IsDamaged { get; }
	}
}
