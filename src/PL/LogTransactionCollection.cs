/*
 * Paged collection of LogTransaction records keyed by SQLXDES, using the reader's shared memory
 * pool.
 */
using Quest.DatabaseReader.SqlServer.PL;

namespace Quest.LogReader.SqlServer.PL
{
  public class LogTransactionCollection : LogPagedCollectionT<LogTransaction, SQLXDES>
  {
    public LogTransactionCollection(LogReaderSQL reader)
      : base(reader)
    {
    }
  }
}
