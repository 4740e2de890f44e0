/*
 * Compares table rows by key or by all column values, and replays log record changes on a row's
 * byte image. TestOneRow decides whether two log records touch the same row. It uses key column
 * values when either object has a cluster key, and page and slot otherwise. ApplyChanges rewrites
 * a byte image forward (old to new values) or backward. For a flagged record it follows the
 * compensation record with the direction flipped, and it splices byte ranges through applyChanges.
 * The TableRow wrappers rebuild a row from the result with the original columns.
 */
using System;
using Quest.DatabaseReader.SqlServer.PL;

namespace Quest.LogReader.SqlServer.PL
{
	internal class RecordParser
	{
		/// <summary>
		/// Only columns with KeyId above 0 take part. With no such column, any two rows match.
		/// </summary>
		public static bool CompareByKeys(TableRow row1, TableRow row2, ColumnInfo[] columns)
		{
			foreach (ColumnInfo col in columns)
			{
				if (col.KeyId > 0)
				{
					object value1 = row1[col];
					object value2 = row2[col];
					if (!compareValues(value1, value2))
						return false;
				}
			}
			return true;
		}
        /// <summary>
        /// Same key test, but the second side is a KeyData, as built from a modify record.
        /// </summary>
        public static bool CompareByKeys(TableRow row1, KeyData row2, ColumnInfo[] columns)
        {
            foreach (ColumnInfo col in columns)
            {
                if (col.KeyId > 0)
                {
                    object value1 = row1[col];
                    object value2 = row2[col];
                    if (!compareValues(value1, value2))
                        return false;
                }
            }
            return true;
        }
        public static bool CompareByKeys(KeyData row1, KeyData row2, ColumnInfo[] columns)
        {
            foreach (ColumnInfo col in columns)
            {
                if (col.KeyId > 0)
                {
                    object value1 = row1[col];
                    object value2 = row2[col];
                    if (!compareValues(value1, value2))
                        return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Compares every listed column, key or not.
        /// </summary>
        public static bool CompareByColumns(TableRow row1, TableRow row2, ColumnInfo[] columns)
		{
			foreach (ColumnInfo col in columns)
			{
				object value1 = row1[col];
				object value2 = row2[col];
				if (!compareValues(value1, value2))
					return false;
			}
			return true;
		}

		/// <summary>
		/// Values must have the same runtime type, so Int32 5 and Int64 5 differ. Byte arrays are
		/// compared by length and content, and anything else with Equals.
		/// </summary>
		private static bool compareValues(object value1, object value2)
		{
			if (value1.GetType() != value2.GetType())
				return false;
			if (value1 is byte[])
			{
				byte[] bytes1 = (byte[])value1;
				byte[] bytes2 = (byte[])value2;
				if (bytes1.Length != bytes2.Length)
					return false;
				for (int i = 0; i < bytes1.Length; i++)
				{
					if (bytes1[i] != bytes2[i])
						return false;
				}
				return true;
			}
			else
				return value1.Equals(value2);
		}

		public static bool TestOneRow(LogRecord record1, LogRecord record2)
		{
			if (!record1.IsDataChangeOrRollback)
				return false;
			if (!record2.IsDataChangeOrRollback)
				return false;

			// Version 8 and below match on object ID; later versions match on allocation unit ID.
			if (record1.Reader.ServerVersion <= 8)
			{
				if (record1.ObjectID != record2.ObjectID)
					return false;
			}
			else
			{
				if (record1.AllocUnitID != record2.AllocUnitID)
					return false;
			}
			// Check whether columns have cluster key
			ObjectInfo objectInfo1 = record1.GetObjectInfo(false);
			ObjectInfo objectInfo2 = record2.GetObjectInfo(false);
			if (objectInfo1 == null || objectInfo2 == null)
				return false;
			if (objectInfo1.HasClusterKey || objectInfo2.HasClusterKey)
			{
				// Records carrying FLAG_HAS_4_BYTE_XACT_ID are replaced by their compensation
				// record. Without one, the pair cannot be matched.
				LogRecord lr1 = ((record1.FlagBits & LogFlag.FLAG_HAS_4_BYTE_XACT_ID) == 0) ? record1 : record1.CompensationRecord;
				LogRecord lr2 = ((record2.FlagBits & LogFlag.FLAG_HAS_4_BYTE_XACT_ID) == 0) ? record2 : record2.CompensationRecord;
				if (lr1 == null || lr2 == null)
					return false;
				// Key columns come from whichever object has a cluster key, the first one when
				// both do.
				ObjectInfo objectInfoInKey = (objectInfo1.HasClusterKey ? objectInfo1 : objectInfo2);
				switch (lr1.Operation)
				{
					case LogOperation.LOP_INSERT_ROWS:
					case LogOperation.LOP_DELETE_ROWS:
						{
							// Check whether key fields have the same values
							DataArea area1 = lr1.LOP_MODIFY_GetElementArea(0);
							// For insert and delete records, the row image is element 0 of the
							// record.
							TableRow row1 = new TableRow(lr1.Data, area1.Offset, area1.Length, objectInfo1.Columns);
							switch (lr2.Operation)
							{
								case LogOperation.LOP_INSERT_ROWS:
								case LogOperation.LOP_DELETE_ROWS:
									{
										DataArea area2 = lr2.LOP_MODIFY_GetElementArea(0);
										TableRow row2 = new TableRow(lr2.Data, area2.Offset, area2.Length, objectInfo2.Columns);
										return CompareByKeys(row1, row2, objectInfoInKey.Columns);
									}
								case LogOperation.LOP_MODIFY_ROW:
								case LogOperation.LOP_MODIFY_COLUMNS:
									{
										// For modify records, KeyData is built from element 2.
										KeyData keyData = new KeyData(lr2.Data, lr2.LOP_MODIFY_GetElementArea(2).Offset, objectInfo2.Columns);
										return CompareByKeys(row1, keyData, objectInfoInKey.Columns);
									}
							}
						}
						// Operation pairs not handled above fall through to false.
						break;
					case LogOperation.LOP_MODIFY_ROW:
					case LogOperation.LOP_MODIFY_COLUMNS:
						{
							KeyData keyData1 = new KeyData(lr1.Data, lr1.LOP_MODIFY_GetElementArea(2).Offset, objectInfo1.Columns);
							switch (lr2.Operation)
							{
								case LogOperation.LOP_INSERT_ROWS:
								case LogOperation.LOP_DELETE_ROWS:
									{
										// Check whether key fields have the same values
										DataArea area2 = lr2.LOP_MODIFY_GetElementArea(0);
										TableRow row2 = new TableRow(lr2.Data, area2.Offset, area2.Length, objectInfo2.Columns);
										return CompareByKeys(row2, keyData1, objectInfoInKey.Columns);
									}
								case LogOperation.LOP_MODIFY_ROW:
								case LogOperation.LOP_MODIFY_COLUMNS:
									{
										KeyData keyData2 = new KeyData(lr2.Data, lr2.LOP_MODIFY_GetElementArea(2).Offset, objectInfo2.Columns);
										return CompareByKeys(keyData1, keyData2, objectInfoInKey.Columns);
									}
							}
						}
						break;
				}
			}
			else
			{
				// Check whether records point to the same row in the table
				if (record1.PageID == record2.PageID && record1.SlotID == record2.SlotID)
					return true;
			}
			// Other operations, unequal keys, or a different page or slot give no match.
			return false;
		}

        /// <summary>
        /// Null means the change could not be applied, for example because an element is empty or
        /// an area lies past the end of the row bytes.
        /// </summary>
        public static TableRow ApplyChangesBackward(TableRow row, LogRecord record)
        {
            byte[] data = ApplyChanges(row.GetRecordData(), record, false, false);
            if (data == null)
                return null;
            return new TableRow(data, 0, data.Length, row.Columns);
        }

		public static TableRow ApplyChangesForward(TableRow row, LogRecord record)
		{
            byte[] data = ApplyChanges(row.GetRecordData(), record, true, false);
			if (data == null)
				return null;
			return new TableRow(data, 0, data.Length, row.Columns);
		}

        /// <summary>
        /// Forward turns old values into new ones, and backward does the reverse. When verify is
        /// set, each replaced range must first hold its expected old bytes, or the result is null.
        /// Operations not listed below, or records with too few elements, return data unchanged.
        /// </summary>
        public static byte[] ApplyChanges(byte[] data, LogRecord record, bool forward, bool verify)
		{
			// Apply changes
			if ((record.FlagBits & LogFlag.FLAG_HAS_4_BYTE_XACT_ID) != 0)
			{
				// A flagged record is applied through its compensation record in the opposite
				// direction. A missing compensation record is a failure only when verifying.
				LogRecord lr1 = record.CompensationRecord;
				if (lr1 == null)
				{
					if (verify)
						return null;
					else
                        return data;
				}
                return ApplyChanges(data, lr1, !forward, verify);
			}
			switch (record.Operation)
			{
				case LogOperation.LOP_MODIFY_ROW:
					{
						// Element 0 holds the old bytes and element 1 the new ones, both at
						// LOP_MODIFY_ROW_Offset.
						if (record.LOP_MODIFY_ElementCount >= 2)
						{
                            if (record.LOP_MODIFY_GetElementArea(0).IsEmpty || record.LOP_MODIFY_GetElementArea(1).IsEmpty)
                                return null;
							byte[] oldBytes = record.LOP_MODIFY_GetElement(0);
							byte[] newBytes = record.LOP_MODIFY_GetElement(1);
							int offset = record.LOP_MODIFY_ROW_Offset;
							DataArea area1 = new DataArea(offset, oldBytes.Length);
							DataArea area2 = new DataArea(offset, newBytes.Length);
							if (forward)
                                data = applyChanges(data, oldBytes, area1, newBytes, area2, verify);
							else
                                data = applyChanges(data, newBytes, area2, oldBytes, area1, verify);
                            if (data == null)
                                return null;
						}
						break;
					}
				case LogOperation.LOP_MODIFY_COLUMNS:
					{
                        if (record.LOP_MODIFY_ElementCount >= 5)
                        {
                            if (record.LOP_MODIFY_GetElementArea(0).IsEmpty || record.LOP_MODIFY_GetElementArea(1).IsEmpty)
                                return null;
                            // Element 0 holds 4 bytes per changed column: a 2-byte old offset,
                            // then a 2-byte new offset.
                            byte[] offsets = record.LOP_MODIFY_GetElement(0);
                            record.LOP_MODIFY_GetElement(1);
                            int pos;
                            // Old/new value pairs start at element 3 on version 8 and below, and
                            // at element 4 on later versions.
                            if (record.Reader.ServerVersion <= 8)
                                pos = 3;
                            else
                                pos = 4;
                            // Example: 8 elements starting at 4 give 2 pairs, elements 4 and 5,
                            // then 6 and 7.
                            int count = (record.LOP_MODIFY_ElementCount - pos) / 2;
                            byte[][] oldData = new byte[count][];
                            byte[][] newData = new byte[count][];
                            DataArea[] oldArea = new DataArea[count];
                            DataArea[] newArea = new DataArea[count];
                            for (int i = 0; i < count; i++)
                            {
                                if (record.LOP_MODIFY_GetElementArea(pos + i * 2).IsEmpty || record.LOP_MODIFY_GetElementArea(pos + i * 2 + 1).IsEmpty)
                                    return null;
                                byte[] oldBytes = record.LOP_MODIFY_GetElement(pos + i * 2);
                                byte[] newBytes = record.LOP_MODIFY_GetElement(pos + i * 2 + 1);
                                DataArea area1 = new DataArea(DataReader.ReadInt16(offsets, i * 4), oldBytes.Length);
                                DataArea area2 = new DataArea(DataReader.ReadInt16(offsets, i * 4 + 2), newBytes.Length);
                                oldData[i] = oldBytes;
                                newData[i] = newBytes;
                                oldArea[i] = area1;
                                newArea[i] = area2;
                            }
                            if (forward)
                            {
                                data = applyChanges(data, oldData, oldArea, newData, newArea, verify);
                                if (data == null)
                                    return null;
                            }
                            else
                            {
                                data = applyChanges(data, newData, newArea, oldData, oldArea, verify);
                                if (data == null)
                                    return null;
                            }
                        }
						break;
					}
				case LogOperation.LOP_MODIFY_HEADER:
					{
                        if (record.LOP_MODIFY_ElementCount >= 2)
                        {
                            byte[] oldBytes = record.LOP_MODIFY_GetElement(0);
                            byte[] newBytes = record.LOP_MODIFY_GetElement(1);
                            int offset = record.LOP_MODIFY_HEADER_Offset;
                            DataArea area1 = new DataArea(offset, oldBytes.Length);
                            DataArea area2 = new DataArea(offset, newBytes.Length);
                            if (forward)
                                data = applyChanges(data, oldBytes, area1, newBytes, area2, verify);
                            else
                                data = applyChanges(data, newBytes, area2, oldBytes, area1, verify);
                            if (data == null)
                                return null;
                        }
						break;
					}
				case LogOperation.LOP_SET_BITS:
					{
                        // Bit n lives in byte n/8 at position n%8, lowest bit first. Example:
                        // FirstBit 10 with BitCount 3 touches bits 2, 3 and 4 of byte 1 (masks
                        // 0x04, 0x08, 0x10).
                        int bits = record.LOP_SET_BITS_FirstBit;
                        for (int i = 0; i < record.LOP_SET_BITS_BitCount; i++)
                        {
                            byte mask = (byte)(1 << (bits % 8));
                            // A bit is set when going forward to value 1 or when undoing a clear;
                            // otherwise it is cleared. This case changes the passed array itself
                            // instead of building a new one.
                            if ((record.LOP_SET_BITS_BitValue == 1 && forward) || record.LOP_SET_BITS_BitValue == 0 && !forward)
                                data[bits / 8] |= mask;
                            else
                                data[bits / 8] &= (byte)~mask;
                            bits++;
                        }
						break;
					}
				case LogOperation.LOP_ROOT_CHANGE:
					{
                        // A root pointer is 6 bytes: a 4-byte page number followed by a 2-byte
                        // file ID. Old and new pointers sit at the same offset.
                        DataArea area1 = new DataArea(record.LOP_ROOT_CHANGE_Offset, 6);
                        byte[] old = new byte[6];
                        DataReader.WriteInt32(old, 0, (uint)record.LOP_ROOT_CHANGE_OldPageId.PageNo);
                        DataReader.WriteInt16(old, 4, (ushort)record.LOP_ROOT_CHANGE_OldPageId.FileID);
                        DataArea area2 = new DataArea(record.LOP_ROOT_CHANGE_Offset, 6);
                        byte[] new1 = new byte[6];
                        DataReader.WriteInt32(new1, 0, (uint)record.LOP_ROOT_CHANGE_NewPageId.PageNo);
                        DataReader.WriteInt16(new1, 4, (ushort)record.LOP_ROOT_CHANGE_NewPageId.FileID);
                        if (forward)
                            data = applyChanges(data, old, area1, new1, area2, verify);
                        else
                            data = applyChanges(data, new1, area2, old, area1, verify);
                        if (data == null)
                            return null;
						break;
					}
			}
			return data;
		}

		private static byte[] applyChanges(byte[] data, byte[] oldData, DataArea oldArea, byte[] newData, DataArea newArea, bool verify)
		{
			return applyChanges(data, new byte[][] {oldData}, new DataArea[] {oldArea}, new byte[][] {newData}, new DataArea[] {newArea}, verify);
		}

		/// <summary>
		/// Areas are applied in array order, so they must be ascending and non-overlapping. Only
		/// the offsets of the replaced areas are used; the replacements contribute their bytes and
		/// lengths.
		/// </summary>
		private static byte[] applyChanges(byte[] data, byte[][] oldData, DataArea[] oldArea, byte[][] newData, DataArea[] newArea, bool verify)
		{
			if (verify)
			{
				for (int i = 0; i < oldArea.Length; i++)
				{
					if (oldArea[i].Offset + oldArea[i].Length > data.Length)
						return null;
					for (int j = 0; j < oldArea[i].Length; j++)
					{
                        if (data[oldArea[i].Offset + j] != oldData[i][j])
							return null;
					}
				}
			}
			int oldLen = 0;
			int newLen = 0;
			for (int i = 0; i < oldArea.Length; i++)
			{
				// Any replaced area ending past the data makes the whole change fail.
				if (oldArea[i].Offset + oldArea[i].Length > data.Length)
					return null;
				oldLen += oldArea[i].Length;
				newLen += newArea[i].Length;
			}
			// Example: 20 bytes, with the area at offset 4 and length 2 replaced by 5 bytes, give
			// 23 bytes. Bytes 0-3 are copied, the new bytes fill 4-8, and source bytes 6-19 go to
			// 9-22.
			int dataLen = data.Length - oldLen + newLen;
			byte[] newData1 = new byte[dataLen];
			int src = 0;
			int dst = 0;
			for (int i = 0; i < oldArea.Length; i++)
			{
				// Copies the unchanged bytes up to the next replaced area.
				while (src < oldArea[i].Offset)
				{
					newData1[dst] = data[src];
					src++;
					dst++;
				}
				for (int j = 0; j < newArea[i].Length; j++)
					newData1[dst + j] = newData[i][j];
				src += oldArea[i].Length;
				dst += newArea[i].Length;
			}
			// Copies the tail after the last area.
			while (src < data.Length)
			{
				newData1[dst] = data[src];
				src++;
				dst++;
			}

			// Return
			return newData1; 
		}
	}
}
