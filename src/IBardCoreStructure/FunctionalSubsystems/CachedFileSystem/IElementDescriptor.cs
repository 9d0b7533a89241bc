using System;
using System.IO;
using IBardCoreStructure.FunctionalSubsystems.Crypt;

namespace IBardCoreStructure.FunctionalSubsystems.CachedFileSystem
{
	public interface IElementDescriptor
	{
		DateTime? CreationTime { get; }
		DateTime? LastWriteTime { get; }
		DateTime? LastAccessTime { get; }
		FileAttributes Attributes { get; }
		bool IsWritable { get; }
		bool IsShared { get; }
		bool IsVersioned { get; }
		EncryptionType EncryptionAlgorithm { get; }
		long? FileSize { get; }
		bool IsDownloadable { get; }
		bool IsDamaged { get; }
		bool IsSpecialFolder { get; }
	}
}
