using System;
using System.Collections.Generic;

namespace IBardCoreStructure.FunctionalSubsystems.CachedFileSystem
{
	public class FolderRefreshedEventArgs : EventArgs
	{
		private readonly List<InternalPath> foldersChanged = new List<InternalPath>();

		public List<InternalPath> FoldersChanged
		{
			get { return foldersChanged; }
		}
	}
}
