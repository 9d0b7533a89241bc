using System;
using System.IO;
using IBardCommon.Paths;
using IBardCoreStructure.FunctionalSubsystems.Crypt;
using IBardCoreStructure.RemoteCommunication;

namespace IBardCoreStructure.FunctionalSubsystems.CachedFileSystem
{
	/// <summary>
	/// A file or folder of the cached file system, live or as a snapshot.
	/// </summary>
	public interface IFileSystemElement
	{
		ulong InternalId { get; }
		ulong InternalParentId { get; }
		long? DatabaseId { get; }
		bool IsVirtualElement { get; }
		string Name { get; }
		string InternalName { get; }
		long? DatabaseParentId { get; }
		bool HasParentInDatabase { get; }
		FileAttributes Attributes { get; }
		bool IsSynchronized { get; }
		DateTime? AdditionDate { get; }
		DateTime? LastModificationDate { get; }
		DateTime? LocalModificationDate { get; }
		bool HasWritePrivilege { get; }
		bool IsSharingRoot { get; }
		EncryptionType Encryption { get; }
		bool IsVersioned { get; }
		bool IsSharedWithMeElement { get; }
		long Revision { get; }
		bool IsVisible { get; }
		IBardVisualRemotePath Combine(IBardVisualRemotePath subPath);
		ISharingInfo SharedBy { get; }
		ISharedTo SharedTo { get; }
		ISharedByLink SharedByLink { get; }
		SpecialFileType FileType { get; }
		IElementDescriptor GetDescriptor();
		void Accept(IFileSystemElementVisitor visitor);
	}
}
