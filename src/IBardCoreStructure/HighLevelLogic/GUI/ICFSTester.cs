using System.Windows.Forms;

namespace IBardCoreStructure.HighLevelLogic.GUI
{
	/// <summary>
	/// The host's debug window: a log box and a tree for the reference counts.
	/// </summary>
	public interface ICFSTester
	{
		TextBox MessageBox { get; }
		TreeView CacheView { get; }
	}
}
