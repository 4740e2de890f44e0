using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Design;
using Quest.LogReader.SqlServer.PL;
using Quest.LogReader.SqlServer.UI.Components;
using Quest.LogReader.SqlServer.UI.Modes.FilterControls;
namespace Quest.LogReader.SqlServer.UI.Modes.LogRecordControls
{
  partial class RecordLogTVControl
  {
    private FlatTabControl m_tabView;
    private System.Windows.Forms.TabPage m_tabData;
    private System.Windows.Forms.TabPage m_tabRedo;
    private System.Windows.Forms.TabPage m_tabUndo;
    private RecordDataControl m_ctrlData;
    private RecordRedoControl m_ctrlRedo;
    private RecordUndoControl m_ctrlUndo;
    private System.Windows.Forms.ImageList m_imageList;
    private System.Windows.Forms.TabPage m_tabUser;
    private RecordUserControl m_ctrlUser;
    private RecordHeadControl m_ctrlHead;
    private System.Windows.Forms.TabPage m_tabFilter;
    private FilterControl m_ctrlFilter;
    /// <summary>
    /// Требуется переменная конструктора.
    /// </summary>
    private System.ComponentModel.IContainer components;

    /// <summary>
    /// Обязательный метод для поддержки конструктора - не изменяйте
    /// содержимое данного метода при помощи редактора кода.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RecordLogTVControl));
      this.m_tabView = new Quest.LogReader.SqlServer.UI.Components.FlatTabControl();
      this.m_tabFilter = new System.Windows.Forms.TabPage();
      this.m_ctrlFilter = new Quest.LogReader.SqlServer.UI.Modes.FilterControls.FilterControl();
      this.m_tabData = new System.Windows.Forms.TabPage();
      this.m_ctrlData = new Quest.LogReader.SqlServer.UI.Modes.LogRecordControls.RecordDataControl();
      this.m_tabUser = new System.Windows.Forms.TabPage();
      this.m_ctrlUser = new Quest.LogReader.SqlServer.UI.Modes.LogRecordControls.RecordUserControl();
      this.m_tabRedo = new System.Windows.Forms.TabPage();
      this.m_ctrlRedo = new Quest.LogReader.SqlServer.UI.Modes.LogRecordControls.RecordRedoControl();
      this.m_tabUndo = new System.Windows.Forms.TabPage();
      this.m_ctrlUndo = new Quest.LogReader.SqlServer.UI.Modes.LogRecordControls.RecordUndoControl();
      this.m_imageList = new System.Windows.Forms.ImageList(this.components);
      this.m_ctrlHead = new Quest.LogReader.SqlServer.UI.Modes.LogRecordControls.RecordHeadControl();
      this.m_tabView.SuspendLayout();
      this.m_tabFilter.SuspendLayout();
      this.m_tabData.SuspendLayout();
      this.m_tabUser.SuspendLayout();
      this.m_tabRedo.SuspendLayout();
      this.m_tabUndo.SuspendLayout();
      this.SuspendLayout();
      // 
      // m_tabView
      // 
      resources.ApplyResources(this.m_tabView, "m_tabView");
      this.m_tabView.Controls.Add(this.m_tabFilter);
      this.m_tabView.Controls.Add(this.m_tabData);
      this.m_tabView.Controls.Add(this.m_tabUser);
      this.m_tabView.Controls.Add(this.m_tabRedo);
      this.m_tabView.Controls.Add(this.m_tabUndo);
      this.m_tabView.ImageList = this.m_imageList;
      this.m_tabView.Name = "m_tabView";
      this.m_tabView.SelectedIndex = 0;
      // 
      // m_tabFilter
      // 
      this.m_tabFilter.Controls.Add(this.m_ctrlFilter);
      resources.ApplyResources(this.m_tabFilter, "m_tabFilter");
      this.m_tabFilter.Name = "m_tabFilter";
      // 
      // m_ctrlFilter
      // 
      this.m_ctrlFilter.DMLMode = true;
      resources.ApplyResources(this.m_ctrlFilter, "m_ctrlFilter");
      this.m_ctrlFilter.Name = "m_ctrlFilter";
      // 
      // m_tabData
      // 
      this.m_tabData.Controls.Add(this.m_ctrlData);
      resources.ApplyResources(this.m_tabData, "m_tabData");
      this.m_tabData.Name = "m_tabData";
      // 
      // m_ctrlData
      // 
      resources.ApplyResources(this.m_ctrlData, "m_ctrlData");
      this.m_ctrlData.Name = "m_ctrlData";
      this.m_ctrlData.ShowDDL = false;
      // 
      // m_tabUser
      // 
      this.m_tabUser.Controls.Add(this.m_ctrlUser);
      resources.ApplyResources(this.m_tabUser, "m_tabUser");
      this.m_tabUser.Name = "m_tabUser";
      // 
      // m_ctrlUser
      // 
      resources.ApplyResources(this.m_ctrlUser, "m_ctrlUser");
      this.m_ctrlUser.Name = "m_ctrlUser";
      // 
      // m_tabRedo
      // 
      this.m_tabRedo.Controls.Add(this.m_ctrlRedo);
      resources.ApplyResources(this.m_tabRedo, "m_tabRedo");
      this.m_tabRedo.Name = "m_tabRedo";
      // 
      // m_ctrlRedo
      // 
      resources.ApplyResources(this.m_ctrlRedo, "m_ctrlRedo");
      this.m_ctrlRedo.Name = "m_ctrlRedo";
      // 
      // m_tabUndo
      // 
      this.m_tabUndo.Controls.Add(this.m_ctrlUndo);
      resources.ApplyResources(this.m_tabUndo, "m_tabUndo");
      this.m_tabUndo.Name = "m_tabUndo";
      // 
      // m_ctrlUndo
      // 
      resources.ApplyResources(this.m_ctrlUndo, "m_ctrlUndo");
      this.m_ctrlUndo.Name = "m_ctrlUndo";
      // 
      // m_imageList
      // 
      this.m_imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("m_imageList.ImageStream")));
      this.m_imageList.TransparentColor = System.Drawing.Color.Teal;
      this.m_imageList.Images.SetKeyName(0, "");
      this.m_imageList.Images.SetKeyName(1, "");
      this.m_imageList.Images.SetKeyName(2, "");
      this.m_imageList.Images.SetKeyName(3, "");
      this.m_imageList.Images.SetKeyName(4, "");
      this.m_imageList.Images.SetKeyName(5, "");
      // 
      // m_ctrlHead
      // 
      this.m_ctrlHead.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(205)))), ((int)(((byte)(233)))), ((int)(((byte)(254)))));
      resources.ApplyResources(this.m_ctrlHead, "m_ctrlHead");
      this.m_ctrlHead.ForeColor = System.Drawing.SystemColors.InfoText;
      this.m_ctrlHead.Name = "m_ctrlHead";
      this.m_ctrlHead.ShowOperation = true;
      this.m_ctrlHead.ShowReconstruct = true;
      // 
      // ContainerPanel
      // 
      this.ContainerPanel.Controls.Add(this.m_tabView);
      this.ContainerPanel.Controls.Add(this.m_ctrlHead);
      // 
      // RecordLogTVControl
      // 
      resources.ApplyResources(this, "$this");
      this.Name = "RecordLogTVControl";
      this.m_tabView.ResumeLayout(false);
      this.m_tabFilter.ResumeLayout(false);
      this.m_tabData.ResumeLayout(false);
      this.m_tabUser.ResumeLayout(false);
      this.m_tabRedo.ResumeLayout(false);
      this.m_tabUndo.ResumeLayout(false);
      this.ResumeLayout(false);

    }
  }
}
