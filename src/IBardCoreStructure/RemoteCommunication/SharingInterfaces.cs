namespace IBardCoreStructure.RemoteCommunication
{
	/// <summary>
	/// Who shared an element with the user.
	/// </summary>
	public interface ISharingInfo
	{
	}

	/// <summary>
	/// Whom the user shared an element with.
	/// </summary>
	public interface ISharedTo
	{
	}

	/// <summary>
	/// A link through which the user shared an element.
	/// </summary>
	public interface ISharedByLink
	{
	}
}
