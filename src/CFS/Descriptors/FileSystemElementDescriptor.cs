/*
 * Base for element descriptors that keep only the wrapped element and read each value from it
 * whenever a property is read, rather than copying values at construction; subclasses supply the
 * four values that differ between files and folders.
 */
using System;
using System.IO;

namespace CFS.Descriptors
{
	[Serializable]
	abstract class FileSystemElementDescriptor : IBardCoreStructure.FunctionalSubsystems.CachedFileSystem.IElementDescriptor
	{
		readonly IBardCoreStructure.FunctionalSubsystems.CachedFileSystem.IFileSystemElement _element;

		protected FileSystemElementDescriptor( IBardCoreStructure.FunctionalSubsystems.CachedFileSystem.IFileSystemElement element )
		{
			_element = element;
		}
		/// <summary>
		/// Creation time is the date the element was added.
		/// </summary>
		public DateTime? CreationTime
		{
			get
			{
				return _element.AdditionDate;
			}
		}

		public DateTime? LastWriteTime
		{
			get
			{
				return _element.LocalModificationDate;
			}
		}

		/// <summary>
		/// There is no separate access date; this reuses the local modification date, so it always
		/// equals LastWriteTime.
		/// </summary>
		public DateTime? LastAccessTime
		{
			get
			{
				return _element.LocalModificationDate;
			}
		}

		public FileAttributes Attributes
		{
			get
			{
				return _element.Attributes;
			}
		}

		public bool IsWritable
		{
			get
			{
				return _element.HasWritePrivilege;
			}
		}

		public bool IsShared
		{
			get
			{
				return _element.IsSharingRoot;
			}
		}

		public bool IsVersioned
		{
			get
			{
				return _element.IsVersioned;
			}
		}

		public IBardCoreStructure.FunctionalSubsystems.Crypt.EncryptionType EncryptionAlgorithm
		{
			get
			{
				return _element.Encryption;
			}
		}

		public abstract Nullable<long> FileSize
		{
			get;
		}

		public abstract bool IsDownloadable
		{
			get;
		}

		public abstract bool IsDamaged
		{
			get;
		}

		public abstract bool IsSpecialFolder
		{
			get;
		}
	}
}
