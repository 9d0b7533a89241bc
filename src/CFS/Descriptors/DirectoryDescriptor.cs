/*
 * Describes a cached folder through the shared descriptor base, with the folder-specific values:
 * no size, never damaged, and downloadable or special as the wrapped directory reports.
 */
using System;

namespace CFS.Descriptors
{
	[Serializable]
	sealed class DirectoryDescriptor : FileSystemElementDescriptor
	{
		readonly IBardCoreStructure.FunctionalSubsystems.CachedFileSystem.IDirectory _directory;

		public DirectoryDescriptor( IBardCoreStructure.FunctionalSubsystems.CachedFileSystem.IDirectory d )
			: base( d )
		{
			_directory = d;
		}

		public override Nullable<long> FileSize
		{
			get
			{
				// Null rather than zero, so a folder's size differs from that of an empty file.
				return null;
			}
		}

		public override bool IsDownloadable
		{
			get
			{
				return _directory.HasParentInDatabase;
			}
		}

		public override bool IsDamaged
		{
			get
			{
				return false;
			}
		}

		public override bool IsSpecialFolder
		{
			get
			{
				return _directory.IsSpecialType;
			}
		}
	}
}
