using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace Quest.LogReader.SqlServer.UI.Base
{
    /// <summary>
    /// Base window for the application's forms. Derived forms override DoStyleChanged to react when
    /// the shared look-and-feel style changes.
    /// </summary>
    public class BaseForm : System.Windows.Forms.Form		
    {
        #region Windows API
        // Define the Windows messages that can be used for 
        // inter-process communication.
        public const uint WM_USER = 0x0400;
        /// <summary>
        /// Message numbers from WM_USER up are private to a window class. Those from WM_APP up are
        /// free for the application to define.
        /// </summary>
        public const uint WM_APP = 0x8000;

        /// <summary>
        /// Posts to the thread that created the window specified in the
        /// hWnd parameter, and then immediately returns control without
        /// waiting for the thread to process the message.
        /// </summary>
        /// <param name="hWnd">Handle to the window whose window
        /// procedure is to receive the message.</param>
        /// <param name="Msg">The message to be sent.</param>
        /// <param name="wParam">Specifies additional
        /// message-specific information.</param>
        /// <param name="lParam">Specifies additional
        /// message-specific information.</param>
        /// <returns>Nonzero if the function succeeds or zero if the
        /// function fails.</returns>
        /// <remarks>The message is queued through the control's BeginInvoke and handed to its
        /// window procedure, so it works where user32 is not there (Mono).</remarks>
        public static bool PostMessage(
                        IntPtr hWnd,
                        uint Msg,
                        uint wParam,
                        uint lParam)
        {
            Control control = Control.FromHandle(hWnd);
            if (control == null)
                return false;
            Message m = Message.Create(hWnd, (int)Msg, (IntPtr)wParam, (IntPtr)lParam);
            control.BeginInvoke(new MethodInvoker(delegate { control.WindowTarget.OnMessage(ref m); }));
            return true;
        }

        /// <summary>
        /// Sends the specified message to a window or windows. The
        /// SendMessage function calls the window procedure for the
        /// specified window and does not return until the window
        /// procedure has processed the message.
        /// </summary>
        /// <param name="hWnd">Handle to the window whose window
        /// procedure is to receive the message.</param>
        /// <param name="Msg">Specifies the message to be sent.</param>
        /// <param name="wParam">Specifies additional
        /// message-specific information.</param>
        /// <param name="lParam">Specifies additional
        /// message-specific information.</param>
        /// <returns>The return value specifies the result of the
        /// message processing and depends on the message sent.</returns>
        [DllImport("user32.dll")]
        public static extern uint SendMessage(
                        IntPtr hWnd,
                        uint Msg,
                        uint wParam,
                        uint lParam);
        #endregion

        #region Windows Designer generated code
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        public BaseForm()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            // Runs after InitializeComponent so the designer setup is complete before the style
            // event is wired. It sits in its own method so the designer does not overwrite it.
            MyInitializeComponent();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                UI.Components.SyntaxEditor.LookAndFeelEx.Instance.StyleChanged -= new EventHandler(Instance_StyleChanged);
                if(components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BaseForm));
            this.SuspendLayout();
            // 
            // BaseForm
            // 
            resources.ApplyResources(this, "$this");
            this.Name = "BaseForm";
            this.ResumeLayout(false);

        }

        #endregion

        #endregion

        private void MyInitializeComponent()
        {
            UI.Components.SyntaxEditor.LookAndFeelEx.Instance.StyleChanged += new EventHandler(Instance_StyleChanged);
        }

        private void Instance_StyleChanged(object sender, EventArgs e)
        {
            // Every style change is forwarded to the overridable hook.
            DoStyleChanged();
        }

        /// <summary>
        /// Empty by default, so overrides need not call the base.
        /// </summary>
        protected virtual void DoStyleChanged()
        {

        }
    }
}
