namespace IBardCoreStructure.FunctionalSubsystems
{
	/// <summary>
	/// The signed-in user, handed in by the caller.
	/// </summary>
	public interface ILoggedUserContext
	{
	}
}
