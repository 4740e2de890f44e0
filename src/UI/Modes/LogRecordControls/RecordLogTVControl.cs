/*
 * Shows one log record in a header control and a set of tabs holding user, data, redo and undo
 * views, with an optional filter tab placed in front. Setting LogRecord works out the record's
 * object metadata and passes the same record and metadata to all five child views. Whether the
 * filter tab is in the tab collection is the ShowFilter state itself. The reader, the filter and
 * event subscriptions are forwarded to the filter and header controls.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing.Design;
using Quest.LogReader.SqlServer.PL;
using Quest.LogReader.SqlServer.UI.Components;
using Quest.LogReader.SqlServer.UI.Modes.FilterControls;
namespace Quest.LogReader.SqlServer.UI.Modes.LogRecordControls
{
  public partial class RecordLogTVControl : Quest.LogReader.SqlServer.UI.Controls.PaneledControl64
  {
    public RecordLogTVControl()
    {
      InitializeComponent();
      // The designer adds the filter tab, so this removes it and the control starts without a
      // filter; ShowDDL here overrides the designer's false.
      ShowFilter = false;
      m_ctrlFilter.TableViewMode = true;
      m_ctrlData.ShowDDL = true;
    }
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        try
        {
          // A hidden filter tab is no longer a child of the tab control, so parent disposal does
          // not reach it and it must be disposed here.
          if (!ShowFilter)
          {
            m_tabFilter.Dispose();
          }
          if (components != null)
          {
            components.Dispose();
          }
        }
        catch { }
      }
      base.Dispose(disposing);
    }
    [Browsable(false)]
    public LogRecord LogRecord
    {
      get { return m_logRecord; }
      set 
      { 
        m_logRecord = value;
        // Cleared first, so a null record, or one that is neither DML nor DDL, sends null metadata
        // to every child view.
        m_objectInfo = null;
        if (m_logRecord != null)
        {
          if (m_logRecord.IsDML)
          {
            m_objectInfo = m_logRecord.GetObjectInfo(false);
            if (m_objectInfo != null)
            {
              try
              {
                // Parse failures are logged and not rethrown, so the child views still receive the
                // record and whatever metadata was found.
                m_logRecord.Reader.ParseRecordData(ref m_logRecord, ref m_objectInfo);
              }
              catch(Exception ex)
              {
                Settings.WriteLog(ex, false);
              }
            }
          }
          else if (m_logRecord.IsDDL)
          {
            if (m_logRecord.CommandType == LogCommandType.TableAlter)
            {
              // An alter combines the old and new table definitions; any other DDL uses the new
              // definition, or the old one when there is no new one.
              m_objectInfo = Quest.LogReader.SqlServer.PL.ObjectInfo.CrossColumns(m_logRecord.DDLInfo.OldObjectInfo, m_logRecord.DDLInfo.NewObjectInfo);
            }
            else
            {
              if(m_logRecord.DDLInfo.NewObjectInfo != null)
              {
                m_objectInfo = m_logRecord.DDLInfo.NewObjectInfo;
              }else if(m_logRecord.DDLInfo.OldObjectInfo != null)
              {
                m_objectInfo = m_logRecord.DDLInfo.OldObjectInfo;
              }
            }
          }
        }
        m_ctrlHead.ShowRecord(m_logRecord, m_objectInfo);
        m_ctrlUser.ShowRecord(m_logRecord, m_objectInfo);
        m_ctrlData.ShowRecord(m_logRecord, m_objectInfo);
        m_ctrlRedo.ShowRecord(m_logRecord, m_objectInfo);
        m_ctrlUndo.ShowRecord(m_logRecord, m_objectInfo);
      }
    }
    [Browsable(false)]
    public bool ShowFilter
    {
      get
      {
        return m_tabView.TabPages.Contains(m_tabFilter);
      }
      set
      {
        if(value && !ShowFilter)
        {
          // Rebuilds the collection so the filter tab comes first: with four pages the array has
          // five slots, with the filter tab at index 0.
          TabPage[] tabPages = new TabPage[m_tabView.TabPages.Count + 1];
          tabPages[0] = m_tabFilter;
          for(int i=0;i<m_tabView.TabPages.Count;i++)
          {
            tabPages[i + 1] = m_tabView.TabPages[i];
          }
          m_tabView.TabPages.Clear();
          m_tabView.TabPages.AddRange(tabPages);
          m_tabView.SelectedTab = m_tabFilter;
          // A shown filter is handed the stored reader; a hidden one is cleared and given null.
          m_ctrlFilter.ResetReader(m_reader, ResetDataReason.Open);
        }
        else if(!value && ShowFilter)
        {
          m_tabView.TabPages.Remove(m_tabFilter);
          m_ctrlFilter.FilterClear();
          m_ctrlFilter.ResetReader(null, ResetDataReason.Close);
        }
      }
    }
    public void ResetReader(Quest.LogReader.SqlServer.PL.LogReaderSQL reader, ResetDataReason reason)
    {
      m_reader = reader;
      // On Dispose the reader is stored but not passed to the filter.
      if (reason == ResetDataReason.Dispose) return;
      if (ShowFilter)
      {
        m_ctrlFilter.ResetReader(m_reader, reason);
      }
    }
    public void UpdateReader()
    {
      if (ShowFilter)
      {
        m_ctrlFilter.UpdateReader();
      }
    }
    public LogFilterRecord GetFilter()
    {
      return m_ctrlFilter.Filter;
    }
    public void SetFilter(Quest.LogReader.SqlServer.PL.LogFilterRecord filter)
    {
      m_ctrlFilter.SetFilter(filter);
    }
    private LogReaderSQL m_reader;
    private LogRecord m_logRecord;
    private ObjectInfo m_objectInfo;
    /// <summary>
    /// Handlers are attached directly to the child controls, so this control keeps no subscriber
    /// list of its own.
    /// </summary>
    public event EventHandler FilterChanged
    {
      add 
      {
        m_ctrlFilter.FilterChanged += value; 
      }
      remove
      {
        m_ctrlFilter.FilterChanged -= value;
      }
    }
    public event EventHandler ReconstructClick
    {
      add
      {
        m_ctrlHead.ReconstructClick += value;
      }
      remove
      {
        m_ctrlHead.ReconstructClick -= value;
      }
    }
  }
}
