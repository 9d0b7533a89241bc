using System.Globalization;

/// <summary>
/// The code's hidden strings are kept hidden: nothing is decoded, and each id stands for itself, so
/// DecodeString(-293777730) gives "-293777730".
/// </summary>
internal static class StringDecoder
{
	public static string DecodeString(int id)
	{
		return id.ToString(CultureInfo.InvariantCulture);
	}
}
