using System;

namespace IBardCoreStructure.FunctionalSubsystems.CachedFileSystem.Exceptions
{
	public class FileSystemElementIsNotDirectory : Exception
	{
		public FileSystemElementIsNotDirectory(ulong internalId, Exception innerException)
			: base("Element " + internalId + " is not a directory", innerException)
		{
		}
	}
}
