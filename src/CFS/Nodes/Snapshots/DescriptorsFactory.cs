/*
 * Maps an element to its descriptor by runtime type: directories get a DirectoryDescriptor, files
 * a FileDescriptor.
 */
using System;
using CFS.Descriptors;

namespace CFS.Nodes.Snapshots
{
    public static class DescriptorsFactory
    {
        public static IBardCoreStructure.FunctionalSubsystems.CachedFileSystem.IElementDescriptor CreateDescriptor(IBardCoreStructure.FunctionalSubsystems.CachedFileSystem.IFileSystemElement element)
        {
            // Directories are tested first, so an element implementing both interfaces is treated
            // as a directory; null matches neither test and so throws NotSupportedException.
            if (element is IBardCoreStructure.FunctionalSubsystems.CachedFileSystem.IDirectory)
                return new DirectoryDescriptor((IBardCoreStructure.FunctionalSubsystems.CachedFileSystem.IDirectory)element);
            else if (element is IBardCoreStructure.FunctionalSubsystems.CachedFileSystem.IFile)
                return new FileDescriptor((IBardCoreStructure.FunctionalSubsystems.CachedFileSystem.IFile)element);
            else
                throw new NotSupportedException("Non supportato");
        }
    }
}
