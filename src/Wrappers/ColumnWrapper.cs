using System;

using Quest.LogReader.SqlServer.PL;
using DataReader = Quest.DatabaseReader.SqlServer.PL.DataReader;

namespace Quest.LogReader.SqlServer.Wrappers
{
  /// <summary>
  /// Gives a script object a direct access to an <see cref="ColumnInfo"/> object.
  /// </summary>
  public class ColumnWrapper
  {
    private ColumnInfo m_column;

    /// <summary>
    /// Initializes the wrapper.
    /// </summary>
    internal ColumnWrapper(ColumnInfo column)
    {
      m_column = column;
    }

    internal ColumnInfo Column
    {
      get
      {
        return m_column;
      }
    }

    /// <summary>
    /// Gets the column name.
    /// </summary>
    public string Name
    {
      get
      {
        return m_column.Name;
      }
    }

    /// <summary>
    /// Gets the column type.
    /// </summary>
    public string Type
    {
      get
      {
        return m_column.TypeName;
      }
    }

    /// <summary>
    /// Gets if the column allows NULLs.
    /// </summary>
    public bool Nullable
    {
      get
      {
        return m_column.Nullable;
      }
    }

    /// <summary>
    /// Gets the column old value.
    /// </summary>
    public object OldValue
    {
      get
      {
        // Converts the stored SQL value to a plain value for scripts.
        return DataReader.SqlValueToValue(m_column.OldValue);
      }
    }

    /// <summary>
    /// Gets the column new value;
    /// </summary>
    public object NewValue
    {
      get
      {
        return DataReader.SqlValueToValue(m_column.NewValue);
      }
    }
  }
}
