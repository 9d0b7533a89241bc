namespace Language
{
	internal static class Resource
	{
		internal const string EX_UnknownPriorityExceptionMessage = "Unknown refresh priority";

		internal const string EX_UnknownInternalPriorityExceptionMessage = "Unknown internal refresh priority";

		internal const string FSE_OverflowException = "No internal id is left to allocate";
	}
}
