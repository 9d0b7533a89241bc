/*
 * Describes a cached file through the shared descriptor base: size and damage come from the
 * wrapped file, every file counts as downloadable, and none is a special folder.
 */
using System;

namespace CFS.Descriptors
{
	[Serializable]
	sealed class FileDescriptor : FileSystemElementDescriptor
	{
		readonly IBardCoreStructure.FunctionalSubsystems.CachedFileSystem.IFile _file;

		public FileDescriptor( IBardCoreStructure.FunctionalSubsystems.CachedFileSystem.IFile f )
			: base( f )
		{
			_file = f;
		}
		public override Nullable<long> FileSize
		{
			get
			{
				return _file.Size;
			}
		}
		public override bool IsDownloadable
		{
			get
			{
				return true;
			}
		}

		public override bool IsDamaged
		{
			get
			{
				return _file.IsDamaged;
			}
		}

		public override bool IsSpecialFolder
		{
			get
			{
				return false;
			}
		}
	}
}
