namespace IBardRemoteActions.EventServer
{
	/// <summary>
	/// Stand-in for the event-server client: this library only stores the instance it is handed
	/// (null is accepted), so the class has no members.
	/// </summary>
	public class SpringApiClient
	{
	}
}
