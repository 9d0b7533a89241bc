using System;

/// <summary>
/// A fault inside the cached file system itself rather than on the server.
/// </summary>
[Serializable]
internal class InternalSubsystemException : Exception
{
	public InternalSubsystemException(string message)
		: base(message)
	{
	}
}
