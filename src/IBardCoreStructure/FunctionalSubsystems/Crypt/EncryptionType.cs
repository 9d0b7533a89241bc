namespace IBardCoreStructure.FunctionalSubsystems.Crypt
{
	public enum EncryptionType
	{
		None
	}
}
