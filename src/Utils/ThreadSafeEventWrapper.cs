using System;
using System.Collections.Generic;

namespace Utils
{
	/// <summary>
	/// An event whose handlers may be added, removed and raised from any thread; a raise calls the
	/// handlers present when it starts.
	/// </summary>
	internal sealed class ThreadSafeEventWrapper<T> where T : EventArgs
	{
		private readonly List<EventHandler<T>> handlers = new List<EventHandler<T>>();

		public void AddHandler(EventHandler<T> handler)
		{
			lock (handlers)
				handlers.Add(handler);
		}

		public void RemoveHandler(EventHandler<T> handler)
		{
			lock (handlers)
				handlers.Remove(handler);
		}

		public void Raise(object sender, T e)
		{
			EventHandler<T>[] current;
			lock (handlers)
				current = handlers.ToArray();
			foreach (EventHandler<T> handler in current)
				handler(sender, e);
		}
	}
}
