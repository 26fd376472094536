/*
 * Holds the user's folder, trade-limit and window options, with defaults set in the constructor,
 * and persists them as values under one key in the current user's registry hive. LoadFromRegistry
 * reads each value through a helper that falls back to a default when the value is missing.
 * Numbers and flags also fall back when not stored as a DWORD, and a data folder falls back when
 * it does not exist; the Csv and EDDN folders then revert to subfolders beside the running
 * assembly. SaveToRegistry writes all six values back.
 */
using System;
using System.IO;
using System.Reflection;
using Microsoft.Win32;

namespace GaldaVan.Elite
{
  public class Settings
  {
    public string EliteLogFolder;
    public string CsvDataFolder;
    public string EddnDataFolder;
    uint myMaxTrades = 0;
    public bool AlwaysOnTop;
    public bool DeleteFiles = true;
    /// <summary>
    /// Reads give 1000 when nothing is stored. Writes clamp to at least 1000, so setting 500 or a
    /// negative value stores 1000, while 5000 stays 5000.
    /// </summary>
    public int MaxTrades
    {
      get
      {
        int size = (int)myMaxTrades;
        return (size > 0) ? size : 1000;
      }
      set
      {
        myMaxTrades = (uint)((value <= 1000) ? 1000 : value);
      }
    }
    public Settings()
    {
      EliteLogFolder = @"C:\Program Files (x86)\Elite\Products\FORC-FDEV-D-1010\Logs";
      CsvDataFolder = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "OCR");
      EddnDataFolder = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "EDDN");
    }

    /// <summary>
    /// Copies every option except DeleteFiles, which keeps its current value.
    /// </summary>
    public void Copy(Settings settings)
    {
      EliteLogFolder = settings.EliteLogFolder;
      CsvDataFolder = settings.CsvDataFolder;
      EddnDataFolder = settings.EddnDataFolder;
      MaxTrades = settings.MaxTrades;
      AlwaysOnTop = settings.AlwaysOnTop;
    }

    public void SaveToRegistry()
    {
      Registry.SetValue(@"HKEY_CURRENT_USER\Software\Midetix\GaldaVan", "EliteLogFolder", EliteLogFolder, RegistryValueKind.String);
      Registry.SetValue(@"HKEY_CURRENT_USER\Software\Midetix\GaldaVan", "CsvFolder", CsvDataFolder, RegistryValueKind.String);
      Registry.SetValue(@"HKEY_CURRENT_USER\Software\Midetix\GaldaVan", "EddnFolder", EddnDataFolder, RegistryValueKind.String);
      Registry.SetValue(@"HKEY_CURRENT_USER\Software\Midetix\GaldaVan", "MaxTrades", MaxTrades, RegistryValueKind.DWord);
      Registry.SetValue(@"HKEY_CURRENT_USER\Software\Midetix\GaldaVan", "AlwaysOnTop", AlwaysOnTop, RegistryValueKind.DWord);
      Registry.SetValue(@"HKEY_CURRENT_USER\Software\Midetix\GaldaVan", "DeleteFiles", DeleteFiles, RegistryValueKind.DWord);
    }

    public void LoadFromRegistry()
    {
      // LoadEliteLogFolder also reads the Csv folder.
      LoadEliteLogFolder();
      LoadEddnFolder();
      LoadMaxTrades();
      LoadAlwaysOnTop();
      LoadDeleteFiles();
    }

    private void LoadDeleteFiles()
    {
      uint defaultValue = 0;
      // GetValue returns null when the key itself is missing and returns the uint default when
      // only the value is missing. A DWORD comes back as an int.
      object regDeleteFiles = Registry.GetValue(@"HKEY_CURRENT_USER\Software\Midetix\GaldaVan", "DeleteFiles", defaultValue);
      if (regDeleteFiles == null)
      {
        DeleteFiles = true;
        return;
      }

      if (regDeleteFiles is int)
      {
        DeleteFiles = ((int)regDeleteFiles == 0) ? false : true;
        return;
      }

      // A missing value yields the boxed uint, which is not an int, so it lands here and the
      // default of true applies.
      DeleteFiles = true;
    }

    private void LoadAlwaysOnTop()
    {
      uint defaultValue = 0;
      object regAlwaysOnTop = Registry.GetValue(@"HKEY_CURRENT_USER\Software\Midetix\GaldaVan", "AlwaysOnTop", defaultValue);
      if (regAlwaysOnTop == null)
      {
        AlwaysOnTop = false;
        return;
      }

      if (regAlwaysOnTop is int)
      {
        AlwaysOnTop = ((int)regAlwaysOnTop == 0) ? false : true;
        return;
      }

      AlwaysOnTop = false;
    }

    private void LoadMaxTrades()
    {
      uint defaultValue = 10000;
      object regMaxTrades = Registry.GetValue(@"HKEY_CURRENT_USER\Software\Midetix\GaldaVan", "MaxTrades", defaultValue);
      if(regMaxTrades == null)
      {
        MaxTrades = 10000;
        return;
      }

      try
      {
        // A DWORD unboxes to int. The uint default returned for a missing value cannot unbox to
        // int and throws, so the catch sets 10000.
        MaxTrades = (int)regMaxTrades;
      }
      catch (Exception)
      {
        MaxTrades = 10000;
      }
    }

    private void LoadEddnFolder()
    {
      string stringValue = null;
      stringValue = (string)Registry.GetValue(@"HKEY_CURRENT_USER\Software\Midetix\GaldaVan", "EddnFolder", null);
      if (!String.IsNullOrEmpty(stringValue))
        EddnDataFolder = stringValue;

      // Any folder that does not exist, whether it came from the registry or from the constructor,
      // is reset to the EDDN subfolder of the assembly's directory.
      if (!Directory.Exists(EddnDataFolder))
        EddnDataFolder = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "EDDN");
    }

    private void LoadEliteLogFolder()
    {
      string stringValue = null;

      stringValue = (string)Registry.GetValue(@"HKEY_CURRENT_USER\Software\Midetix\GaldaVan", "EliteLogFolder", null);
      // The log folder is taken as stored, with no check that it exists, unlike the Csv folder
      // below.
      if (!String.IsNullOrEmpty(stringValue))
        EliteLogFolder = stringValue;

      stringValue = (string)Registry.GetValue(@"HKEY_CURRENT_USER\Software\Midetix\GaldaVan", "CsvFolder", null);
      if (!String.IsNullOrEmpty(stringValue))
        CsvDataFolder = stringValue;

      if (!Directory.Exists(CsvDataFolder))
        CsvDataFolder = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "OCR");
    }
  }
}
