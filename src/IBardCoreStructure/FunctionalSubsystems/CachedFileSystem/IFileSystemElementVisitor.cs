namespace IBardCoreStructure.FunctionalSubsystems.CachedFileSystem
{
	public interface IFileSystemElementVisitor
	{
		void Visit(IFile file);
		void Visit(IDirectory directory);
	}
}
