/*
 * Tree node holding a reference count and children keyed by path id.
 */
using System.Collections.Generic;

namespace CFS.Facades
{
	public class FileSystemHandlesManagerNode
	{
		public int referenceAmount;

		public SortedDictionary<ulong, FileSystemHandlesManagerNode> subNodes = new SortedDictionary<ulong, FileSystemHandlesManagerNode>();
	}
}
