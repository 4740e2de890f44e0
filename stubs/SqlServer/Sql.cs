// Stand-in for SQL Server: a small T-SQL recogniser (tokens, statement split, expressions, conditions
// and single-source SELECT) for the statements the program sends; not a SQL engine.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace SqlServerStandIn
{
	/// <summary>
	/// A recogniser for a subset of T-SQL. Tokenize turns text into word, string,
	/// bracketed-identifier, number, hex, variable and operator tokens. Split cuts a batch into
	/// statements. A Sql instance walks one statement's tokens with the cursor P, using
	/// recursive-descent expression and condition parsers that compute values as they parse.
	/// Variables, functions and table sources come from the IEvalContext, and column references
	/// read RowCols and Row, which Select sets for each row before it re-parses the WHERE condition
	/// and each select item's saved token range.
	/// </summary>
	public enum TokKind { Word, Str, Ident, Num, Hex, Var, Op }

	public class Tok
	{
		public TokKind Kind;
		public string Text;
		public int Pos, End;
		public bool Is(string word) { return (Kind == TokKind.Word || Kind == TokKind.Op) && String.Equals(Text, word, StringComparison.OrdinalIgnoreCase); }
	}

	/// <summary>
	/// Supplies what expressions refer to: functions, variables and columns of the current row.
	/// </summary>
	public interface IEvalContext
	{
		object Function(string name, List<object> args);
		object Variable(string name);
		Result Source(List<string> name, List<object> args);
	}

	public class Sql
	{
		private static readonly HashSet<string> s_starts = new HashSet<string>(StringComparer.OrdinalIgnoreCase) {
			"USE", "SELECT", "EXEC", "EXECUTE", "DBCC", "CHECKPOINT", "SET", "BEGIN", "COMMIT", "ROLLBACK", "INSERT", "UPDATE", "DELETE",
			"CREATE", "DROP", "ALTER", "TRUNCATE", "DECLARE", "IF", "ELSE", "PRINT", "RECONFIGURE", "RETURN", "WHILE", "END", "GRANT", "RAISERROR" };

		public List<Tok> Toks;
		public int P;
		public string Text;
		public IEvalContext Ctx;
		/// <summary>Columns of the current row while conditions or select items are evaluated.</summary>
		public List<Col> RowCols;
		public object[] Row;

		public Sql(string text, int from, int to, IEvalContext ctx)
		{
			Text = text;
			Toks = Tokenize(text).Where(t => t.Pos >= from && t.End <= to).ToList();
			Ctx = ctx;
		}

		public static string Unquote(string name)
		{
			name = name.Trim();
			if (name.Length >= 2 && (name[0] == '[' && name[name.Length - 1] == ']' || name[0] == '"' && name[name.Length - 1] == '"'))
				return name.Substring(1, name.Length - 2).Replace("]]", "]");
			if (name.StartsWith("N'") || name.StartsWith("'"))
				return name.Substring(name.IndexOf('\'') + 1).TrimEnd('\'').Replace("''", "'");
			return name;
		}

		public static List<Tok> Tokenize(string s)
		{
			List<Tok> list = new List<Tok>();
			int i = 0;
			while (i < s.Length)
			{
				char c = s[i];
				int st = i;
				TokKind kind;
				if (Char.IsWhiteSpace(c)) { i++; continue; }
				if (c == '-' && i + 1 < s.Length && s[i + 1] == '-') { while (i < s.Length && s[i] != '\n') i++; continue; }
				if (c == '/' && i + 1 < s.Length && s[i + 1] == '*') { int e = s.IndexOf("*/", i + 2); i = e < 0 ? s.Length : e + 2; continue; }
				if (c == '\'' || (c == 'N' || c == 'n') && i + 1 < s.Length && s[i + 1] == '\'')
				{
					i = s.IndexOf('\'', st) + 1;
					while (i < s.Length)
					{
						if (s[i] == '\'') { if (i + 1 < s.Length && s[i + 1] == '\'') i += 2; else break; }
						else i++;
					}
					i = Math.Min(i + 1, s.Length);
					kind = TokKind.Str;
				}
				else if (c == '[' || c == '"')
				{
					char close = c == '[' ? ']' : '"';
					i++;
					while (i < s.Length && !(s[i] == close && !(i + 1 < s.Length && s[i + 1] == close))) i += s[i] == close ? 2 : 1;
					i = Math.Min(i + 1, s.Length);
					kind = TokKind.Ident;
				}
				else if (c == '0' && i + 1 < s.Length && (s[i + 1] == 'x' || s[i + 1] == 'X'))
				{
					i += 2;
					while (i < s.Length && Uri.IsHexDigit(s[i])) i++;
					kind = TokKind.Hex;
				}
				else if (Char.IsDigit(c) || c == '.' && i + 1 < s.Length && Char.IsDigit(s[i + 1]))
				{
					while (i < s.Length && (Char.IsDigit(s[i]) || s[i] == '.' || (s[i] == 'e' || s[i] == 'E') && i + 1 < s.Length && (Char.IsDigit(s[i + 1]) || s[i + 1] == '-'))) i++;
					kind = TokKind.Num;
				}
				else if (c == '@' || Char.IsLetter(c) || c == '_' || c == '#')
				{
					i++;
					while (i < s.Length && (Char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '@' || s[i] == '#' || s[i] == '$')) i++;
					kind = c == '@' ? TokKind.Var : TokKind.Word;
				}
				else
				{
					i++;
					if (i < s.Length && ("<>".IndexOf(c) >= 0 && "=>".IndexOf(s[i]) >= 0 || c == '!' && (s[i] == '=' || s[i] == '<' || s[i] == '>'))) i++;
					kind = TokKind.Op;
				}
				list.Add(new Tok { Kind = kind, Text = s.Substring(st, i - st), Pos = st, End = i });
			}
			return list;
		}

		/// <summary>
		/// Splits a batch into statements: at ';' and at a statement keyword outside parentheses,
		/// except where the keyword belongs to the statement (INSERT .. SELECT, UPDATE .. SET,
		/// ALTER TABLE .. DROP, a procedure body, a SELECT after UNION).
		/// </summary>
		public static List<string> Split(string batch)
		{
			List<string> result = new List<string>();
			List<Tok> toks = Tokenize(batch);
			int depth = 0, start = -1;
			string first = null;
			bool body = false;
			for (int i = 0; i < toks.Count; i++)
			{
				Tok t = toks[i];
				if (start < 0)
				{
					if (t.Text == ";") continue;
					start = t.Pos; first = t.Text.ToUpperInvariant(); depth = 0;
					body = (first == "CREATE" || first == "ALTER") && i + 1 < toks.Count &&
						new[] { "PROCEDURE", "PROC", "FUNCTION", "TRIGGER", "VIEW" }.Any(w => toks[i + 1].Is(w));
				}
				else if (t.Text == ";" && depth == 0 && !body)
				{
					result.Add(batch.Substring(start, toks[i - 1].End - start)); start = -1; continue;
				}
				else if (depth == 0 && !body && t.Kind == TokKind.Word && s_starts.Contains(t.Text) && !belongs(first, t.Text.ToUpperInvariant(), toks[i - 1]))
				{
					result.Add(batch.Substring(start, toks[i - 1].End - start));
					start = t.Pos; first = t.Text.ToUpperInvariant();
					body = (first == "CREATE" || first == "ALTER") && i + 1 < toks.Count &&
						new[] { "PROCEDURE", "PROC", "FUNCTION", "TRIGGER", "VIEW" }.Any(w => toks[i + 1].Is(w));
				}
				if (t.Text == "(") depth++;
				if (t.Text == ")") depth--;
			}
			if (start >= 0 && toks.Count > 0)
				result.Add(batch.Substring(start, toks[toks.Count - 1].End - start));
			return result;
		}

		private static bool belongs(string first, string word, Tok prev)
		{
			if (word == "SELECT" && (prev.Is("UNION") || prev.Is("ALL") || prev.Is("EXCEPT") || prev.Is("INTERSECT")))
				return true;
			switch (first)
			{
				case "INSERT": return word == "SELECT" || word == "EXEC" || word == "EXECUTE";
				case "UPDATE": return word == "SET";
				case "ALTER": case "CREATE": return word == "DROP" || word == "ALTER" || word == "DELETE" || word == "UPDATE" || word == "SET";
				case "DELETE": return word == "DELETE";
			}
			return false;
		}

		// ---- cursor helpers ----
		public bool AtEnd { get { return P >= Toks.Count; } }
		public Tok Peek(int k = 0) { return P + k < Toks.Count ? Toks[P + k] : new Tok { Kind = TokKind.Op, Text = "" }; }
		public Tok Next() { return Toks[P++]; }
		public bool Accept(string w) { if (!AtEnd && Peek().Is(w)) { P++; return true; } return false; }
		public void Expect(string w) { if (!Accept(w)) throw Syntax(); }
		public SqlError Syntax() { return new SqlError(102, "Incorrect syntax near '" + (AtEnd ? "end of statement" : Peek().Text) + "'."); }
		public string Rest() { return AtEnd ? "" : Text.Substring(Peek().Pos, Toks[Toks.Count - 1].End - Peek().Pos); }

		/// <summary>
		/// A multi-part name (db.owner.obj, db..obj, [x].[y]) as its parts, unquoted.
		/// </summary>
		public List<string> Name()
		{
			List<string> parts = new List<string>();
			while (Accept(".")) parts.Add("");
			if (AtEnd || !(Peek().Kind == TokKind.Word || Peek().Kind == TokKind.Ident)) throw Syntax();
			parts.Add(Unquote(Next().Text));
			while (Peek().Text == ".")
			{
				P++;
				if (Peek().Text == ".") { parts.Add(""); continue; }
				parts.Add(Unquote(Next().Text));
			}
			return parts;
		}

		// ---- expressions ----
		public object Expr()
		{
			object v = term();
			while (!AtEnd && (Peek().Text == "+" || Peek().Text == "-" || Peek().Text == "&" || Peek().Text == "|"))
			{
				string op = Next().Text;
				object r = term();
				v = arith(op, v, r);
			}
			return v;
		}

		private object term()
		{
			object v = unary();
			while (!AtEnd && (Peek().Text == "*" || Peek().Text == "/" || Peek().Text == "%"))
			{
				string op = Next().Text;
				v = arith(op, v, unary());
			}
			return v;
		}

		/// <summary>
		/// A binary literal in a numeric context is the big-endian integer it spells.
		/// </summary>
		public static object Numeric(object v)
		{
			byte[] b = v as byte[];
			if (b == null) return v;
			long n = 0;
			foreach (byte x in b) n = n << 8 | x;
			return b.Length > 4 ? (object)n : (int)n;
		}

		private static object arith(string op, object a, object b)
		{
			if (a is DBNull || b is DBNull || a == null || b == null) return DBNull.Value;
			if (!(a is string || b is string)) { a = Numeric(a); b = Numeric(b); }
			// A + with any string operand concatenates, so 1 + '1' gives '11'; SQL Server converts
			// the string to the number's type and gives 2.
			if (op == "+" && (a is string || b is string)) return Convert.ToString(a, CultureInfo.InvariantCulture) + Convert.ToString(b, CultureInfo.InvariantCulture);
			if (a is double || b is double)
			{
				double x = Convert.ToDouble(a), y = Convert.ToDouble(b);
				return op == "+" ? x + y : op == "-" ? x - y : op == "*" ? x * y : op == "/" ? x / y : (object)(x % y);
			}
			if (a is decimal || b is decimal)
			{
				decimal x = Convert.ToDecimal(a), y = Convert.ToDecimal(b);
				return op == "+" ? x + y : op == "-" ? x - y : op == "*" ? x * y : op == "/" ? x / y : (object)(x % y);
			}
			long m = Convert.ToInt64(a), n = Convert.ToInt64(b);
			// Integers are computed in long and cut to int unchecked, so overflow wraps where SQL
			// Server raises error 8115, and division by zero throws a .NET exception instead of
			// SQL error 8134.
			long res = op == "+" ? m + n : op == "-" ? m - n : op == "*" ? m * n : op == "/" ? m / n : op == "%" ? m % n : op == "&" ? m & n : m | n;
			return a is long || b is long ? (object)res : (int)res;
		}

		private object unary()
		{
			if (Accept("-"))
			{
				object v = unary();
				return v is double ? -(double)v : v is decimal ? -(decimal)v : v is long ? -(long)v : (object)(-Convert.ToInt32(v));
			}
			return primary();
		}

		private object primary()
		{
			if (AtEnd) throw Syntax();
			Tok t = Next();
			switch (t.Kind)
			{
				case TokKind.Str: return Unquote(t.Text);
				case TokKind.Hex: return HexBytes(t.Text);
				case TokKind.Num:
					if (t.Text.IndexOfAny(new[] { 'e', 'E' }) >= 0) return Double.Parse(t.Text, CultureInfo.InvariantCulture);
					if (t.Text.Contains(".")) return Decimal.Parse(t.Text, CultureInfo.InvariantCulture);
					long l = Int64.Parse(t.Text);
					return l > int.MaxValue ? (object)l : (int)l;
				case TokKind.Var: return Ctx.Variable(t.Text);
			}
			if (t.Text == "(")
			{
				object v = Expr();
				Expect(")");
				return v;
			}
			if (t.Is("NULL")) return DBNull.Value;
			if (t.Is("CASE")) return caseExpr();
			if ((t.Is("CAST") || t.Is("CONVERT") || t.Is("TRY_CONVERT")) && Peek().Text == "(")
			{
				P++;
				object v;
				string type;
				if (t.Is("CAST")) { v = Expr(); Expect("AS"); type = typeText(); }
				else { type = typeText(); Expect(","); v = Expr(); if (Accept(",")) Expr(); }
				Expect(")");
				return Cast(v, type);
			}
			if ((t.Kind == TokKind.Word || t.Kind == TokKind.Ident) && Peek().Text == "(" && t.Kind == TokKind.Word)
			{
				P++;
				List<object> args = new List<object>();
				if (!Accept(")"))
				{
					do args.Add(Expr()); while (Accept(","));
					Expect(")");
				}
				return Ctx.Function(t.Text.ToUpperInvariant(), args);
			}
			if (t.Kind == TokKind.Word || t.Kind == TokKind.Ident)
			{
				string name = Unquote(t.Text);
				while (Peek().Text == "." ) { P++; name = Unquote(Next().Text); }
				return Column(name);
			}
			throw new SqlError(102, "Incorrect syntax near '" + t.Text + "'.");
		}

		public object Column(string name)
		{
			int i = RowCols == null ? -1 : RowCols.FindIndex(c => String.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
			if (i < 0) throw new SqlError(207, "Invalid column name '" + name + "'.");
			return Row[i] ?? DBNull.Value;
		}

		private string typeText()
		{
			int st = Peek().Pos;
			Next();
			if (Peek().Text == "(") { while (Next().Text != ")") { } }
			return Text.Substring(st, Toks[P - 1].End - st);
		}

		public static object Cast(object v, string type)
		{
			if (v is DBNull) return v;
			// The length in the type is ignored, so CAST('abcdef' AS varchar(3)) keeps six
			// characters, binary always decodes as UTF-16 even for varchar, and an unknown type
			// returns the value unchanged where SQL Server reports an error.
			string t = type.ToLowerInvariant();
			if (t.StartsWith("nvarchar") || t.StartsWith("varchar") || t.StartsWith("nchar") || t.StartsWith("char") || t.StartsWith("sysname"))
				return v is byte[] ? Encoding.Unicode.GetString((byte[])v) : Convert.ToString(v, CultureInfo.InvariantCulture);
			if (t.StartsWith("bigint")) return Convert.ToInt64(v, CultureInfo.InvariantCulture);
			if (t.StartsWith("int") || t.StartsWith("smallint") || t.StartsWith("tinyint")) return Convert.ToInt32(v, CultureInfo.InvariantCulture);
			if (t.StartsWith("bit")) return Convert.ToInt32(v, CultureInfo.InvariantCulture) != 0;
			if (t.StartsWith("float") || t.StartsWith("real")) return Convert.ToDouble(v, CultureInfo.InvariantCulture);
			if (t.StartsWith("decimal") || t.StartsWith("numeric") || t.StartsWith("money")) return Convert.ToDecimal(v, CultureInfo.InvariantCulture);
			if (t.StartsWith("date") || t.StartsWith("smalldatetime")) return Convert.ToDateTime(v, CultureInfo.InvariantCulture);
			if (t.StartsWith("uniqueidentifier")) return new Guid(v.ToString());
			if (t.StartsWith("varbinary") || t.StartsWith("binary")) return v is string ? Encoding.Unicode.GetBytes((string)v) : v;
			return v;
		}

		private object caseExpr()
		{
			object subject = Peek().Is("WHEN") ? null : Expr();
			object result = null;
			bool done = false;
			while (Accept("WHEN"))
			{
				bool hit = subject == null ? Cond() : Equal(subject, Expr());
				Expect("THEN");
				object v = Expr();
				if (hit && !done) { result = v; done = true; }
			}
			if (Accept("ELSE"))
			{
				object v = Expr();
				if (!done) result = v;
			}
			Expect("END");
			return done || result != null ? result : DBNull.Value;
		}

		public static byte[] HexBytes(string hex)
		{
			hex = hex.Substring(2);
			if (hex.Length % 2 == 1) hex = "0" + hex;
			byte[] r = new byte[hex.Length / 2];
			for (int i = 0; i < r.Length; i++)
				r[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
			return r;
		}

		// ---- conditions ----
		public bool Cond()
		{
			bool v = condAnd();
			while (Accept("OR")) v = condAnd() | v;
			return v;
		}

		private bool condAnd()
		{
			bool v = condNot();
			while (Accept("AND")) v = condNot() & v;
			return v;
		}

		private bool condNot()
		{
			// NOT only negates, so NOT (x = NULL) is true here; SQL Server's three-valued logic
			// leaves it unknown and keeps the row out.
			if (Accept("NOT")) return !condNot();
			if (Peek().Text == "(")
			{
				// a parenthesised condition or an expression in parentheses
				int save = P;
				P++;
				try
				{
					bool v = Cond();
					if (Accept(")") && !isCompare(Peek())) return v;
				}
				catch (SqlError) { }
				P = save;
			}
			object a = Expr();
			if (Accept("IS"))
			{
				bool not = Accept("NOT");
				Expect("NULL");
				return (a is DBNull) != not;
			}
			string op = Next().Text;
			object b = Expr();
			if (a is DBNull || b is DBNull) return false;
			int c = Compare(a, b);
			switch (op)
			{
				case "=": return c == 0;
				case "<>": case "!=": return c != 0;
				case "<": return c < 0;
				case ">": return c > 0;
				case "<=": case "!>": return c <= 0;
				case ">=": case "!<": return c >= 0;
			}
			throw new SqlError(102, "Incorrect syntax near '" + op + "'.");
		}

		private static bool isCompare(Tok t)
		{
			return new[] { "=", "<>", "!=", "<", ">", "<=", ">=", "+", "-", "*", "/", "&", "|" }.Contains(t.Text) || t.Is("IS");
		}

		public static bool Equal(object a, object b) { return !(a is DBNull) && !(b is DBNull) && Compare(a, b) == 0; }

		public static int Compare(object a, object b)
		{
			if (a is string || b is string)
			{
				if (a is string && b is string || a is byte[] || b is byte[])
					return String.Compare(Convert.ToString(a).TrimEnd(), Convert.ToString(b).TrimEnd(), StringComparison.OrdinalIgnoreCase);
				if (a is DateTime || b is DateTime)
					return Convert.ToDateTime(a, CultureInfo.InvariantCulture).CompareTo(Convert.ToDateTime(b, CultureInfo.InvariantCulture));
				if (a is Guid || b is Guid)
					return String.Compare(a.ToString(), b.ToString(), StringComparison.OrdinalIgnoreCase);
				if (a is bool || b is bool)
					return Convert.ToInt32(a is bool ? a : Convert.ToInt32(a)).CompareTo(Convert.ToInt32(b is bool ? b : Convert.ToInt32(b)));
				return Convert.ToDecimal(a, CultureInfo.InvariantCulture).CompareTo(Convert.ToDecimal(b, CultureInfo.InvariantCulture));
			}
			if (a is byte[] && b is byte[])
				return String.CompareOrdinal(BitConverter.ToString((byte[])a), BitConverter.ToString((byte[])b));
			a = Numeric(a); b = Numeric(b);
			if (a is DateTime && b is DateTime) return ((DateTime)a).CompareTo((DateTime)b);
			if (a is Guid && b is Guid) return ((Guid)a).CompareTo((Guid)b);
			if (a is bool) a = (bool)a ? 1 : 0;
			if (b is bool) b = (bool)b ? 1 : 0;
			if (a is double || b is double || a is float || b is float) return Convert.ToDouble(a).CompareTo(Convert.ToDouble(b));
			return Convert.ToDecimal(a).CompareTo(Convert.ToDecimal(b));
		}

		/// <summary>
		/// Result type for a computed value.
		/// </summary>
		public static SqlType TypeOf(object v)
		{
			if (v is int || v is short || v is byte) return SqlType.Int;
			if (v is long) return SqlType.BigInt;
			if (v is bool) return SqlType.Bit;
			if (v is DateTime) return SqlType.DateTime;
			if (v is double || v is float) return new SqlType(0x6D, 8);
			if (v is decimal) return SqlType.Decimal(38, Math.Min(10, (decimal.GetBits((decimal)v)[3] >> 16) & 0xFF));
			if (v is byte[]) return SqlType.VarBinary(-1);
			if (v is Guid) return new SqlType(0x24, 16);
			return SqlType.NVarChar(v is string && ((string)v).Length > 4000 ? -1 : 4000);
		}

		/// <summary>
		/// SELECT [TOP n] items [FROM source] [WHERE cond] [ORDER BY ...]; source gives the rows of a
		/// name (with the arguments of a table-valued function).
		/// </summary>
		public Result Select(Func<List<string>, List<object>, Result> source, bool fmtOnly)
		{
			Expect("SELECT");
			int top = -1;
			// DISTINCT is accepted and ignored, so duplicate rows stay; SQL Server removes them.
			Accept("DISTINCT");
			if (Accept("TOP")) { bool paren = Accept("("); top = Convert.ToInt32(Expr()); if (paren) Expect(")"); }
			// select items: remember token ranges, evaluate per row later
			List<int[]> items = new List<int[]>();
			List<string> names = new List<string>();
			int depth = 0, st = P;
			while (!AtEnd)
			{
				Tok t = Peek();
				if (depth == 0 && (t.Is("FROM") || t.Is("WHERE") || t.Is("ORDER") || t.Is("INTO") || t.Is("GROUP") || t.Is("UNION"))) break;
				if (t.Text == "(") depth++;
				if (t.Text == ")") depth--;
				if (depth == 0 && t.Text == ",") { items.Add(new[] { st, P }); st = P + 1; }
				P++;
			}
			items.Add(new[] { st, P });
			Result src = null;
			if (Accept("FROM"))
			{
				List<string> name = Name();
				List<object> args = new List<object>();
				if (Accept("("))
				{
					if (!Accept(")")) { do args.Add(Expr()); while (Accept(",")); Expect(")"); }
				}
				if (Accept("AS") || Peek().Kind == TokKind.Word && !Peek().Is("WHERE") && !Peek().Is("ORDER") && !Peek().Is("WITH") && !Peek().Is("UNION")) Next();
				if (Accept("WITH")) { Expect("("); while (Next().Text != ")") { } }
				src = source(name, args);
			}
			List<object[]> rows = src == null ? new List<object[]> { new object[0] } : src.Rows.ToList();
			List<Col> cols = src == null ? new List<Col>() : src.Cols;
			if (Accept("WHERE"))
			{
				int cst = P;
				List<object[]> kept = new List<object[]>();
				foreach (object[] r in rows)
				{
					P = cst; RowCols = cols; Row = r;
					if (Cond()) kept.Add(r);
				}
				if (rows.Count == 0) skipCond();
				rows = kept;
			}
			Result union = null;
			// UNION without ALL keeps duplicates, and an ORDER BY at the end is consumed by the
			// nested Select, so it sorts only the rows after UNION. SQL Server sorts the whole
			// result.
			if (Accept("UNION"))
			{
				Accept("ALL");
				union = Select(source, fmtOnly);
			}
			if (Accept("ORDER"))
			{
				Expect("BY");
				List<KeyValuePair<int, bool>> keys = new List<KeyValuePair<int, bool>>();
				do
				{
					string n = Unquote(Next().Text);
					while (Accept(".")) n = Unquote(Next().Text);
					bool desc = Accept("DESC");
					Accept("ASC");
					int ix;
					if (!int.TryParse(n, out ix) || (ix -= 1) < 0)
						ix = cols.FindIndex(c => String.Equals(c.Name, n, StringComparison.OrdinalIgnoreCase));
					keys.Add(new KeyValuePair<int, bool>(ix, desc));
				} while (Accept(","));
				rows.Sort((x, y) =>
				{
					foreach (var k in keys)
					{
						if (k.Key < 0 || k.Key >= x.Length) continue;
						object a = x[k.Key] ?? DBNull.Value, b = y[k.Key] ?? DBNull.Value;
						int c = a is DBNull ? (b is DBNull ? 0 : -1) : b is DBNull ? 1 : Compare(a, b);
						if (c != 0) return k.Value ? -c : c;
					}
					return 0;
				});
			}
			if (!AtEnd) throw Syntax();
			if (top >= 0 && rows.Count > top) rows = rows.Take(top).ToList();

			Result res = new Result();
			List<object[]> outRows = rows.Select(r => new object[0]).ToList();
			foreach (int[] it in items)
			{
				P = it[0];
				if (it[1] - it[0] == 1 && Peek().Text == "*" || it[1] - it[0] == 3 && Peek(2).Text == "*")
				{
					res.Cols.AddRange(cols);
					for (int i = 0; i < rows.Count; i++) outRows[i] = outRows[i].Concat(rows[i]).ToArray();
					continue;
				}
				string alias = "";
				int end = it[1];
				if (end - it[0] > 2 && Peek(1).Text == "=" && (Peek().Kind == TokKind.Word || Peek().Kind == TokKind.Ident || Peek().Kind == TokKind.Str))
				{
					alias = Unquote(Next().Text); P++;
				}
				else if (end - it[0] > 2 && Toks[end - 2].Is("AS"))
				{
					alias = Unquote(Toks[end - 1].Text); end -= 2;
				}
				else if (end - it[0] > 1 && (Toks[end - 1].Kind == TokKind.Ident || Toks[end - 1].Kind == TokKind.Word) && Toks[end - 2].Kind != TokKind.Op && !Toks[end - 1].Is("END"))
				{
					alias = Unquote(Toks[end - 1].Text); end -= 1;
				}
				int exprStart = P;
				Col srcCol = null;
				if (end - exprStart == 1 || end - exprStart == 3 && Peek(1).Text == ".")
				{
					string cn = Unquote(Toks[end - 1].Text);
					srcCol = cols.FirstOrDefault(c => String.Equals(c.Name, cn, StringComparison.OrdinalIgnoreCase));
				}
				object[] vals = new object[rows.Count];
				for (int i = 0; i < rows.Count; i++)
				{
					P = exprStart; RowCols = cols; Row = rows[i];
					List<Tok> all = Toks;
					Toks = all.GetRange(0, end);
					try { vals[i] = Expr(); }
					finally { Toks = all; }
				}
				SqlType type = srcCol != null ? srcCol.Type : vals.Length > 0 ? TypeOf(vals.FirstOrDefault(v => v != null && !(v is DBNull)) ?? 0) : SqlType.Int;
				res.Cols.Add(new Col(alias != "" ? alias : srcCol != null ? srcCol.Name : "", type));
				for (int i = 0; i < rows.Count; i++) outRows[i] = outRows[i].Concat(new[] { vals[i] }).ToArray();
			}
			if (!fmtOnly) res.Rows.AddRange(outRows);
			if (union != null) res.Rows.AddRange(union.Rows);
			return res;
		}

		private void skipCond()
		{
			while (!AtEnd && !Peek().Is("ORDER") && !Peek().Is("UNION")) P++;
		}
	}
}
