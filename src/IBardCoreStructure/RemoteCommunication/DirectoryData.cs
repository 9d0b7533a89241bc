using System.Collections.Generic;

namespace IBardCoreStructure.RemoteCommunication
{
	/// <summary>
	/// A folder listing as the server returns it.
	/// </summary>
	public class DirectoryData
	{
		public ICollection<IRemoteFileData> Files { get; set; }

		public bool DirectorySynchronized { get; set; }
	}
}
