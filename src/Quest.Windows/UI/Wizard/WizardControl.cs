using System.Drawing;
using System.Windows.Forms;

namespace Quest.Windows.UI.Wizard
{
	/// <summary>
	/// Base of the wizard pages. The hosting WizardForm calls OnSelecting, OnSelected (after
	/// OnFirstSelect the first time), OnDeselecting and OnDeselected as the user moves; a page
	/// keeps the user where he is by setting Cancel in OnSelecting/OnDeselecting or by being
	/// invalid (IsValid) when Next or Finish is pressed.
	/// </summary>
	public class WizardControl : UserControl, IWizardControl
	{
		private WizardForm m_wizardForm;
		private int m_index = -1;
		private string m_stepName = string.Empty;
		private string m_caption = string.Empty;
		private string m_bannerCaption = string.Empty;
		private string m_bannerText = string.Empty;
		private string m_helpPageName = string.Empty;
		private Image m_topBanner;
		internal bool m_wasSelected;

		/// <summary>
		/// The wizard hosting the page; null until the page is added to one.
		/// </summary>
		public WizardForm WizardForm
		{
			get { return m_wizardForm; }
			internal set { m_wizardForm = value; }
		}

		public int Index
		{
			get { return m_index; }
			set { m_index = value; }
		}

		public string StepName
		{
			get { return m_stepName; }
			set { m_stepName = value == null ? string.Empty : value; }
		}

		/// <summary>
		/// Name of the page in the wizard's navigation panel.
		/// </summary>
		public string Caption
		{
			get { return m_caption; }
			set { m_caption = value == null ? string.Empty : value; refreshWizard(); }
		}

		/// <summary>
		/// Bold line of the wizard's top banner while this page is shown.
		/// </summary>
		public string BannerCaption
		{
			get { return m_bannerCaption; }
			set { m_bannerCaption = value == null ? string.Empty : value; refreshWizard(); }
		}

		/// <summary>
		/// Second line of the wizard's top banner while this page is shown.
		/// </summary>
		public string BannerText
		{
			get { return m_bannerText; }
			set { m_bannerText = value == null ? string.Empty : value; refreshWizard(); }
		}

		/// <summary>
		/// Picture at the right of the wizard's top banner while this page is shown.
		/// </summary>
		public Image TopBanner
		{
			get { return m_topBanner; }
			set { m_topBanner = value; refreshWizard(); }
		}

		/// <summary>
		/// Help topic of the page, passed on with the wizard's ShowHelp event; empty if none.
		/// </summary>
		public string HelpPageName
		{
			get { return m_helpPageName; }
			set { m_helpPageName = value == null ? string.Empty : value; }
		}

		public virtual void OnFirstSelect()
		{
		}

		public virtual void OnSelecting(WizardControlEventArgs e)
		{
		}

		public virtual void OnSelected(WizardControlEventArgs e)
		{
		}

		public virtual void OnDeselecting(WizardControlEventArgs e)
		{
		}

		public virtual void OnDeselected(WizardControlEventArgs e)
		{
		}

		/// <summary>
		/// Whether the page lets the user go on; the wizard enables Next by it.
		/// </summary>
		public virtual bool IsValid()
		{
			return true;
		}

		public virtual bool IsValid(ValidationMode mode)
		{
			return IsValid();
		}

		/// <summary>
		/// Whether the wizard shows its top banner over the page.
		/// </summary>
		protected virtual bool HasCaptionBanner()
		{
			return true;
		}

		/// <summary>
		/// Whether the page draws the whole page area itself, edge to edge, instead of being
		/// placed inside the wizard's margins.
		/// </summary>
		protected virtual bool IsOwnerDraw()
		{
			return false;
		}

		internal bool ShowsCaptionBanner
		{
			get { return HasCaptionBanner(); }
		}

		internal bool DrawsOwnPage
		{
			get { return IsOwnerDraw(); }
		}

		/// <summary>
		/// Tells the wizard that the page's data changed, so it re-checks IsValid.
		/// </summary>
		protected void OnChanged(WizardControlEventArgs e)
		{
			if (m_wizardForm != null)
				m_wizardForm.OnStepChanged(this);
		}

		private void refreshWizard()
		{
			if (m_wizardForm != null)
				m_wizardForm.OnStepViewChanged(this);
		}
	}
}
