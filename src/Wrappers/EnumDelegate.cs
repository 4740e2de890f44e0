namespace Quest.LogReader.SqlServer.Wrappers
{
    /// <summary>
    /// Called for each enumerated wrapper; returning false stops the enumeration.
    /// </summary>
    public delegate bool EnumDelegate(object data);
}
