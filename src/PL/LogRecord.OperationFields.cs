using System;
using System.Text;
using System.Data.SqlTypes;
using Quest.DatabaseReader.SqlServer.PL;
using Quest.LogReader.SqlServer.PL.Memory;

namespace Quest.LogReader.SqlServer.PL
{
    /// <summary>
    /// Represents an individual record from the transaction log file
    /// </summary>
    public partial class LogRecord : LRObjectT<LogLSN>, ILRSerializable
    {
        #region LOP_FORMAT_PAGE
        /// <summary>
        /// Gets ID of the formatted page (LOP_FORMAT_PAGE)
        ///
        /// Used in: LOP_FORMAT_PAGE
        /// Record dependent
        /// </summary>
        [LogRecordProperty("Start Page ID", LogOperation.LOP_FORMAT_PAGE)]
        public PAGE_ID LOP_FORMAT_PAGE_StartPageId
        {
            get
            {
                using (MemoryLink data = m_reader.Memory.Read(m_dataOffset))
                {
                    // The page ID takes a 4-byte page number at 0x44 and a 2-byte file number at
                    // 0x48, so 0x4A bytes are needed; a shorter record gives an empty PAGE_ID.
                    if (data.Length < (0x44 + 4 + 2))
                        return new PAGE_ID();

                    return new PAGE_ID((int)DataReader.ReadInt32(data, 0x44), (short)DataReader.ReadInt16(data, 0x44 + 4));
                }
            }
        }

        /// <summary>
        /// Gets PAD2 of the page (LOP_FORMAT_PAGE)
        ///
        /// Used in: LOP_FORMAT_PAGE
        /// Record dependent
        /// </summary>
        [LogRecordProperty("Pad 2", LogOperation.LOP_FORMAT_PAGE)]
        public ushort LOP_FORMAT_PAGE_Pad2
        {
            get
            {
                using (MemoryLink data = m_reader.Memory.Read(m_dataOffset))
                {
                    // Pad2 follows the 6-byte page ID, at 0x4A.
                    if (data.Length < (0x44 + 4 + 2 + 2))
                        return 0;

                    return DataReader.ReadInt16(data, 0x44 + 4 + 2);
                }
            }
        }

        /// <summary>
        /// Gets sequence number of a page at the time it was formatted (LOP_FORMAT_PAGE)
        ///
        /// Used in: LOP_FORMAT_PAGE
        /// Record dependent
        /// </summary>
        [LogRecordProperty("Page Seq", LogOperation.LOP_FORMAT_PAGE)]
        public uint LOP_FORMAT_PAGE_PageSeq
        {
            get
            {
                using (MemoryLink data = m_reader.Memory.Read(m_dataOffset))
                {
                    // The page sequence follows Pad2, at 0x4C, so 0x50 bytes are needed.
                    if (data.Length < (0x44 + 4 + 2 + 2 + 4))
                        return 0;

                    return DataReader.ReadInt32(data, 0x44 + 4 + 2 + 2);
                }
            }
        }

        /// <summary>
        /// Gets length of the page in bytes (LOP_FORMAT_PAGE)
        /// It is 8192 if the page is saved in two fragments.
        ///
        /// Used in: LOP_FORMAT_PAGE
        /// Record dependent
        /// </summary>
        [LogRecordProperty("Page Length", LogOperation.LOP_FORMAT_PAGE)]
        public ushort LOP_FORMAT_PAGE_PageLength
        {
            get
            {
                using (MemoryLink data = m_reader.Memory.Read(m_dataOffset))
                {
                    // Version 8 and earlier keep four more bytes before the element-count word, so
                    // the count sits at 0x44+16 = 0x54 there and at 0x44+12 = 0x50 from version 9
                    // on.
                    int pageLengthOffset = ServerVersion <= 8 ? 0x44 + 4 + 2 + 2 + 4 + 4 : 0x44 + 4 + 2 + 2 + 4;

                    // At least the element-count word and one length word must be present, since a
                    // one-element record reads its length right after the count.
                    if (data.Length < (pageLengthOffset + 2 * 2))
                        return 0;

                    // The count word says how many fragments hold the page image; only one or two
                    // are understood, and any other count yields 0.
                    int cElements = DataReader.ReadInt16(data, pageLengthOffset);

                    if (cElements == 1)
                    {
                        return DataReader.ReadInt16(data, pageLengthOffset + 2);
                    }
                    else if (cElements == 2)
                    {
                        // A page stored in two fragments is reported at the full 8192 bytes,
                        // because GetPage fills an 8192-byte buffer whatever the fragment lengths.
                        return Page.Size;
                    }

                    return 0;
                }
            }
        }

        /// <summary>
        /// Gets page structure generated with data saved in a log record (LOP_FORMAT_PAGE)
        ///
        /// Used in: LOP_FORMAT_PAGE
        /// Record dependent
        /// </summary>
        public Page LOP_FORMAT_PAGE_GetPage()
        {
            using (MemoryLink data = m_reader.Memory.Read(m_dataOffset))
            {
                // This offset must stay in step with the one in LOP_FORMAT_PAGE_PageLength, since
                // both read the same element-count word.
                int pageLengthOffset = ServerVersion <= 8 ? 0x44 + 4 + 2 + 2 + 4 + 4 : 0x44 + 4 + 2 + 2 + 4;

                if (data.Length < (pageLengthOffset + 2 * 2))
                    return null;

                int cElements = DataReader.ReadInt16(data, pageLengthOffset);

                if (cElements == 1)
                    // Complete page
                {
                    byte[] pageData = getElement(pageLengthOffset, 0);
                    // A single-fragment image is accepted only when it is exactly 8192 bytes; a
                    // shorter image gives null rather than a partial page.
                    if (pageData == null || pageData.Length != Page.Size)
                        return null;

                    return new Page(pageData);
                }
                else if (cElements == 2)
                    // Page saved in two fragments
                {
                    // The two fragments are laid at opposite ends of one 8192-byte buffer; any gap
                    // between them stays zero.
                    byte[] pageData = new byte[Page.Size];
                    // The first fragment is copied from byte 0 onward; it is used without a null
                    // check, unlike the single-fragment branch.
                    byte[] firstHalf = getElement(pageLengthOffset, 0);
                    for (int i = 0; i < firstHalf.Length; i++)
                        pageData[i] = firstHalf[i];

                    byte[] secondHalf = getElement(pageLengthOffset, 1);
                    // The second fragment is copied backwards so its last byte lands on byte 8191;
                    // for example, a 100-byte fragment fills bytes 8092 to 8191.
                    for (int i = 0; i < secondHalf.Length; i++)
                        pageData[pageData.Length - i - 1] = secondHalf[secondHalf.Length - i - 1];

                    return new Page(pageData);
                }

                return null;
            }
        }
        #endregion

        #region LOP_INSERT_ROWS
        /// <summary>
        /// Gets insert type: normal, updating forwarding record or copy of forwarding (LOP_INSERT_ROWS)
        ///
        /// Used in: LOP_INSERT_ROWS
        /// Record dependent
        /// </summary>
        [LogRecordProperty("Insert Type", LogOperation.LOP_INSERT_ROWS)]
        public InsDelType LOP_INSERT_ROWS_InsType
        {
            get
            {
                using (MemoryLink data = m_reader.Memory.Read(m_dataOffset))
                {
                    // From version 9 on, eight more bytes come before this field, so the insert
                    // type moves from 0x32 to 0x3A.
                    int insTypeOffset = 0x30 + 2;
                    if (ServerVersion >= 9)
                        insTypeOffset = 0x30 + 8 + 2;

                    // A record too short to hold the type is treated as a normal insert.
                    if (data.Length < (insTypeOffset + 2))
                        return InsDelType.Normal;

                    return (InsDelType)DataReader.ReadInt16(data, insTypeOffset);
                }
            }
        }
        #endregion

        #region LOP_DELETE_ROWS
        /// <summary>
        /// Gets record deletion count (LOP_DELETE_ROWS)
        ///
        /// Used in: LOP_DELETE_ROWS
        /// Record dependent
        /// </summary>
        [LogRecordProperty("Delete Count", LogOperation.LOP_DELETE_ROWS)]
        public ushort LOP_DELETE_ROWS_DelCount
        {
            get
            {
                using (MemoryLink data = m_reader.Memory.Read(m_dataOffset))
                {
                    // Version 9 and later add eight bytes before this field: 0x38 there, 0x30
                    // before.
                    int delCountOffset = ServerVersion >= 9 ? 0x30 + 8 : 0x30;

                    if (data.Length < (delCountOffset + 2))
                        return 0;

                    return DataReader.ReadInt16(data, delCountOffset);
                }
            }
        }

        /// <summary>
        /// Gets delete type: normal, updating forwarding record or copy of forwarding (LOP_DELETE_ROWS)
        ///
        /// Used in: LOP_DELETE_ROWS
        /// Record dependent
        /// </summary>
        [LogRecordProperty("Delete Type", LogOperation.LOP_DELETE_ROWS)]
        public InsDelType LOP_DELETE_ROWS_DelType
        {
            get
            {
                using (MemoryLink data = m_reader.Memory.Read(m_dataOffset))
                {
                    // The delete type follows the 2-byte count, so it sits at 0x3A from version 9
                    // on and 0x32 before.
                    int delTypeOffset = ServerVersion >= 9 ? 0x30 + 8 + 2 : 0x30 + 2;

                    // A record too short to hold the type is treated as a normal delete.
                    if (data.Length < (delTypeOffset + 2))
                        return InsDelType.Normal;

                    return (InsDelType)DataReader.ReadInt16(data, delTypeOffset);
                }
            }
        }
        #endregion

        #region LOP_MODIFY_ROW
        /// <summary>
        /// Gets offset of the modified part in a row (LOP_MODIFY_ROW)
        ///
        /// Used in: LOP_MODIFY_ROW
        /// Record dependent
        /// </summary>
        [LogRecordProperty("Offset", LogOperation.LOP_MODIFY_ROW)]
        public ushort LOP_MODIFY_ROW_Offset
        {
            get
            {
                using (MemoryLink data = m_reader.Memory.Read(m_dataOffset))
                {
                    // The same version shift as the row-delete fields applies: 0x38 from version 9
                    // on, 0x30 before.
                    int modOffsetOffset = ServerVersion >= 9 ? 0x30 + 8 : 0x30;

                    if (data.Length < (modOffsetOffset + 2))
                        return 0;

                    return DataReader.ReadInt16(data, modOffsetOffset);
                }
            }
        }

        /// <summary>
        /// Gets size of the modified part of the row before changes, if any (LOP_MODIFY_ROW)
        ///
        /// Used in: LOP_MODIFY_ROW
        /// Record dependent
        /// </summary>
        [LogRecordProperty("Old Size", LogOperation.LOP_MODIFY_ROW)]
        public ushort LOP_MODIFY_ROW_OldSize
        {
            get
            {
                using (MemoryLink data = m_reader.Memory.Read(m_dataOffset))
                {
                    // The old size follows the 2-byte offset: 0x3A from version 9 on, 0x32 before.
                    int oldSizeOffset = ServerVersion >= 9 ? 0x30 + 8 + 2 : 0x30 + 2;

                    if (data.Length < (oldSizeOffset + 2))
                        return 0;

                    return DataReader.ReadInt16(data, oldSizeOffset);
                }
            }
        }
        #endregion

        #region LOP_MODIFY_HEADER
        /// <summary>
        /// Gets offset of the modified part in a row (LOP_MODIFY_HEADER)
        ///
        /// Used in: LOP_MODIFY_HEADER
        /// Record dependent
        /// </summary>
        [LogRecordProperty("Offset", LogOperation.LOP_MODIFY_HEADER)]
        public ushort LOP_MODIFY_HEADER_Offset
        {
            get
            {
                // The header modification shares the row-modification layout, so the same
                // version-dependent offset is read.
                return LOP_MODIFY_ROW_Offset;
            }
        }
        #endregion

        #region LOP_MODIFY_COLUMNS
        /// <summary>
        /// Gets offset of the modified part in a row (LOP_MODIFY_COLUMNS)
        ///
        /// Used in: LOP_MODIFY_COLUMNS
        /// Record dependent
        /// </summary>
        [LogRecordProperty("Offset", LogOperation.LOP_MODIFY_COLUMNS)]
        public ushort LOP_MODIFY_COLUMNS_Offset
        {
            get
            {
                // The column modification shares the row-modification layout, so the same
                // version-dependent offset is read.
                return LOP_MODIFY_ROW_Offset;
            }
        }
        #endregion

        #region LOP_SET_BITS
        /// <summary>
        /// Gets first modified bit (LOP_SET_BITS)
        ///
        /// Used in: LOP_SET_BITS
        /// Record dependent
        /// </summary>
        [LogRecordProperty("First Bit", LogOperation.LOP_SET_BITS)]
        public ushort LOP_SET_BITS_FirstBit
        {
            get
            {
                using (MemoryLink data = m_reader.Memory.Read(m_dataOffset))
                {
                    // The set-bits fields have no version shift; they always start at 0x30.
                    int firstBitOffset = 0x30;

                    if (data.Length < (firstBitOffset + 2))
                        return 0;

                    return DataReader.ReadInt16(data, firstBitOffset);
                }
            }
        }

        /// <summary>
        /// Gets modified bits count (LOP_SET_BITS)
        ///
        /// Used in: LOP_SET_BITS
        /// Record dependent
        /// </summary>
        [LogRecordProperty("Bit Count", LogOperation.LOP_SET_BITS)]
        public ushort LOP_SET_BITS_BitCount
        {
            get
            {
                using (MemoryLink data = m_reader.Memory.Read(m_dataOffset))
                {
                    int bitCountOffset = 0x30 + 2;

                    if (data.Length < (bitCountOffset + 2))
                        return 0;

                    return DataReader.ReadInt16(data, bitCountOffset);
                }
            }
        }

        /// <summary>
        /// Gets value of the modified bits (LOP_SET_BITS)
        ///
        /// Used in: LOP_SET_BITS
        /// Record dependent
        /// </summary>
        [LogRecordProperty("Bit Value", LogOperation.LOP_SET_BITS)]
        public byte LOP_SET_BITS_BitValue
        {
            get
            {
                using (MemoryLink data = m_reader.Memory.Read(m_dataOffset))
                {
                    // The bit value is a single byte after two 2-byte words, at 0x34.
                    int bitValueOffset = 0x30 + 2 + 2;

                    if (data.Length < bitValueOffset + 1)
                        return 0;

                    return data.Data[data.Offset + bitValueOffset];
                }
            }
        }
        #endregion

        #region LOP_DELTA_SYSIND
        /// <summary>
        /// Gets reserve property (LOP_DELTA_SYSIND)
        ///
        /// Used in: LOP_DELTA_SYSIND
        /// Record dependent
        /// </summary>
        [LogRecordProperty("Reserved", LogOperation.LOP_DELTA_SYSIND)]
        public uint LOP_DELTA_SYSIND_Reserved
        {
            get
            {
                using (MemoryLink data = m_reader.Memory.Read(m_dataOffset))
                {
                    // The allocation-unit fields are fixed: reserved at 0x30, used at 0x34, object
                    // ID at 0x38, then the 8-byte row count at 0x3C.
                    if (data.Length < (0x30 + 4))
                        return 0;

                    return DataReader.ReadInt32(data, 0x30);
                }
            }
        }

        /// <summary>
        /// Gets used pages in an allocation unit (LOP_DELTA_SYSIND)
        ///
        /// Used in: LOP_DELTA_SYSIND
        /// Record dependent
        /// </summary>
        [LogRecordProperty("Used", LogOperation.LOP_DELTA_SYSIND)]
        public uint LOP_DELTA_SYSIND_Used
        {
            get
            {
                using (MemoryLink data = m_reader.Memory.Read(m_dataOffset))
                {
                    if (data.Length < (0x34 + 4))
                        return 0;

                    return DataReader.ReadInt32(data, 0x34);
                }
            }
        }

        /// <summary>
        /// Gets object id (LOP_DELTA_SYSIND)
        ///
        /// Used in: LOP_DELTA_SYSIND
        /// Record dependent
        /// </summary>
        [LogRecordProperty("Object ID", LogOperation.LOP_DELTA_SYSIND)]
        public uint LOP_DELTA_SYSIND_ObjectId
        {
            get
            {
                using (MemoryLink data = m_reader.Memory.Read(m_dataOffset))
                {
                    if (data.Length < (0x38 + 4))
                        return 0;

                    return DataReader.ReadInt32(data, 0x38);
                }
            }
        }

        /// <summary>
        /// Gets row count (LOP_DELTA_SYSIND)
        ///
        /// Used in: LOP_DELTA_SYSIND
        /// Record dependent
        /// </summary>
        [LogRecordProperty("Row Count", LogOperation.LOP_DELTA_SYSIND)]
        public ulong LOP_DELTA_SYSIND_Rows
        {
            get
            {
                using (MemoryLink data = m_reader.Memory.Read(m_dataOffset))
                {
                    if (data.Length < (0x3C + 8))
                        return 0;

                    return DataReader.ReadInt64(data, 0x3C);
                }
            }
        }

        /// <summary>
        /// Gets mod counter (LOP_DELTA_SYSIND)
        ///
        /// Used in: LOP_DELTA_SYSIND
        /// Record dependent
        /// </summary>
        [LogRecordProperty("Mod Counter", LogOperation.LOP_DELTA_SYSIND)]
        public uint LOP_DELTA_SYSIND_ModCounter
        {
            get
            {
                using (MemoryLink data = m_reader.Memory.Read(m_dataOffset))
                {
                    // The mod counter follows the 8-byte row count, at 0x44.
                    int offset = 0x3C + 8;

                    if (data.Length < (offset + 4))
                        return 0;

                    return DataReader.ReadInt32(data, offset);
                }
            }
        }

        /// <summary>
        /// Gets index ID (LOP_DELTA_SYSIND)
        ///
        /// Used in: LOP_DELTA_SYSIND
        /// Record dependent
        /// </summary>
        [LogRecordProperty("Index ID", LogOperation.LOP_DELTA_SYSIND)]
        public ushort LOP_DELTA_SYSIND_IndexId
        {
            get
            {
                using (MemoryLink data = m_reader.Memory.Read(m_dataOffset))
                {
                    // The index ID follows the mod counter, at 0x48.
                    int offset = 0x3C + 8 + 4;

                    if (data.Length < (offset + 2))
                        return 0;

                    return DataReader.ReadInt16(data, offset);
                }
            }
        }
        #endregion

        #region LOP_SET_FREE_SPACE
        /// <summary>
        /// Gets offset of free space on a page (LOP_SET_FREE_SPACE)
        ///
        /// Used in: LOP_SET_FREE_SPACE
        /// Record dependent
        /// </summary>
        [LogRecordProperty("Offset", LogOperation.LOP_SET_FREE_SPACE)]
        public ushort LOP_SET_FREE_SPACE_Offset
        {
            get
            {
                using (MemoryLink data = m_reader.Memory.Read(m_dataOffset))
                {
                    if (data.Length < (0x30 + 2))
                        return 0;

                    return DataReader.ReadInt16(data, 0x30);
                }
            }
        }

        /// <summary>
        /// Gets new value in free space bytes (LOP_SET_FREE_SPACE)
        ///
        /// Used in: LOP_SET_FREE_SPACE
        /// Record dependent
        /// </summary>
        [LogRecordProperty("New Value", LogOperation.LOP_SET_FREE_SPACE)]
        public byte LOP_SET_FREE_SPACE_NewValue
        {
            get
            {
                using (MemoryLink data = m_reader.Memory.Read(m_dataOffset))
                {
                    if (data.Length < (0x30 + 2 + 1))
                        return 0;

                    // The new value is the single byte at 0x32, right after the 2-byte offset, and
                    // the old value is the byte after it.
                    return data.Data[data.Offset + (0x30 + 2)];
                }
            }
        }

        /// <summary>
        /// Gets old value in free space bytes (LOP_SET_FREE_SPACE)
        ///
        /// Used in: LOP_SET_FREE_SPACE
        /// Record dependent
        /// </summary>
        [LogRecordProperty("Old Value", LogOperation.LOP_SET_FREE_SPACE)]
        public byte LOP_SET_FREE_SPACE_OldValue
        {
            get
            {
                using (MemoryLink data = m_reader.Memory.Read(m_dataOffset))
                {
                    if (data.Length < (0x30 + 3 + 1))
                        return 0;

                    return data.Data[data.Offset + (0x30 + 3)];
                }
            }
        }
        #endregion

        #region LOP_DELETE_SPLIT
        /// <summary>
        /// Gets page ID from which records were copied (LOP_DELETE_SPLIT)
        ///
        /// Used in: LOP_DELETE_SPLIT, LOP_UNDO_DELETE_SPLIT
        /// Record dependent
        /// </summary>
        [LogRecordProperty("New Page ID", LogOperation.LOP_DELETE_SPLIT, LogOperation.LOP_UNDO_DELETE_SPLIT)]
        public PAGE_ID LOP_DELETE_SPLIT_NewPageId
        {
            get
            {
                using (MemoryLink data = m_reader.Memory.Read(m_dataOffset))
                {
                    // The new page ID is a 4-byte page number at 0x30 and a 2-byte file number at
                    // 0x34.
                    if (data.Length < (0x30 + 4 + 2))
                        return new PAGE_ID();

                    return new PAGE_ID((int)DataReader.ReadInt32(data, 0x30), (short)DataReader.ReadInt16(data, 0x30 + 4));
                }
            }
        }

        /// <summary>
        /// Gets number of records copied to a new page (LOP_DELETE_SPLIT)
        ///
        /// Used in: LOP_DELETE_SPLIT
        /// Record dependent
        /// </summary>
        [LogRecordProperty("Row Count", LogOperation.LOP_DELETE_SPLIT)]
        public ushort LOP_DELETE_SPLIT_RowCount
        {
            get
            {
                using (MemoryLink data = m_reader.Memory.Read(m_dataOffset))
                {
                    if (data.Length < (0x30 + 4 + 2 + 2))
                        return 0;

                    return DataReader.ReadInt16(data, 0x30 + 4 + 2);
                }
            }
        }

        /// <summary>
        /// Gets free space available on a new page (LOP_DELETE_SPLIT)
        ///
        /// Used in: LOP_DELETE_SPLIT
        /// Record dependent
        /// </summary>
        [LogRecordProperty("Free Count", LogOperation.LOP_DELETE_SPLIT)]
        public ushort LOP_DELETE_SPLIT_FreeCount
        {
            get
            {
                using (MemoryLink data = m_reader.Memory.Read(m_dataOffset))
                {
                    // The free count is the third 2-byte word after the 4-byte page number, at
                    // 0x38, so 0x3A bytes are needed.
                    if (data.Length < (0x30 + 4 + 3 * 2))
                        return 0;

                    return DataReader.ReadInt16(data, 0x30 + 4 + 2 * 2);
                }
            }
        }
        #endregion

        #region LOP_SET_GAM_BITS
        /// <summary>
        /// Gets bit offset in a GAM/SGAM page (LOP_SET_GAM_BITS)
        ///
        /// Used in: LOP_SET_GAM_BITS
        /// Record dependent
        /// </summary>
        [LogRecordProperty("Offset", LogOperation.LOP_SET_GAM_BITS)]
        public ushort LOP_SET_GAM_BITS_Offset
        {
            get
            {
                using (MemoryLink data = m_reader.Memory.Read(m_dataOffset))
                {
                    if (data.Length < (0x30 + 2))
                        return 0;

                    return DataReader.ReadInt16(data, 0x30);
                }
            }
        }
        #endregion

        #region LOP_BEGIN_XACT
        /// <summary>
        /// Gets UID of the user who started a transaction, up to SQL server 8 (LOP_BEGIN_XACT)
        ///
        /// Used in: LOP_BEGIN_XACT
        /// Record dependent
        /// </summary>
        [LogRecordProperty("UID", LogOperation.LOP_BEGIN_XACT)]
        public int LOP_BEGIN_XACT_UID
        {
            get
            {
                using (MemoryLink data = m_reader.Memory.Read(m_dataOffset))
                {
                    // The UID is a signed 16-bit value; the cast keeps negative values, which
                    // LOP_BEGIN_XACT_User treats as no user.
                    if (data.Length < (0x18 + 2))
                        return 0;

                    return (Int16)DataReader.ReadInt16(data, 0x18);
                }
            }
        }

        /// <summary>
        /// Gets server UID of the user who started a transaction, from SQL server 9 (LOP_BEGIN_XACT)
        ///
        /// Used in: LOP_BEGIN_XACT
        /// Record dependent
        /// </summary>
        [LogRecordProperty("Server UID", LogOperation.LOP_BEGIN_XACT)]
        [LogPropertyVersion(9, Int32.MaxValue)]
        public int LOP_BEGIN_XACT_ServerUID
        {
            get
            {
                using (MemoryLink data = m_reader.Memory.Read(m_dataOffset))
                {
                    // The server UID is the second 16-bit word at 0x1A and is also read as signed.
                    if (data.Length < (0x18 + 2 + 2))
                        return 0;

                    return (Int16)DataReader.ReadInt16(data, 0x18 + 2);
                }
            }
        }

        /// <summary>
        /// Gets SID of the user who started a transaction, from SQL server 9 (LOP_BEGIN_XACT)
        ///
        /// Used in: LOP_BEGIN_XACT
        /// Record dependent
        /// </summary>
        [LogRecordProperty("Transaction SID", LogOperation.LOP_BEGIN_XACT)]
        [LogPropertyVersion(9, Int32.MaxValue)]
        public byte[] LOP_BEGIN_XACT_SID
        {
            get
            {
                // The SID is the second variable element of the area starting at 0x30; the first
                // element holds the transaction name.
                return getElement(0x30, 1);
            }
        }

        /// <summary>
        /// Gets SPID of the session which started a transaction (LOP_BEGIN_XACT)
        ///
        /// Used in: LOP_BEGIN_XACT
        /// Record dependent
        /// </summary>
        [LogRecordProperty("SPID", LogOperation.LOP_BEGIN_XACT)]
        public int LOP_BEGIN_XACT_SPID
        {
            get
            {
                using (MemoryLink data = m_reader.Memory.Read(m_dataOffset))
                {
                    // The SPID shares the 0x18 area with the UID words and starts at 0x1C.
                    int spidOffset = 0x18 + 4;

                    if (data.Length < (spidOffset + 4))
                        return 0;

                    return (Int32)DataReader.ReadInt32(data, spidOffset);
                }
            }
        }

        /// <summary>
        /// Gets set of transaction flags (LOP_BEGIN_XACT)
        ///
        /// Used in: LOP_BEGIN_XACT
        /// Record dependent
        /// </summary>
        [LogRecordProperty("Status", LogOperation.LOP_BEGIN_XACT)]
        public uint LOP_BEGIN_XACT_Status
        {
            get
            {
                using (MemoryLink data = m_reader.Memory.Read(m_dataOffset))
                {
                    // The status follows the SPID, at 0x20.
                    int statusOffset = 0x18 + 4 + 4;

                    if (data.Length < (statusOffset + 4))
                        return 0;

                    return DataReader.ReadInt32(data, statusOffset);
                }
            }
        }

        /// <summary>
        /// Gets transaction type (LOP_BEGIN_XACT)
        ///
        /// Used in: LOP_BEGIN_XACT
        /// Record dependent
        /// </summary>
        [LogRecordProperty("Type", LogOperation.LOP_BEGIN_XACT)]
        public TransactionType LOP_BEGIN_XACT_Type
        {
            get
            {
                using (MemoryLink data = m_reader.Memory.Read(m_dataOffset))
                {
                    // The type is a single byte at 0x24; a record too short for it yields UNKNOWN.
                    int typeOffset = 0x18 + 4 + 4 + 4;

                    if (data.Length < (typeOffset + 1))
                        return TransactionType.UNKNOWN;

                    return (TransactionType)data.Data[data.Offset + typeOffset];
                }
            }
        }

        /// <summary>
        /// Gets name of a transaction as a string (LOP_BEGIN_XACT)
        ///
        /// Used in: LOP_BEGIN_XACT
        /// Record dependent
        /// </summary>
        [LogRecordProperty("Name", LogOperation.LOP_BEGIN_XACT)]
        public string LOP_BEGIN_XACT_Name
        {
            get
            {
                byte[] nameArray = getElement(0x30, 0);

                // An empty name element returns an empty string before any decoding; the name is
                // stored as UTF-16.
                if (nameArray.Length == 0)
                    return string.Empty;

                return Encoding.Unicode.GetString(nameArray);
            }
        }

        /// <summary>
        /// Gets user name (LOP_BEGIN_XACT)
        ///
        /// Used in: LOP_BEGIN_XACT
        /// Record dependent
        /// </summary>
        [LogRecordProperty("Database User", LogOperation.LOP_BEGIN_XACT)]
        public string LOP_BEGIN_XACT_User
        {
            get
            {
                // Version 8 and earlier identify the user by UID, and later versions by SID; both
                // are resolved against the system tables as of this record's LSN, so the name
                // reflects that point in the log.
                if (ServerVersion <= 8)
                {
                    Int32 uid = LOP_BEGIN_XACT_UID;
                    // A zero or negative UID is not looked up and gives an empty name.
                    if (uid <= 0)
                        return string.Empty;

                    SysUserRecord userRecord = m_reader.SysTables.FindUID(CurrentLSN, uid);
                    if (userRecord == null)
                        return string.Empty;

                    return userRecord.Name;
                }
                else
                {
                    byte[] sid = LOP_BEGIN_XACT_SID;
                    // An empty SID is not looked up and gives an empty name.
                    if (sid.Length == 0)
                        return string.Empty;

                    SysUserRecord userRecord = m_reader.SysTables.FindSID(CurrentLSN, sid);
                    if (userRecord == null)
                        return string.Empty;

                    return userRecord.Name;
                }
            }
        }

        /// <summary>
        /// Gets time when a transaction was started (LOP_BEGIN_XACT)
        ///
        /// Used in: LOP_BEGIN_XACT
        /// Record dependent
        /// </summary>
        [LogRecordProperty("Begin Time", LogOperation.LOP_BEGIN_XACT)]
        public DateTime LOP_BEGIN_XACT_BeginTime
        {
            get
            {
                using (MemoryLink data = m_reader.Memory.Read(m_dataOffset))
                {
                    // The begin time is an 8-byte SQL datetime at 0x28; a short record gives
                    // DateTime.MinValue.
                    if (data.Length < (0x28 + 8))
                        return DateTime.MinValue;

                    int timeOffset = 0x28;

                    return DataReader.ReadSqlDateTime(data.Data, data.Offset + timeOffset, 8).Value;
                }
            }
        }
        #endregion

        #region LOP_COMMIT_XACT
        /// <summary>
        /// Gets time when a transaction was committed (LOP_ABORT_XACT, LOP_COMMIT_XACT)
        ///
        /// Used in: LOP_ABORT_XACT, LOP_COMMIT_XACT
        /// Record dependent
        /// </summary>
        [LogRecordProperty("End Time", LogOperation.LOP_ABORT_XACT, LogOperation.LOP_COMMIT_XACT)]
        public DateTime LOP_COMMIT_XACT_EndTime
        {
            get
            {
                using (MemoryLink data = m_reader.Memory.Read(m_dataOffset))
                {
                    // The end time is an 8-byte SQL datetime at 0x18, ahead of the begin LSN.
                    if (data.Length < (0x18 + 8))
                        return DateTime.MinValue;

                    int timeOffset = 0x18;

                    return DataReader.ReadSqlDateTime(data.Data, data.Offset + timeOffset, 8).Value;
                }
            }
        }

        /// <summary>
        /// Gets LSN when a transaction was started (LOP_ABORT_XACT, LOP_COMMIT_XACT)
        ///
        /// Used in: LOP_ABORT_XACT, LOP_COMMIT_XACT
        /// Record dependent
        /// </summary>
        [LogRecordProperty("Begin LSN", LogOperation.LOP_ABORT_XACT, LogOperation.LOP_COMMIT_XACT)]
        public LogLSN LOP_COMMIT_XACT_BeginLSN
        {
            get
            {
                using (MemoryLink data = m_reader.Memory.Read(m_dataOffset))
                {
                    // An LSN takes 10 bytes, so the begin LSN at 0x20 needs 0x2A bytes; a short
                    // record gives null.
                    if (data.Length < (0x20 + 10))
                        return null;

                    int lsnOffset = 0x20;

                    return new LogLSN(data, lsnOffset);
                }
            }
        }

        /// <summary>
        /// Gets count of rollbacks (_xact_no) (LOP_ABORT_XACT, LOP_COMMIT_XACT)
        ///
        /// Used in: LOP_ABORT_XACT, LOP_COMMIT_XACT
        /// Record dependent
        /// </summary>
        [LogRecordProperty("Rollback Count", LogOperation.LOP_ABORT_XACT, LogOperation.LOP_COMMIT_XACT)]
        public ushort LOP_COMMIT_XACT_RollbackCount
        {
            get
            {
                using (MemoryLink data = m_reader.Memory.Read(m_dataOffset))
                {
                    if (data.Length < (0x20 + 10 + 2))
                        return 0;

                    // The rollback count follows the 10-byte LSN, at 0x2A.
                    int offset = 0x20 + 10;

                    return DataReader.ReadInt16(data, offset);
                }
            }
        }

        /// <summary>
        /// Gets record count (LOP_ABORT_XACT, LOP_COMMIT_XACT)
        ///
        /// Used in: LOP_ABORT_XACT, LOP_COMMIT_XACT
        /// Record dependent
        /// </summary>
        [LogRecordProperty("Repl Records", LogOperation.LOP_ABORT_XACT, LogOperation.LOP_COMMIT_XACT)]
        public uint LOP_COMMIT_XACT_ReplRecords
        {
            get
            {
                using (MemoryLink data = m_reader.Memory.Read(m_dataOffset))
                {
                    if (data.Length < (0x20 + 10 + 2 + 4))
                        return 0;

                    // The replication record count follows the rollback count, at 0x2C.
                    int offset = 0x20 + 10 + 2;

                    return DataReader.ReadInt32(data, offset);
                }
            }
        }

        /// <summary>
        /// Gets replication begin LSN (LOP_ABORT_XACT, LOP_COMMIT_XACT)
        ///
        /// Used in: LOP_ABORT_XACT, LOP_COMMIT_XACT
        /// Record dependent
        /// </summary>
        [LogRecordProperty("Repl Begin LSN", LogOperation.LOP_ABORT_XACT, LogOperation.LOP_COMMIT_XACT)]
        public LogLSN LOP_COMMIT_XACT_ReplBegLsn
        {
            get
            {
                // The replication fields of a commit or abort are variable elements from 0x30 in a
                // fixed order: begin LSN, server, database, marker.
                byte[] lsnArray = getElement(0x30, 0);
                // Only a 10-byte element forms an LSN; any other length gives null.
                if (lsnArray.Length != 10)
                    return null;

                return new LogLSN(lsnArray);
            }
        }

        /// <summary>
        /// Gets replication server (LOP_ABORT_XACT, LOP_COMMIT_XACT)
        ///
        /// Used in: LOP_ABORT_XACT, LOP_COMMIT_XACT
        /// Record dependent
        /// </summary>
        [LogRecordProperty("Repl Server", LogOperation.LOP_ABORT_XACT, LogOperation.LOP_COMMIT_XACT)]
        public string LOP_COMMIT_XACT_ReplServer
        {
            get
            {
                byte[] stringArray = getElement(0x30, 1);
                if (stringArray.Length == 0)
                    return string.Empty;

                return Encoding.Unicode.GetString(stringArray);
            }
        }

        /// <summary>
        /// Gets replication database (LOP_ABORT_XACT, LOP_COMMIT_XACT)
        ///
        /// Used in: LOP_ABORT_XACT, LOP_COMMIT_XACT
        /// Record dependent
        /// </summary>
        [LogRecordProperty("Repl Database", LogOperation.LOP_ABORT_XACT, LogOperation.LOP_COMMIT_XACT)]
        public string LOP_COMMIT_XACT_ReplDatabase
        {
            get
            {
                byte[] stringArray = getElement(0x30, 2);
                if (stringArray.Length == 0)
                    return string.Empty;

                return Encoding.Unicode.GetString(stringArray);
            }
        }

        /// <summary>
        /// Gets replication marker (LOP_ABORT_XACT, LOP_COMMIT_XACT)
        ///
        /// Used in: LOP_ABORT_XACT, LOP_COMMIT_XACT
        /// Record dependent
        /// </summary>
        [LogRecordProperty("Marker", LogOperation.LOP_ABORT_XACT, LogOperation.LOP_COMMIT_XACT)]
        public string LOP_COMMIT_XACT_Marker
        {
            get
            {
                byte[] stringArray = getElement(0x30, 3);
                if (stringArray.Length == 0)
                    return string.Empty;

                return Encoding.Unicode.GetString(stringArray);
            }
        }
        #endregion

        #region LOP_PREP_XACT
        /// <summary>
        /// Gets master's transaction ID (LOP_PREP_XACT)
        ///
        /// Used in: LOP_PREP_XACT
        /// Record dependent
        /// </summary>
        [LogRecordProperty("Master Trans ID", LogOperation.LOP_PREP_XACT)]
        public string LOP_PREP_XACT_MasterTransId
        {
            get
            {
                using (MemoryLink data = m_reader.Memory.Read(m_dataOffset))
                {
                    // The master transaction ID is a 4-byte word and a 2-byte word, formatted as
                    // two hex parts joined by a colon.
                    if (data.Length < (0x18 + 4 + 2))
                        return String.Empty;

                    int offset = 0x18;

                    return DataReader.IntToHex((int)DataReader.ReadInt32(data, offset), 4) + ":" + DataReader.IntToHex(DataReader.ReadInt16(data, offset + 4), 2);
                }
            }
        }

        /// <summary>
        /// Gets master's database ID (LOP_PREP_XACT)
        ///
        /// Used in: LOP_PREP_XACT
        /// Record dependent
        /// </summary>
        [LogRecordProperty("Master Database ID", LogOperation.LOP_PREP_XACT)]
        public ushort LOP_PREP_XACT_MasterDatabaseId
        {
            get
            {
                using (MemoryLink data = m_reader.Memory.Read(m_dataOffset))
                {
                    if (data.Length < (0x18 + 4 + 2 + 2))
                        return 0;

                    // The master database ID follows the 6-byte transaction ID, at 0x1E.
                    int offset = 0x18 + 4 + 2;

                    return DataReader.ReadInt16(data, offset);
                }
            }
        }

        /// <summary>
        /// Gets master's last LSN (LOP_PREP_XACT)
        ///
        /// Used in: LOP_PREP_XACT
        /// Record dependent
        /// </summary>
        [LogRecordProperty("Master Last LSN", LogOperation.LOP_PREP_XACT)]
        public LogLSN LOP_PREP_XACT_MasterLastLsn
        {
            get
            {
                using (MemoryLink data = m_reader.Memory.Read(m_dataOffset))
                {
                    if (data.Length < (0x20 + 10))
                        return null;

                    int offset = 0x20;

                    return new LogLSN(data, offset);
                }
            }
        }

        /// <summary>
        /// Gets number of rollbacks (_xact_no) (LOP_PREP_XACT)
        ///
        /// Used in: LOP_PREP_XACT
        /// Record dependent
        /// </summary>
        [LogRecordProperty("Rollback Count", LogOperation.LOP_PREP_XACT)]
        public ushort LOP_PREP_XACT_RollbackCount
        {
            get
            {
                using (MemoryLink data = m_reader.Memory.Read(m_dataOffset))
                {
                    if (data.Length < (0x20 + 10 + 2))
                        return 0;

                    // The prepare record places its rollback count after the 10-byte master LSN,
                    // at 0x2A, and the begin LSN after that, at 0x2C.
                    int offset = 0x20 + 10;

                    return DataReader.ReadInt16(data, offset);
                }
            }
        }

        /// <summary>
        /// Gets begin LSN (LOP_PREP_XACT)
        ///
        /// Used in: LOP_PREP_XACT
        /// Record dependent
        /// </summary>
        [LogRecordProperty("Begin LSN", LogOperation.LOP_PREP_XACT)]
        public LogLSN LOP_PREP_XACT_BeginLsn
        {
            get
            {
                using (MemoryLink data = m_reader.Memory.Read(m_dataOffset))
                {
                    if (data.Length < (0x20 + 10 + 2 + 10))
                        return null;

                    int offset = 0x20 + 10 + 2;

                    return new LogLSN(data, offset);
                }
            }
        }

        /// <summary>
        /// Gets time when a transaction was prepared (LOP_PREP_XACT)
        ///
        /// Used in: LOP_PREP_XACT
        /// Record dependent
        /// </summary>
        [LogRecordProperty("Prepare Time", LogOperation.LOP_PREP_XACT)]
        public DateTime LOP_PREP_XACT_PrepTime
        {
            get
            {
                using (MemoryLink data = m_reader.Memory.Read(m_dataOffset))
                {
                    // The prepare time is an 8-byte SQL datetime at 0x38.
                    if (data.Length < (0x38 + 8))
                        return DateTime.MinValue;

                    int offset = 0x38;

                    return DataReader.ReadSqlDateTime(data.Data, data.Offset + offset, 8).Value;
                }
            }
        }

        /// <summary>
        /// Gets data for the distributed transaction coordinator associated with a transaction (LOP_PREP_XACT)
        ///
        /// Used in: LOP_PREP_XACT
        /// Record dependent
        /// </summary>
        [LogRecordProperty("DTC Info", LogOperation.LOP_PREP_XACT)]
        public byte[] LOP_PREP_XACT_DTCInfo
        {
            get
            {
                // The prepare record's variable elements start at 0x40, with DTC data first; the
                // replication fields are shifted one element later than in a commit record.
                return getElement(0x40, 0);
            }
        }

        /// <summary>
        /// Gets replication begin LSN (LOP_PREP_XACT)
        ///
        /// Used in: LOP_PREP_XACT
        /// Record dependent
        /// </summary>
        [LogRecordProperty("Repl Begin LSN", LogOperation.LOP_PREP_XACT)]
        public LogLSN LOP_PREP_XACT_ReplBegLsn
        {
            get
            {
                byte[] lsnArray = getElement(0x40, 1);
                // Only a 10-byte element forms an LSN; any other length gives null.
                if (lsnArray.Length != 10)
                    return null;

                return new LogLSN(lsnArray);
            }
        }

        /// <summary>
        /// Gets replication server (LOP_PREP_XACT)
        ///
        /// Used in: LOP_PREP_XACT
        /// Record dependent
        /// </summary>
        [LogRecordProperty("Repl Server", LogOperation.LOP_PREP_XACT)]
        public string LOP_PREP_XACT_ReplServer
        {
            get
            {
                byte[] stringArray = getElement(0x40, 2);
                if (stringArray.Length == 0)
                    return string.Empty;

                return Encoding.Unicode.GetString(stringArray);
            }
        }

        /// <summary>
        /// Gets replication database (LOP_PREP_XACT)
        ///
        /// Used in: LOP_PREP_XACT
        /// Record dependent
        /// </summary>
        [LogRecordProperty("Repl Database", LogOperation.LOP_PREP_XACT)]
        public string LOP_PREP_XACT_ReplDatabase
        {
            get
            {
                byte[] stringArray = getElement(0x40, 3);
                if (stringArray.Length == 0)
                    return string.Empty;

                return Encoding.Unicode.GetString(stringArray);
            }
        }

        /// <summary>
        /// Gets replication marker (LOP_PREP_XACT)
        ///
        /// Used in: LOP_PREP_XACT
        /// Record dependent
        /// </summary>
        [LogRecordProperty("Marker", LogOperation.LOP_PREP_XACT)]
        public string LOP_PREP_XACT_Marker
        {
            get
            {
                byte[] stringArray = getElement(0x40, 4);
                if (stringArray.Length == 0)
                    return string.Empty;

                return Encoding.Unicode.GetString(stringArray);
            }
        }
        #endregion

        #region LOP_MARK_SAVEPOINT
        /// <summary>
        /// Gets previous saved point LSN (rp_PrevSsvpt) (LOP_MARK_SAVEPOINT)
        ///
        /// Used in: LOP_MARK_SAVEPOINT
        /// Record dependent
        /// </summary>
        [LogRecordProperty("Prev Savepoint LSN", LogOperation.LOP_MARK_SAVEPOINT)]
        public LogLSN LOP_MARK_SAVEPOINT_PrevLsn
        {
            get
            {
                using (MemoryLink data = m_reader.Memory.Read(m_dataOffset))
                {
                    // The previous savepoint LSN takes the 10 bytes at 0x18.
                    if (data.Length < (0x18 + 10))
                        return null;

                    int offset = 0x18;

                    return new LogLSN(data, offset);
                }
            }
        }

        /// <summary>
        /// Gets name of a save point (LOP_MARK_SAVEPOINT)
        ///
        /// Used in: LOP_MARK_SAVEPOINT
        /// Record dependent
        /// </summary>
        [LogRecordProperty("Savepoint Name", LogOperation.LOP_MARK_SAVEPOINT)]
        public string LOP_MARK_SAVEPOINT_Name
        {
            get
            {
                // The savepoint's variable elements start at 0x24: the name first, then the lock
                // token.
                byte[] stringArray = getElement(0x24, 0);
                if (stringArray.Length == 0)
                    return string.Empty;

                return Encoding.Unicode.GetString(stringArray);
            }
        }

        /// <summary>
        /// Gets a lock token associated with the new savepoint (LOP_MARK_SAVEPOINT)
        ///
        /// Used in: LOP_MARK_SAVEPOINT
        /// Record dependent
        /// </summary>
        [LogRecordProperty("Locking Token", LogOperation.LOP_MARK_SAVEPOINT)]
        public byte[] LOP_MARK_SAVEPOINT_LockingToken
        {
            get
            {
                return getElement(0x24, 1);
            }
        }
        #endregion

        #region LOP_FORGET_XACT
        /// <summary>
        /// Gets transaction's BeginLSN (LOP_FORGET_XACT)
        ///
        /// Used in: LOP_FORGET_XACT
        /// Record dependent
        /// </summary>
        [LogRecordProperty("Begin LSN", LogOperation.LOP_FORGET_XACT)]
        public LogLSN LOP_FORGET_XACT_BeginLsn
        {
            get
            {
                using (MemoryLink data = m_reader.Memory.Read(m_dataOffset))
                {
                    if (data.Length < (0x18 + 10))
                        return null;

                    int offset = 0x18;

                    return new LogLSN(data, offset);
                }
            }
        }
        #endregion

        #region LOP_xxx_FILE
        /// <summary>
        /// Gets file status
        ///
        /// Used in: LOP_CREATE_FILE, LOP_CREATE_FILE_70, LOP_DROP_FILE, LOP_DROP_FILE_70
        /// Record dependent
        /// </summary>
        [LogRecordProperty("File Status", LogOperation.LOP_CREATE_FILE, LogOperation.LOP_CREATE_FILE_70, LogOperation.LOP_DROP_FILE, LogOperation.LOP_DROP_FILE_70)]
        public uint LOP_CREATE_FILE_Status
        {
            get
            {
                // The file descriptor is one variable element from 0x1C and is accepted only at
                // exactly 4 + 2 + 522 + 258 = 786 bytes; any other size yields the default.
                byte[] data = getElement(0x1C, 0);

                if (data.Length != (1 * 4 + 1 * 2 + 261 * 2 + 129 * 2))
                    return 0;

                return DataReader.ReadInt32(data, 0);
            }
        }

        /// <summary>
        /// File ID
        ///
        /// Used in: LOP_CREATE_FILE, LOP_CREATE_FILE_70, LOP_DROP_FILE, LOP_DROP_FILE_70
        /// Record dependent
        /// </summary>
        [LogRecordProperty("File ID", LogOperation.LOP_CREATE_FILE, LogOperation.LOP_CREATE_FILE_70, LogOperation.LOP_DROP_FILE, LogOperation.LOP_DROP_FILE_70)]
        public ushort LOP_CREATE_FILE_FileId
        {
            get
            {
                byte[] data = getElement(0x1C, 0);

                if (data.Length != (1 * 4 + 1 * 2 + 261 * 2 + 129 * 2))
                    return 0;

                // The file ID is the 2-byte word right after the 4-byte status.
                return DataReader.ReadInt16(data, 4);
            }
        }

        /// <summary>
        /// File physical name
        ///
        /// Used in: LOP_CREATE_FILE, LOP_CREATE_FILE_70, LOP_DROP_FILE, LOP_DROP_FILE_70
        /// Record dependent
        /// </summary>
        [LogRecordProperty("Physical Name", LogOperation.LOP_CREATE_FILE, LogOperation.LOP_CREATE_FILE_70, LogOperation.LOP_DROP_FILE, LogOperation.LOP_DROP_FILE_70)]
        public string LOP_CREATE_FILE_PhysicalName
        {
            get
            {
                byte[] data = getElement(0x1C, 0);

                if (data.Length != (1 * 4 + 1 * 2 + 261 * 2 + 129 * 2))
                    return string.Empty;

                // The physical name is 261 UTF-16 characters starting at byte 6, padded with nulls
                // that are trimmed off.
                return Encoding.Unicode.GetString(data, 4 + 2, 261 * 2).TrimEnd('\0');
            }
        }

        /// <summary>
        /// File logical name
        ///
        /// Used in: LOP_CREATE_FILE, LOP_CREATE_FILE_70, LOP_DROP_FILE, LOP_DROP_FILE_70
        /// Record dependent
        /// </summary>
        [LogRecordProperty("Logical Name", LogOperation.LOP_CREATE_FILE, LogOperation.LOP_CREATE_FILE_70, LogOperation.LOP_DROP_FILE, LogOperation.LOP_DROP_FILE_70)]
        public string LOP_CREATE_FILE_LogicalName
        {
            get
            {
                byte[] data = getElement(0x1C, 0);

                if (data.Length != (1 * 4 + 1 * 2 + 261 * 2 + 129 * 2))
                    return string.Empty;

                // The logical name follows the physical name, at byte 6 + 522 = 528, and is 129
                // UTF-16 characters padded with nulls.
                return Encoding.Unicode.GetString(data, 4 + 2 + 261 * 2, 129 * 2).TrimEnd('\0');
            }
        }
        #endregion

    }

}
