using System;
using System.Collections.Generic;

namespace IBardCoreStructure.FunctionalSubsystems.CachedFileSystem
{
	/// <summary>
	/// A path of internal ids from below the root down to an element; the root's own path is empty.
	/// </summary>
	[Serializable]
	public sealed class InternalPath
	{
		private readonly List<ulong> idPath;

		public InternalPath()
		{
			idPath = new List<ulong>();
		}

		public InternalPath(InternalPath parent, ulong id)
		{
			idPath = new List<ulong>(parent.idPath);
			idPath.Add(id);
		}

		public InternalPath(IEnumerable<ulong> ids)
		{
			idPath = new List<ulong>(ids);
		}

		public IList<ulong> IdPath
		{
			get { return idPath.AsReadOnly(); }
		}

		/// <summary>
		/// The id of the element the path leads to; the root's id, 0, for the root path.
		/// </summary>
		public ulong Last
		{
			get { return IsRoot() ? RemoteRootDirectory.RootId : idPath[idPath.Count - 1]; }
		}

		public bool IsRoot()
		{
			return idPath.Count == 0;
		}

		public InternalPath GetParent()
		{
			return new InternalPath(idPath.GetRange(0, idPath.Count - 1));
		}

		public override string ToString()
		{
			return "/" + string.Join("/", idPath);
		}
	}
}
