/*
 * Snapshot of a file: adds the size and damaged flag to the common element fields and supplies the
 * file descriptor and visitor entry points.
 */
using System;
using IBardCoreStructure.FunctionalSubsystems.CachedFileSystem;
using CFS.Descriptors;
using IBardCoreStructure.FunctionalSubsystems.Crypt;

namespace CFS.Nodes.Snapshots
{
    [Serializable]
    sealed class FileSnapshot : FileElementSnapshot, IFile
    {
        readonly private long _size;
        readonly private bool _isDamaged;

        /// <summary>
        /// A null element is refused by the base class's check, which runs before this body.
        /// </summary>
        internal FileSnapshot(IFile element)
            : base(element)
        {
            // Size and damaged flag are read once here; later changes to the file are not seen.
            this._size = element.Size;
            this._isDamaged = element.IsDamaged;
        }

        #region IFile Members

        public long Size
        {
            get
            {
                return _size;
            }
        }

        public bool IsDamaged
        {
            get
            {
                return _isDamaged;
            }
        }

        #endregion

        #region IFileSystemElement Members

        public IElementDescriptor GetDescriptor()
        {
            return new FileDescriptor(this);
        }

        /// <summary>
        /// visitor.Visit(this) selects the overload for this class's static type, giving double
        /// dispatch.
        /// </summary>
        public void Accept(IFileSystemElementVisitor visitor)
        {
            visitor.Visit(this);
        }

        #endregion
    }
}
