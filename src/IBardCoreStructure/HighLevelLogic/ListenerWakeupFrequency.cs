namespace IBardCoreStructure.HighLevelLogic
{
	public enum ListenerWakeupFrequency
	{
		Immediately,
		MarkedOnly
	}
}
