using System.Collections.Generic;

using IBardCoreStructure.HighLevelLogic;

/// <summary>
/// Settings for one change listener; ChangeDescriptions starts empty, never null.
/// </summary>
internal sealed class ListenerOptions
{
	public int PollCount;
	public ListenerWakeupFrequency WakeupFrequency;
	public CacheChangedCallback ChangedCallback;
	public List<ICacheChangeDescription> ChangeDescriptions = new List<ICacheChangeDescription>();
}
