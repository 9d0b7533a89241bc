using System;

namespace IBardCoreStructure.RemoteCommunication.Exceptions.RemoteFileSystemExceptions
{
	public class RemoteFileSystemException : Exception
	{
		public RemoteFileSystemException(string message)
			: base(message)
		{
		}
	}
}
