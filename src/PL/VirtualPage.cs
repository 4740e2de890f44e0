/*
 * Rebuilds a database page in memory from log records and tracks its state as log records are
 * replayed forward (redo) or backward (undo). The page is kept as raw header bytes plus a list of
 * rows indexed by slot, where a null entry marks a slot with no live row. A page can start from an
 * existing Page, from a format-page log record or from a bare page id and type.
 * ApplyChangesForward and ApplyChangesBackward then act only on records whose PageID matches this
 * page, check that the slot is in the state the record expects, edit header or rows, and write an
 * LSN into the header. Any mismatch throws an Exception carrying the reconstruct error text.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;

using Quest.DatabaseReader.SqlServer.PL;

namespace Quest.LogReader.SqlServer.PL
{
  /// <summary>
  /// Represents a page, that is reconstructed using pageInit and pageHeader operations.
  /// </summary>
  class VirtualPage : Page
  {
    /// <summary>
    /// Raw bytes of the page header; every edit (format fields, LSN, header-modify records, slot
    /// count) goes into this array, and Header parses it again on each read.
    /// </summary>
    private byte[] m_header;
    private PAGE_ID m_pageId;
    /// <summary>
    /// One entry per slot, with the list index equal to the slot id; Insert and RemoveAt shift the
    /// slot numbers of every later row.
    /// </summary>
    private List<PageRow> m_rows = new List<PageRow>();

    /// <summary>
    /// For DBCC Pages reader.
    /// </summary>
    public VirtualPage(Page page, IRowReader reader)
    {
      // The reader is used only to follow forwarding stubs found in the source page's rows.
      m_pageId = page.Header.PageID;
      initialize(page, reader);
    }

    /// <summary>
    /// Initialize the virtual page based on PageInit record (type LOP_FORMAT_PAGE)
    /// </summary>
    public VirtualPage(LogRecord record)
    {
      // Only LOP_FORMAT_PAGE records are accepted; any other operation throws
      // InvalidCastException.
      if (record.Operation != LogOperation.LOP_FORMAT_PAGE)
        throw new InvalidCastException(Settings.GetString("Error_InvalidPageInit"));

      m_pageId = record.PageID;

      // When the record yields a full page, that page is copied; otherwise a header is assembled
      // from the record's individual fields.
      Page page = record.LOP_FORMAT_PAGE_GetPage();
      if (page != null)
      {
        initialize(page, null);
      }
      else
      {
        // Starts as an all-zero array the marshalled size of PAGE_HEADER; only the bytes written
        // below get values (type at 1, level at 3, min length at 14, previous page at 8, next page
        // at 16, page id at 32).
        m_header = new byte[Marshal.SizeOf(typeof(PAGE_HEADER))];

        m_header[1] = (byte)record.LOP_FORMAT_PAGE_PageType;
        m_header[3] = record.LOP_FORMAT_PAGE_Level;
        DataReader.WriteInt16(m_header, 14, record.LOP_FORMAT_PAGE_MinLength);
        DataReader.WriteStruct(m_header, 16, record.LOP_FORMAT_PAGE_NextPageId);
        DataReader.WriteStruct(m_header, 8, record.LOP_FORMAT_PAGE_PrevPageId);
        DataReader.WriteStruct(m_header, 32, record.PageID);

        setPageLsn(record.CurrentLSN);

        // IAM pages get two rows, of 94 and 7992 bytes, each with its own length written as an
        // Int16 at byte 2; PFS pages get one row and other page types start with none.
        if (record.LOP_FORMAT_PAGE_PageType == PageType.IAM_PAGE)
        {
          byte[] pfsHeader = new byte[94];
          DataReader.WriteInt16(pfsHeader, 2, 94);
          // Only the format-record path fills the sequence number (offset 4) and start page
          // (offset 40) of the first row.
          DataReader.WriteInt32(pfsHeader, 4, record.LOP_FORMAT_PAGE_PageSeq);
          DataReader.WriteStruct(pfsHeader, 40, record.LOP_FORMAT_PAGE_StartPageId);

          //row 1 is located after the page header
          m_rows.Add(new PageRow(pfsHeader, 0, pfsHeader.Length));

          byte[] data = new byte[7992]; //row 2 is the data itself

          DataReader.WriteInt16(data, 2, 7992);
          m_rows.Add(new PageRow(data, 0, data.Length));
        }
        else if (record.LOP_FORMAT_PAGE_PageType == PageType.PFS_PAGE)
        {
          // Single PFS row of 8092 bytes whose length field at byte 2 matches its size.
          byte[] pfsHeader = new byte[8092];
          DataReader.WriteInt16(pfsHeader, 2, 8092);
          m_rows.Add(new PageRow(pfsHeader, 0, pfsHeader.Length));
        }
      }
    }

    /// <summary>
    /// Builds a blank page of the given type with no LSN and no previous or next page; rows follow
    /// the same layout as the format-record branch, without sequence or start page values.
    /// </summary>
    public VirtualPage(PAGE_ID pageId, PageType type)
    {
      m_pageId = pageId;

      m_header = new byte[Marshal.SizeOf(typeof(PAGE_HEADER))];
      m_header[1] = (byte)type;
      DataReader.WriteStruct(m_header, 32, pageId);

      if (type == PageType.IAM_PAGE)
      {
        byte[] pfsHeader = new byte[94];
        DataReader.WriteInt16(pfsHeader, 2, 94); //row size is 94 bytes
        m_rows.Add(new PageRow(pfsHeader, 0, pfsHeader.Length));

        byte[] data = new byte[7992]; //row 2 is the data itself

        DataReader.WriteInt16(data, 2, 7992); //row size is 7992 bytes
        m_rows.Add(new PageRow(data, 0, data.Length));
      }
      else if (type == PageType.PFS_PAGE)
      {
        byte[] pfsHeader = new byte[8092];
        DataReader.WriteInt16(pfsHeader, 2, 8092);
        m_rows.Add(new PageRow(pfsHeader, 0, pfsHeader.Length));
      }
    }

    private void initialize(Page page, IRowReader reader)
    {
      // The header is copied byte for byte, so any field the source page carries, including slot
      // count and LSN, is kept until a later record overwrites it.
      m_header = new byte[Marshal.SizeOf(page.Header)];
      DataReader.WriteStruct(m_header, 0, page.Header);

      // Empty slots stay as null entries so list indexes keep matching slot ids.
      for (int i = 0; i < page.Header.SlotCount; i++)
      {
        PageRow row = page.GetRow(i);

        if (row != null)
        {
          // A forwarding stub is replaced by the row it points to, fetched through the reader,
          // while the forwarded record itself is nulled at its own slot, so each moved row shows
          // up once, under the stub's slot.
          if (row.RowType == RecordType.FORWARDING_STUB)
          {
            ForwardingStubRow stub = new ForwardingStubRow(row);
            row = reader.GetRow(stub.ForwardTo);
          }
          else if (row.RowType == RecordType.FORWARDED_RECORD)
            row = null;
        }

        m_rows.Add(row);
      }
    }

    /// <summary>
    /// There is no contiguous page image; rows are read through GetRow and ExtractRow.
    /// </summary>
    public override byte[] Data
    {
      get
      {
        return null;
      }
    }

    /// <summary>
    /// Returns the live array; the slot count at offset 22 is refreshed only when Header is read.
    /// </summary>
    public byte[] HeaderData
    {
      get
      {
        return m_header;
      }
    }

    public override PAGE_HEADER Header
    {
      get
      {
        //Normally m_rows.Count column is updated when the header is extracted 
        //from records. But if the page doesn't get any updated nor RID lookups 
        //then it'll never be updated, thus this is how to fix the problem.
        DataReader.WriteInt16(m_header, 22, (ushort)m_rows.Count);
        // ReadStruct builds a new struct from the bytes, so editing the returned value does not
        // change m_header.
        return (PAGE_HEADER)DataReader.ReadStruct(m_header, 0, typeof(PAGE_HEADER));
      }
    }

    public override PageRow GetRow(int slotId)
    {
      // Slot ids past the end give null, the same as an empty slot.
      if (slotId >= m_rows.Count)
        return null;

      return m_rows[slotId];
    }

    public override PageRow ExtractRow(int slotId)
    {
      if (slotId >= m_rows.Count)
        return null;

      PageRow row = m_rows[slotId];

      if (row == null)
        return null;

      // Copies just the row's bytes into a new array starting at 0, so callers can change it
      // without touching the page; for example, a row at offset 100 with length 30 becomes a
      // 30-byte array with Offset 0.
      byte[] extracted = DataReader.ExtractBytes(row.Data, row.Offset, row.Length);
      return new PageRow(extracted, 0, extracted.Length);
    }

    /// <summary>
    /// Redo: operations not listed below and records for other pages are ignored; header changes do
    /// not update the page LSN.
    /// </summary>
    public void ApplyChangesForward(LogRecord record)
    {
      switch (record.Operation)
      {
        case LogOperation.LOP_MODIFY_HEADER:
          {
            if (record.PageID == m_pageId)
            {
              // The true flag selects the forward direction; a null result means the change could
              // not be applied.
              m_header = RecordParser.ApplyChanges(m_header, record, true, true);

              if (m_header == null)
                throw new Exception(Settings.GetString("Error_InvalidPageReconstruct", m_pageId));
            }
          } break;

        case LogOperation.LOP_MODIFY_ROW:
        case LogOperation.LOP_MODIFY_COLUMNS:
        case LogOperation.LOP_SET_BITS:
        case LogOperation.LOP_ROOT_CHANGE:
          {
            if (record.PageID == m_pageId)
            {
              // The slot must already exist and hold a row, otherwise replay state does not match
              // the record.
              if (record.SlotID >= m_rows.Count)
                throw new Exception(Settings.GetString("Error_InvalidPageReconstruct", m_pageId));

              PageRow oldRow = m_rows[record.SlotID];

              if (oldRow == null)
                throw new Exception(Settings.GetString("Error_InvalidPageReconstruct", m_pageId));

              PageRow newRow;

              // PFS row changes are patched in place: element 1 is copied into the existing row
              // buffer at row offset plus modify offset, so with offset 0, modify offset 10 and
              // two bytes, bytes 10 and 11 change; the same PageRow object is kept, and anything
              // sharing that buffer sees the change.
              if (record.Context == LogContext.LCX_PFS && record.Operation == LogOperation.LOP_MODIFY_ROW)
              {
                byte[] newData = record.LOP_MODIFY_GetElement(1);

                for (int i = 0; i < newData.Length; i++)
                  oldRow.Data[oldRow.Offset + record.LOP_MODIFY_ROW_Offset + i] = newData[i];

                newRow = oldRow;
              }
              else
              {
                //parsers don't work well if they don't start at the beginning
                byte[] source;
                // A row stored inside a larger buffer is copied out first so the parser sees the
                // record starting at index 0.
                if (oldRow.Offset > 0)
                  source = oldRow.GetRecordData();
                else
                  source = oldRow.Data;

                byte[] row = RecordParser.ApplyChanges(source, record, true, true);

                if (row == null)
                  throw new Exception(Settings.GetString("Error_InvalidPageReconstruct", m_pageId));

                newRow = new PageRow(row, 0, row.Length);
              }

              m_rows[record.SlotID] = newRow;
              // Forward replay stamps the record's own LSN as the page LSN.
              setPageLsn(record.CurrentLSN);
            }
          } break;

        case LogOperation.LOP_INSERT_ROWS:
          {
            if (record.PageID == m_pageId)
            {
              PageRow newRow;

              //split information is saved LOP_INSERT instead of LOP_MODIFY
              if ((record.FlagBits & LogFlagBits.ForwardLogOperation) == 0)
              {
                // The new row points into the record's Data buffer without copying.
                DataArea newData = record.LOP_MODIFY_GetElementArea(0);
                newRow = new PageRow(record.Data, newData.Offset, newData.Length);
              }
              else
              {
                // When the forward-operation flag is set, the row bytes come from the compensation
                // record, which must be present.
                if (record.CompensationRecord == null)
                  throw new Exception(Settings.GetString("Error_InvalidPageReconstruct", m_pageId));

                DataArea newData = record.CompensationRecord.LOP_MODIFY_GetElementArea(0);
                newRow = new PageRow(record.CompensationRecord.Data, newData.Offset, newData.Length);
              }

              // Clustered inserts either replace the slot (with expunge) or insert at SlotID and
              // push later rows down; SlotID equal to Count appends.
              if (record.Context == LogContext.LCX_CLUSTERED)
              {
                if ((record.LOP_INSERT_ROWS_InsType & InsDelType.WithExpunge) != 0)
                {
                  //LCX_CLUSTERED and with expunge makes old row dissappear
                  if (m_rows.Count <= record.SlotID)
                    throw new Exception(Settings.GetString("Error_InvalidPageReconstruct", m_pageId));

                  m_rows[record.SlotID] = newRow;
                }
                else
                {
                  //LCX_CLUSTERED makes rows moved down
                  if (m_rows.Count < record.SlotID)
                    throw new Exception(Settings.GetString("Error_InvalidPageReconstruct", m_pageId));

                  m_rows.Insert(record.SlotID, newRow);
                }
              }
              else
              {
                // Other contexts append when SlotID equals Count or fill an empty slot; with 3
                // rows, slot 3 appends, while slot 1 holding a row throws.
                if (m_rows.Count == record.SlotID)
                  m_rows.Add(newRow);
                //other contexts leaves slots as they are
                else if (m_rows.Count > record.SlotID)
                {
                  if (m_rows[record.SlotID] != null)
                    throw new Exception(Settings.GetString("Error_InvalidPageReconstruct", m_pageId));

                  m_rows[record.SlotID] = newRow;
                }
                else
                  throw new Exception(Settings.GetString("Error_InvalidPageReconstruct", m_pageId));
              }

              setPageLsn(record.CurrentLSN);
            }
          }
          break;

        case LogOperation.LOP_DELETE_ROWS:
          {
            if (record.PageID == m_pageId)
            {
              //marks row as deleted
              if (m_rows.Count <= record.SlotID)
                throw new Exception(Settings.GetString("Error_InvalidPageReconstruct", m_pageId));

              if (m_rows[record.SlotID] == null)
                throw new Exception(Settings.GetString("Error_InvalidPageReconstruct", m_pageId));

              // Delete only empties the slot; the slot itself is removed later by an expunge
              // record.
              m_rows[record.SlotID] = null;
              setPageLsn(record.CurrentLSN);
            }
          }
          break;

        case LogOperation.LOP_EXPUNGE_ROWS:
          {
            if (record.PageID == m_pageId)
            {
              //removes row
              if (m_rows.Count <= record.SlotID)
                throw new Exception(Settings.GetString("Error_InvalidPageReconstruct", m_pageId));

              // Expunge needs the slot already emptied by a delete; removing it shifts every later
              // row up one slot.
              if (m_rows[record.SlotID] != null)
                throw new Exception(Settings.GetString("Error_InvalidPageReconstruct", m_pageId));

              m_rows.RemoveAt(record.SlotID);
              setPageLsn(record.CurrentLSN);
            }
          }
          break;

        case LogOperation.LOP_DELETE_SPLIT:
          {
            if (record.PageID == m_pageId)
            {
              // Every removal happens at SlotID because each removal slides the next row into it;
              // with 5 rows, SlotID 2 and RowCount 3, rows 2, 3 and 4 go and 2 rows remain.
              int rowsDeleted = record.LOP_DELETE_SPLIT_RowCount;

              //when page splits the last row on the half goes out - delete every row after it
              for (int i = 0; i < rowsDeleted; i++)
              {
                if (m_rows.Count <= record.SlotID)
                  throw new Exception(Settings.GetString("Error_InvalidPageReconstruct", m_pageId));

                if (m_rows[record.SlotID] == null)
                  throw new Exception(Settings.GetString("Error_InvalidPageReconstruct", m_pageId));

                m_rows.RemoveAt(record.SlotID);
              }

              setPageLsn(record.CurrentLSN);
            }
          }
          break;
      }
    }

    /// <summary>
    /// Undo: each case checks that the slot holds the state the record left behind, then restores
    /// the state before it, and stamps the record's previous page LSN.
    /// </summary>
    public void ApplyChangesBackward(LogRecord record)
    {
      switch (record.Operation)
      {
        case LogOperation.LOP_MODIFY_HEADER:
          {
            if (record.PageID == m_pageId)
            {
              // The false flag makes the parser apply the before-image.
              m_header = RecordParser.ApplyChanges(m_header, record, false, true);

              if (m_header == null)
                throw new Exception(Settings.GetString("Error_InvalidPageReconstruct", m_pageId));
            }
          } break;

        case LogOperation.LOP_MODIFY_ROW:
        case LogOperation.LOP_MODIFY_COLUMNS:
        case LogOperation.LOP_SET_BITS:
        case LogOperation.LOP_ROOT_CHANGE:
          {
            if (record.PageID == m_pageId)
            {
              if (m_rows.Count <= record.SlotID)
                throw new Exception(Settings.GetString("Error_InvalidPageReconstruct", m_pageId));

              PageRow oldRow = m_rows[record.SlotID];

              if (oldRow == null)
                throw new Exception(Settings.GetString("Error_InvalidPageReconstruct", m_pageId));

              PageRow newRow;

              if (record.Context == LogContext.LCX_PFS && record.Operation == LogOperation.LOP_MODIFY_ROW)
              {
                // Element 0 holds the bytes the PFS row had before the change.
                byte[] newData = record.LOP_MODIFY_GetElement(0);
                for (int i = 0; i < newData.Length; i++)
                  oldRow.Data[oldRow.Offset + record.LOP_MODIFY_ROW_Offset + i] = newData[i];

                newRow = oldRow;
              }
              else
              {
                //parsers don't work well if they don't start at the beginning
                byte[] source;
                if (oldRow.Offset > 0)
                  source = oldRow.GetRecordData();
                else
                  source = oldRow.Data;

                byte[] row = RecordParser.ApplyChanges(source, record, false, true);

                if (row == null)
                  throw new Exception(Settings.GetString("Error_InvalidPageReconstruct", m_pageId));

                newRow = new PageRow(row, 0, row.Length);
              }

              m_rows[record.SlotID] = newRow;
              setPageLsn(record.PreviousPageLSN);
            }
          } break;

        case LogOperation.LOP_INSERT_ROWS:
          {
            if (record.PageID == m_pageId)
            {
              // The slot must hold the inserted row before it can be taken away.
              if (m_rows.Count <= record.SlotID)
                throw new Exception(Settings.GetString("Error_InvalidPageReconstruct", m_pageId));

              if (m_rows[record.SlotID] == null)
                throw new Exception(Settings.GetString("Error_InvalidPageReconstruct", m_pageId));

              if (record.Context == LogContext.LCX_CLUSTERED)
              {
                if ((record.LOP_INSERT_ROWS_InsType & InsDelType.WithExpunge) != 0)
                {
                  //LCX_CLUSTERED and with expunge makes row dissappear
                  m_rows[record.SlotID] = null;
                }
                else
                {
                  //LCX_CLUSTERED makes other rows from top slide down
                  m_rows.RemoveAt(record.SlotID);
                }
              }
              else
              {
                //other contexts leave rows in the same slot
                m_rows[record.SlotID] = null;
              }

              setPageLsn(record.PreviousPageLSN);
            }
          } break;

        case LogOperation.LOP_DELETE_ROWS:
          {
            //revert mark as ghost
            if (record.PageID == m_pageId)
            {
              PageRow newRow;

              //split information is saved LOP_INSERT instead of LOP_MODIFY
              if ((record.FlagBits & LogFlagBits.ForwardLogOperation) == 0)
              {
                // The deleted row's bytes come from the record and are put back in place of the
                // empty slot.
                DataArea newData = record.LOP_MODIFY_GetElementArea(0);
                newRow = new PageRow(record.Data, newData.Offset, newData.Length);
              }
              else
              {
                if (record.CompensationRecord == null)
                  throw new Exception(Settings.GetString("Error_InvalidPageReconstruct", m_pageId));

                DataArea newData = record.CompensationRecord.LOP_MODIFY_GetElementArea(0);
                newRow = new PageRow(record.CompensationRecord.Data, newData.Offset, newData.Length);
              }

              // Mark-as-ghost deletes kept their slot, so the slot must exist and be empty; other
              // contexts follow the same append-or-fill rules as a forward insert.
              if (record.Context == LogContext.LCX_MARK_AS_GHOST)
              {
                if (m_rows.Count <= record.SlotID)
                  throw new Exception(Settings.GetString("Error_InvalidPageReconstruct", m_pageId));

                if (m_rows[record.SlotID] != null)
                  throw new Exception(Settings.GetString("Error_InvalidPageReconstruct", m_pageId));

                m_rows[record.SlotID] = newRow;
              }
              else
              {
                //other contexts leaves slots as they are
                if (m_rows.Count == record.SlotID)
                  m_rows.Add(newRow);
                else if (m_rows.Count > record.SlotID)
                {
                  if (m_rows[record.SlotID] != null)
                    throw new Exception(Settings.GetString("Error_InvalidPageReconstruct", m_pageId));

                  m_rows[record.SlotID] = newRow;
                }
                else
                  throw new Exception(Settings.GetString("Error_InvalidPageReconstruct", m_pageId));
              }

              setPageLsn(record.PreviousPageLSN);
            }
          } break;

        case LogOperation.LOP_EXPUNGE_ROWS:
          {
            //revert expunge
            if (record.PageID == m_pageId)
            {
              // SlotID may equal Count, which appends; the empty placeholder is filled when the
              // matching delete is undone.
              if (record.SlotID > m_rows.Count)
                throw new Exception(Settings.GetString("Error_InvalidPageReconstruct", m_pageId));

              m_rows.Insert(record.SlotID, null);
              setPageLsn(record.PreviousPageLSN);
            }
          } break;

        case LogOperation.LOP_DELETE_SPLIT:
          {
            if (record.PageID == m_pageId)
            {
              if (record.SlotID > m_rows.Count)
                throw new Exception(Settings.GetString("Error_InvalidPageReconstruct", m_pageId));

              int rowsDeleted = record.LOP_DELETE_SPLIT_RowCount;

              //when page splits the last row on the half goes out - delete every row after it
              for (int i = 0; i < rowsDeleted; i++)
                m_rows.Insert(record.SlotID, null);

              setPageLsn(record.PreviousPageLSN);
            }
          } break;
      }
    }

    private void setPageLsn(LogLSN lsn)
    {
      // The page LSN lives at header offset 40, where the format-record constructor also writes
      // it.
      DataReader.WriteStruct(m_header, 40, lsn.ToSqlLsn());
    }
  }
}
