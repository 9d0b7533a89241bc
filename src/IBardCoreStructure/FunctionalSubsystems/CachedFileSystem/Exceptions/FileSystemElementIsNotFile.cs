using System;

namespace IBardCoreStructure.FunctionalSubsystems.CachedFileSystem.Exceptions
{
	public class FileSystemElementIsNotFile : Exception
	{
		public FileSystemElementIsNotFile(ulong internalId, Exception innerException)
			: base("Element " + internalId + " is not a file", innerException)
		{
		}
	}
}
