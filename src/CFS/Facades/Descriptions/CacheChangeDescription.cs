/*
 * Holds which cached parent path a change touched and whether the whole subtree below it is
 * affected; both values are set at construction and can be replaced later through the setters.
 */
namespace CFS.Facades.Descriptions
{
	using System;

	using IBardCoreStructure.FunctionalSubsystems.CachedFileSystem;
	using IBardCoreStructure.HighLevelLogic;
	using IBardCommon.Paths;

	[Serializable]
	internal sealed class CacheChangeDescription : ICacheChangeDescription
	{
		InternalPath _parentAffected;
		bool _wholeSubtreeAffected;

		public CacheChangeDescription( InternalPath parentAffected, bool wholeSubtreeAffected )
		{
			_parentAffected = parentAffected;
			_wholeSubtreeAffected = wholeSubtreeAffected;
		}

		public InternalPath ParentAffected
		{
			get
			{
				return _parentAffected;
			}
		}

		/// <summary>
		/// Takes any value, null included, without a check.
		/// </summary>
		public void SetParentAffected( InternalPath parentAffected )
		{
			_parentAffected = parentAffected;
		}

		public bool WholeSubtreeAffected
		{
			get
			{
				return _wholeSubtreeAffected;
			}
		}

		public void SetWholeSubtreeAffected( bool wholeSubtreeAffected )
		{
			_wholeSubtreeAffected = wholeSubtreeAffected;
		}
	}
}
