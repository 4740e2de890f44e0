using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Quest.DatabaseReader.SqlServer.PL
{
	/// <summary>
	/// Kinds of large object (text/image) node records: data, internal and root nodes.
	/// </summary>
	public enum BlobNodeType
	{
		Data2 = 0,
		RootNode8 = 1,
		IntNode8 = 2,
		Data8 = 3,
		RootNode8Shiloh = 4,
		RootNode2 = 5
	}

	/// <summary>
	/// A link from a large object node to a child node: the child's row and the data size up to
	/// the end of that child.
	/// </summary>
	public class BlobNodeLink
	{
		private long m_blobSize;
		private RECORD_ID m_rowId;

		public BlobNodeLink(long blobSize, RECORD_ID rowId)
		{
			m_blobSize = blobSize;
			m_rowId = rowId;
		}

		public long BlobSize { get { return m_blobSize; } }
		public PAGE_ID PageID { get { return m_rowId.PageID; } }
		public short SlotID { get { return m_rowId.SlotID; } }
		public RECORD_ID RowID { get { return m_rowId; } }

		internal static BlobNodeLink Read(byte[] data, int offset, int sizeLength)
		{
			long size = sizeLength == 8 ? BitConverter.ToInt64(data, offset) : BitConverter.ToInt32(data, offset);
			PAGE_ID page = (PAGE_ID)DataReader.ReadStruct(data, offset + sizeLength, typeof(PAGE_ID));
			return new BlobNodeLink(size, new RECORD_ID(page, BitConverter.ToInt16(data, offset + sizeLength + 6)));
		}
	}

	/// <summary>
	/// A large object node record (text mix page row): after the 4-byte record header an 8-byte
	/// blob id, the node type, then data or links.
	/// </summary>
	public class BlobNodeRow : PageRow
	{
		private const int BlobIdOffset = 4;
		private const int TypeOffset = 12;

		public BlobNodeRow(PageRow row)
			: base(row)
		{
		}

		public long TimeStamp
		{
			get { return BitConverter.ToInt64(Data, Offset + BlobIdOffset); }
		}

		public BlobNodeType NodeType
		{
			get { return (BlobNodeType)DataReader.ReadInt16(Data, Offset + TypeOffset); }
		}

		private bool isRoot
		{
			get { return NodeType == BlobNodeType.RootNode2 || NodeType == BlobNodeType.RootNode8 || NodeType == BlobNodeType.RootNode8Shiloh; }
		}

		/// <summary>
		/// Unknown 4 bytes that follow the level of a root node.
		/// </summary>
		public int UpdateSequence
		{
			get { return isRoot ? BitConverter.ToInt32(Data, Offset + 20) : 0; }
		}

		public int DataSize
		{
			get
			{
				switch (NodeType)
				{
					case BlobNodeType.Data2: return DataReader.ReadInt16(Data, Offset + 14);
					case BlobNodeType.Data8: return Length - 14;
				}
				return 0;
			}
		}

		public byte[] GetNodeData()
		{
			int start = NodeType == BlobNodeType.Data2 ? 20 : 14;
			return DataReader.ExtractBytes(Data, Offset + start, DataSize);
		}

		public int MaxLinkCount
		{
			get { return DataReader.ReadInt16(Data, Offset + 14); }
		}

		public int LinkCount
		{
			get { return NodeType == BlobNodeType.Data2 || NodeType == BlobNodeType.Data8 ? 0 : DataReader.ReadInt16(Data, Offset + 16); }
		}

		public int Level
		{
			get { return DataReader.ReadInt16(Data, Offset + 18); }
		}

		/// <summary>
		/// Root links are 12 bytes (4-byte size) from offset 24, internal ones 16 bytes (8-byte size)
		/// from offset 20.
		/// </summary>
		public BlobNodeLink GetLink(int i)
		{
			if (i < 0 || i >= LinkCount)
				return null;
			if (NodeType == BlobNodeType.IntNode8)
				return BlobNodeLink.Read(Data, Offset + 20 + 16 * i, 8);
			return BlobNodeLink.Read(Data, Offset + 24 + 12 * i, 4);
		}
	}

	/// <summary>
	/// Where a large value is stored: a text pointer to a root node (text, ntext, image), an
	/// in-row root with links to data (max types) or a row-overflow pointer to one data node.
	/// </summary>
	public class BlobPointer
	{
		private ColumnType m_xtype;
		private int m_collationId;
		private RECORD_ID m_root;
		private bool m_hasRoot;
		private List<BlobNodeLink> m_links = new List<BlobNodeLink>();

		private BlobPointer(ColumnType xtype, int collationId)
		{
			m_xtype = xtype;
			m_collationId = collationId;
		}

		/// <summary>
		/// A 16-byte text pointer: 8-byte timestamp and the row of the root node.
		/// </summary>
		internal static BlobPointer FromTextPointer(byte[] data, int offset, ColumnType xtype, int collationId)
		{
			BlobPointer pointer = new BlobPointer(xtype, collationId);
			PAGE_ID page = (PAGE_ID)DataReader.ReadStruct(data, offset + 8, typeof(PAGE_ID));
			pointer.m_root = new RECORD_ID(page, BitConverter.ToInt16(data, offset + 14));
			pointer.m_hasRoot = true;
			return pointer;
		}

		/// <summary>
		/// A complex column: type 2 is a row-overflow pointer (length at 12, row at 16), type 4
		/// an in-row root with 12-byte links from offset 12.
		/// </summary>
		internal static BlobPointer FromComplexColumn(byte[] data, int offset, int length, ColumnType xtype, int collationId)
		{
			BlobPointer pointer = new BlobPointer(xtype, collationId);
			switch (DataReader.ReadInt16(data, offset))
			{
				case 2:
					pointer.m_links.Add(BlobNodeLink.Read(data, offset + 12, 4));
					break;
				case 4:
					for (int i = 12; i + 12 <= length; i += 12)
						pointer.m_links.Add(BlobNodeLink.Read(data, offset + i, 4));
					break;
				default:
					return null;
			}
			return pointer;
		}

		/// <summary>
		/// Where the value is stored, as shown in place of it: the root row, or each linked row
		/// with the size up to its end.
		/// </summary>
		public string PointerInfo
		{
			get
			{
				if (m_hasRoot)
					return "[BLOB " + m_root + "]";
				StringBuilder sb = new StringBuilder("[BLOB");
				foreach (BlobNodeLink link in m_links)
					sb.Append(" " + link.RowID + " (" + link.BlobSize + ")");
				return sb.Append("]").ToString();
			}
		}

		/// <summary>
		/// Where the value is stored, as a grid shows the pointer itself.
		/// </summary>
		public override string ToString()
		{
			return PointerInfo;
		}

		/// <summary>
		/// The value: a string for character types, else the bytes; null when a node is missing.
		/// </summary>
		public object ReadByType(IRowReader rowReader)
		{
			MemoryStream stream = new MemoryStream();
			if (!Write(rowReader, stream))
				return null;
			byte[] bytes = stream.ToArray();
			switch (m_xtype)
			{
				case ColumnType.text:
				case ColumnType.Varchar:
				case ColumnType.Char:
					return Collations.GetEncoding(m_collationId).GetString(bytes);
				case ColumnType.ntext:
				case ColumnType.Nvarchar:
				case ColumnType.Nchar:
					return Encoding.Unicode.GetString(bytes);
			}
			return bytes;
		}

		/// <summary>
		/// Size of the value in bytes, -1 when the root node is missing.
		/// </summary>
		public long ReadSize(IRowReader rowReader)
		{
			if (!m_hasRoot)
				return m_links.Count == 0 ? 0 : m_links[m_links.Count - 1].BlobSize;
			PageRow row = rowReader.GetRow(m_root);
			if (row == null)
				return -1;
			BlobNodeRow node = new BlobNodeRow(row);
			if (node.LinkCount == 0)
				return node.DataSize;
			return node.GetLink(node.LinkCount - 1).BlobSize;
		}

		/// <summary>
		/// Writes the value to stream; false when a node is missing.
		/// </summary>
		public bool Write(IRowReader rowReader, Stream stream)
		{
			if (m_hasRoot)
				return writeNode(rowReader, m_root, stream, 0);
			foreach (BlobNodeLink link in m_links)
				if (!writeNode(rowReader, link.RowID, stream, 0))
					return false;
			return true;
		}

		private static bool writeNode(IRowReader rowReader, RECORD_ID rowId, Stream stream, int depth)
		{
			PageRow row = rowReader.GetRow(rowId);
			if (row == null || depth > 16)
				return false;
			BlobNodeRow node = new BlobNodeRow(row);
			if (node.NodeType == BlobNodeType.Data2 || node.NodeType == BlobNodeType.Data8)
			{
				byte[] data = node.GetNodeData();
				stream.Write(data, 0, data.Length);
				return true;
			}
			for (int i = 0; i < node.LinkCount; i++)
				if (!writeNode(rowReader, node.GetLink(i).RowID, stream, depth + 1))
					return false;
			return true;
		}
	}
}
