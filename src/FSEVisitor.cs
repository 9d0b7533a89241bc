using System;
using IBardCoreStructure.FunctionalSubsystems.CachedFileSystem;

/// <summary>
/// Runs the action for a directory and does nothing for a file.
/// </summary>
internal sealed class FSEVisitor : IFileSystemElementVisitor
{
	private readonly Action<IDirectory> onDirectory;

	public FSEVisitor(Action<IDirectory> onDirectory)
	{
		this.onDirectory = onDirectory;
	}

	public void Visit(IFile file)
	{
	}

	public void Visit(IDirectory directory)
	{
		onDirectory(directory);
	}
}
