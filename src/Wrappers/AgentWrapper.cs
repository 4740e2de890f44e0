using System;

using Quest.LogReader.SqlServer.UI.Wizards.RemoteInstallationWizard;

namespace Quest.LogReader.SqlServer.Wrappers
{
  /// <summary>
  /// A JS wrapper for <see cref="InstallEngine"/> class.
  /// </summary>
  public class AgentWrapper
  {
    private InstallEngine.AgentStatus m_status;
    private string m_version;

    /// <summary>
    /// Initializes <see cref="AgentWrapper"/>.
    /// </summary>
    public AgentWrapper(InstallEngine installer)
    {
      m_status = installer.Status;
      m_version = installer.Version;
    }

    /// <summary>
    /// Gets agent's status.
    /// </summary>
    public InstallEngine.AgentStatus Status
    {
      get
      {
        return m_status;
      }
    }

    /// <summary>
    /// Gets agent's version.
    /// </summary>
    public string Version
    {
      get
      {
        return m_version;
      }
    }
  }
}
