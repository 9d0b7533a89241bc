namespace IBardCoreStructure.FunctionalSubsystems.CachedFileSystem
{
	public enum RefreshPriority
	{
		CalledExplicitlyOnTheList,
		ChildretChecking,
		Immediate,
		FullContents
	}
}
