using System;
using System.Collections.Generic;
using IBardCoreStructure.FunctionalSubsystems.CachedFileSystem;

/// <summary>
/// One running refresh of a directory that several requesters can share. Each one is signalled once
/// with the same result.
/// </summary>
internal sealed class RefreshOperation
{
    readonly List<IRefreshRequestResult> mRefreshRequests;
    readonly CachedDirectory mDirectory;
    RefreshState mState;
    System.Exception mException;
    bool mStructureUpdate;

    readonly object mSync = new Object();

    internal RefreshOperation(CachedDirectory directory, IRefreshRequestResult refResult)
    {
        mDirectory = directory;
        // Capacity 1 because most refreshes have just the requester that started them.
        mRefreshRequests = new List<IRefreshRequestResult>(1);
        mRefreshRequests.Add(refResult);
    }

    public Exception GetError()
    {
        return mException;
    }

    internal object GetResultLock()
    {
        return mSync;
    }

    internal RefreshState GetState()
    {
        return mState;
    }

    private void SetState(RefreshState state)
    {
        lock (mSync)
        {
            mState = state;
        }
    }

    internal IBardCoreStructure.FunctionalSubsystems.CachedFileSystem.InternalPath GetInternalPath()
    {
        return mDirectory.GetInternalPath();
    }

    internal void Run()
    {
        SetState(RefreshState.Running);
        try
        {
            // TryRefresh handles refresh failures itself, so only other exceptions are stored here
            // and passed on to the requesters.
            mStructureUpdate = mDirectory.TryRefresh();
        }
        catch (System.Exception e)
        {
            mException = e;
        }
        finally
        {
            // Runs even on failure, so waiting requesters are never left blocked.
            SetState(RefreshState.Finished);
            InformRefreshResults();
        }
    }

    private void InformRefreshResults()
    {
        // Holding mSync means a requester added during the notification is either signalled here
        // or added after the state already reads Finished.
        lock (mSync)
        {
            foreach (var request in mRefreshRequests)
            {
                request.ExceptionRaised = mException;
                request.SomethingChanged = mStructureUpdate;
                request.Refreshed.Set();
            }
        }
    }

    internal void AddResult(IRefreshRequestResult r)
    {
        lock (mSync)
        {
            // A requester added after InformRefreshResults has run is never signalled, so callers
            // should check GetState under GetResultLock first.
            mRefreshRequests.Add(r);
        }
    }

    internal void RemoveResult(IRefreshRequestResult r)
    {
        lock (mSync)
        {
            if (mRefreshRequests.Contains(r))
                mRefreshRequests.Remove(r);
        }
    }

    public override string ToString()
    {
        return mDirectory.InternalId.ToString();
    }
}
