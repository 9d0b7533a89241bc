// Stand-in for the cloud server's file and folder records: the record that LocalFolderServer fills
// in from a local file or folder.
using System;
using System.IO;
using IBardCoreStructure.FunctionalSubsystems.Crypt;
using IBardCoreStructure.RemoteCommunication;

namespace Stubs
{
	public sealed class ServerRecord : IRemoteFileData
	{
		public long Id { get; set; }
		public long ParentId { get; set; }
		public bool IsParentSpecified { get; set; }
		public DateTime? LastChildRemovalDate { get; set; }
		public string Name { get; set; }
		public DateTime AdditionDate { get; set; }
		public DateTime LastModificationDate { get; set; }
		public DateTime? LocalModificationDate { get; set; }
		public FileAttributes Attributes { get; set; }
		public long Size { get; set; }
		public bool IsFolder { get; set; }
		public bool IsSynchronized { get; set; }
		public bool IsSynchronizationRoot { get; set; }
		public bool HasWritePrivilege { get; set; }
		public bool IsSharingRoot { get; set; }
		public DatabaseFileRecoveryState RecoveryState { get; set; }
		public EncryptionType Encryption { get; set; }
		public bool IsVersioned { get; set; }
		public long Revision { get; set; }
		public SpecialFileType SpecialType { get; set; }
		public ISharingInfo SharedBy { get; set; }
		public ISharedTo SharedTo { get; set; }
		public ISharedByLink SharedByLink { get; set; }
	}
}
