/*
 * Tracks the current star system by polling the newest netLog file in a log folder and reading
 * only the text added since the previous call. ScanNetLogs first checks a config file one level
 * above the log folder for a VerboseLogging setting of 1. It then picks the most recently written
 * log, resumes from the saved position and keeps the name from the last matching line in
 * CurrentSystem. Failures are caught and queued in an error list that CopyErrors drains. Once the
 * setting is found missing, every later call on the instance returns false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text.RegularExpressions;

namespace GaldaVan.Elite
{
  public class NetLogParser
  {
    public string CurrentSystem;
    public DateTime LastDetection = DateTime.MinValue;
    private List<String> myErrors = new List<string>();
    string myCurrentLog = null;
    long myLastPosition = 0;
    bool bAbortScanning = false;

    string FindLatestLogFile(string netLogsPath)
    {
      var files = Directory.EnumerateFiles(netLogsPath, "netLog.*.log");

      // Sorts the matching files by last write time. First throws when none exist, and the catch
      // in ScanNetLogs records that.
      var first = files.AsParallel().OrderByDescending((string log) => (new FileInfo(log)).LastWriteTime).First();

      return first;
    }

    string AppConfigPath(string netLogsPath)
    {
      // Resolves to AppConfig.xml in the parent of the log folder.
      return Path.Combine(netLogsPath, @"..\AppConfig.xml");
    }

    public bool ScanNetLogs(string netLogsPath)
    {
      try
      {
        if (bAbortScanning)
        {
          return false;
        }

        if (!Directory.Exists(netLogsPath))
        {
          return false;
        }

        bool bDiscovered = false;
        var appConfigFile = AppConfigPath(netLogsPath);
        using (StreamReader sr = new StreamReader(appConfigFile))
        {
          while (sr.Peek() != -1)
          {
            var line = sr.ReadLine();
            // Matches a line that holds VerboseLogging, then '=', then 1 in single or double
            // quotes.
            var match = Regex.Match(line, @"VerboseLogging.*=.*['\""]1['\""]");
            if (match.Success)
            {
              bDiscovered = true;
              break;
            }
          }
        }

        if (!bDiscovered)
        {
          // Only later calls stop; this call still goes on to read the log.
          bAbortScanning = true;
          System.Windows.Forms.MessageBox.Show(
              string.Format("Please edit {0} with a text editor and add VerboseLogging = \"1\" within the Network block and restart Elite: Dangerous.\r\n\r\nWithout this change we cannot detect your current star system.", appConfigFile),
              "VerboseLogging is not enabled",
              System.Windows.Forms.MessageBoxButtons.OK,
              System.Windows.Forms.MessageBoxIcon.Warning);
        }

        if (myCurrentLog == null)
        {
          myCurrentLog = FindLatestLogFile(netLogsPath);
          if (String.IsNullOrEmpty(myCurrentLog))
            return false;
        }
        else
        {
          var latestFile = FindLatestLogFile(netLogsPath);
          if (myCurrentLog != latestFile)
          {
            myCurrentLog = latestFile;
            // A newer file starts again at position 0, which leads to the tail read below.
            myLastPosition = 0;
          }
        }

        bool bReturn = false;
        using (FileStream stream = new FileStream(myCurrentLog, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
        using (StreamReader file = new StreamReader(stream))
        {
          if(myLastPosition == 0)
          {
            // With no saved position, only the last 32768 bytes are read, so a fresh start skips
            // older history.
            if (file.BaseStream.Length > 32768)
            {
              file.BaseStream.Seek(-32768, SeekOrigin.End);
            }
          }
          else
          {
            file.BaseStream.Seek(myLastPosition, SeekOrigin.Begin);
          }
          
          string ln = "";
          while (file.Peek() != -1)
          {
            ln = file.ReadLine();
            // Takes the text inside the first parentheses after 'System', in any case: a line
            // holding 'System:22(Sol) Body' yields 'Sol'. Later matching lines overwrite earlier
            // ones.
            var system = @".*?(System).*?\(((?:[^)]+)).*?\)";
            var match = Regex.Match(ln, system, RegexOptions.IgnoreCase);
            if (match.Success)
            {
              bReturn = true;
              CurrentSystem = match.Groups[2].Value;
              myLastPosition = file.BaseStream.Position;
              LastDetection = DateTime.Now;
            }
            

          }
          // Saves where reading stopped so the next call continues from there.
          myLastPosition = file.BaseStream.Position;
        }
        return bReturn;
      }
      catch (Exception e)
      {
        myErrors.Add(e.ToString());
        return false;
      }
    }

    /// <summary>
    /// Moves the queued errors into the caller's list and empties the queue, so each error is
    /// handed out once.
    /// </summary>
    public void CopyErrors(List<String> errors)
    {
      errors.AddRange(myErrors);
      myErrors.Clear();
    }
  }
}
