using System;

namespace Quest.LogReader.SqlServer.PL.Memory
{
	/// <summary>
	/// Defines reference to the memory<br>
	/// It is returned as a result of <see cref="MemoryBlob.Read" /> method.<br><br>
	/// Reference is used in cases when data are located<br>
	/// on two different small memory blocks so data look as a one pack.<br>
	/// Such data situation can lead to performance decline<br>
	/// becase of permanent data extracting and combining.<br>
	/// <br>
	/// The main idea is to use direct reference to the memory block<br>
	/// which contains data basing on offset and length of requested data.<br>
	/// Using plase field <c>Data</c> to get a pointer to source block<br>
	/// and <c>Offset</c> and <c>Length</c> to locate needed data.<br>
	/// </summary>
	public class MemoryLink : IDisposable
	{
		/// <summary>
		/// The array is shared with the block it came from, so readers must stay within Offset and
		/// Length. Detach gives an independent copy.
		/// </summary>
		private byte[] m_data;
		private int m_offset;
		private int m_length;
		internal MemoryLink(byte[] data, int offset, int length)
		{
			m_data = data;
			m_offset = offset;
			m_length = length;
		}
		/// <summary>
		/// Gets pointer to the target data block.
		/// </summary>
		public byte[] Data
		{
			get { return m_data; }
		}
		/// <summary>
		/// Gets offset of requested data from the start of target data block.
		/// </summary>
		public int Offset
		{
			get { return m_offset; }
		}
		/// <summary>
		/// Gets length of requested data.
		/// </summary>
		public int Length
		{
			get { return m_length; }
		}
		/// <summary>
		/// Gets the copy of requested memory block.
		/// </summary>
		public byte[] Detach()
		{
			byte[] buff = new byte[m_length];
			Array.Copy(m_data, m_offset, buff, 0, m_length);
			return buff;
		}
		/// <summary>
		/// Dispose does nothing; using blocks around links only mark their scope.
		/// </summary>
		public void Dispose()
		{}
	}
}
