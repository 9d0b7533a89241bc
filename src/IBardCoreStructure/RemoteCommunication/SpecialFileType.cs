namespace IBardCoreStructure.RemoteCommunication
{
	public enum SpecialFileType
	{
		Undefined,
		ClonedDirectory
	}
}
