namespace IBardCoreStructure.RemoteCommunication
{
	public enum DatabaseFileRecoveryState
	{
		Correct,
		Deleted,
		Damaged
	}
}
