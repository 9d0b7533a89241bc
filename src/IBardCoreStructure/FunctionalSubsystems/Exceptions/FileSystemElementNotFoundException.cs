using System;
using IBardCommon.Paths;

namespace IBardCoreStructure.FunctionalSubsystems.Exceptions
{
	public class FileSystemElementNotFoundException : Exception
	{
		public FileSystemElementNotFoundException(string message)
			: base(message)
		{
		}

		public FileSystemElementNotFoundException(IBardVisualRemotePath path, Exception innerException)
			: base("Element not found: " + path, innerException)
		{
		}
	}
}
