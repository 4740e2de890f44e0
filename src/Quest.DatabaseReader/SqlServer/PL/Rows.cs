using System;

namespace Quest.DatabaseReader.SqlServer.PL
{
	/// <summary>
	/// A forwarding stub left where a heap row was before it moved: status byte, then the row it
	/// moved to.
	/// </summary>
	public class ForwardingStubRow : PageRow
	{
		public ForwardingStubRow(PageRow row)
			: base(row)
		{
		}

		public RECORD_ID ForwardTo
		{
			get
			{
				PAGE_ID page = (PAGE_ID)DataReader.ReadStruct(Data, Offset + 1, typeof(PAGE_ID));
				return new RECORD_ID(page, BitConverter.ToInt16(Data, Offset + 7));
			}
		}
	}

	/// <summary>
	/// Row 0 of an IAM page: the first page of the GAM interval it maps (offset 40) and the eight
	/// single pages of mixed extents (from offset 46). Row 1 holds the extent bitmap.
	/// </summary>
	public class ExtentPageHeaderRow : PageRow
	{
		public const int SinglePageCount = 8;

		public ExtentPageHeaderRow(PageRow row)
			: base(row)
		{
		}

		public PAGE_ID StartPage
		{
			get { return (PAGE_ID)DataReader.ReadStruct(Data, Offset + 40, typeof(PAGE_ID)); }
		}

		public PAGE_ID GetSinglePage(int i)
		{
			return (PAGE_ID)DataReader.ReadStruct(Data, Offset + 46 + 6 * i, typeof(PAGE_ID));
		}
	}

	[Flags]
	public enum DbFileStatus
	{
		None = 0,
		IsGrowthRelative = 0x100000
	}

	/// <summary>
	/// Row 0 of page 0 of every data and log file: the file's properties, each one a variable
	/// length column.
	/// </summary>
	public class FileHeaderRow : PageRow
	{
		private const int FileIdColumn = 2;
		private const int FileGroupIdColumn = 3;
		private const int MaxSizeColumn = 5;
		private const int GrowthColumn = 6;
		private const int StatusColumn = 13;

		public FileHeaderRow(PageRow row)
			: base(row)
		{
		}

		public int FileID { get { return readInt(FileIdColumn); } }

		/// <summary>
		/// 0 for log files.
		/// </summary>
		public int FileGroupID { get { return readInt(FileGroupIdColumn); } }

		/// <summary>
		/// Maximum size in pages, -1 for unlimited.
		/// </summary>
		public int MaxSize { get { return readInt(MaxSizeColumn); } }

		/// <summary>
		/// Growth in pages, or in percent with DbFileStatus.IsGrowthRelative.
		/// </summary>
		public int Growth { get { return readInt(GrowthColumn); } }

		public DbFileStatus Status { get { return (DbFileStatus)readInt(StatusColumn); } }

		private int readInt(int index)
		{
			int start, length;
			column(index, out start, out length);
			return (int)DataReader.ReadInt(Data, start, length);
		}

		private void column(int index, out int start, out int length)
		{
			int pos = Offset + NullOffset;
			pos += 2 + (DataReader.ReadInt16(Data, pos) + 7) / 8;
			int count = DataReader.ReadInt16(Data, pos);
			start = Offset + (index == 0 ? pos - Offset + 2 + 2 * count : DataReader.ReadInt16(Data, pos + 2 * index) & 0x7FFF);
			length = Offset + (DataReader.ReadInt16(Data, pos + 2 + 2 * index) & 0x7FFF) - start;
		}
	}
}
