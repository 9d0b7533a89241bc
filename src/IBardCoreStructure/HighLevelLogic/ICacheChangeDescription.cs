using IBardCoreStructure.FunctionalSubsystems.CachedFileSystem;

namespace IBardCoreStructure.HighLevelLogic
{
	public interface ICacheChangeDescription
	{
		InternalPath ParentAffected { get; }
		bool WholeSubtreeAffected { get; }
	}
}
