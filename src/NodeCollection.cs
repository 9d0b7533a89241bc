/*
 * Holds pending refresh operations in the order they were added. Callers can take them out from
 * the front, by exact internal path, or as a group of every operation whose id path passes through
 * a given id. None of the methods take a lock, so concurrent callers must synchronize outside this
 * class.
 */
using System;
using System.Collections.Generic;
using IBardCoreStructure.FunctionalSubsystems.CachedFileSystem;


internal sealed class NodeCollection
{
    private readonly List<RefreshOperation> operations;


    public bool IsEmpty()
    {
        return operations.Count == 0;
    }

    /// <summary>
    /// Removes and returns every operation whose id path passes through the given internal id; empty
    /// result when none match.
    /// </summary>
    public IEnumerable<RefreshOperation> RemoveContainingId(ulong id)
    {
        // Matches are gathered first and removed afterwards, so the list is not changed while it
        // is being searched.
        List<RefreshOperation> found = operations.FindAll(delegate (RefreshOperation operation)
        {
            return operation.GetInternalPath().IdPath.Contains(id);
        });
        foreach (RefreshOperation op in found)
        {
            operations.Remove(op);
        }

        return found;
    }


    public RefreshOperation TakeByPath(InternalPath path)
    {
        RefreshOperation operation = operations.Find(delegate (RefreshOperation candidate)
        {
            return candidate.GetInternalPath() == path;
        });
        // If no path matches, Find yields null, Remove(null) removes nothing, and null is
        // returned.
        operations.Remove(operation);
        return operation;
    }


    public void Add(RefreshOperation operation)
    {
        operations.Add(operation);
    }


    public RefreshOperation TakeFirst()
    {
        // Operations always come from the front, so they leave in the order they were added; an
        // empty collection gives null.
        if (operations.Count == 0)
            return null;
        RefreshOperation operation = operations[0];
        operations.RemoveAt(0);
        return operation;
    }


    public RefreshOperation FindByLastId(ulong id)
    {
        // Unlike the Take methods, this leaves the match in place; it returns null when no path
        // ends in the id.
        return operations.Find(delegate (RefreshOperation operation) { return operation.GetInternalPath().Last == id; });
    }


    public NodeCollection()
    {
        operations = new List<RefreshOperation>();
    }
}
