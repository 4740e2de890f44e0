/*
 * Base for work items: subclasses supply Execute and an integer Size.
 */
using Quest.LogReader.SqlServer.PL;

namespace Quest.LogReader.SqlServer.PL
{
    public abstract class ProcessQueueTask
    {
        public abstract void Execute();

        public abstract int Size
        {
            get;
        }
    }
}
