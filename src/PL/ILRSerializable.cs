/*
 * Binary write and read contract; reading also receives the LogReaderSQL.
 */
using System.IO;

namespace Quest.LogReader.SqlServer.PL
{
	public interface ILRSerializable
	{
		void Serialize(BinaryWriter writerStream);

		void Deserialize(LogReaderSQL  reader,BinaryReader readerStream);
	}
}
