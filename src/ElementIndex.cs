using System.Collections.Generic;
using IBardCoreStructure.FunctionalSubsystems.CachedFileSystem;

/// <summary>
/// Finds the children of one directory by database id and by internal id. Not synchronized: the
/// directory changes it under its child lock, together with its child lists.
/// </summary>
internal sealed class ElementIndex
{
	private readonly Dictionary<long, IFileSystemElement> byDatabaseId = new Dictionary<long, IFileSystemElement>();

	private readonly Dictionary<ulong, IDirectory> directories = new Dictionary<ulong, IDirectory>();

	private readonly Dictionary<ulong, IFile> files = new Dictionary<ulong, IFile>();

	public ElementIndex(CachedDirectory owner)
	{
	}

	public void AddDirectory(IDirectory directory)
	{
		directories[directory.InternalId] = directory;
		if (directory.DatabaseId.HasValue)
			byDatabaseId[directory.DatabaseId.Value] = directory;
	}

	public void AddFile(IFile file)
	{
		files[file.InternalId] = file;
		if (file.DatabaseId.HasValue)
			byDatabaseId[file.DatabaseId.Value] = file;
	}

	public void RemoveDirectory(IDirectory directory)
	{
		directories.Remove(directory.InternalId);
		RemoveDatabaseId(directory);
	}

	public void RemoveFile(IFile file)
	{
		files.Remove(file.InternalId);
		RemoveDatabaseId(file);
	}

	private void RemoveDatabaseId(IFileSystemElement element)
	{
		IFileSystemElement indexed;
		if (element.DatabaseId.HasValue && byDatabaseId.TryGetValue(element.DatabaseId.Value, out indexed) && indexed == element)
			byDatabaseId.Remove(element.DatabaseId.Value);
	}

	public void Clear()
	{
		byDatabaseId.Clear();
		directories.Clear();
		files.Clear();
	}

	/// <summary>
	/// The child with this database id, or null.
	/// </summary>
	public IFileSystemElement GetElement(long databaseId)
	{
		IFileSystemElement element;
		byDatabaseId.TryGetValue(databaseId, out element);
		return element;
	}

	public IDirectory GetDirectoryByInternalId(ulong internalId)
	{
		IDirectory directory;
		directories.TryGetValue(internalId, out directory);
		return directory;
	}

	public IFile GetFileByInternalId(ulong internalId)
	{
		IFile file;
		files.TryGetValue(internalId, out file);
		return file;
	}
}
