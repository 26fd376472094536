/*
 * Exposes two static string-to-integer dictionaries to code in this assembly.
 */
using System.Collections.Generic;
using System.Collections.Concurrent;

namespace GaldaVan.Elite
{
	static class Helper
	{
		public static Dictionary<string, int> starSystemMeat;
		public static Dictionary<string, int> starSystemPaste;
	}
}
