using System;
using System.Collections.Generic;
using CFS;
using IBardCoreStructure.FunctionalSubsystems.CachedFileSystem;

/// <summary>
/// Queues folder refreshes on the worker threads of each schedule. All workers share one map from a
/// folder's internal id to the worker that holds its operation, which each worker clears when the
/// operation ends; a request for a folder found there joins that operation.
/// </summary>
internal sealed class RefreshScheduler
{
	private readonly Dictionary<ThreadSchedule, List<CacheWorker>> workers = new Dictionary<ThreadSchedule, List<CacheWorker>>();

	private readonly IDictionary<ulong, CacheWorker> activeOperations = new Dictionary<ulong, CacheWorker>();

	private int nextWorker;

	public RefreshScheduler(FileSystemCache cache, IEnumerable<ThreadSchedule> schedules)
	{
		foreach (ThreadSchedule schedule in schedules)
		{
			// Two priorities may share one schedule; it gets its threads once.
			if (workers.ContainsKey(schedule))
				continue;
			List<CacheWorker> list = new List<CacheWorker>();
			for (int i = 0; i < schedule.GetThreadCount(); i++)
			{
				CacheWorker worker = new CacheWorker(schedule, activeOperations);
				worker.StartWorker();
				list.Add(worker);
			}
			workers.Add(schedule, list);
		}
	}

	/// <summary>
	/// A valid folder refreshed more recently than the schedule's interval is answered at once with
	/// WasIgnored; a folder that is not valid is refreshed whatever its age. Otherwise the request
	/// joins the folder's queued or running operation, or a new one is queued on the next worker of
	/// the schedule.
	/// </summary>
	public void RefreshFolder(CachedDirectory folder, ThreadSchedule schedule, IRefreshRequestResult result)
	{
		List<CacheWorker> scheduleWorkers;
		if (!workers.TryGetValue(schedule, out scheduleWorkers))
			throw new UnknownPriorityException(schedule);

		if (folder.IsValid() && !folder.IsExpired(schedule.GetInterval()))
		{
			result.WasIgnored = true;
			result.Refreshed.Set();
			return;
		}

		lock (activeOperations)
		{
			CacheWorker worker;
			if (activeOperations.TryGetValue(folder.InternalId, out worker) && TryJoin(worker, folder.InternalId, result))
				return;

			worker = scheduleWorkers[nextWorker++ % scheduleWorkers.Count];
			activeOperations[folder.InternalId] = worker;
			worker.AddNode(new RefreshOperation(folder, result));
		}
	}

	/// <summary>
	/// Under the worker's locks the operation can neither start nor finish, so a request added
	/// before it reads Finished is signalled with the others.
	/// </summary>
	private static bool TryJoin(CacheWorker worker, ulong id, IRefreshRequestResult result)
	{
		worker.EnterLocks();
		try
		{
			RefreshOperation operation = worker.FindNodeById(id);
			if (operation.GetState() == RefreshState.Finished)
				return false;
			operation.AddResult(result);
			return true;
		}
		catch (ArgumentException)
		{
			// The operation ended between the map lookup and the locks.
			return false;
		}
		finally
		{
			worker.ExitLocks();
		}
	}

	/// <summary>
	/// Stops every worker; each ends after the operation it is running.
	/// </summary>
	public void Finish()
	{
		foreach (List<CacheWorker> list in workers.Values)
			foreach (CacheWorker worker in list)
				worker.Stop();
	}
}
