/*
 * Holds the log, CSV and EDDN folder paths plus a trade limit, with defaults set in the
 * constructor, copying between instances, and persistence under one per-user registry key.
 * LoadFromRegistry overwrites a folder only when a non-empty string is stored, so the constructor
 * defaults survive a missing value. Saving writes all four values.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Reflection;
using Microsoft.Win32;

namespace GaldaVan.UX
{
	public class Settings
	{
		public String EliteLogFolder;
		public String CsvDataFolder;
		public String EddnDataFolder;
		int myMaxTrades;
		/// <summary>
		/// Zero or negative values never reach callers: setting -5 stores 1000, and the getter also
		/// maps an unset field of 0 to 1000.
		/// </summary>
		public int MaxTrades { get { return (myMaxTrades > 0 ? myMaxTrades : 1000) ; } set { myMaxTrades = (value > 0 ? value : 1000); } }
	
		public Settings()
		{
			EliteLogFolder = "C:\\Program Files (x86)\\Elite\\Products\\FORC-FDEV-D-1010\\Logs";
			// Both data folders default to subfolders beside the running assembly's location.
			CsvDataFolder = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "OCR");
			EddnDataFolder = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "EDDN");
		}
		public void Copy(Settings settings)
		{
			EliteLogFolder = settings.EliteLogFolder;
			CsvDataFolder = settings.CsvDataFolder;
			EddnDataFolder = settings.EddnDataFolder;
			// Going through the property keeps the limit positive even if the source holds a bad
			// value.
			MaxTrades = settings.MaxTrades;
		}
	
		public void SaveToRegistry()
		{
			Registry.SetValue("HKEY_CURRENT_USER\\Software\\Midetix\\GaldaVan", "EliteLogFolder", EliteLogFolder, RegistryValueKind.String);
			Registry.SetValue("HKEY_CURRENT_USER\\Software\\Midetix\\GaldaVan", "CsvFolder", CsvDataFolder, RegistryValueKind.String);
			Registry.SetValue("HKEY_CURRENT_USER\\Software\\Midetix\\GaldaVan", "EddnFolder", EddnDataFolder, RegistryValueKind.String);
			// Stored as a DWord so that the int cast in LoadFromRegistry reads it back.
			Registry.SetValue("HKEY_CURRENT_USER\\Software\\Midetix\\GaldaVan", "MaxTrades", MaxTrades, RegistryValueKind.DWord);
		}
		public void LoadFromRegistry()
		{
			string strVal = null;
			strVal = (string)Registry.GetValue("HKEY_CURRENT_USER\\Software\\Midetix\\GaldaVan", "EliteLogFolder", null);
			if (!String.IsNullOrEmpty(strVal))
			{
				EliteLogFolder = strVal;
			}
			strVal = (string)Registry.GetValue("HKEY_CURRENT_USER\\Software\\Midetix\\GaldaVan", "CsvFolder", null);
			if (!String.IsNullOrEmpty(strVal))
			{
				CsvDataFolder = strVal;
			}
			strVal = (string)Registry.GetValue("HKEY_CURRENT_USER\\Software\\Midetix\\GaldaVan", "EddnFolder", null);
			if (!String.IsNullOrEmpty(strVal))
			{
				EddnDataFolder = strVal;
			}
			int defVal = 10000;
			object oVal = null;
			oVal = Registry.GetValue("HKEY_CURRENT_USER\\Software\\Midetix\\GaldaVan", "MaxTrades", defVal );
			// GetValue gives null when the key itself is absent; it gives defVal only when the key
			// exists but the value does not.
			if (oVal == null) { MaxTrades = 10000; return;  }
			// A value stored with another kind, such as a string, fails the cast and falls back to
			// 10000.
			try { MaxTrades= (int)oVal; } catch (Exception) { MaxTrades = 10000; }
		}
	}
}
