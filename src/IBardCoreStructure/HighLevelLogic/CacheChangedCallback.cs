using System.Collections.Generic;

namespace IBardCoreStructure.HighLevelLogic
{
	public delegate void CacheChangedCallback(List<ICacheChangeDescription> changes);
}
