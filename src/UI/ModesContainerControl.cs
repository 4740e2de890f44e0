/*
 * Hosts a set of IModeHandler views as tab pages and acts as one IModeHandler itself. Subclasses
 * register modes through registerModes and addMode, each with an optional inactive counterpart
 * kept at the same index in a parallel list. The constructor turns every mode into a tab page and
 * wires the tab events. Picking a tab asks the shown control to hide, then changeMode chooses
 * which control to show and swaps it into the page: the real mode when a reader is set, otherwise
 * its counterpart or the default. Most IModeHandler calls go to the shown control only, while
 * ResetData, AppendData, SaveVision and LoadVision go to every registered mode.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;

using System.Text;

using System.Windows.Forms;
using System.Xml.Xsl;
using Quest.LogReader.SqlServer.PL;
using Quest.LogReader.SqlServer.PL.Export;
using Quest.LogReader.SqlServer.UI.Reports;
using Quest.UI.Controls;

using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors;
using DevExpress.XtraBars;
using DevExpress.XtraGrid;
using DevExpress.XtraPrinting;
using Quest.DatabaseReader.SqlServer.PL;

namespace Quest.LogReader.SqlServer.UI
{
    // Контейнер - панель для различных режимов работы с файлом (представления информации - табличного, детального, транзакционного, 
    //отчетов, состояния открытого файла (параметры и сервер) и т.д.)
    public partial class ModesContainerControl : UserControl, IModeHandler
    {
        
        #region Реализация контейнера
        
        //список всех режимов вида
        private List<IModeHandler> m_modes = new List<IModeHandler>();
        //список всех соответствующих исходников неактивных режимов
        private List<IModeHandler> m_modesInactive = new List<IModeHandler>();
        //режим, который всегда отображается, когда нет подключения к серверу
        private IModeHandler m_inactiveDefaultMode;
        //главный логридер
        private LogReaderSQL m_logReader;
        //текущий визуализируемый режим
        private IModeHandler m_realModeControl;
        //режим, контрол которого сейчас отображается
        private IModeHandler m_showModeControl;

        /// <summary>
        /// The steps run in a fixed order: get the default inactive mode, register the modes, build
        /// the tab control, then create the pages. getInactiveDefaultMode and registerModes are
        /// virtual calls made from this constructor, so they run before any derived constructor
        /// body. Each step logs its own exception through Settings.WriteLog and does not rethrow,
        /// so a failing hook leaves a partly filled container instead of a failed construction.
        /// </summary>
        public ModesContainerControl()
        {
            InitializeComponent();

            // получаем неактивные режимы
            try
            {
                m_inactiveDefaultMode = getInactiveDefaultMode();
            }
            catch (Exception exp)
            {
                Settings.WriteLog(exp, false);
            }

            if (!DesignMode)
            {
                try
                {
                    //регистрация режимов
                    try
                    {
                        registerModes();
                    }
                    catch(Exception exp)
                    {
                        Settings.WriteLog(exp, false);
                    }
                    
                    // The snapshot is taken after registration so that initializeModes builds
                    // pages for exactly the registered modes, in registration order.
                    IModeHandler[] modes = m_modes.ToArray();

                    // запускаем отображение контролов
                    m_ctrlModes = new QstTabControl();
                    // Tab colours come from the shared colour schema and are set once here. Later
                    // schema changes are not copied to this control.
                    m_ctrlModes.TitleBackColor1 = Settings.ColorSchema.TitleActiveBackColor;
                    m_ctrlModes.TitleBackColor2 = Settings.ColorSchema.TitleActiveBackColor2;
                    m_ctrlModes.TabBorderColor = Settings.ColorSchema.BorderColor;
                    m_ctrlModes.BackColor = Color.White;

                    //показываем кнопку закрытия согласно настройкам
                    m_ctrlModes.ShowCloseButton = Settings.ShowTabControlCloseButton;
                    //Доступна ли кнопка закрытия согласно настройкам
                    m_ctrlModes.CloseButtonEnabled = Settings.TabControlCloseButtonEnabled;

                    //По умолчанию "Крестик" будет выглядеть так же как кнопка выбора режимов
                    m_ctrlModes.CloseButtonImage = m_images.Images[2];
                    // Indices 2 to 4 of m_images match the close-button keys set in
                    // InitializeComponent, so changing the image list order changes these buttons.
                    m_ctrlModes.CloseButtonImageActive = m_images.Images[3];
                    m_ctrlModes.CloseButtonImageDisabled = m_images.Images[4];

                    // The select button opens the popup of views built in
                    // m_ctrlModes_SelectButtonClick. Indices 0 and 1 are the two "btnDown" images.
                    m_ctrlModes.ShowSelectButton = true;
                    m_ctrlModes.SelectButtonImage = m_images.Images[0];
                    m_ctrlModes.SelectButtonImageActive = m_images.Images[1];
                    m_ctrlModes.SelectButtonClick += m_ctrlModes_SelectButtonClick;
                    
                    // The tab control fills the container and is added after the bar dock controls
                    // that InitializeComponent created.
                    m_ctrlModes.Dock = DockStyle.Fill;
                    Controls.Add(m_ctrlModes);
                    // BeforeSelectTab is where the mode switch and the hide veto happen, and
                    // AfterSelectTab shows the new control. MeasureTabs and PaintTabs pass sizing
                    // and drawing to an optional custom painter.
                    m_ctrlModes.BeforeSelectTab += m_ctrlModes_BeforeSelectTab;
                    m_ctrlModes.AfterSelectTab += m_ctrlModes_AfterSelectTab;
                    m_ctrlModes.CloseButtonClick += m_ctrlModes_CloseButtonClick;
                    m_ctrlModes.PaintTabs += m_ctrlModes_PaintTabs;
                    m_ctrlModes.MeasureTabs += m_ctrlModes_MeasureTabs;
                    // initializeModes makes the first mode the real mode but does not call
                    // changeMode, so m_showModeControl stays null until a tab is selected or
                    // ShowControl or ResetData runs.
                    initializeModes(modes);
                }
                catch (Exception exp)
                {
                    Settings.WriteLog(exp, false);
                }
            }
        }

        #region Дизайнер

        /// <summary>
        /// Only the components container is disposed here. It owns the image list, the bar manager
        /// and the popup menu created in InitializeComponent.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Loads the button images from resources and sets up the bar manager that hosts the views
        /// popup menu. The key order set here fixes the image indices the constructor uses.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ModesContainerControl));
            this.m_images = new System.Windows.Forms.ImageList(this.components);
            this.m_barManager = new DevExpress.XtraBars.BarManager(this.components);
            this.barDockControlTop = new DevExpress.XtraBars.BarDockControl();
            this.barDockControlBottom = new DevExpress.XtraBars.BarDockControl();
            this.barDockControlLeft = new DevExpress.XtraBars.BarDockControl();
            this.barDockControlRight = new DevExpress.XtraBars.BarDockControl();
            this.m_tabPopup = new DevExpress.XtraBars.PopupMenu(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.m_barManager)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_tabPopup)).BeginInit();
            this.SuspendLayout();
            // 
            // m_images
            // 
            this.m_images.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("m_images.ImageStream")));
            this.m_images.TransparentColor = System.Drawing.Color.Transparent;
            this.m_images.Images.SetKeyName(0, "btnDownActive.png");
            this.m_images.Images.SetKeyName(1, "btnDownInactive.png");
            this.m_images.Images.SetKeyName(2, "btnCloseInactive.png");
            this.m_images.Images.SetKeyName(3, "btnCloseActive.png");
            this.m_images.Images.SetKeyName(4, "btnCloseDisable.png");
            // 
            // m_barManager
            // 
            this.m_barManager.DockControls.Add(this.barDockControlTop);
            this.m_barManager.DockControls.Add(this.barDockControlBottom);
            this.m_barManager.DockControls.Add(this.barDockControlLeft);
            this.m_barManager.DockControls.Add(this.barDockControlRight);
            this.m_barManager.Form = this;
            this.m_barManager.MaxItemId = 0;
            // 
            // m_tabPopup
            // 
            this.m_tabPopup.Manager = this.m_barManager;
            this.m_tabPopup.Name = "m_tabPopup";
            // 
            // ModesContainerControl
            // 
            this.Controls.Add(this.barDockControlLeft);
            this.Controls.Add(this.barDockControlRight);
            this.Controls.Add(this.barDockControlBottom);
            this.Controls.Add(this.barDockControlTop);
            resources.ApplyResources(this, "$this");
            this.Name = "ModesContainerControl";
            ((System.ComponentModel.ISupportInitialize)(this.m_barManager)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_tabPopup)).EndInit();
            this.ResumeLayout(false);

        }

        private System.ComponentModel.IContainer components;
        private Quest.UI.Controls.QstTabControl m_ctrlModes;
        private System.Windows.Forms.ImageList m_images;
        private DevExpress.XtraBars.BarManager m_barManager;
        private DevExpress.XtraBars.BarDockControl barDockControlTop;
        private DevExpress.XtraBars.BarDockControl barDockControlBottom;
        private DevExpress.XtraBars.BarDockControl barDockControlLeft;
        private DevExpress.XtraBars.BarDockControl barDockControlRight;
        private DevExpress.XtraBars.PopupMenu m_tabPopup;

        #endregion Дизайнер

        #region Реализация IModeHandler

        //Актуальные действия изменились
        public event EventHandler ActionsChanged
        {
            // The public event forwards to the private e_actionsChanged, which OnActionsChanged
            // raises with this container as sender.
            add { e_actionsChanged += value; }
            remove { e_actionsChanged -= value; }
        }
        private event EventHandler e_actionsChanged;

        //КОНТРОЛЫ///////////////////////////////////////////////////
        
        // текущее отображаемый режим
        [Browsable(false)]
        public IModeHandler RealMode
        {
            // Returns the mode the selected tab stands for. This can differ from ShowMode when no
            // reader is set and a placeholder control is on screen.
            get
            {
                return m_realModeControl;
            }
            // If the wanted mode's tab is already selected, changeMode is called directly so the
            // control shown on it is chosen again. Otherwise the matching page is selected, and
            // the selection handlers then switch the mode. A hidden page (TabVisible false) leaves
            // the selection as it is. A mode with no page is ignored.
            set
            {
                //отображаем представление
                if(m_ctrlModes.SelectedTabPage.Tag == value)
                {
                    changeMode(value);
                    return;
                }

                //выбираем режим отображения
                foreach (Quest.UI.Controls.QstTabControl.QstTabPage page in m_ctrlModes.TabPages)
                {
                    if(page.Tag == value)
                    {
                        if(!page.TabVisible)
                        {
                            break;
                        }                            
                        m_ctrlModes.SelectedTabPage = page;
                        break;
                    }
                }                                
            }
        }

        // текущее отображаемый режим
        [Browsable(false)]
        public IModeHandler ShowMode
        {
            // The control actually on screen: the real mode, its inactive counterpart, the default
            // inactive mode, or null.
            get
            {
                return m_showModeControl;
            }
        }
        // все режимы
        public IModeHandler[] Modes
        {
            get
            {
                // Returns a copy, so changing the array does not change the registered modes.
                return m_modes.ToArray();
            }
        }
        // Родительский главный контейнер
        protected MainContainerControl MainContainer
        {
            get
            {
                // Walks up the parent chain and returns the nearest MainContainerControl, or null
                // when this control is not hosted inside one.
                Control parent = Parent;
                while (parent != null)
                {
                    MainContainerControl mainControl = parent as MainContainerControl;
                    if (mainControl != null)
                    {
                        return mainControl;
                    }
                    parent = parent.Parent;
                }
                return null;     
            }
        }

        //Временные представления///////////////////////////////////////

        //добавить новое представление
        public void AddTempMode(IModeHandler mode)
        {
            // The temporary mode gets a page at the end of the strip and is then selected by name.
            // SetMode takes the first case-insensitive name match, so a name already used by a
            // registered mode selects that mode instead. Only names starting with "#" are later
            // treated as temporary by ClearTempModes and by the close button.
            m_modes.Add(mode);
            initializeMode(mode);
            SetMode(mode.ModeName);
        }

        //удалить временное представление
        public void DelTempMode(IModeHandler mode)
        {
            // When the mode being removed is the real one, the view first switches to the mode
            // named "LogDML" so another page is current before this page goes. If no such mode
            // exists, SetMode does nothing.
            if (mode == m_realModeControl)
            {
                SetMode("LogDML");
            }

            // BeginUpdate and EndUpdate bracket the removal so the tab strip is refreshed once.
            m_ctrlModes.BeginUpdate();

            // Only the first page tagged with this mode is removed. The mode is hidden (the result
            // is ignored), reset with the Dispose reason and taken out of m_modes before its page
            // is dropped.
            for (int i = m_ctrlModes.TabPages.Count - 1; i >= 0; i--)
            {
                IModeHandler tabMode = (IModeHandler)m_ctrlModes.TabPages[i].Tag;
                if (tabMode == mode)
                {
                    mode.HideControl();
                    mode.ResetData(null, ResetDataReason.Dispose);
                    m_modes.Remove(mode);
                    m_ctrlModes.TabPages.RemoveAt(i);
                    break;
                }
            }
            m_ctrlModes.EndUpdate();
        }

        // Очистить все временные представления
        public void ClearTempModes()
        {
            // Same steps as DelTempMode, but for every page whose mode name starts with "#". The
            // backward loop keeps indices valid while RemoveAt shifts later pages. For pages [A,
            // #1, B, #2], i=3 removes #2, i=2 keeps B and i=1 removes #1.
            if (m_realModeControl != null && m_realModeControl.ModeName.StartsWith("#"))
            {
                SetMode("LogDML");
            }
            m_ctrlModes.BeginUpdate();

            for (int i = m_ctrlModes.TabPages.Count - 1; i >= 0; i--)
            {
                IModeHandler mode = (IModeHandler)m_ctrlModes.TabPages[i].Tag;
                if (mode.ModeName.StartsWith("#"))
                {
                    mode.HideControl();
                    mode.ResetData(null, ResetDataReason.Dispose);
                    m_modes.Remove(mode);
                    m_ctrlModes.TabPages.RemoveAt(i);
                }
            }
            m_ctrlModes.EndUpdate();
        }

        // Установить конкретный режим работы
        public void SetMode(string modeName)
        {
            // устанавливаем режим согласно режима
            foreach (IModeHandler mode in m_modes)
            {
                // The names are compared case-insensitively through ToLower. An unknown name
                // changes nothing.
                if (mode.ModeName.ToLower() == modeName.ToLower())
                {
                    RealMode = mode;
                    break;
                }
            }
        }
        #region Actions
        /// <summary>
        /// Actions always go to the shown control, so when a placeholder is shown it decides which
        /// actions run. With nothing shown, every action reports false.
        /// </summary>
        public virtual bool ExecuteAction(ActionCode action)
        {
            if(m_showModeControl == null)
            {
                return false;
            }
            return m_showModeControl.ExecuteAction(action);
        }
        public virtual bool ValidateAction(ActionCode action)
        {
            if (m_showModeControl == null)
            {
                return false;
            }
            return m_showModeControl.ValidateAction(action);
        }
        #endregion Actions

        #endregion Реализация IModeHandler

        #region Изменение режимов

        // инициализация режимов
        private void initializeModes(IModeHandler[] modes)
        {
            // After the pages are built, the first mode becomes the real mode and the last
            // registered page gets RightIdent 20. In the views popup this makes the next visible
            // entry, for example the first temporary mode added later, start a new group.
            foreach (IModeHandler mode in modes)
            {
                initializeMode(mode);
            }
            if (modes.Length > 0)
            {
                m_realModeControl = modes[0];
                m_ctrlModes.TabPages[m_ctrlModes.TabPages.Count - 1].RightIdent = 20;
            }
        }

        // инициализация режима
        private void initializeMode(IModeHandler mode)
        {
            // Each mode must be a Control, because it is cast and placed as the page's only child.
            // Tag links the page back to its mode, and every later lookup compares Tag by
            // reference. IsBeginGroup sets LeftIdent to 50, which starts a popup group and is
            // passed to a custom tab painter.
            Quest.UI.Controls.QstTabControl.QstTabPage tabPage = new Quest.UI.Controls.QstTabControl.QstTabPage();
            tabPage.Text = mode.ModeCaption;
            // добавляем режим на таб контрол
            ((Control)mode).Dock = DockStyle.Fill;
            ((Control)mode).Bounds = new Rectangle(Point.Empty, tabPage.Size);
            tabPage.Controls.Add((Control)mode);
            tabPage.Tag = mode;
            if (mode.IsBeginGroup)
            {
                tabPage.LeftIdent = 50;
            }
            m_ctrlModes.TabPages.Add(tabPage);
        }

        // регистрация режимов контейнера
        protected virtual void registerModes()
        {
        }

        // режим, отображаемый по умолчанию без подключения
        protected virtual IModeHandler getInactiveDefaultMode()
        {
            // With the base result null, a mode that has no inactive counterpart shows nothing
            // while no reader is set.
            return null;
        }

        // добавление режимов в контейнер
        protected virtual void addMode(IModeHandler modeActive)
        {
            // Registers the mode with a null counterpart, so getShowMode falls back to the default
            // inactive mode for it.
            addMode(modeActive, null);
        }

        /// <summary>
        /// Both lists are appended together so that an index in m_modes finds the matching
        /// counterpart in m_modesInactive. getShowMode depends on this alignment.
        /// </summary>
        protected virtual void addMode(IModeHandler modeActive, IModeHandler modeInactive)
        {
            m_modes.Add(modeActive);
            m_modesInactive.Add(modeInactive);
        }

        //изменение реального отображаемого(активного) режима (модель документа)
        protected virtual void changeMode(IModeHandler realMode)
        {
            //Удаляем обработчик окончания изменений
            if (m_showModeControl != null)
            {
                // The handler is removed from the old shown control before it is replaced, so only
                // the current control's ActionsChanged reaches the container's listeners.
                m_showModeControl.ActionsChanged -= modeActionsChanged;
            }

            // The real mode is stored first, because getShowMode and the page lookup below both
            // depend on it.
            m_realModeControl = realMode;

            m_showModeControl = getShowMode(realMode);

            foreach (Quest.UI.Controls.QstTabControl.QstTabPage page in m_ctrlModes.TabPages)
            {
                if (page.Tag == m_realModeControl)
                {
                    Control currCtrl = null;
                    if (page.Controls.Count > 0)
                    {
                        currCtrl = page.Controls[0];
                    }
                    Control setControl = m_showModeControl as Control;

                    // удаляем старый контрол и добавляем новый
                    if (currCtrl != setControl)
                    {
                        if (setControl != null)
                        {
                            setControl.Bounds = new Rectangle(Point.Empty, page.Size);
                            setControl.Dock = DockStyle.Fill;
                            page.Controls.Add(setControl);
                        }
                        if (currCtrl != null)
                        {
                            page.Controls.Remove(currCtrl);
                        }
                    }
                }
            }
            m_ctrlModes.ResetSelectedTabControl();

            //Добавляем обработчик окончания изменений
            if (m_showModeControl != null)
            {
                // The new control is subscribed, and the close button is updated from the
                // settings. When the settings do not show or enable it for all tabs, only
                // temporary "#" modes get it. Nothing is updated when no control is shown.
                // ActionsChanged is raised at the end in every case.
                m_showModeControl.ActionsChanged += modeActionsChanged;
                
                if (Settings.ShowTabControlCloseButton)
                {
                    m_ctrlModes.ShowCloseButton = true;
                }
                else
                {   
                    m_ctrlModes.ShowCloseButton = m_realModeControl.ModeName.StartsWith("#");
                }

                if (Settings.TabControlCloseButtonEnabled)
                {
                    m_ctrlModes.CloseButtonEnabled = true;
                }
                else
                {
                    m_ctrlModes.CloseButtonEnabled = m_realModeControl.ModeName.StartsWith("#");
                }
            }

            // генерируем событие
            OnActionsChanged(EventArgs.Empty);
        }

        // возвращает контрол для отображния согласно режиму
        protected virtual IModeHandler getShowMode(IModeHandler realMode)
        {
            // Chooses the control to show. A null mode gives null, and any mode gives itself while
            // a reader is set. With no reader it looks up the counterpart at the same index and
            // falls back to m_inactiveDefaultMode, which may be null. For m_modes [A, B] and
            // counterparts [null, Bi], A maps to the default and B maps to Bi.
            if (realMode == null)
            {
                return null;
            }
            if (m_logReader != null)
            {
                return realMode;
            }
            IModeHandler showMode = null;
            if(m_modes.IndexOf(realMode) >= 0)
            {
                showMode = m_modesInactive[m_modes.IndexOf(realMode)];
            }
            if (showMode == null)
            {
                showMode = m_inactiveDefaultMode;
            }
            return showMode;
        }

        //действия было изменено
        protected virtual void modeActionsChanged(object sender, EventArgs e)
        {
            // Passes the shown control's change on, with the container as sender instead of the
            // mode.
            OnActionsChanged(e);
        }

        //Обновления начались
        protected void beginUpdate()
        {
            // Lets subclasses batch tab changes, such as several setModeVisible calls, into one
            // refresh of the tab strip.
            m_ctrlModes.BeginUpdate();
        }

        //Обновления закончились
        protected void endUpdate()
        {
            //Проверка не произошло ли полное уничтожение отображения
            if (!m_ctrlModes.IsDisposed)
            {
                // The IsDisposed check lets endUpdate run even after the tab control has been
                // destroyed, as may happen during shutdown.
                m_ctrlModes.EndUpdate();
            }
        }
        // устанавливает параметр видимости режима
        protected void setModeVisible(IModeHandler mode, bool visible)
        {
            //меняем видимость страницы контрола
            foreach (Quest.UI.Controls.QstTabControl.QstTabPage page in m_ctrlModes.TabPages)
            {
                // Every page tagged with the mode is changed. A hidden page is skipped by the
                // views popup and cannot be selected through RealMode.
                if (page.Tag == mode)
                {
                    page.TabVisible = visible;
                }
            }
        }

        #endregion Изменение режимов

        #region Обработчикиизменений режимов

        /// <summary>
        /// Raised with this container as sender. Nothing happens when there are no subscribers.
        /// </summary>
        protected virtual void OnActionsChanged(EventArgs e)
        {
            if(e_actionsChanged != null)
            {
                e_actionsChanged(this, e);
            }
        }

        #region Обработчики контролов

        //перехватываем событие выбора страницы
        void m_ctrlModes_BeforeSelectTab(object sender, Quest.UI.Controls.QstTabControl.BeforeSelectTabEventArgs e)
        {
            //если выбранная страница уже отображается, то выбор не отменяем
            if (e.TabPage.Tag == m_showModeControl)
            {
                // Selecting the page whose mode is already shown skips the switch. When a
                // placeholder is shown, the page's Tag (the real mode) differs from it, so the
                // switch runs.
                e.Cancel = false;
                return;
            }

            //проверка контрола на возможность закрытия
            if (m_showModeControl != null && !m_showModeControl.HideControl())
            {
                // The current control can veto leaving by returning false from HideControl, which
                // cancels the selection. Otherwise changeMode swaps the page content before the
                // selection completes.
                e.Cancel = true;
            }
            else
            {
                e.Cancel = false;
            }
            if (!e.Cancel)
            {
                //меняем модель и обновляем и отображаем ее
                changeMode(e.TabPage.Tag as IModeHandler);
            }
        }

        /// <summary>
        /// Shows the control that changeMode chose in BeforeSelectTab. A cancelled selection is
        /// assumed not to reach this handler.
        /// </summary>
        void m_ctrlModes_AfterSelectTab(object sender, Quest.UI.Controls.QstTabControl.AfterSelectTabEventArgs e)
        {
            if (m_showModeControl != null)
            {
                m_showModeControl.ShowControl();
            }
        }

        // обработчик закрытия контрола визуализации (в общем-то закрытие приложения)
        void m_ctrlModes_CloseButtonClick(object sender, EventArgs e)
        {
            // When the settings show the close button for all tabs, the click is passed to
            // Settings.OnTabControlCloseButtonClick. Otherwise only a temporary "#" mode is
            // removed, and only after the user confirms the localized Query_CloseView prompt.
            if (Settings.ShowTabControlCloseButton)
            {
                Settings.OnTabControlCloseButtonClick(sender, e);
            }
            else
            {
                if (RealMode != null && RealMode.ModeName.StartsWith("#") && MessageBoxAdv.QueryConfirm(this, Settings.GetString("Query_CloseView")))
                {
                    DelTempMode(RealMode);
                }
            }
        }

        //Переключатель представлений
        void m_ctrlModes_SelectButtonClick(object sender, HandledEventArgs e) {
            
            //Чистим панельку
            m_barManager.Items.Clear();

            // The popup is rebuilt on every click from the visible pages. A page with LeftIdent
            // starts a group, and a page with RightIdent makes the next visible link start one.
            // For pages P1, P2 (LeftIdent 50), P3, P4 (RightIdent 20) and #T, the links that begin
            // groups are P2 and #T.
            bool beginGroup = false;

            foreach (Quest.UI.Controls.QstTabControl.QstTabPage page in m_ctrlModes.TabPages) {
                if (page.TabVisible) {
                    DevExpress.XtraBars.BarButtonItem item = new DevExpress.XtraBars.BarButtonItem();
                    item.Caption = page.Text;
                    item.Tag = page;
                    item.ItemClick += button_ItemClick;
                    m_barManager.Items.Add(item);
                    BarItemLink link = m_tabPopup.AddItem(item);
                    if (page.LeftIdent > 0) {
                        beginGroup = true;
                    }
                    link.BeginGroup = beginGroup;
                    if (page.RightIdent > 0) {
                        beginGroup = true;
                    } else {
                        beginGroup = false;
                    }
                }
            }

            //Отображаем меню представлений
            m_tabPopup.ShowPopup(Cursor.Position);
            // Marks the click as handled here, since the popup replaces any default behaviour of
            // the select button.
            e.Handled = true;
        }

        /// <summary>
        /// The item's Tag holds its page, so selecting it goes through the same selection handlers
        /// as clicking the tab.
        /// </summary>
        void button_ItemClick(object sender, ItemClickEventArgs e) {
            m_ctrlModes.SelectedTabPage = (Quest.UI.Controls.QstTabControl.QstTabPage)e.Item.Tag;
        }

        // A custom painter set in Settings sizes and draws the tabs; without one the control does.
        private void m_ctrlModes_MeasureTabs(object sender, QstTabControl.MeasureTabsEventArgs e)
        {
            // The header height is passed by reference and kept only if the painter returns true.
            // The tab bounds are copied back by index, since the TabInfo array keeps the order of
            // e.Tabs, and Handled is set only then. A header change can therefore apply while the
            // tab sizes stay the control's own.
            TabPainter painter = Settings.CustomTabPainter;
            if (painter == null)
                return;
            int height = e.HeaderHeight;
            if (painter.MeasureHeader(e.Graphics, ref height))
                e.HeaderHeight = height;
            TabPainter.TabInfo[] tabs = getTabInfos(e.Tabs);
            if (painter.MeasureTabs(e.Graphics, tabs))
            {
                for (int i = 0; i < tabs.Length; i++)
                    e.Tabs[i].TabBounds = tabs[i].Bounds;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Handled takes the painter's result, so a painter returning false lets the control draw
        /// the tabs itself.
        /// </summary>
        private void m_ctrlModes_PaintTabs(object sender, QstTabControl.PaintTabsEventArgs e)
        {
            TabPainter painter = Settings.CustomTabPainter;
            if (painter != null)
                e.Handled = painter.PaintTabs(e.Graphics, e.Bounds, getTabInfos(e.Tabs));
        }

        /// <summary>
        /// Takes a snapshot of each page's text, selected flag, idents and current bounds, with the
        /// selected flag read against SelectedTabPage at the time of the call.
        /// </summary>
        private TabPainter.TabInfo[] getTabInfos(QstTabControl.QstTabPage[] pages)
        {
            TabPainter.TabInfo[] tabs = new TabPainter.TabInfo[pages.Length];
            for (int i = 0; i < pages.Length; i++)
                tabs[i] = new TabPainter.TabInfo(pages[i].Text, pages[i] == m_ctrlModes.SelectedTabPage, pages[i].LeftIdent, pages[i].RightIdent, pages[i].TabBounds);
            return tabs;
        }

        #endregion Обработчики контролов

        #endregion Обработчикиизменений режимов
        
        #region Пользовательские реализации

        /// <summary>
        /// The name, caption, description and image index come from the real mode, which the tab
        /// stands for, even while a placeholder is shown. They are empty (or -1) when no mode is
        /// set.
        /// </summary>
        public virtual string ModeName
        {
            get
            {
                if (m_realModeControl == null){
                    return String.Empty;
                }
                return m_realModeControl.ModeName;
            }
        }

        public virtual string ModeCaption
        {
            get
            {
                if (m_realModeControl == null) {
                    return String.Empty;
                }
                return m_realModeControl.ModeCaption;
            }
        }

        public virtual string ModeDescription
        {
            get
            {
                if (m_realModeControl == null) {
                    return String.Empty;
                }
                return m_realModeControl.ModeDescription;
            }
        }

        /// <summary>
        /// The help page, unlike the name and caption, comes from the control on screen, so a
        /// placeholder supplies its own page.
        /// </summary>
        public virtual string ModeHelpPage
        {
            get
            {
                if (m_showModeControl != null)
                {
                    return m_showModeControl.ModeHelpPage;
                }
                return String.Empty;
            }
        }

        public virtual int ModeImageIndex
        {
            get
            {
                if (m_realModeControl == null) {
                    return -1;
                }
                return m_realModeControl.ModeImageIndex;
            }
        }

        /// <summary>
        /// The container reports that it needs no server connection, since without a reader it
        /// shows inactive placeholders.
        /// </summary>
        public virtual bool ConnectionNeed
        {
            get
            {
                return false; //(возможно ли отображение без подключения к серверу)
            }
        }

        /// <summary>
        /// The filter, grouping, search and export flags below all come from the shown control and
        /// are false when nothing is shown. Setters are ignored in that case.
        /// </summary>
        public virtual bool HasFilter
        {
            get
            {
                if(m_showModeControl == null)
                {
                    return false;
                }
                return m_showModeControl.HasFilter;
            }
        }

        public virtual bool ShowFilter
        {
            get
            {
                if (m_showModeControl == null)
                {
                    return false;
                }
                return m_showModeControl.ShowFilter;
            }
            set
            {
                if (m_showModeControl != null)
                {
                    m_showModeControl.ShowFilter = value;
                }
            }
        }

        public virtual bool HasGrouping
        {
            get
            {
                if (m_showModeControl == null)
                {
                    return false;
                }
                return m_showModeControl.HasGrouping;
            }
        }

        public virtual bool ShowGrouping
        {
            get
            {
                if (m_showModeControl == null)
                {
                    return false;
                }
                return m_showModeControl.ShowGrouping;
            }
            set
            {
                if (m_showModeControl != null)
                {
                    m_showModeControl.ShowGrouping = value;
                }
            }
        }

        public virtual bool CanFindText
        {
            get
            {
                if (m_showModeControl == null)
                {
                    return false;
                }
                return m_showModeControl.CanFindText;
            }
        }

        public virtual bool CanExport
        {
            get
            {
                if (m_showModeControl == null)
                {
                    return false;
                }
                return m_showModeControl.CanExport;
            }
        }

        //является ли элемент начальным для группы
        public bool IsBeginGroup
        {
            // Fixed at false, so a nested container does not start a popup group in an outer
            // container.
            get
            {
                return false;
            }
        }

        //Показать контрол
        public virtual void ShowControl()
        {
            // The shown control is hidden first only when getShowMode would now pick a different
            // one, for example after the reader changed. Its veto is ignored here. changeMode then
            // runs in every case, and the result is shown.
            if (getShowMode(m_realModeControl) != m_showModeControl && m_showModeControl != null)
            {
                m_showModeControl.HideControl();
            }
            changeMode(m_realModeControl);
            if (m_showModeControl != null)
            {
                m_showModeControl.ShowControl();
            }
        }

        //Скрыть контрол
        public virtual bool HideControl()
        {
            // With nothing shown there is nothing to veto, so true lets the parent switch away.
            if (m_showModeControl != null)
            {
                return m_showModeControl.HideControl();
            }
            return true;
        }

        //Сброс данных
        public virtual void ResetData(LogReaderSQL reader, ResetDataReason reason)
        {
            // The reader is stored before anything else so that changeMode below sees the new
            // connection state. Every registered mode is reset, including temporary ones, while
            // inactive counterparts and the default mode are not. A Dispose reason stops here; any
            // other reason removes temporary modes and then reselects the control for the current
            // real mode.
            m_logReader = reader;
            //очищаем данные всех режимов
            foreach (IModeHandler mode in m_modes)
            {
                mode.ResetData(reader, reason);
            }
            if (reason == ResetDataReason.Dispose)
            {
                return;
            }
            //Очищаем временные представления
            ClearTempModes();
            //Переключаем представление в активный режим
            if (RealMode != null)
            {
                changeMode(RealMode);
            }
        }

        // добавление записей
        public virtual void AppendData(long startIndex)
        {
            // New records from startIndex go to every registered mode, not just the shown one, so
            // hidden views stay current. Inactive counterparts are not in m_modes and receive
            // nothing.
            foreach (IModeHandler mode in m_modes)
            {
                mode.AppendData(startIndex);
            }
        }

        // Приостанавливает данные контрола
        public virtual void SuspendControl()
        {
            // Only the shown control is suspended and resumed, and the other modes are left as
            // they are.
            if(ShowMode != null)
            {
                ShowMode.SuspendControl();
            }
        }

        // Продолжает обновлять контрол
        public virtual void ResumeControl()
        {
            if (ShowMode != null)
            {
                ShowMode.ResumeControl();
            }
        }

        //Устанавливает активную запись
        public virtual bool SetActiveRecord(LogRecord record)
        {
            // Returns false when nothing is shown, and otherwise whatever the shown control
            // reports.
            if (ShowMode == null)
            {
                return false;
            }
            return ShowMode.SetActiveRecord(record);
        }

        //Сохраняет таблицу
        public virtual void SaveVision()
        {
            //сохраняем представления всех режимов
            foreach (IModeHandler mode in m_modes)
            {
                // The views of all registered modes are saved, including temporary ones still
                // open, while inactive counterparts are skipped.
                mode.SaveVision();
            }
        }

        // Загружает таблицу
        public virtual void LoadVision()
        {
            //загружаем представления всех режимов
            foreach (IModeHandler mode in m_modes)
            {
                mode.LoadVision();
            }
        }

        //Сменить позицию
        public virtual void ChangeNode(TreeNode node)
        {
            // The shown control is re-chosen only when getShowMode disagrees with it, with hide,
            // switch and show run in that order. The node then goes to whatever control ends up
            // shown.
            if (getShowMode(m_realModeControl) != m_showModeControl)
            {
                if (m_showModeControl != null)
                {
                    m_showModeControl.HideControl();
                }
                changeMode(m_realModeControl);
                if (m_showModeControl != null)
                {
                    m_showModeControl.ShowControl();
                }
            }
            if(ShowMode != null)
            {
                ShowMode.ChangeNode(node);    
            }   
        }

        // Получает видимые записи
        public virtual LogRecord[] GetVisibleRecords()
        {
            // An empty array rather than null when nothing is shown, so callers can iterate
            // directly.
            if (m_showModeControl == null)
            {
                return new LogRecord[0];
            }
            return m_showModeControl.GetVisibleRecords();
        }

        //Получает активный грид
        public virtual GridControl GetActiveGrid()
        {
            // Null when nothing is shown. Otherwise it is the shown control's grid, which may also
            // be null.
            if (m_showModeControl == null)
            {
                return null;
            }
            return m_showModeControl.GetActiveGrid();
        }

        //Печать
        public virtual void Print()
        {
            // Printing is skipped when nothing is shown.
            if (m_showModeControl == null)
            {
                return;
            }
            m_showModeControl.Print();
        }

        //Экспорт
        public virtual void Export(Exporter exporter, ICallbackHandler callback)
        {
            // Export is skipped when nothing is shown, so the callback is not invoked at all.
            if (m_showModeControl == null)
            {
                return;
            }
            m_showModeControl.Export(exporter, callback);
        }

        #endregion Пользовательские реализации     
    }

    #endregion Реализация контейнера
}
