using System;
using System.Threading;

/// <summary>
/// How one refresh priority runs: how many worker threads, at which thread priority, and the age
/// under which a folder is not refreshed again.
/// </summary>
internal sealed class ThreadSchedule
{
	private readonly int threadCount;

	private readonly TimeSpan interval;

	private readonly ThreadPriority priority;

	private int lastThreadId;

	public ThreadSchedule(int threadCount, TimeSpan interval, ThreadPriority priority)
	{
		this.threadCount = threadCount;
		this.interval = interval;
		this.priority = priority;
	}

	public int GetThreadCount()
	{
		return threadCount;
	}

	public TimeSpan GetInterval()
	{
		return interval;
	}

	public ThreadPriority GetPriority()
	{
		return priority;
	}

	/// <summary>
	/// A new number on each call, one for each worker thread of this schedule.
	/// </summary>
	public int GetThreadId()
	{
		return Interlocked.Increment(ref lastThreadId);
	}
}
