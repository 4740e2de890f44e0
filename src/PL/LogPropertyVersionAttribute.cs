using System;

namespace Quest.LogReader.SqlServer.PL
{
	/// <summary>
	/// Limits a log record property to the server versions from Min to Max.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
	public class LogPropertyVersionAttribute : Attribute
	{
		private int m_min;
		private int m_max;

		public LogPropertyVersionAttribute(int min, int max)
		{
			m_min = min;
			m_max = max;
		}

		public int Min
		{
			get { return m_min; }
		}

		public int Max
		{
			get { return m_max; }
		}
	}
}
