/*
 * Builds ObjectInfo descriptions of catalog objects from table rows for two server layouts, and
 * turns ObjectType values into display names. Each row constructor copies id, name, parent, status
 * and creation time from the object row, maps the one- or two-letter type code to an ObjectType
 * with a system flag, takes the owner from the user row and copies the column list. The 2005 form
 * reads different column names and gets its cluster-key flag from a later SetIndexInfo call, while
 * the 2000 form derives it from the status bits. Clone keeps the derived type by calling the base
 * copy constructor.
 */
using System;

using System.Collections.Generic;
using Quest.DatabaseReader.SqlServer.PL;

namespace Quest.LogReader.SqlServer.PL
{
	/// <summary>
	/// Represents object type.
	/// </summary>
	public class ObjectTypeName
	{
		private ObjectType m_value;
		public ObjectTypeName(ObjectType value)
		{
			m_value = value;
		}
		public ObjectType Value
		{
			get { return m_value; }
		}
		public override string ToString()
		{
			return GetObjectTypeName(m_value);
		}
		/// <summary>
		/// A type without an explicit name falls back to the enum member's own text. All three
		/// trigger kinds render as TRIGGER, and Type renders as UDDT.
		/// </summary>
		public static string GetObjectTypeName(ObjectType type)
		{
			switch (type)
			{
				case ObjectType.CheckConstaraint:
					return "CHECK CONSTRAINT";
				case ObjectType.DefaultConstaraint:
					return "DEFAULT CONSTRAINT";
				case ObjectType.ForeignKey:
					return "FOREIGN KEY";
				case ObjectType.PrimaryKey:
					return "PRIMARY KEY";
				case ObjectType.Log:
					return "LOG";
				case ObjectType.StoredProcedure:
					return "STORED PROCEDURE";
				case ObjectType.ReplicationProcedure:
					return "REPLICATION PROCEDURE";
				case ObjectType.ExtendedProcedure:
					return "EXTENDED PROCEDURE";
				case ObjectType.ScalarFunction:
					return "SCALAR FUNCTION";
				case ObjectType.InlineFunction:
					return "INLINE FUNCTION";
				case ObjectType.TableFunction:
					return "TABLE FUNCTION";
				case ObjectType.Rule:
					return "RULE";
				case ObjectType.Trigger:
				case ObjectType.TriggerDatabase:
				case ObjectType.TriggerServer:
					return "TRIGGER";
				case ObjectType.SystemTable:
					return "SYSTEM TABLE";
				case ObjectType.UserTable:
					return "USER TABLE";
				case ObjectType.View:
					return "VIEW";
				case ObjectType.Index:
					return "INDEX";
				case ObjectType.Type:
					return "UDDT";
				case ObjectType.Statistics:
					return "STATISTICS";
			}
			return type.ToString();
		}
	}
	/// <summary>
	/// Represents object information for SQL Server 2005.
	/// </summary>
	public class ObjectInfo_2005 : ObjectInfo
	{
		protected internal ObjectInfo_2005()
		{
		}
		private ObjectInfo_2005(ObjectInfo_2005 source, bool headOnly)
			: base(source, headOnly)
		{
		}
		internal ObjectInfo_2005(TableRow objrow, TableRow usrrow, List<ColumnInfo> columns)
		{
			// Row values go through Convert, so a DBNull in id, pid or status makes the conversion
			// throw rather than default.
			m_id = Convert.ToInt32(objrow["id"]);
			m_name = objrow["name"].ToString();
			m_parentId = Convert.ToInt32(objrow["pid"]);
			m_status = Convert.ToInt32(objrow["status"]);
			// m_encrypted and m_notForRepl each come from one status bit, 65536 and 512 here.
			m_encrypted = ((m_status & 65536) != 0);
			m_notForRepl = ((m_status & 512) != 0);
			// determine object type
			switch (objrow["type"].ToString().Trim().ToUpper())
			{
				// The type code is trimmed and upper-cased before matching, so "u " maps to
				// UserTable. Unknown codes give Unknown with a non-system flag.
				case "C":// check constraint
					m_type = ObjectType.CheckConstaraint;
					m_system = false;
					break;
				case "D": // deafult constraint
					m_type = ObjectType.DefaultConstaraint;
					m_system = false;
					break;
				case "F":// foreign key constraint
					m_type = ObjectType.ForeignKey;
					m_system = false;
					break;
				case "FN": // scalar function
					m_type = ObjectType.ScalarFunction;
					m_system = false;
					break;
				case "IF": // inline function
					m_type = ObjectType.InlineFunction;
					m_system = false;
					break;
				case "K":
				case "PK":
					m_type = ObjectType.PrimaryKey;
					m_system = false;
					break;
				case "L": // log
					m_type = ObjectType.Log;
					m_system = true;
					break;
				case "P": // stored procedure
					m_type = ObjectType.StoredProcedure;
					m_system = false;
					break;
				case "R": // rule
					m_type = ObjectType.Rule;
					m_system = false;
					break;
				case "RF": // replication procedure
					m_type = ObjectType.ReplicationProcedure;
					m_system = true;
					break;
				case "S": // system table
				case "IT": // internal table
					m_type = ObjectType.SystemTable;
					m_system = true;
					break;
				case "TF": // table function
					m_type = ObjectType.TableFunction;
					m_system = false;
					break;
				case "TR": // trigger
					// A trigger with no parent is a server trigger when pclass is 100 and a
					// database trigger otherwise. pclass is read only in this case, so other rows
					// need not carry it.
					if ((m_parentId == 0) && (Convert.ToInt32(objrow["pclass"]) == 100))
						m_type = ObjectType.TriggerServer;
					else if (m_parentId == 0)
						m_type = ObjectType.TriggerDatabase;
					else
						m_type = ObjectType.Trigger;
					m_system = false;
					break;
				case "U": // user table
					m_type = ObjectType.UserTable;
					m_system = false;
					break;
				case "V": // view
					m_type = ObjectType.View;
					m_system = false;
					break;
				case "X": // extended procedure
					m_type = ObjectType.ExtendedProcedure;
					m_system = false;
					break;
				default:
					m_type = ObjectType.Unknown;
					m_system = false;
					break;
			}
			m_created = Convert.ToDateTime(objrow["created"]);
			// The owner name loses trailing spaces and NUL characters; with no user row it is
			// empty.
			if (usrrow != null)
				m_owner = usrrow["name"].ToString().TrimEnd(' ', '\0');
			else
				m_owner = string.Empty;
			// A null column list stays null rather than becoming an empty array.
			if (columns != null)
				m_columns = columns.ToArray();
			else
				m_columns = null;
		}
		internal ObjectInfo_2005(IndexInfo index)
			: base(index)
		{
		}
		internal ObjectInfo_2005(TypeInfo type)
			: base(type)
		{
		}
		public override ObjectInfo Clone(bool headOnly)
		{
			return new ObjectInfo_2005(this, headOnly);
		}
		/// <summary>
		/// Must be called separately after construction, since the row constructor does not set
		/// m_hasClusterKey. An indid of 0 clears the flag and any other value sets it.
		/// </summary>
		internal void SetIndexInfo(TableRow idxrow)
		{
			int indid = Convert.ToInt32(idxrow["indid"]);
			if (indid == 0) // heap
				m_hasClusterKey = false;
			else // index
				m_hasClusterKey = true;
		}
	}

	/// <summary>
	/// Represents object information for SQL Server 2000.
	/// </summary>
	public class ObjectInfo_2000 : ObjectInfo
	{
		protected internal ObjectInfo_2000()
		{
		}
		private ObjectInfo_2000(ObjectInfo_2000 source, bool headOnly)
			: base(source, headOnly)
		{
		}
		internal ObjectInfo_2000(TableRow objrow, TableRow usrrow, List<ColumnInfo> columns)
		{
			// These rows use parent_obj, xtype and crdate where the 2005 rows use pid, type and
			// created, and m_encrypted is not set here.
			m_id = Convert.ToInt32(objrow["id"]);
			m_name = objrow["name"].ToString();
			m_parentId = Convert.ToInt32(objrow["parent_obj"]);
			// determine object type
			switch (objrow["xtype"].ToString().Trim().ToUpper())
			{
				case "C":
					m_type = ObjectType.CheckConstaraint;
					m_system = false;
					break;
				case "D":
					m_type = ObjectType.DefaultConstaraint;
					m_system = false;
					break;
				case "F":
					m_type = ObjectType.ForeignKey;
					m_system = false;
					break;
				case "FN":
					m_type = ObjectType.ScalarFunction;
					m_system = false;
					break;
				case "IF":
					m_type = ObjectType.InlineFunction;
					m_system = false;
					break;
				case "K":
				case "PK":
					m_type = ObjectType.PrimaryKey;
					m_system = false;
					break;
				case "L":
					m_type = ObjectType.Log;
					m_system = true;
					break;
				case "P":
					m_type = ObjectType.StoredProcedure;
					m_system = false;
					break;
				case "R":
					m_type = ObjectType.Rule;
					m_system = false;
					break;
				case "RF":
					m_type = ObjectType.ReplicationProcedure;
					m_system = true;
					break;
				case "S":
				case "IT":
					m_type = ObjectType.SystemTable;
					m_system = true;
					break;
				case "TF":
					m_type = ObjectType.TableFunction;
					m_system = false;
					break;
				// Unlike the 2005 form, every TR code maps to a plain Trigger.
				case "TR":
					m_type = ObjectType.Trigger;
					m_system = false;
					break;
				case "U":
					m_type = ObjectType.UserTable;
					m_system = false;
					break;
				case "V":
					m_type = ObjectType.View;
					m_system = false;
					break;
				case "X":
					m_type = ObjectType.ExtendedProcedure;
					m_system = false;
					break;
				default:
					m_type = ObjectType.Unknown;
					m_system = false;
					break;
			}
			m_created = Convert.ToDateTime(objrow["crdate"]);
			m_status = Convert.ToInt32(objrow["status"]);
			// The not-for-replication bit depends on the type: 16384 for user tables, system
			// tables and views, 1024 for everything else. The cluster-key flag is bit 1 of the
			// same status.
			if (m_type == ObjectType.UserTable || m_type == ObjectType.SystemTable || m_type == ObjectType.View)
				m_notForRepl = ((m_status & 16384) != 0);
			else
				m_notForRepl = ((m_status & 1024) != 0);
			m_hasClusterKey = ((m_status & 1) != 0);
			if (usrrow != null)
				m_owner = usrrow["name"].ToString().TrimEnd(' ', '\0');
			else
				m_owner = string.Empty;
			if (columns != null)
				m_columns = columns.ToArray();
			else
				m_columns = null;
		}
		internal ObjectInfo_2000(IndexInfo index)
			: base(index)
		{ }
		internal ObjectInfo_2000(TypeInfo type)
			: base(type)
		{ }
		/// <summary>
		/// Delegates to the private copy constructor so the clone is also an ObjectInfo_2000;
		/// headOnly is passed on to the base copy.
		/// </summary>
		public override ObjectInfo Clone(bool headOnly)
		{
			return new ObjectInfo_2000(this, headOnly);
		}
	}
}
