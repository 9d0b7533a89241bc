/// <summary>
/// Where a RefreshOperation stands: queued, running, or done with its requesters signalled.
/// </summary>
internal enum RefreshState
{
	Queued,
	Running,
	Finished
}
