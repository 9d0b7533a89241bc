/*
 * Outcome holder for a refresh request. It pairs a ManualResetEvent that a caller can wait on with
 * settable flags for ignored, changed, and a raised exception. Nothing in this class signals the
 * event or fills the flags.
 */
using System;
using System.Threading;
using IBardCoreStructure.FunctionalSubsystems.CachedFileSystem;

namespace CFS.Refreshing
{
    public class RefreshResult : IRefreshRequestResult
    {
        readonly ManualResetEvent refreshed;
        bool ignored;
        Exception exRaised;
        bool somethingChanged;

        /// <summary>
        /// The event is stored as given with no null check, so several results can share one event.
        /// </summary>
        public RefreshResult(ManualResetEvent refreshed)
        {
            this.refreshed = refreshed;
        }

        /// <summary>
        /// With an event of its own, not yet set.
        /// </summary>
        public RefreshResult()
            : this(new ManualResetEvent(false))
        {
        }

        public System.Threading.ManualResetEvent Refreshed
        {
            get { return refreshed; }
        }

        /// <summary>
        /// Null until set; none of the setters signal Refreshed.
        /// </summary>
        public Exception ExceptionRaised
        {
            get
            {
                return exRaised;
            }
            set
            {
                this.exRaised = value;
            }
        }

        public bool WasIgnored
        {
            get
            {
                return ignored;
            }
            set
            {
                ignored = value;
            }
        }

        public bool SomethingChanged
        {
            get
            {
                return somethingChanged;
            }
            set
            {
                somethingChanged = value;
            }
        }
    }
}
