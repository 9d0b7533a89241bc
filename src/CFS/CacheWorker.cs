/*
 * Runs queued RefreshOperation items one at a time on a single background thread. Callers add,
 * find or pull operations under the queue's monitor, and Pulse wakes the worker. After each
 * operation runs, its entry is removed from the shared workers dictionary, keyed by the last id of
 * its internal path. Locks are always taken in the order queue, then currentLock, then an
 * operation's result lock. StartWorker must be called once before anything runs, and Stop ends the
 * loop at its next check.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using IBardCoreStructure.FunctionalSubsystems.CachedFileSystem;

namespace CFS
{
	internal sealed class CacheWorker
	{
		private readonly NodeCollection queue;

		private readonly Thread workerThread;

		private readonly ThreadSchedule schedule;

		private RefreshOperation currentOperation;

		private bool stopRequested;

		/// <summary>
		/// Shared with other code. Removals lock the dictionary itself, so other users must lock
		/// the same object.
		/// </summary>
		private readonly IDictionary<ulong, CacheWorker> workers;

		private readonly string operationNotFoundMessage = StringDecoder.DecodeString(-293779364);

		private readonly string alreadyStoppedMessage = StringDecoder.DecodeString(-293779310);

		private readonly object currentLock = new object();

		public CacheWorker(ThreadSchedule schedule, IDictionary<ulong, CacheWorker> workers)
		{
			if (workers == null)
			{
				throw new ArgumentNullException(StringDecoder.DecodeString(-293779282));
			}
			this.schedule = schedule;
			this.workers = workers;
			this.queue = new NodeCollection();
			// Waits only when the queue is empty and no stop is pending. After waking it breaks on
			// a stop even if items remain. The queue lock is released before Run, so callers can
			// add or take items while an operation runs.
			this.workerThread = new Thread(new ThreadStart(delegate()
			{
				while (true)
				{
					lock (this.queue)
					{
						if (this.queue.IsEmpty())
						{
							if (!this.stopRequested)
							{
								Monitor.Wait(this.queue);
							}
						}
						if (this.stopRequested)
						{
							break;
						}

						lock (this.currentLock)
						{
							// Set under currentLock so FindNodeById and EnterLocks see either the
							// queued item or the running one, never neither.
							this.currentOperation = this.queue.TakeFirst();
						}

					}

					// If TakeFirst yielded null, the loop simply goes round again.
					if (this.currentOperation != null)
					{
						this.currentOperation.Run();
						lock (this.workers)
						{
							this.workers.Remove(this.currentOperation.GetInternalPath().Last);
						}
						lock (this.currentLock)
						{
							this.currentOperation = null;
						}

					}
				}
			}));
			this.workerThread.Name = string.Format(StringDecoder.DecodeString(-293779250), schedule.GetThreadId().ToString());
			// A background thread does not keep the process alive on exit.
			this.workerThread.IsBackground = true;
			this.workerThread.Priority = schedule.GetPriority();
		}

		internal ThreadSchedule GetContext()
		{
			return this.schedule;
		}

		/// <summary>
		/// Checks queued operations first, then the running one. Holding both locks stops an
		/// operation from moving from the queue to current between the two checks. Throws
		/// ArgumentException if neither matches.
		/// </summary>
		public RefreshOperation FindNodeById(ulong id)
		{
			RefreshOperation result;
			lock (this.queue)
			{
				lock (this.currentLock)
				{
					result = this.queue.FindByLastId(id);
					if (result == null)
					{
						lock (this.currentLock)
						{
							if (this.currentOperation != null && this.currentOperation.GetInternalPath().Last == id)
							{
								result = this.currentOperation;
							}
							else
							{
								throw new ArgumentException(this.operationNotFoundMessage);
							}
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Throws if no queued operation has that path; the running operation is never returned.
		/// </summary>
		public RefreshOperation TakeNodeByPath(InternalPath path)
		{
			lock (this.queue)
			{
				RefreshOperation operation = this.queue.TakeByPath(path);
				if (operation == null)
				{
					throw new Exception(StringDecoder.DecodeString(-293779223));
				}
				Monitor.Pulse(this.queue);
				return operation;
			}
		}

		public void AddNode(RefreshOperation operation)
		{
			lock (this.queue)
			{
				this.queue.Add(operation);
				Monitor.Pulse(this.queue);
			}
		}

		/// <summary>
		/// Removes without a Pulse, since shrinking the queue gives the worker nothing new to do.
		/// </summary>
		public IEnumerable<RefreshOperation> TakeChildNodes(ulong id)
		{
			lock (this.queue)
			{
				return this.queue.RemoveContainingId(id);
			}
		}

		/// <summary>
		/// Must be paired with ExitLocks on the same thread. Because currentLock is held in
		/// between, currentOperation cannot change, so ExitLocks releases the same result lock it
		/// took.
		/// </summary>
		public void EnterLocks()
		{
			Monitor.Enter(this.queue);
			Monitor.Enter(this.currentLock);
			if (this.currentOperation != null)
			{
				Monitor.Enter(this.currentOperation.GetResultLock());
			}
		}

		public void ExitLocks()
		{
			if (this.currentOperation != null)
			{
				Monitor.Exit(this.currentOperation.GetResultLock());
			}
			Monitor.Exit(this.currentLock);
			Monitor.Exit(this.queue);
		}

		/// <summary>
		/// An operation already running finishes; queued ones are left unrun.
		/// </summary>
		public void Stop()
		{
			lock (this.queue)
			{
				this.stopRequested = true;
				Monitor.PulseAll(this.queue);
			}
		}

		/// <summary>
		/// A second call fails in Thread.Start with ThreadStateException.
		/// </summary>
		public void StartWorker()
		{
			lock (this.queue)
			{
				if (this.stopRequested)
				{
					throw new InvalidOperationException(this.alreadyStoppedMessage);
				}
			}
			this.workerThread.Start();
		}
	}
}
