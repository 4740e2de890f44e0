/*
 * Holds the settings for loading a transaction log in one of three modes: online through a server
 * connection, offline from detached database files, or from a full backup. All modes share a load
 * mode and a list of log backup files. Copy lets one instance take over another's values,
 * rebuilding lists and connection settings. Fields belonging to a subclass are copied only when
 * the source is the same subclass. GetInfo gives a one-line summary that reports file sizes, and
 * ToString gives a multi-line listing that reports file names.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Quest.DatabaseReader.SqlServer.PL;

namespace Quest.LogReader.SqlServer.PL
{
  /// <summary>
  /// Base for the three parameter kinds; the load mode is fixed by each subclass constructor and
  /// changes afterwards only through Copy.
  /// </summary>
  public abstract class LoadParameters
  {
    private LogLoadMode m_loadMode;
    private List<string> m_logBackupFiles = new List<string>();

    protected LoadParameters(LogLoadMode loadMode)
    {
      m_loadMode = loadMode;
    }

    public LogLoadMode LoadMode
    {
      get { return m_loadMode; }
    }

    /// <summary>
    /// Overwrites the mode and replaces the backup list with a copy of the source's entries, so the
    /// two instances never share one list.
    /// </summary>
    public virtual void Copy(LoadParameters source)
    {
      m_loadMode = source.m_loadMode;
      m_logBackupFiles.Clear();
      foreach (string f in source.m_logBackupFiles)
      {
        m_logBackupFiles.Add(f);
      }
    }

    /// <summary>
    /// Returns the live list rather than a copy, so callers add or remove backup files through this
    /// property.
    /// </summary>
    public List<string> LogBackupFiles
    {
      get
      {
        return m_logBackupFiles;
      }
    }

    /// <summary>
    /// Lists each backup file by its size in bytes rather than its name. For two backups it gives,
    /// for example, "Load Mode: Online, Log Backup: 1024, Log Backup: Unknown".
    /// </summary>
    public virtual string GetInfo()
    {
      StringBuilder sb = new StringBuilder();
      sb.Append("Load Mode: " + m_loadMode);

      foreach (string fn in m_logBackupFiles)
      {
        sb.Append(", Log Backup: " + fileSize(fn));
      }

      return sb.ToString();
    }

    public override string ToString()
    {
      StringBuilder sb = new StringBuilder();

      sb.AppendLine("Load Mode: " + m_loadMode);
      sb.AppendLine("Log Backups: " + arrToString(m_logBackupFiles));

      return sb.ToString();
    }

    /// <summary>
    /// Quotes each entry and joins them with ", ", giving an empty string for an empty list.
    /// </summary>
    private string arrToString(List<string> arr)
    {
      string res = string.Empty;
      for (int i = 0; i < arr.Count; i++)
      {
        if (i > 0) res += ", ";
        res += "'" + arr[i] + "'";
      }

      return res;
    }

    /// <summary>
    /// Any exception is turned into "Unknown". This covers an empty path rejected by FileInfo and a
    /// missing file whose Length throws.
    /// </summary>
    protected string fileSize(string fileName)
    {
      string res;
      
      try
      {
        System.IO.FileInfo fi = new System.IO.FileInfo(fileName);
        res = fi.Length.ToString();
      }
      catch
      {
        res = "Unknown";
      }

      return res;
    }
  }

  public class OnlineParameters : LoadParameters
  {
    private ConnectParams m_connectParams;
    
    private bool m_agentInstalled = false;
    private bool m_loadActiveLog = true;

    /// <summary>
    /// Defaults the connection to a copy of the first registered server, or to empty connection
    /// settings when none are registered.
    /// </summary>
    public OnlineParameters()
      :base(LogLoadMode.Online)
    {
      if (Settings.RegisteredServers.Count > 0)
        m_connectParams = new ConnectParams(Settings.RegisteredServers[0]);
      else
        m_connectParams = new ConnectParams();
    }

    /// <summary>
    /// When the source is not OnlineParameters, only the base fields change and the connection and
    /// flags keep their current values.
    /// </summary>
    public override void Copy(LoadParameters source)
    {
      base.Copy(source);

      OnlineParameters op = source as OnlineParameters;
      if (op != null)
      {
        // Builds a new ConnectParams from the source's, so editing one instance's connection does
        // not change the other's.
        m_connectParams = new ConnectParams(op.ConnectParams);
        m_agentInstalled = op.m_agentInstalled;
        m_loadActiveLog = op.m_loadActiveLog;
      }
    }


    public ConnectParams ConnectParams
    {
      get { return m_connectParams; }
      // Stores a clone, so later changes to the caller's object are not seen here; a null value
      // throws on the Clone call.
      set { m_connectParams = (ConnectParams)value.Clone(); }
    }

    public bool IsAgentInstalled
    {
      get { return m_agentInstalled; }
      set { m_agentInstalled = value; }
    }

    public bool LoadActiveLog
    {
      get { return m_loadActiveLog; }
      set { m_loadActiveLog = value; }
    }

    public override string GetInfo()
    {
      StringBuilder sb = new StringBuilder();

      sb.Append(base.GetInfo());

      sb.Append(", Load Active Log: " + m_loadActiveLog);
      sb.Append(", Agent Installed: " + m_agentInstalled);
      
      return sb.ToString();
    }

    public override string ToString()
    {
      StringBuilder sb = new StringBuilder();

      sb.Append(base.ToString());

      sb.AppendLine("Load Active Log: " + m_loadActiveLog);
      sb.AppendLine("Agent Installed: " + m_agentInstalled);
      sb.AppendLine("Connection: " + m_connectParams.Dump());

      return sb.ToString();
    }
  }

  public class OfflineParameters : LoadParameters
  {
    private string m_primaryDataFile = string.Empty;
    private List<DetachDataReader.DbFileInfo> m_secondaryDataFiles = new List<DetachDataReader.DbFileInfo>();
    private List<DetachDataReader.DbFileInfo> m_logFiles = new List<DetachDataReader.DbFileInfo>();
    
    private bool m_loadActiveLog = true;

    public OfflineParameters()
      :base(LogLoadMode.Offline)
    {
    }

    /// <summary>
    /// Each DbFileInfo is rebuilt field by field, so the copied lists hold new entries rather than
    /// the source's objects.
    /// </summary>
    public override void Copy(LoadParameters source)
    {
      base.Copy(source);

      OfflineParameters loadParams = source as OfflineParameters;
      if (loadParams != null)
      {
        m_primaryDataFile = loadParams.m_primaryDataFile;
        m_secondaryDataFiles.Clear();
        foreach (DetachDataReader.DbFileInfo r in loadParams.m_secondaryDataFiles)
        {
          m_secondaryDataFiles.Add(new DetachDataReader.DbFileInfo(r.FileID, r.Type, r.LogicalName, r.OriginalName, r.FileName));
        }

        m_logFiles.Clear();
        foreach (DetachDataReader.DbFileInfo r in loadParams.m_logFiles)
        {
          m_logFiles.Add(new DetachDataReader.DbFileInfo(r.FileID, r.Type, r.LogicalName, r.OriginalName, r.FileName));
        }

        m_loadActiveLog = loadParams.m_loadActiveLog;
      }
    }

    public string PrimaryDataFile
    {
      get { return m_primaryDataFile; }
      set { m_primaryDataFile = value; }
    }

    /// <summary>
    /// Live list, edited in place by callers; Copy clears and refills it rather than replacing it.
    /// </summary>
    public List<DetachDataReader.DbFileInfo> SecondaryDataFiles
    {
      get { return m_secondaryDataFiles; }
    }

    public List<DetachDataReader.DbFileInfo> LogFiles
    {
      get { return m_logFiles; }
    }

    public bool LoadActiveLog
    {
      get { return m_loadActiveLog; }
      set { m_loadActiveLog = value; }
    }

    public override string GetInfo()
    {
      StringBuilder sb = new StringBuilder();
      
      sb.Append(base.GetInfo());
     
      sb.Append(", Load Active Log: " + m_loadActiveLog);

      // Reports the size of each data and log file rather than its path; an unset primary file
      // shows as "Unknown".
      sb.Append(", Primary Data File: " + fileSize(m_primaryDataFile));
      foreach (DetachDataReader.DbFileInfo f in m_secondaryDataFiles)
      {
        sb.Append(", Secondary Data File: " + fileSize(f.FileName));
      }
      foreach (DetachDataReader.DbFileInfo f in m_logFiles)
      {
        sb.Append(", Transaction Log File: " + fileSize(f.FileName));
      }

      return sb.ToString();
    }

    public override string ToString()
    {
      StringBuilder sb = new StringBuilder();
      
      sb.Append(base.ToString());
      
      sb.AppendLine("Load Active Log: " + m_loadActiveLog);
      
      sb.AppendLine("Primary Data File: " + m_primaryDataFile);
      
      sb.AppendLine("Secondary Data Files: " + arrToString(m_secondaryDataFiles));
      
      sb.AppendLine("Transaction Log Files: " + arrToString(m_logFiles));
      
      return sb.ToString();
    }

    /// <summary>
    /// Formats each file as its original name in parentheses followed by its current path, e.g.
    /// '(orig.mdf)D:\data\copy.mdf'.
    /// </summary>
    private string arrToString(List<DetachDataReader.DbFileInfo> arr)
    {
      string res = string.Empty;
      for (int i = 0; i < arr.Count; i++)
      {
        if (i > 0) res += ", ";
        res += "'(" + arr[i].OriginalName + ")" + arr[i].FileName + "'";
      }

      return res;
    }
  }

  public class BackupParameters : LoadParameters
  {
    private string m_fullBackupFile = string.Empty;

    public BackupParameters()
      : base(LogLoadMode.Backup)
    {
    }

    /// <summary>
    /// A source of another subclass leaves FullBackupFile unchanged.
    /// </summary>
    public override void Copy(LoadParameters source)
    {
      base.Copy(source);

      BackupParameters loadParams = source as BackupParameters;
      if (loadParams != null)
      {
        m_fullBackupFile = loadParams.m_fullBackupFile;
      }
    }

    public string FullBackupFile
    {
      get
      {
        return m_fullBackupFile;
      }
      set
      {
        m_fullBackupFile = value;
      }
    }

    public override string GetInfo()
    {
      StringBuilder sb = new StringBuilder();

      sb.Append(base.GetInfo());

      sb.Append(", Full Backup File: " + fileSize(m_fullBackupFile));

      return sb.ToString();
    }

    public override string ToString()
    {
      StringBuilder sb = new StringBuilder();

      sb.Append(base.ToString());

      sb.AppendLine("Full Backup File: " + m_fullBackupFile);

      return sb.ToString();
    }
  }
}
