// Stand-in for the DevExpress library (namespace DevExpress.XtraGrid.Columns), written from the program's use of it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace DevExpress.XtraGrid.Columns
{
	/// <summary>
	/// A filter criteria of comparisons "[Field] op value" (op: =, &lt;&gt;, &lt;, &lt;=, &gt;, &gt;=; value: 'text'
	/// with '' for a quote, true, false, null or a number) joined by AND and OR, AND binding
	/// tighter, with optional parentheses.
	/// </summary>
	internal abstract class FilterCriteria
	{
		public abstract bool Fits(Func<string, object> getValue);

		/// <summary>
		/// This grammar covers only comparisons joined by AND and OR, with parentheses. The
		/// DevExpress criteria language parsed by CriteriaOperator.Parse also accepts NOT, Like,
		/// In, Between and function calls, so filter text using any of these throws a
		/// FormatException here.
		/// </summary>
		public static FilterCriteria Parse(string text)
		{
			Parser p = new Parser(text);
			FilterCriteria c = p.ParseOr();
			p.SkipSpace();
			if (!p.AtEnd) throw new FormatException("Unexpected text in filter: " + text);
			return c;
		}

		private sealed class Group : FilterCriteria
		{
			public readonly List<FilterCriteria> Items = new List<FilterCriteria>();
			public bool IsAnd;

			public override bool Fits(Func<string, object> getValue)
			{
				foreach (FilterCriteria c in Items)
				{
					bool fits = c.Fits(getValue);
					if (IsAnd && !fits) return false;
					if (!IsAnd && fits) return true;
				}
				return IsAnd;
			}
		}

		private sealed class Comparison : FilterCriteria
		{
			public string Field;
			public string Op;
			public object Value;

			public override bool Fits(Func<string, object> getValue)
			{
				object v = getValue(Field);
				if (v is DBNull) v = null;
				if (Value == null || v == null)
				{
					bool same = Value == null && v == null;
					return Op == "=" ? same : Op == "<>" ? !same : false;
				}
				int cmp = compare(v, Value);
				switch (Op)
				{
					case "=": return cmp == 0;
					case "<>": return cmp != 0;
					case "<": return cmp < 0;
					case "<=": return cmp <= 0;
					case ">": return cmp > 0;
					default: return cmp >= 0;
				}
			}

			private static int compare(object v, object literal)
			{
				if (literal is bool)
				{
					bool b;
					if (v is bool) b = (bool)v;
					else if (!bool.TryParse(Convert.ToString(v, CultureInfo.InvariantCulture), out b)) return 1;
					return b.CompareTo((bool)literal);
				}
				if (literal is decimal && !(v is string))
				{
					try { return Convert.ToDecimal(v, CultureInfo.InvariantCulture).CompareTo((decimal)literal); }
					catch (Exception) { }
				}
				return string.Compare(Convert.ToString(v, CultureInfo.InvariantCulture), Convert.ToString(literal, CultureInfo.InvariantCulture), StringComparison.Ordinal);
			}
		}

		private sealed class Parser
		{
			private readonly string m_text;
			private int m_pos;

			public Parser(string text)
			{
				m_text = text;
			}

			public bool AtEnd { get { return m_pos >= m_text.Length; } }

			public void SkipSpace()
			{
				while (!AtEnd && char.IsWhiteSpace(m_text[m_pos])) m_pos++;
			}

			private bool keyword(string word)
			{
				SkipSpace();
				if (string.Compare(m_text, m_pos, word, 0, word.Length, StringComparison.OrdinalIgnoreCase) != 0) return false;
				int end = m_pos + word.Length;
				if (end < m_text.Length && char.IsLetterOrDigit(m_text[end])) return false;
				m_pos = end;
				return true;
			}

			public FilterCriteria ParseOr()
			{
				Group g = new Group();
				do g.Items.Add(parseAnd()); while (keyword("OR"));
				return g.Items.Count == 1 ? g.Items[0] : g;
			}

			private FilterCriteria parseAnd()
			{
				Group g = new Group { IsAnd = true };
				do g.Items.Add(parseTerm()); while (keyword("AND"));
				return g.Items.Count == 1 ? g.Items[0] : g;
			}

			private FilterCriteria parseTerm()
			{
				SkipSpace();
				if (!AtEnd && m_text[m_pos] == '(')
				{
					m_pos++;
					FilterCriteria inner = ParseOr();
					expect(')');
					return inner;
				}
				expect('[');
				int end = m_text.IndexOf(']', m_pos);
				if (end < 0) throw new FormatException("Missing ] in filter: " + m_text);
				Comparison c = new Comparison();
				c.Field = m_text.Substring(m_pos, end - m_pos);
				m_pos = end + 1;
				SkipSpace();
				int start = m_pos;
				while (!AtEnd && "=<>!".IndexOf(m_text[m_pos]) >= 0) m_pos++;
				c.Op = m_text.Substring(start, m_pos - start);
				if (c.Op == "!=") c.Op = "<>";
				if (Array.IndexOf(new[] { "=", "<>", "<", "<=", ">", ">=" }, c.Op) < 0) throw new FormatException("Unknown operator in filter: " + m_text);
				c.Value = parseValue();
				return c;
			}

			private object parseValue()
			{
				SkipSpace();
				if (!AtEnd && m_text[m_pos] == '\'')
				{
					StringBuilder sb = new StringBuilder();
					m_pos++;
					while (true)
					{
						if (AtEnd) throw new FormatException("Unterminated string in filter: " + m_text);
						char ch = m_text[m_pos++];
						if (ch == '\'')
						{
							if (!AtEnd && m_text[m_pos] == '\'') { sb.Append('\''); m_pos++; continue; }
							return sb.ToString();
						}
						sb.Append(ch);
					}
				}
				if (keyword("true")) return true;
				if (keyword("false")) return false;
				if (keyword("null")) return null;
				int start = m_pos;
				while (!AtEnd && (char.IsDigit(m_text[m_pos]) || m_text[m_pos] == '.' || m_text[m_pos] == '-')) m_pos++;
				decimal number;
				if (!decimal.TryParse(m_text.Substring(start, m_pos - start), NumberStyles.Number, CultureInfo.InvariantCulture, out number))
					throw new FormatException("Bad value in filter: " + m_text);
				return number;
			}

			private void expect(char ch)
			{
				SkipSpace();
				if (AtEnd || m_text[m_pos] != ch) throw new FormatException("Expected " + ch + " in filter: " + m_text);
				m_pos++;
			}
		}
	}
}
