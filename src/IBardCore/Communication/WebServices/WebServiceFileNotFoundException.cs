using IBardCoreStructure.RemoteCommunication.Exceptions.RemoteFileSystemExceptions;

namespace IBardCore.Communication.WebServices
{
	public class WebServiceFileNotFoundException : RemoteFileSystemException
	{
		public WebServiceFileNotFoundException(string message)
			: base(message)
		{
		}
	}
}
