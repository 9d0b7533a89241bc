using System;

namespace IBardCoreStructure.RemoteCommunication
{
	/// <summary>
	/// The server could not give a folder's contents for now; the folder stays cached but obsolete.
	/// </summary>
	public class RefreshFailedException : Exception
	{
		public RefreshFailedException(string message)
			: base(message)
		{
		}
	}
}
