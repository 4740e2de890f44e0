/*
 * Static string conversions: a byte as eight binary digits, and a string collection or array
 * joined with line breaks.
 */
using System;

namespace Quest.LogReader.SqlServer.UI.Support
{
	public abstract class ConvertHelper
	{
		public static string ByteToBinString(byte value)
		{
			char[] chars = new char[8];
			// bit starts at 1 and doubles as j moves left, so the most significant bit comes
			// first; example: 5 gives 00000101.
			for (int j = chars.Length - 1, bit = 1; j >= 0; j--, bit <<= 1)
			{
				chars[j] = (value & bit) ==0 ? '0' : '1';
			}
			return new string(chars);
		}

		public static string StringCollectionToString(System.Collections.Specialized.StringCollection strings)
		{
			string result = string.Empty;

			foreach (string temp in strings)
			{
				// Empty entries before the first non-empty one add no line break.
				if (result != string.Empty)
				{
					result += Environment.NewLine;
				}
				result += temp;
			}

			return result;
		}

		public static string StringArrayToString(string[] strings)
		{
			string result = string.Empty;

			foreach (string temp in strings)
			{
				if (result != string.Empty)
				{
					result += Environment.NewLine;
				}
				result += temp;
			}

			return result;
		}

	}
}
