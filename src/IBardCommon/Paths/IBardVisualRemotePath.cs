using System;
using System.Collections.Generic;
using System.Linq;

namespace IBardCommon.Paths
{
	/// <summary>
	/// A path by names, as the user sees it. A special segment stands for a folder by its internal
	/// id instead of a name. Paths are immutable and equal when their segments are.
	/// </summary>
	[Serializable]
	public sealed class IBardVisualRemotePath
	{
		private readonly string[] segments;

		private readonly bool[] special;

		public IBardVisualRemotePath()
			: this(new string[0], new bool[0])
		{
		}

		private IBardVisualRemotePath(string[] segments, bool[] special)
		{
			this.segments = segments;
			this.special = special;
		}

		public string this[int index]
		{
			get { return segments[index]; }
		}

		public IBardVisualRemotePath Combine(string name)
		{
			return Append(name, false);
		}

		public IBardVisualRemotePath CombineSpecial(ulong internalId)
		{
			return Append(internalId.ToString(), true);
		}

		private IBardVisualRemotePath Append(string segment, bool isSpecial)
		{
			return new IBardVisualRemotePath(segments.Concat(new[] { segment }).ToArray(), special.Concat(new[] { isSpecial }).ToArray());
		}

		public string[] Split()
		{
			return (string[])segments.Clone();
		}

		public bool IsSpecialSegment(int index)
		{
			return special[index];
		}

		public string GetSpecialName(int index)
		{
			return segments[index];
		}

		public override bool Equals(object obj)
		{
			IBardVisualRemotePath other = obj as IBardVisualRemotePath;
			return other != null && segments.SequenceEqual(other.segments) && special.SequenceEqual(other.special);
		}

		public override int GetHashCode()
		{
			int hash = 17;
			foreach (string segment in segments)
				hash = hash * 31 + segment.GetHashCode();
			return hash;
		}

		/// <summary>
		/// Names joined by '/', a special segment written as {id}.
		/// </summary>
		public override string ToString()
		{
			return "/" + string.Join("/", segments.Select((s, i) => special[i] ? "{" + s + "}" : s));
		}
	}
}
