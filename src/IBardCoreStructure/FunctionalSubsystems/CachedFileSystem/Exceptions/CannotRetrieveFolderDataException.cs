using System;

namespace IBardCoreStructure.FunctionalSubsystems.CachedFileSystem.Exceptions
{
	public class CannotRetrieveFolderDataException : Exception
	{
		public CannotRetrieveFolderDataException(Exception innerException)
			: base(innerException.Message, innerException)
		{
		}
	}
}
