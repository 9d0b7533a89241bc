// Stand-in for the signed-in user that the client hands to the library; the library calls none
// of its members.
using IBardCoreStructure.FunctionalSubsystems;

namespace Stubs
{
	public sealed class LocalUserContext : ILoggedUserContext
	{
	}
}
