using System;
using System.Threading;

namespace IBardCoreStructure.FunctionalSubsystems.CachedFileSystem
{
	/// <summary>
	/// What a refresh request gets back once Refreshed is set.
	/// </summary>
	public interface IRefreshRequestResult
	{
		ManualResetEvent Refreshed { get; }
		Exception ExceptionRaised { get; set; }
		bool WasIgnored { get; set; }
		bool SomethingChanged { get; set; }
	}
}
