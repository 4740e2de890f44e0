namespace Quest.LogReader.SqlServer.Wrappers
{
    /// <summary>
    /// How a registered server is logged into.
    /// </summary>
    public enum AuthMode
    {
        Windows,
        SQLServer
    }
}
