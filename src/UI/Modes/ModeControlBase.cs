using System;
using System.Windows.Forms;
using DevExpress.XtraGrid;
using Quest.LogReader.SqlServer.PL;
using Quest.LogReader.SqlServer.PL.Export;
using Quest.DatabaseReader.SqlServer.PL;
namespace Quest.LogReader.SqlServer.UI.Modes
{
  /// <summary>
  /// User control for repeat view group database
  /// </summary>
  /// <remarks>
  /// 	<para>Collection is view panel for all Kinds</para>
  /// </remarks>
  public partial class ModeControlBase : System.Windows.Forms.UserControl, IModeHandler
  {
    /// <summary>
    /// Constructor
    /// </summary>
    public ModeControlBase()
    {
      // Shared defaults are applied in the constructor, before any derived designer code runs, so
      // a derived InitializeComponent can override them.
      Quest.LogReader.SqlServer.UI.Templates.UserControl.SetDefaults(this);
    }
    /// <summary>
    /// Processing of the resource.
    /// </summary>
    /// <param name="disposing">If true managed and unmanaged resources should be disposed, if false only unmanaged resources should be released.</param>
    protected override void Dispose( bool disposing )
    {
      if( disposing )
      {
        if( components != null )
        {
          components.Dispose();
        }
      }
      base.Dispose( disposing );
    }
    /// <summary>
    /// The short name of the mode that is used
    /// for identification
    /// </summary>
    public virtual string ModeName
    {
      get
      { 
        // By default the control's Name serves as the mode name and caption, so derived modes that
        // do not override them must have distinct names.
        return Name;
      }
    }
    /// <summary>
    /// Caption of this mode
    /// </summary>
    public virtual string ModeCaption
    {
      get { return Name; }
    }
    /// <summary>
    /// Full description of the regime
    /// </summary>
    public virtual string ModeDescription
    {
      get { return string.Empty; }
    }
    public virtual string ReportTitle
    {
      // The report title defaults to the caption, which itself defaults to Name.
      get { return ModeCaption; }
    }
    private string m_modeHelpPage = string.Empty;
    public virtual string ModeHelpPage
    {
      get { return m_modeHelpPage; }
      set { m_modeHelpPage = value; }
    }
    /// <summary>
    /// The index of the image used in
    /// the method
    /// </summary>
    public virtual int ModeImageIndex
    {
      get { return 0; }
    }
    /// <summary>
    /// If true the mode requires connection to database
    /// </summary>
    public virtual bool ConnectionNeed
    {
      get { return false; }
    }
    /// <summary> 
    /// If true this mode can be filtered
    /// </summary>
    public virtual bool HasFilter
    {
      get { return false; }
    }
    /// <summary> 
    /// Filtering the result of
    /// </summary>
    public virtual bool ShowFilter
    {
      get { return false; }
      // The setter ignores the value, so a mode without a filter always reports false; modes that
      // support filtering override both accessors.
      set { }
    }
    public virtual bool HasGrouping
    {
      get { return false; }
    }
    ///<summary> 
    ///Grouping records in results
    ///</summary>
    public virtual bool ShowGrouping
    {
      // As with ShowFilter, the setter is a no-op unless a derived mode overrides it.
      get { return false; }
      set { }
    }
    public virtual bool CanFindText
    {
      get { return false; }
    }
    public virtual bool IsBeginGroup
    {
      get { return m_beginGroup; }
      set { m_beginGroup = value; }
    }
    private bool m_beginGroup = false;
    /// <summary>
    /// The event is triggered when
    /// you change the list of available actions
    /// </summary>
    public event EventHandler ActionsChanged
    {
      add { e_actionsChanged += value; }
      remove { e_actionsChanged -= value; }
    }
    private EventHandler e_actionsChanged;
    /// <summary>
    /// Displays the control on the main application window
    /// </summary>
    public virtual void ShowControl()
    {
    }
    /// <summary>
    /// Hides the control from the main application window
    /// </summary>
    public virtual bool HideControl()
    {
      return true;
    }
    /// <summary>
    /// Resets the result to display their
    /// </summary>
    public virtual void ResetData(LogReaderSQL reader, ResetDataReason reason)
    {
    }
    /// <summary>
    /// Appends the result starting at the given index
    /// </summary>
    public virtual void AppendData(long startIndex)
    {
    }
    public virtual bool CanExport
    {
      get
      {
        return false;
      }
    }
    public virtual void SuspendControl()
    {
    }
    public virtual void ResumeControl()
    {
    }
    public virtual bool SetActiveRecord(LogRecord record)
    {
      return false;
    }
    public virtual void SaveVision()
    {
    }
    public virtual void LoadVision()
    {
    }
    public virtual void ChangeNode(System.Windows.Forms.TreeNode node)
    {
    }
    public virtual bool ExecuteAction(ActionCode action)
    {
      return false;
    }
    public virtual bool ValidateAction(ActionCode action)
    {
      return false;
    }
    public virtual Quest.LogReader.SqlServer.PL.LogRecord[] GetVisibleRecords()
    {
      // An empty array, never null, so callers can enumerate the result without a check.
      return new LogRecord[0];
    }
    public virtual GridControl GetActiveGrid()
    {
      // Null means the mode has no grid, and Print then falls back to an image report of the
      // control.
      return null;
    }
    protected MainContainerControl MainContainer
    {
      get
      {
        // Walks up the parent chain to the nearest MainContainerControl; the result is null while
        // the control is not placed inside one, such as before it is added to a form.
        Control parent = Parent;
        while (parent != null && !(parent is MainContainerControl))
        {
          parent = parent.Parent;
        }
        return parent as MainContainerControl;
      }
    }
    protected ModesContainerControl ModesContainer
    {
      get
      {
        // Same walk for the nearest ModesContainerControl; null when there is none among the
        // ancestors.
        Control parent = Parent;
        while (parent != null && !(parent is ModesContainerControl))
        {
          parent = parent.Parent;
        }
        return parent as ModesContainerControl;
      }
    }
    /// <summary>
    /// Called when the risen event
    /// Actions Changed
    /// </summary>
    protected virtual void OnActionsChanged(EventArgs e)
    {
      // The delegate is null when no handler is attached, so it is checked before invoking.
      if (e_actionsChanged != null)
        e_actionsChanged(this, e);
    }
    public virtual void Print()
    {
      // A mode whose active grid exists prints that grid's rows; otherwise the control's image is
      // printed under the same title.
      DevExpress.XtraGrid.GridControl grid = GetActiveGrid();
      if (grid == null)
      {
        SqlServer.UI.Reports.Reporting.ShowImageReport(ReportTitle, this);
      }
      else
      {
        SqlServer.UI.Reports.Reporting.ShowGridReport(ReportTitle, grid);
      }
    }
    public virtual void Export(Exporter exporter, ICallbackHandler callback)
    {
    }
  }
}
