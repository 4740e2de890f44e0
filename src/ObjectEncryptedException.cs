/*
 * Exception whose message is the text returned by Settings.GetString for the key
 * Error_ObjectEncrypted.
 */
using System;

namespace Quest.LogReader.SqlServer
{
    public class ObjectEncryptedException : Exception
    {
        public ObjectEncryptedException()
            : base(Quest.LogReader.SqlServer.Settings.GetString("Error_ObjectEncrypted"))
        {
        }
    }
}
