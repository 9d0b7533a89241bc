/*
 * Captures a directory's state at construction so it can be read later without the live element.
 * The common element fields come from FileElementSnapshot. This class adds the child lists and
 * directory flags. Name and id lookups and the choice of a free file name all run against those
 * captured lists only.
 */
using System;
using System.Collections.Generic;
using IBardCoreStructure.FunctionalSubsystems.CachedFileSystem;
using System.IO;
using IBardCommon.Paths;
using CFS.Descriptors;
using IBardCoreStructure.FunctionalSubsystems.Crypt;
using IBardCoreStructure.RemoteCommunication;
using System.Collections;

namespace CFS.Nodes.Snapshots
{
    [Serializable]
    sealed class DirectorySnapshot : FileElementSnapshot, IDirectory
    {
        readonly private List<IFile> _files;
        readonly private List<IDirectory> _directories;
        private readonly DateTime? _lastChildRemovalDate;
        private readonly bool _isSpecialType;

        /// <summary>
        /// With deep set, files are snapshotted and subdirectories are snapshotted shallowly, so
        /// grandchildren are never captured; without it both lists are empty.
        /// </summary>
        internal DirectorySnapshot(IDirectory element, bool deep)
            : base(element)
        {
            if (element == null)
                throw new ArgumentNullException("element");

            _lastChildRemovalDate = element.LastChildRemovalDate;
            _isSpecialType = element.IsSpecialType;

            if (deep)
            {
                _files = new List<IFile>(element.Files.Count);
                _directories = new List<IDirectory>(element.Subdirectories.Count);

                foreach (IFile file in element.Files)
                    _files.Add(new FileSnapshot(file));
                foreach (IDirectory directory in element.Subdirectories)
                    _directories.Add(new DirectorySnapshot(directory, false));
            }
            else
            {
                _files = new List<IFile>(0);
                _directories = new List<IDirectory>(0);
            }
        }

        #region IDirectory Members

        public bool IsSpecialType
        {
            get
            {
                return _isSpecialType;
            }
        }

        /// <summary>
        /// Returns the snapshot's own list, not a copy, as does Subdirectories.
        /// </summary>
        public IList<IFile> Files
        {
            get
            {
                return _files;
            }
        }

        public IList<IDirectory> Subdirectories
        {
            get
            {
                return _directories;
            }
        }

        public DateTime? LastChildRemovalDate
        {
            get
            {
                return _lastChildRemovalDate;
            }
        }

        public IFileSystemElement GetChildIfExists(string name)
        {
            // Names match ignoring case under the current culture.
            return GetChildIfExists(delegate(IFileSystemElement current)
            {
                return current.Name.Equals(name, StringComparison.CurrentCultureIgnoreCase);
            });
        }

        public IFileSystemElement GetChildIfExists(ulong internalId)
        {
            return GetChildIfExists(delegate(IFileSystemElement current)
            {
                return current.InternalId == internalId;
            });
        }

        /// <summary>
        /// Directories are searched first, so a directory wins over a file of the same name; the
        /// result is null when nothing matches.
        /// </summary>
        private IFileSystemElement GetChildIfExists(Predicate<IFileSystemElement> match)
        {
            IFileSystemElement element = _directories.Find(match);

            if (element != null)
                return element;

            element = _files.Find(match);

            return element;
        }

        /// <summary>
        /// Always adds a numbered suffix, starting at 0, even when name itself is free.
        /// Path.ChangeExtension puts a dot before "_0.txt", so "report.txt" first yields
        /// "report._0.txt". Only captured children are checked, so a shallow snapshot returns the
        /// first candidate.
        /// </summary>
        public string CreateNewFileName(string name)
        {
            int i = 0;
            string newName;

            do
            {
                newName = Path.ChangeExtension(name, "_" + i + Path.GetExtension(name));
                i++;
            } while (GetChildIfExists(newName) != null);

            return newName;
        }

        public IElementDescriptor GetDescriptor()
        {
            return new DirectoryDescriptor(this);
        }

        /// <summary>
        /// visitor.Visit(this) picks the overload for this class's static type.
        /// </summary>
        public void Accept(IFileSystemElementVisitor visitor)
        {
            visitor.Visit(this);
        }

        #endregion
    }
}
