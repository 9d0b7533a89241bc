using System;
using System.Diagnostics;
using IBardCoreStructure.FunctionalSubsystems;

namespace Utils
{
	internal static class Logger
	{
		public static void WriteException(ILoggedUserContext userContext, Exception exception)
		{
			Trace.TraceError(exception.ToString());
		}
	}
}
