using System;
using System.IO;
using IBardCoreStructure.FunctionalSubsystems.Crypt;

namespace IBardCoreStructure.RemoteCommunication
{
	/// <summary>
	/// A file or folder record as the server reports it.
	/// </summary>
	public interface IRemoteFileData
	{
		long Id { get; }
		long ParentId { get; }
		bool IsParentSpecified { get; }
		DateTime? LastChildRemovalDate { get; }
		string Name { get; }
		DateTime AdditionDate { get; }
		DateTime LastModificationDate { get; }
		DateTime? LocalModificationDate { get; }
		FileAttributes Attributes { get; }
		long Size { get; }
		bool IsFolder { get; }
		bool IsSynchronized { get; }
		bool IsSynchronizationRoot { get; }
		bool HasWritePrivilege { get; }
		bool IsSharingRoot { get; }
		DatabaseFileRecoveryState RecoveryState { get; }
		EncryptionType Encryption { get; }
		bool IsVersioned { get; }
		long Revision { get; }
		SpecialFileType SpecialType { get; }
		ISharingInfo SharedBy { get; }
		ISharedTo SharedTo { get; }
		ISharedByLink SharedByLink { get; }
	}
}
