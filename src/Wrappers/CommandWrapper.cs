using System;

using Quest.LogReader.SqlServer.PL;

namespace Quest.LogReader.SqlServer.Wrappers
{
  /// <summary>
  /// Gives a script object a direct access to an <see cref="LogCommand"/> object.
  /// </summary>
  public class CommandWrapper
  {
    private LogCommand m_command;
    private bool m_reconstructed;
    private string m_redo;
    private string m_undo;
    private string m_redoError;
    private string m_undoError;

    private ColumnWrapper[] m_columns;

    /// <summary>
    /// Initializes the wrapper.
    /// </summary>
    internal CommandWrapper(LogCommand command)
    {
      m_command = command;
    }

    internal LogCommand Command
    {
      get
      {
        return m_command;
      }
    }

    /// <summary>
    /// Name of the command.
    /// </summary>
    public string Name
    {
      get
      {
        return m_command.CommandName;
      }
    }

    /// <summary>
    /// Type of the command.
    /// </summary>
    public string Type
    {
      get
      {
        // Any command that is not DML is reported as DDL.
        if (m_command.IsDML)
          return "DML";
        else
          return "DDL";
      }
    }

    /// <summary>
    /// Command LSN.
    /// </summary>
    public string Lsn
    {
      get
      {
        return m_command.CurrentKey.ToString();
      }
    }

    /// <summary>
    /// Command transaction ID.
    /// </summary>
    public string TransactionID
    {
      get
      {
        return m_command.TransactionID.ToString();
      }
    }

    /// <summary>
    /// Gets the command date.
    /// </summary>
    public DateTime Date
    {
      get
      {
        return m_command.CurrentDate;
      }
    }

    /// <summary>
    /// If DML operation, gets modified object ID.
    /// If DDL operation, gets modified object ID.
    /// </summary>
    public int ObjectID
    {
      get
      {
        // For DDL the old object's ID takes precedence over the new one; it is 0 when neither is
        // known.
        if (m_command.IsDML)
          return m_command.Record.ObjectID;
        else
        {
          if (m_command.Record.DDLInfo == null)
            return 0;

          if (m_command.Record.DDLInfo.OldObjectInfo != null)
            return m_command.Record.DDLInfo.OldObjectInfo.ID;
          if (m_command.Record.DDLInfo.NewObjectInfo != null)
            return m_command.Record.DDLInfo.NewObjectInfo.ID;

          return 0;
        }
      }
    }

    /// <summary>
    /// If DML operation, gets modified object name.
    /// If DDL operation, gets modified object name.
    /// </summary>
    public string ObjectName
    {
      get
      {
        return m_command.ObjectName;
      }
    }

    /// <summary>
    /// If DML operation, gets parent object ID.
    /// If DDL operation, gets first parent object ID.
    /// </summary>
    public int ParentID
    {
      get
      {
        if (m_command.IsDML)
          return 0;
        else
        {
          if (m_command.Record.DDLInfo == null)
            return 0;

          if (m_command.Record.DDLInfo.ParentInfo != null)
            return m_command.Record.DDLInfo.ParentInfo.ID;

          return 0;
        }
      }
    }

    /// <summary>
    /// If DML operation, gets modified parent name.
    /// If DDL operation, gets modified parent name.
    /// </summary>
    public string ParentName
    {
      get
      {
        return m_command.ParentName;
      }
    }

    /// <summary>
    /// Gets if the command is commited.
    /// </summary>
    public bool Commited
    {
      get
      {
        return m_command.Commited;
      }
    }

    /// <summary>
    /// Gets the redo SQL script for the command.
    /// </summary>
    public string RedoScript
    {
      get
      {
        // A failure is cached as an empty script plus an error message, so it is not retried and
        // scripts should check RedoScriptError.
        if (m_redo == null)
        {
          try
          {
            reconstruct();

            m_redo = ScriptGenerator.GetRedoSQL(m_command.Record);
          }
          catch (Exception e)
          {
            m_redo = string.Empty;
            m_redoError = e.Message;
          }
        }

        return m_redo;
      }
    }

    public string RedoScriptError
    {
      get
      {
        return m_redoError;
      }
    }

    /// <summary>
    /// Gets the undo SQL script for the command.
    /// </summary>
    public string UndoScript
    {
      get
      {
        if (m_undo == null)
        {
          try
          {
            reconstruct();

            m_undo = ScriptGenerator.GetUndoSQL(m_command.Record);
          }
          catch(Exception e)
          {
            m_undo = string.Empty;
            m_undoError = e.Message;
          }
        }

        return m_undo;
      }
    }

    public string UndoScriptError
    {
      get
      {
        return m_undoError;
      }
    }

    /// <summary>
    /// If DML operation, gets modified columns.
    /// If DDL operation, returns an empty array.
    /// </summary>
    public ColumnWrapper[] Columns
    {
      get
      {
        // DDL commands return a new empty array on every call and never trigger reconstruction.
        if (m_command.IsDML == false)
          return new ColumnWrapper[0];

        if (m_columns != null)
          return m_columns;

        // Rows are reconstructed before parsing so that old and new values can be read.
        reconstruct();

        PL.ObjectInfo modifiedTable = null;
        LogRecord record = m_command.Record;
        m_command.Reader.ParseRecordData(ref record, ref modifiedTable);

        if (modifiedTable == null || modifiedTable.Columns == null)
          m_columns = new ColumnWrapper[0];
        else
        {
          m_columns = new ColumnWrapper[modifiedTable.Columns.Length];
          for (int i = 0; i < modifiedTable.Columns.Length; i++)
          {
            m_columns[i] = new ColumnWrapper(modifiedTable.Columns[i]);
          }
        }

        return m_columns;
      }
    }

    /// <summary>
    /// Get's a column by name.
    /// </summary>
    public ColumnWrapper GetColumn(string columnName)
    {
      if (!m_command.IsDML)
        return null;

      ColumnWrapper[] columns = Columns;
      // Name matching ignores case and surrounding spaces; the first match wins and a null name
      // throws.
      columnName = columnName.ToLower().Trim();

      foreach (ColumnWrapper column in columns)
        if (column.Name.ToLower().Trim() == columnName)
          return column;

      return null;
    }

    /// <summary>
    /// Gets column old value.
    /// </summary>
    public object GetColumnOldValue(string columnName)
    {
      // DDL commands and unknown columns both give DBNull, so a missing column cannot be told from
      // a null value.
      if (!m_command.IsDML)
        return System.DBNull.Value;

      ColumnWrapper[] columns = Columns;
      columnName = columnName.ToLower().Trim();

      foreach (ColumnWrapper column in columns)
        if (column.Name.ToLower().Trim() == columnName)
          return column.OldValue;

      return DBNull.Value;
    }

    /// <summary>
    /// Gets column new value.
    /// </summary>
    public object GetColumnNewValue(string columnName)
    {
      if (!m_command.IsDML)
        return System.DBNull.Value;

      ColumnWrapper[] columns = Columns;
      columnName = columnName.ToLower().Trim();

      foreach (ColumnWrapper column in columns)
        if (column.Name.ToLower().Trim() == columnName)
          return column.NewValue;

      return DBNull.Value;
    }

    private void reconstruct()
    {
      if (m_command.IsDML == false)
        return;

      if (m_reconstructed)
        return;

      // Set before the attempt so a failed reconstruction is not repeated.
      m_reconstructed = true;

      try
      {
        // Only records never tried are rebuilt, so reconstruction work is shared with other users
        // of the record.
        if (m_command.Record.ReconstructState == PL.LogRecordReconstruct.DidntTry)
        {
          ObjectInfo modifiedTable = null;
          LogRecord record = m_command.Record;
          m_command.Reader.ReconstructRecord(ref record, ref modifiedTable, null);
        }
      }
      catch { }
    }
  }
}
