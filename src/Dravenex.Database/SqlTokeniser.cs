/*
 * Breaks a SQL statement into a list of SqlToken objects and lets callers inspect and edit that
 * list before turning it back into SQL text with Sql(). Parse scans the text character by
 * character. It uses the DataBase for quote and tag characters and for table and field lookups,
 * and types each token from the characters around it and the last non-whitespace token. The token
 * list and the Index cursor are shared by every method. Next, Previous and their variants move the
 * cursor, and the field, WHERE, table and verb editors read and insert at it. Most editors reset
 * Index themselves, but GetWheres and setUpdateField start from wherever the cursor already
 * stands. Database must be set before Parse or Sql do anything.
 */
using System;
using System.Collections;

namespace Dravenex.Database
{
	/// <summary>
	/// Holds one statement as an ordered token list plus a cursor into it; every public edit works
	/// on that same list in place.
	/// </summary>
	public class SqlTokeniser
	{		
		/// <summary>
		/// Cursor into tokens; Next reads tokens[Index] and then advances, so after a read Index is
		/// one past the token just returned.
		/// </summary>
		private int Index;

		/// <summary>
		/// Exposes the cursor without range checks; an out-of-range value only makes Next return
		/// null.
		/// </summary>
		public int Position
		{
			get
			{
				return Index;
			}
			set
			{
				Index = value;
			}
		}

		/// <summary>
		/// SqlToken objects in text order, whitespace tokens included (Space, Cr, Lf, Tab), so
		/// Sql() can reproduce the original layout.
		/// </summary>
		private ArrayList tokens;

		/// <summary>
		/// Returns the list itself, not a copy, so changes made through it affect this tokeniser.
		/// </summary>
		public ArrayList Tokens
		{
			get
			{
				return tokens;
			}
		}

		/// <summary>
		/// Supplies OpenQuote, CloseQuote, OpenTag, CloseTag, Schema, Tables and FieldTypes; Parse
		/// returns 0 and Sql returns null while it is null.
		/// </summary>
		private DataBase db;

		public DataBase Database
		{
			get
			{
				return db;
			}
			set
			{
				db = value;
			}
		}

		/// <summary>
		/// Reads the type name of the very first token, e.g. "Insert", "Update" or "Delete", which
		/// SetWhere and RemoveWhere compare against; gives "" for an empty list.
		/// </summary>
		public string Verb
		{
			get
			{
				if (tokens.Count > 0)
				{
					return (tokens[0] as SqlToken).Type.ToString();
				}
				return "";			
			}
			// Replaces the whole statement with a fresh skeleton for the named verb, compared
			// case-insensitively; null or any other word just empties the list.
			set
			{
				if (value == null)
				{
					tokens.Clear();
					return;
				}

				switch (value.ToUpper())
				{
					case "INSERT":
						SetInsert();
						break;

					case "UPDATE":
						SetUpdate();
						break;

					case "DELETE":
						SetDelete();
						break;

					default:
						tokens.Clear();
						break;
				}
			}
		}

		public SqlTokeniser()
		{
			tokens = new ArrayList();
		}

		/// <summary>
		/// Rebuilds tokens from sql and returns 0, or returns the character position where a name
		/// scan found nothing, keeping the tokens read up to that point.
		/// </summary>
		public int Parse(string sql)
		{
			if (db == null)
			{
				return 0;
			}

			// Matching runs on this upper-cased copy, while token values are cut from sql at the
			// same positions so they keep their original case.
			string s = sql.ToUpper();
			// Name of the last table seen, used to check whether a later name is one of that
			// table's fields.
			string tableName = "";
			SqlToken token = null;
			// Last non-whitespace token; the context rules below (signs, star, table versus field,
			// NOT merges) look at it instead of the character just before.
			SqlToken previousToken = null;
			// Set by the schema handling below; while true, any name that isn't a table or
			// function becomes a Field without a lookup.
			bool table = false;
			
			// Cleared first so a second Parse replaces the old tokens instead of appending to
			// them.
			tokens.Clear();
			for (int i = 0; i < s.Length; i++)
			{
				switch (s[i])
				{
					case '0':
					case '1':
					case '2':
					case '3':
					case '4':
					case '5':
					case '6':
					case '7':
					case '8':
					case '9':
						// Digits and dots form one Number, e.g. "12.5)" gives Value "12.5" and
						// stops at ')'.
						token = new SqlToken(SqlTokenType.Number, i++);
						while (i < sql.Length && (s[i] >= '0' && s[i] <= '9' || s[i] == '.'))
						{							
							i++;
						}
						token.Value = sql.Substring(token.Pos, i - token.Pos);
						// Steps back one because the for loop increments i, so the character that
						// ended the number is tokenised next.
						i--;
						break;

					case '+':
						// A '+' or '-' right after a comparison operator is a sign, not
						// arithmetic: in "x = -3" the '-' becomes Negative.
						token = new SqlToken(SqlTokenType.Add, i);
						if (previousToken != null)
						{
							switch (previousToken.Type)
							{
								case SqlTokenType.Equal:
								case SqlTokenType.Greater:
								case SqlTokenType.GreaterEqual:
								case SqlTokenType.Lower:
								case SqlTokenType.LowerEqual:
								case SqlTokenType.Different:
									token.Type = SqlTokenType.Positive;
									break;
							}
						}
						break;

					case '-':
						token = new SqlToken(SqlTokenType.Substract, i);
						if (previousToken != null)
						{
							switch (previousToken.Type)
							{
								case SqlTokenType.Equal:
								case SqlTokenType.Greater:
								case SqlTokenType.GreaterEqual:
								case SqlTokenType.Lower:
								case SqlTokenType.LowerEqual:
								case SqlTokenType.Different:
									token.Type = SqlTokenType.Negative;
									break;
							}
						}
						break;

					case '*':
						// A '*' right after DELETE or SELECT (whitespace ignored) is a Star;
						// anywhere else it is Multiply.
						token = new SqlToken(SqlTokenType.Multiply, i);
						if (previousToken != null)
						{
							if (previousToken.Type == SqlTokenType.Delete || previousToken.Type == SqlTokenType.Select)
							{
								token.Type = SqlTokenType.Star;
							}
						}
						break;

					case '/':
						token = new SqlToken(SqlTokenType.Divide, i);
						break;

					case '=':
						// '=' merges into the previous operator instead of making a new token:
						// ">=" becomes GreaterEqual, "<=" LowerEqual and "!=" Different. As
						// whitespace is skipped, "> =" merges too.
						if (previousToken != null)
						{
							if (previousToken.Type == SqlTokenType.Greater)
							{
								previousToken.Type = SqlTokenType.GreaterEqual;
							}
							else if (previousToken.Type == SqlTokenType.Lower)
							{
								previousToken.Type = SqlTokenType.LowerEqual;
							}
							else if (previousToken.Type == SqlTokenType.Not)
							{
								previousToken.Type = SqlTokenType.Different;
								previousToken.Value = "!=";
							}
							else
							{
								token = new SqlToken(SqlTokenType.Equal, i);
							}
						}
						else
						{
							token = new SqlToken(SqlTokenType.Equal, i);
						}
						break;

					case '>':
						// "<>" turns the earlier Lower into Different, and no token is made for
						// the '>'.
						if (previousToken != null && previousToken.Type == SqlTokenType.Lower)
						{
							previousToken.Type = SqlTokenType.Different;
						}
						else
						{
							token = new SqlToken(SqlTokenType.Greater, i);
						}
						break;

					case '<':
						token = new SqlToken(SqlTokenType.Lower, i);
						break;

					case '!':
						token = new SqlToken(SqlTokenType.Not, i);
						break;

					case ',':
						token = new SqlToken(SqlTokenType.Comma, i);
						break;

					case '.':
						token = new SqlToken(SqlTokenType.Dot, i);
						break;

					case ' ':
						token = new SqlToken(SqlTokenType.Space, i);
						break;

					case '\r':
						token = new SqlToken(SqlTokenType.Cr, i);
						break;

					case '\n':
						token = new SqlToken(SqlTokenType.Lf, i);
						break;

					case '\t':
						token = new SqlToken(SqlTokenType.Tab, i);
						break;

					case '(':
						token = new SqlToken(SqlTokenType.OpenParenthesis, i);
						break;

					case ')':
						token = new SqlToken(SqlTokenType.CloseParenthesis, i);
						break;

					case '|':
						// Only "||" makes a Concat token, and i++ consumes the second bar; a lone
						// '|' produces no token.
						if (i + 1 < s.Length && s[i + 1] == '|')
						{
							token = new SqlToken(SqlTokenType.Concat, i++);
						}
						break;

					case '%':
						token = new SqlToken(SqlTokenType.Remain, i);
						break;

					case '?':
						// Reads to the next '?', so "?id?" gives a Variable with Value "id"; the
						// loop's increment then steps past the closing '?'. With no closing '?',
						// the value runs to the end of the text.
						token = new SqlToken(SqlTokenType.Variable, i++);
						while (i < sql.Length && s[i] != '?')
						{
							i++;
						}
						// Value excludes both '?' characters: Pos is the first '?' and i is the
						// second.
						token.Value = sql.Substring(token.Pos + 1, i - token.Pos - 1);
						break;

					default:
						// A quote opener is db.OpenQuote or a plain single or double quote; this
						// is tested before the tag case, so a character that is both is handled
						// here.
						if (s[i].ToString().Equals(db.OpenQuote) || s[i] == '\'' || s[i] == '"')
						{
							// The closing character is the first character of CloseQuote when the
							// literal opened with OpenQuote; otherwise the same quote character
							// closes it.
							char c = s[i].ToString().Equals(db.OpenQuote) ? db.CloseQuote[0] : s[i];
							// Pos is set after the opening quote, so the value below excludes the
							// quotes.
							token = new SqlToken(SqlTokenType.Literal, ++i);
							// Stops at the closing character unless a backslash directly precedes
							// it, so \' inside a literal does not end it.
							while (i < sql.Length && (s[i] != c || s[i - 1] == '\\'))
							{
								i++;
							}
							string v = sql.Substring(token.Pos, i - token.Pos);
							// A quoted text that is exactly "?name?" with no quote characters
							// inside becomes a LiteralVariable, e.g. '?id?' gives Value "id",
							// which Sql writes back inside quotes.
							if (v.Length > 2 && v.StartsWith("?") && v.EndsWith("?") && 
								v.IndexOf('\'') == -1 &&
								v.IndexOf('"') == -1 &&
								v.IndexOf(db.OpenQuote) == -1 &&
								v.IndexOf(db.CloseQuote) == -1)
							{
								token.Value = v.Substring(1, v.Length - 2);
								token.Type = SqlTokenType.LiteralVariable;
							}
							else
							{
								token.Type = SqlTokenType.Literal;
								// When the quote character is also the database's tag character,
								// the quoted text names a table or field and is typed by the same
								// rules as a tag-delimited name below.
								if (db.OpenTag.Equals(c.ToString()))
								{
									if (previousToken != null)
									{
										if (previousToken.Type == SqlTokenType.Insert || 
											previousToken.Type == SqlTokenType.Update ||
											previousToken.Type == SqlTokenType.Delete ||
											previousToken.Type == SqlTokenType.From ||
											previousToken.Type == SqlTokenType.Dot)
										{
											token.Type = SqlTokenType.Table;
											tableName = sql.Substring(token.Pos, i - token.Pos);
										}
										else if (table || db.Tables[tableName] != null && db.Tables[tableName].Fields[sql.Substring(token.Pos, i - token.Pos)] != null)
										{
											token.Type = SqlTokenType.Field;
										}
									}
									else if (table || db.Tables[tableName] != null && db.Tables[tableName].Fields[sql.Substring(token.Pos, i - token.Pos)] != null)
									{	
										token.Type = SqlTokenType.Field;
									}
								}
								token.Value = v;
							}
						}
						else if (s[i].ToString().Equals(db.OpenTag))
						{
							// Tag-delimited name: Pos is just after OpenTag and the scan runs to
							// CloseTag, whose character the loop's increment then passes.
							token = new SqlToken(i + 1);
							while (i < sql.Length && s[i].ToString() != db.CloseTag) i++;
							if (previousToken != null)
							{
								if (previousToken.Type == SqlTokenType.Insert || 
									previousToken.Type == SqlTokenType.Update ||
									previousToken.Type == SqlTokenType.Delete ||
									previousToken.Type == SqlTokenType.From ||
									previousToken.Type == SqlTokenType.Dot)
								{
									// A name after INSERT INTO, UPDATE, DELETE, FROM or a Dot is a
									// table and becomes the current tableName for later field
									// lookups.
									token.Type = SqlTokenType.Table;
									tableName = sql.Substring(token.Pos, i - token.Pos);
								}
								else if (table || db.Tables[tableName] != null && db.Tables[tableName].Fields[sql.Substring(token.Pos, i - token.Pos)] != null)
								{
									token.Type = SqlTokenType.Field;
								}
								else
								{
									// Unknown is kept as a token with its text; only an Unknown
									// with an empty value stops parsing.
									token.Type = SqlTokenType.Unknown;
								}
							}
							else if (table || db.Tables[tableName] != null && db.Tables[tableName].Fields[sql.Substring(token.Pos, i - token.Pos)] != null)
							{	
								token.Type = SqlTokenType.Field;
							}
							else
							{
								token.Type = SqlTokenType.Unknown;
							}
							token.Value = sql.Substring(token.Pos, i - token.Pos);
						}
						else
						{							
							// Keywords, ended by a space, a line break, a tab, a parenthesis, a comma or the end of the text
							// (the longest, "INSERT INTO ", takes 12 characters)
							string n = s.Substring(i, Math.Min(12, s.Length - i)).Replace('\r', ' ').Replace('\n', ' ').Replace('\t', ' ').Replace('(', ' ').Replace(')', ' ').Replace(',', ' ') + " ";
							// The appended space plus the delimiters turned into spaces make each
							// keyword need a following delimiter, so "ORDERS" is not read as "OR"
							// and a keyword at the very end still matches.
							if (n.StartsWith("UPDATE "))
							{
								token = new SqlToken(SqlTokenType.Update, i);
								i += 6;
							}
							else if (n.StartsWith("INSERT INTO "))
							{
								token = new SqlToken(SqlTokenType.Insert, i);
								i += 11;
							}
							else if (n.StartsWith("DELETE "))
							{
								token = new SqlToken(SqlTokenType.Delete, i);
								i += 6;
							}
							else if (n.StartsWith("WHERE "))
							{
								token = new SqlToken(SqlTokenType.Where, i);
								i += 5;
							}
							else if (n.StartsWith("AND "))
							{
								token = new SqlToken(SqlTokenType.And, i);
								i += 3;
							}
							else if (n.StartsWith("OR "))
							{
								token = new SqlToken(SqlTokenType.Or, i);
								i += 2;
							}
							else if (n.StartsWith("ORDER BY "))
							{
								token = new SqlToken(SqlTokenType.OrderBy, i);
								i += 8;
							}
							else if (n.StartsWith("GROUP BY "))
							{
								token = new SqlToken(SqlTokenType.GroupBy, i);
								i += 8;
							}
							else if (n.StartsWith("SET "))
							{
								token = new SqlToken(SqlTokenType.Set, i);
								i += 3;
							}
							else if (n.StartsWith("VALUES "))
							{
								token = new SqlToken(SqlTokenType.Values, i);
								i += 6;
							}
							else if (n.StartsWith("AS "))
							{
								token = new SqlToken(SqlTokenType.As, i);
								i += 2;
							}
							else if (n.StartsWith("SELECT "))
							{
								token = new SqlToken(SqlTokenType.Select, i);
								i += 6;
							}
							else if (n.StartsWith("FROM "))
							{
								token = new SqlToken(SqlTokenType.From, i);
								i += 4;
							}
							else if (n.StartsWith("TRUE "))
							{
								token = new SqlToken(SqlTokenType.True, i);
								i += 4;
							}
							else if (n.StartsWith("FALSE "))
							{
								token = new SqlToken(SqlTokenType.False, i);
								i += 5;
							}
							else if (n.StartsWith("NULL "))
							{
								token = new SqlToken(SqlTokenType.Null, i);
								i += 4;
							}
							else if (n.StartsWith("IS "))
							{
								token = new SqlToken(SqlTokenType.Is, i);
								i += 2;
							}
							else if (n.StartsWith("NOT "))
							{
								// "IS NOT" folds into the earlier Is token, now IsNot, and no NOT
								// token is added; the same folding gives NotIn, NotLike and
								// NotBetween below.
								if (previousToken != null && previousToken.Type == SqlTokenType.Is)
								{
									previousToken.Type = SqlTokenType.IsNot;
									// Removes the last list entry, which for "IS NOT" with one
									// space between is that space.
									tokens.RemoveAt(tokens.Count - 1);
								}
								else
								{
									token = new SqlToken(SqlTokenType.Not, i);
								}
								i += 3;
							}
							else if (n.StartsWith("IN "))
							{
								if (previousToken != null && previousToken.Type == SqlTokenType.Not)
								{
									previousToken.Type = SqlTokenType.NotIn;
									tokens.RemoveAt(tokens.Count - 1);
								}
								else
								{
									token = new SqlToken(SqlTokenType.In, i);
								}
								i += 2;
							}
							else if (n.StartsWith("LIKE "))
							{
								if (previousToken != null && previousToken.Type == SqlTokenType.Not)
								{
									previousToken.Type = SqlTokenType.NotLike;
									tokens.RemoveAt(tokens.Count - 1);
								}
								else
								{
									token = new SqlToken(SqlTokenType.Like, i);
								}
								i += 4;
							}
							else if (n.StartsWith("BETWEEN "))
							{
								if (previousToken != null && previousToken.Type == SqlTokenType.Not)
								{
									previousToken.Type = SqlTokenType.NotBetween;
									tokens.RemoveAt(tokens.Count - 1);
								}
								else
								{
									token = new SqlToken(SqlTokenType.Between, i);
								}
								i += 7;
							}
							else // Not a keyword
							{
								// Not a keyword: a bare name runs until a space, parenthesis,
								// CloseTag, '=', ',' or '.'.
								token = new SqlToken(i);
								while (i < sql.Length && 
									s[i] != ' ' &&
									s[i] != '(' &&
									s[i] != ')' &&
									s[i].ToString() != db.CloseTag &&
									s[i] != '=' &&
									s[i] != ',' &&
									s[i] != '.') i++;
								// After INSERT, UPDATE, DELETE or FROM the name is a table; unlike
								// tagged names, a bare name after a Dot is not. A name directly
								// followed by '(' is a Function, e.g. "COUNT(", and a field of the
								// current table is a Field.
								if (previousToken != null)
								{
									if (previousToken.Type == SqlTokenType.Insert || 
										previousToken.Type == SqlTokenType.Update ||
										previousToken.Type == SqlTokenType.Delete ||
										previousToken.Type == SqlTokenType.From)
									{
										token.Type = SqlTokenType.Table;
										tableName = sql.Substring(token.Pos, i - token.Pos);
									}
									else if (i < s.Length && s[i] == '(')
									{
										token.Type = SqlTokenType.Function;
									}
									else if (table || db.Tables[tableName] != null && db.Tables[tableName].Fields[sql.Substring(token.Pos, i - token.Pos)] != null)
									{
										token.Type = SqlTokenType.Field;
									}
									else
									{
										token.Type = SqlTokenType.Unknown;
									}
								}
								else if (i < s.Length && s[i] == '(')
								{
									token.Type = SqlTokenType.Function;
								}
								else if (table || db.Tables[tableName] != null && db.Tables[tableName].Fields[sql.Substring(token.Pos, i - token.Pos)] != null)
								{
									token.Type = SqlTokenType.Field;
								}
								else
								{
									token.Type = SqlTokenType.Unknown;
								}
								token.Value = sql.Substring(token.Pos, i - token.Pos);
							}
							// Undoes the loop's increment so the delimiter that ended the keyword
							// or name is tokenised next: "UPDATE t" moves i from 0 to 6, then 5,
							// and the loop brings it back to 6, the space.
							i--;
						}
						break;
				}
				// token stays null for characters that only changed an earlier token (merged
				// operators, NOT folds) or made nothing (a lone '|').
				if (token != null)
				{
					// An Unknown with an empty value means the name scan consumed nothing, e.g. a
					// CloseTag character with no opening tag, and the position is returned at
					// once.
					if (token.Type == SqlTokenType.Unknown && token.Value == "") 
					{
						return token.Pos;
					}
					tokens.Add(token);					
					// Whitespace never becomes previousToken, so the context rules look past
					// spaces and line breaks.
					if (token.Type != SqlTokenType.Space &&
						token.Type != SqlTokenType.Cr &&
						token.Type != SqlTokenType.Lf &&
						token.Type != SqlTokenType.Tab)
					{
						previousToken = token;
					}
					// When a Table token follows a Dot, the name before the Dot is relabelled
					// Schema; for tagged names "s.t" after FROM this gives Table, Dot, Table, and
					// the first becomes Schema.
					if (token.Type == SqlTokenType.Table)
					{
						int pos = tokens.Count - 1;
						SqlTokenType last = SqlTokenType.Unknown;
						if (pos > 0) {last = (tokens[pos - 1] as SqlToken).Type;}
						SqlTokenType penultimate = SqlTokenType.Unknown;
						if (pos > 1) {penultimate = (tokens[pos - 2] as SqlToken).Type;}
						SqlTokenType antepenultimate = SqlTokenType.Unknown;
						if (pos > 2) {antepenultimate = (tokens[pos - 3] as SqlToken).Type;}
						SqlTokenType antepreantepenultimate = SqlTokenType.Unknown;
						if (pos > 3) {antepreantepenultimate = (tokens[pos - 4] as SqlToken).Type;}
						// The pattern allows a CloseTag or OpenTag token on either side of the
						// dot. In every case the table flag comes from a case-insensitive
						// comparison of that schema name with db.Schema.
						if (last == SqlTokenType.Dot)
						{
							if (penultimate == SqlTokenType.Table)
							{
								(tokens[pos - 2] as SqlToken).SetType(SqlTokenType.Schema);
								table = !(tokens[pos - 2] as SqlToken).Value.Equals(db.Schema.ToString(), StringComparison.InvariantCultureIgnoreCase);
							}
							else if (penultimate == SqlTokenType.CloseTag && antepenultimate == SqlTokenType.Table)
							{
								(tokens[pos - 3] as SqlToken).SetType(SqlTokenType.Schema);
								table = (tokens[pos - 3] as SqlToken).Value.Equals(db.Schema.ToString(), StringComparison.InvariantCultureIgnoreCase);
							}
						}
						else if (last == SqlTokenType.OpenTag && penultimate == SqlTokenType.Dot)
						{
							if (antepenultimate == SqlTokenType.Table)
							{
								(tokens[pos - 3] as SqlToken).SetType(SqlTokenType.Schema);
								table = (tokens[pos - 3] as SqlToken).Value.Equals(db.Schema.ToString(), StringComparison.InvariantCultureIgnoreCase);
							}
							else if (antepenultimate == SqlTokenType.CloseTag && antepreantepenultimate == SqlTokenType.Table)
							{
								(tokens[pos - 4] as SqlToken).SetType(SqlTokenType.Schema);
								table = (tokens[pos - 4] as SqlToken).Value.Equals(db.Schema.ToString(), StringComparison.InvariantCultureIgnoreCase);
							}
						}
					}
					// Cleared so a character that produces no token on the next pass doesn't add
					// this token a second time.
					token = null;
				}
			}
			// The cursor restarts at the first token, ready for the walking methods.
			Index = 0;
			return 0;
		}

		public string Sql()
		{
			return Sql(tokens);
		}

		/// <summary>
		/// The parameter hides the field, so any range can be rendered, e.g. the GetRange slices
		/// used for IN lists and sub-expressions.
		/// </summary>
		public string Sql(ArrayList tokens)
		{
			if (db == null)
			{
				return null;
			}
			string sql = "";
			foreach (SqlToken token in tokens)
			{
				switch (token.Type)
				{
					// Schemas, tables and fields are always written inside OpenTag and CloseTag,
					// and literals inside OpenQuote and CloseQuote, whatever delimiters the source
					// text used; Field "id" becomes OpenTag + "id" + CloseTag.
					case SqlTokenType.Schema:
						sql += db.OpenTag + token.Value + db.CloseTag;
						break;

					case SqlTokenType.Dot:
						sql += ".";
						break;

					case SqlTokenType.Table:
						sql += db.OpenTag + token.Value + db.CloseTag;
						break;

					case SqlTokenType.Field:
						sql += db.OpenTag + token.Value + db.CloseTag;
						break;

					case SqlTokenType.Literal:
						sql += db.OpenQuote + token.Value + db.CloseQuote;
						break;

					case SqlTokenType.Number:
						sql += token.Value;
						break;

					case SqlTokenType.OpenParenthesis:
						sql += "(";
						break;

					case SqlTokenType.CloseParenthesis:
						sql += ")";
						break;

					case SqlTokenType.OpenTag:
						sql += db.OpenTag;
						break;

					case SqlTokenType.CloseTag:
						sql += db.CloseTag;
						break;

					case SqlTokenType.OpenQuote:
						sql += db.OpenQuote;
						break;
					
					case SqlTokenType.CloseQuote:
						sql += db.CloseQuote;
						break;

					case SqlTokenType.Variable:
						sql += '?' + token.Value + '?';
						break;

					case SqlTokenType.LiteralVariable:
						sql += db.OpenQuote + '?' + token.Value + '?' + db.CloseQuote;
						break;

					// Everything else, keywords, operators and whitespace included, is written
					// from its Value, so their text comes from the Value each token carries.
					default:
						sql += token.Value;
						break;
				}
			}
			return sql;
		}

		/// <summary>
		/// Walks the whole list from the start, so afterwards the cursor sits at the end; callers
		/// that walk again must reset it.
		/// </summary>
		public SqlToken[] SelectTokens(SqlTokenType type)
		{
			ArrayList a = new ArrayList();
			Index = 0;
			for (SqlToken token = Next(); token != null; token = Next()) 
			{
				if (token.Type == type)
				{
					a.Add(token);
				}
			}
			SqlToken[] tokens = new SqlToken[a.Count];
			for (int i = 0; i < a.Count; i++)
			{
				tokens[i] = (SqlToken)a[i];
			}
			return tokens;
		}

		/// <summary>
		/// Collects distinct variable names in this order: Variable tokens, then LiteralVariable
		/// tokens, then names embedded between '?' characters in any token's value.
		/// </summary>
		public string[] GetVariables()
		{
			ArrayList list = new ArrayList();
			foreach (SqlToken token in SelectTokens(SqlTokenType.Variable))
			{
				if (!list.Contains(token.Value))
				{
					list.Add(token.Value);
				}
			}
			foreach (SqlToken token in SelectTokens(SqlTokenType.LiteralVariable))
			{
				if (!list.Contains(token.Value))
				{
					list.Add(token.Value);
				}
			}
			// Variable and LiteralVariable values are stored without their '?', so this pass only
			// picks up names still written with '?' inside a value.
			foreach (SqlToken token in tokens)
			{
				if (token.Value != null)
				{
					string s = token.Value.ToString();
					// Each loop cuts the text after a '?' and takes what lies up to the next '?',
					// so "x?id?" gives "id"; text containing a quote character is rejected.
					int pos1 = s.IndexOf('?');
					while (pos1 > -1)
					{
						s = s.Substring(pos1 + 1);
						pos1 = s.IndexOf('?');
						if (pos1 > -1)
						{
							string v = s.Substring(0, pos1);
							if (v.IndexOf('\'') == -1 &&
								v.IndexOf('"') == -1 &&
								v.IndexOf(db.OpenQuote) == -1 &&
								v.IndexOf(db.CloseQuote) == -1 &&
								!list.Contains(v))
							{
								list.Add(v);
							}
						}
					}
				}
			}
			string[] variables = new string[list.Count];
			for (int i = 0; i < list.Count; i++)
			{
				variables[i] = (string)list[i];
			}
			return variables;
		}

		public void Reset()
		{
			Index = 0;
		}

		/// <summary>
		/// Returns null at the end without moving the cursor.
		/// </summary>
		public SqlToken Next()
		{
			if (Index < tokens.Count)
			{
				return (SqlToken)tokens[Index++];
			}
			return null;
		}

		/// <summary>
		/// Skips to the next token of the given type; the cursor ends just after it, or at the end
		/// with null.
		/// </summary>
		public SqlToken Next(SqlTokenType Type)
		{
			SqlToken token = Next();
			while (token != null && token.Type != Type)
			{
				token = Next();
			}
			return token;
		}

		/// <summary>
		/// Stops at the first token matching any of the given types, compared through Equals on the
		/// boxed enum; Next(GroupBy, OrderBy) stops at whichever comes first.
		/// </summary>
		public SqlToken Next(params object[] Types)
		{
			SqlToken token = Next();
			while (token != null)
			{
				foreach(object o in Types)
				{
					if (token.Type.Equals(o))
					{
						return token;
					}
				}
				token = Next();
			}
			return token;
		}

		/// <summary>
		/// Because Index is one past the last token read, stepping back two gives the token before
		/// it. The cursor is left on that token, so the next Next returns it again. With Index at 2
		/// or less it returns null and doesn't move.
		/// </summary>
		public SqlToken Previous()
		{
			if (Index > 2)
			{
				Index -= 2;
				return (SqlToken)tokens[Index];
			}
			return null;
		}

		/// <summary>
		/// Walks backward from two before the cursor to the nearest token of the type. If that
		/// first token already matches, the cursor ends just after it; otherwise the cursor ends on
		/// the match.
		/// </summary>
		public SqlToken Previous(SqlTokenType Type)
		{
			SqlToken token = null;
			if (Index > 2)
			{
				Index -= 2;
				token = (SqlToken)tokens[Index];
				// With no match the walk reaches the first token, which is then returned whatever
				// its type.
				while (Index >= 0 && token.Type != Type)
				{
					token = (SqlToken)tokens[Index--];
				}
				Index++;
			}
			return token;
		}

		/// <summary>
		/// Skips Space, Cr, Lf and Tab; returns null when only whitespace remains, leaving the
		/// cursor at the end.
		/// </summary>
		public SqlToken NextNonJunk()
		{
			SqlToken token = null;
			if (Index < tokens.Count)
			{
				token = (SqlToken)tokens[Index++];
				while (Index < tokens.Count &&
					(token.Type == SqlTokenType.Space ||
					 token.Type == SqlTokenType.Cr ||
					 token.Type == SqlTokenType.Lf ||
					 token.Type == SqlTokenType.Tab))
				{
					token = (SqlToken)tokens[Index++];
				}
				if (
					token.Type == SqlTokenType.Space ||
					token.Type == SqlTokenType.Cr ||
					token.Type == SqlTokenType.Lf ||
					token.Type == SqlTokenType.Tab)
				{
					token = null;
				}
			}
			return token;
		}

		/// <summary>
		/// Like Previous, but walks back past whitespace; the cursor is left one before the
		/// returned token.
		/// </summary>
		public SqlToken PreviousNonJunk()
		{
			SqlToken token = null;
			if (Index > 2)
			{
				Index -= 2;
				token = (SqlToken)tokens[Index--];
				while (Index >= 0 &&
					(token.Type == SqlTokenType.Space ||
					token.Type == SqlTokenType.Cr ||
					token.Type == SqlTokenType.Lf ||
					 token.Type == SqlTokenType.Tab))
				{
					token = (SqlToken)tokens[Index--];
				}
				if (
					token.Type == SqlTokenType.Space ||
					token.Type == SqlTokenType.Cr ||
					token.Type == SqlTokenType.Lf ||
					token.Type == SqlTokenType.Tab)
				{
					token = null;
				}
			}
			return token;
		}

		/// <summary>
		/// Turns a token into the value for a field. Empty strings count as null. A variable name
		/// makes a Variable or LiteralVariable; with neither a variable nor a value, the field's
		/// own name becomes the variable. Otherwise val becomes a Value or Literal.
		/// </summary>
		private void setValue(SqlToken token, bool literal, string variable, string val, string name)
		{
			if (variable == "") variable = null;
			if (val == "") val = null;
			if (token != null)
			{
				// With variable and val both empty and name "price", the token becomes Variable
				// "price", which Sql writes as ?price?.
				if ((variable == null && val == null) || variable != null)
				{
					token.Type = literal ? SqlTokenType.LiteralVariable : SqlTokenType.Variable;
					token.Value = variable != null ? variable.Trim() : name;
				}
				else
				{
					//NB this code assumes the val string is wholly enclosed in quotes.
					token.Type = literal ? SqlTokenType.Literal : SqlTokenType.Value;
					// One leading and one trailing quote character are cut, so "'abc'" with
					// literal true gives Literal "abc", which Sql requotes with the database's
					// quotes.
					string v = val.Trim();
					if (v.StartsWith(db.OpenQuote)|| v.StartsWith("'") || v.StartsWith("\"")) v = v.Substring(1);
					if (v.EndsWith(db.CloseQuote) || v.EndsWith("'") || v.EndsWith("\"")) v = v.Substring(0, v.Length - 1);
					token.Value = v;
				}
			}
		}

		/// <summary>
		/// Takes the first character as the quote and returns the index of its next occurrence, so
		/// "'abc' x" gives 4; null, empty or no match give -1.
		/// </summary>
		public int FindNextQuote(string s)
		{
			if (s == null || s.Length == 0) return -1;
			char c = s[0];
			for (int i = 1; i < s.Length; i++)
			{
				if (s[i] == '\\') i++;
				if (s[i] == c) 
				{
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// Expects the opening '(' to have been read already (depth starts at 1); returns the
		/// matching ')' with the cursor just after it, so nested pairs are skipped. If the list
		/// ends first it returns the last token read.
		/// </summary>
		public SqlToken NextClosingParenthesis()
		{
			int depth = 1;
			SqlToken token = null;
			while (Index < tokens.Count && depth > 0)
			{
				token = Next();
				if (token.Type == SqlTokenType.OpenParenthesis)
				{
					depth++;
				}
				if (token.Type == SqlTokenType.CloseParenthesis)
				{
					depth--;
				}
			}
			return token;
		}

		/// <summary>
		/// Builds a value token through setValue and appends it at the end of the list.
		/// </summary>
		private void newTokenValue(bool literal, string variable, string val, string name)
		{
			SqlToken token = new SqlToken();
			setValue(token, literal, variable, val, name);
			tokens.Add(token);
		}

		/// <summary>
		/// Splits text made of quoted items: "'a', 'b'" gives ["a", "b"]. After each pair it drops
		/// characters up to the next quote opener, so unquoted text between items is lost.
		/// </summary>
		public string[] QuoteSplit(string val)
		{					
			string s = val.Trim();
			ArrayList a = new ArrayList();
			int pos = FindNextQuote(s);
			while (pos > -1)
			{
				a.Add(s.Substring(1, pos - 1));
				// Keeps only what follows the closing quote of the item just taken.
				s = s.Substring(pos + 1, s.Length - pos - 1);
				while (s.Length > 0 && !s.StartsWith(db.OpenQuote) && !s.StartsWith("\"") && !s.StartsWith("'")) s = s.Substring(1);
				pos = FindNextQuote(s);
			}
			string[] r = new string[a.Count];
			pos = 0;
			while (pos < a.Count)
			{
				r[pos] = a[pos].ToString();
				pos++;
			}
			return r;
		}
			
		/// <summary>
		/// Last token of any kind; with an empty list the ArrayList indexer throws.
		/// </summary>
		public SqlToken LastToken
		{
			get
			{
				return tokens[tokens.Count - 1] as SqlToken;
			}
		}

		/// <summary>
		/// Skips trailing Space tokens only; Cr, Lf and Tab still count as the last token.
		/// </summary>
		public SqlToken LastNonJunk
		{
			get
			{
				int i = tokens.Count;
				if (i > 0)
				{
					SqlToken token = LastToken;
					while (token != null && 
						token.Type == SqlTokenType.Space)
					{
						token = tokens[--i] as SqlToken;
					}
					return token;
				}
				return null;
			}
		}

		/// <summary>
		/// Finds the first INSERT or UPDATE token and edits that statement's field list; DELETE and
		/// other statements are left unchanged. The cursor is left just after the verb, where
		/// setUpdateField starts its scan.
		/// </summary>
		public void SetField(string name, bool literal, string variable, string val)
		{
			if (tokens.Count == 0)
			{
				return;
			}
			Index = 0;
			SqlToken token = NextNonJunk();
			while (token != null && token.Type != SqlTokenType.Insert && token.Type != SqlTokenType.Update) 
			{
				token = NextNonJunk();
			}
			if (token != null)
			{
				switch (token.Type)
				{
					case SqlTokenType.Insert:
						setInsertField(name, literal, variable, val);
						break;

					case SqlTokenType.Update:
						setUpdateField(name, literal, variable, val);
						break;
				}
			}
		}

		/// <summary>
		/// Appends a column to the INSERT column list and its value to the VALUES list. "INSERT
		/// INTO t (a) VALUES (1)" with name "b" and val "2" becomes "(a, b) VALUES (1, 2)".
		/// </summary>
		private void setInsertField(string name, bool literal, string variable, string val)
		{
			int pos = 0;
			Index = 0;
			SqlToken token = Next();
			// Counts Field or Unknown names before the requested name, or before a clause keyword.
			// Only pos being non-zero matters: it decides whether the new entries need ", " in
			// front.
			while (token != null && token.Value != null && 
				(token.Value != name || token.Type == SqlTokenType.Table)
				&& token.Type != SqlTokenType.Where
				&& token.Type != SqlTokenType.GroupBy
				&& token.Type != SqlTokenType.OrderBy
				&& token.Type != SqlTokenType.Having) 
			{
				if (token.Type == SqlTokenType.Field || token.Type == SqlTokenType.Unknown)
				{
					pos++;	
				}
				token = Next();
			}
			// From the column list this reaches VALUES, and Previous then walks back to the column
			// list's ')', leaving the cursor on it as the insertion point.
			token = Next(SqlTokenType.Values);
			token = Previous(SqlTokenType.CloseParenthesis);

			if (pos != 0)
			{
				// Index++ keeps the cursor on the ')', so the field lands after the comma and
				// space.
				tokens.Insert(Index++, new SqlToken(SqlTokenType.Comma));
				tokens.Insert(Index++, new SqlToken(SqlTokenType.Space));
			}
			tokens.Insert(Index, new SqlToken(SqlTokenType.Field, name));
			// Moves on to the ')' that closes the VALUES list; the decrement below puts the cursor
			// on it so the value goes in just before it.
			token = Next(SqlTokenType.Values);
			token = Next(SqlTokenType.CloseParenthesis);
			Index--;
			if (pos != 0)
			{
				tokens.Insert(Index++, new SqlToken(SqlTokenType.Comma));
				tokens.Insert(Index++, new SqlToken(SqlTokenType.Space));
			}
			token = new SqlToken();
			setValue(token, literal, variable, val, name);
			tokens.Insert(Index, token);
		}

		/// <summary>
		/// Relies on the cursor left by SetField just after UPDATE. The new "name = value" goes at
		/// the end of the SET list, i.e. before the space preceding WHERE, or at the end of the
		/// statement.
		/// </summary>
		private void setUpdateField(string name, bool literal, string variable, string val)
		{
			int pos = 0;
			// pos counts names already in the SET list and only decides whether ", " is inserted
			// first.
			SqlToken token = Next();
			while (token != null && token.Value != null &&
				(token.Value != name || token.Type == SqlTokenType.Table)
				&& token.Type != SqlTokenType.Where
				&& token.Type != SqlTokenType.GroupBy
				&& token.Type != SqlTokenType.OrderBy
				&& token.Type != SqlTokenType.Having) 
			{
				if (token.Type == SqlTokenType.Field || token.Type == SqlTokenType.Unknown)
				{
					pos++;	
				}
				token = Next();
			}
			Index = 0;
			token = Next(SqlTokenType.Where);
			// One before WHERE is the space that precedes it, so the new assignment goes before
			// that space.
			int index = token != null ? tokens.IndexOf(token) - 1 : tokens.Count;
			if (pos != 0)
			{
				tokens.Insert(index++, new SqlToken(SqlTokenType.Comma));
				tokens.Insert(index++, new SqlToken(SqlTokenType.Space));
			}
			// After "SET " from SetTable the previous token is already a Space, so none is added;
			// a space is added only when the statement ends without one.
			if (index - 1 < tokens.Count && (tokens[index - 1] as SqlToken).Type != SqlTokenType.Space)
			{
				tokens.Insert(index++, new SqlToken(SqlTokenType.Space));
			}
			tokens.Insert(index++, new SqlToken(SqlTokenType.Field, name));
			tokens.Insert(index++, new SqlToken(SqlTokenType.Equal));
			token = new SqlToken();
			setValue(token, literal, variable, val, name);
			tokens.Insert(index++, token);
		}

		/// <summary>
		/// Returns the value given to a field in the first INSERT or UPDATE found and reports its
		/// kind in IsLiteral and IsVariable. A parenthesised value comes back as rebuilt SQL with
		/// both flags false. Null means no such statement or field.
		/// </summary>
		public string GetField(string name, ref bool IsLiteral, ref bool IsVariable)
		{
			if (tokens.Count == 0)
			{
				return null;
			}
			Index = 0;
			SqlToken token = NextNonJunk();
			while (token != null && token.Type != SqlTokenType.Insert && token.Type != SqlTokenType.Update) 
			{
				token = NextNonJunk();
			}
			if (token != null)
			{
				switch (token.Type)
				{
					case SqlTokenType.Insert:
						return GetInsertField(name, ref IsLiteral, ref IsVariable);

					case SqlTokenType.Update:
						return GetUpdateField(name, ref IsLiteral, ref IsVariable);
				}
			}
			return null;
		}

		/// <summary>
		/// Finds the ordinal of name among the Field tokens in the column list, then reads the
		/// value at the same ordinal in VALUES.
		/// </summary>
		private string GetInsertField(string name, ref bool IsLiteral, ref bool IsVariable)
		{
			SqlToken token = Next(SqlTokenType.Table);
			if (token != null)
			{
				token = Next(SqlTokenType.OpenParenthesis);
				token = Next();
				ArrayList a = new ArrayList();
				int pos = 0;
				// Stops at the column list's ')' ; only Field tokens are counted, so columns
				// parsed as Unknown are not numbered.
				while (token != null && 
					token.Type != SqlTokenType.OpenParenthesis && 
					token.Type != SqlTokenType.CloseParenthesis) 
				{
					if (token != null && token.Type == SqlTokenType.Field)
					{
						if (token.Value == name)
						{
							a.Add(pos);
						}
						pos++;
					}
					token = Next();
				}
				// Exactly one match is required; a name listed twice or not at all gives null.
				if (a.Count == 1)
				{
					token = Next(SqlTokenType.Values);
					if (token != null)
					{
						token = Next(SqlTokenType.OpenParenthesis);
						if (token != null)
						{
							// Each value is read as one non-whitespace token followed by one
							// separator: for "(a, b) VALUES (1, 'x')" and b, i = 0 reads 1 and
							// skips the comma, and i = 1 reads Literal "x".
							for (int i = 0; i < pos; i++)
							{
								token = NextNonJunk();
								if (token != null)
								{
									if ((int)a[0] == i)
									{
										int iStart = Tokens.IndexOf(token);
										if (token.Type == SqlTokenType.OpenParenthesis)
										{
											IsLiteral = false;
											IsVariable = false;
											return Sql(Tokens.GetRange(iStart, Tokens.IndexOf(NextClosingParenthesis()) - iStart + 1));
										}
										else
										{
											IsLiteral = token.Type == SqlTokenType.Literal || token.Type == SqlTokenType.LiteralVariable;
											IsVariable = token.Type == SqlTokenType.Variable || token.Type == SqlTokenType.LiteralVariable;
											return token.Value;
										}
									}
								}
								// Skips the comma after a value that wasn't the one asked for.
								NextNonJunk();
							}
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Walks the SET list up to WHERE. After each Field it skips the next non-whitespace token
		/// (the '=') and reads the one after as its value, so "a = 5" gives "5" for a.
		/// </summary>
		private string GetUpdateField(string name, ref bool IsLiteral, ref bool IsVariable)
		{
			SqlToken token = Next(SqlTokenType.Table);
			if (token != null)
			{
				token = Next();
				while (token != null && token.Type != SqlTokenType.Where)
				{
					if (token.Type == SqlTokenType.Field)
					{
						string s = token.Value;
						// Skips the operator; the token after it is the value, and the walk
						// continues from there.
						NextNonJunk();
						token = NextNonJunk();
						if (token != null && s == name)
						{
							int iStart = Tokens.IndexOf(token);
							if (token.Type == SqlTokenType.OpenParenthesis)
							{
								IsLiteral = false;
								IsVariable = false;
								return Sql(Tokens.GetRange(iStart, Tokens.IndexOf(NextClosingParenthesis()) - iStart + 1));
							}
							else
							{
								IsLiteral = token.Type == SqlTokenType.Literal || token.Type == SqlTokenType.LiteralVariable;
								IsVariable = token.Type == SqlTokenType.Variable || token.Type == SqlTokenType.LiteralVariable;
								return token.Value;
							}
						}
					}
					token = Next();
				}
			}
			return null;
		}

		/// <summary>
		/// Returns the distinct field names of the first INSERT or UPDATE, or null when there are
		/// none.
		/// </summary>
		public string[] GetFields()
		{
			if (tokens.Count == 0)
			{
				return null;
			}
			Index = 0;
			SqlToken token = NextNonJunk();
			while (token != null && token.Type != SqlTokenType.Insert && token.Type != SqlTokenType.Update) 
			{
				token = NextNonJunk();
			}
			if (token != null)
			{
				switch (token.Type)
				{
					case SqlTokenType.Insert:
						return GetInsertFields();

					case SqlTokenType.Update:
						return GetUpdateFields();
				}
			}
			return null;
		}

		/// <summary>
		/// Reads names from the column list only, stopping at its ')'; duplicates are dropped.
		/// </summary>
		private string[] GetInsertFields()
		{
			SqlToken token = Next(SqlTokenType.Table);
			if (token != null)
			{
				token = Next(SqlTokenType.OpenParenthesis);
				token = Next();
				ArrayList a = new ArrayList();
				while (token != null && 
					token.Type != SqlTokenType.OpenParenthesis && 
					token.Type != SqlTokenType.CloseParenthesis) 
				{
					if (token != null && token.Type == SqlTokenType.Field && !contains(token.Value, a))
					{
						a.Add(token.Value);
					}
					token = Next();
				}
				if (a.Count > 0)
				{
					return (string[])a.ToArray(typeof(string));
				}
			}
			return null;
		}

		/// <summary>
		/// Collects every Field token between the table and WHERE, without duplicates.
		/// </summary>
		private string[] GetUpdateFields()
		{
			SqlToken token = Next(SqlTokenType.Table);
			if (token != null)
			{
				token = Next();
				ArrayList a = new ArrayList();
				while (token != null && token.Type != SqlTokenType.Where)
				{
					if (token.Type == SqlTokenType.Field && !contains(token.Value, a))
					{
						a.Add(token.Value);
					}
					token = Next();
				}
				if (a.Count > 0)
				{
					return (string[])a.ToArray(typeof(string));
				}
			}
			return null;
		}
			
		/// <summary>
		/// Locates the statement's verb by scanning up to the first field or clause keyword, then
		/// removes the named field from an INSERT or UPDATE; DELETE statements and names not found
		/// leave the list unchanged.
		/// </summary>
		public void RemoveField(string name)
		{
			if (name == null || name.Length == 0)
			{
				return;
			}
			if (tokens.Count == 0)
			{
				return;
			}
			Index = 0;
			SqlTokenType verb = SqlTokenType.Unknown;
			SqlToken token = Next();
			// If the list ends before any field or clause keyword, token is null and nothing is
			// removed.
			while (token != null && token.Type != SqlTokenType.Field && token.Type != SqlTokenType.Where && token.Type != SqlTokenType.GroupBy && token.Type != SqlTokenType.OrderBy) 
			{
				if (token.Type == SqlTokenType.Insert || token.Type == SqlTokenType.Update || token.Type == SqlTokenType.Delete)
				{
					verb = token.Type;
				}
				token = Next();
			}			
			if (token != null)
			{
				switch (verb)
				{
					case SqlTokenType.Insert:
						removeInsertField(name);
						break;

					case SqlTokenType.Update:
						removeUpdateField(name);
						break;
				}
			}
		}

		/// <summary>
		/// Removes a column and its matching value. "INSERT INTO t (a, b) VALUES (1, 2)" without b
		/// becomes "(a) VALUES (1)", and without a becomes "(b) VALUES (2)".
		/// </summary>
		private void removeInsertField(string name)
		{
			int pos = 0;
			Index = 0;
			SqlToken token = Next();
			SqlTokenType type = SqlTokenType.Table;
			// Also stops at SELECT, so in INSERT ... SELECT the search stays in the column list.
			// pos is the column's ordinal and type records the kind of the last name passed.
			while (token != null && token.Value != null && (token.Value != name || token.Type == SqlTokenType.Table) && token.Type != SqlTokenType.Select) 
			{
				if (token.Type == SqlTokenType.Field || token.Type == SqlTokenType.Unknown)
				{
					type = token.Type;
					pos++;	
				} 
				token = Next();
			}
			if (token != null && token.Type == SqlTokenType.Field)
			{
				// pos > 0 means the column isn't first, so the comma before it is removed; for the
				// first column the comma after it goes instead.
				removeCommaBlock(pos > 0, type, token, SqlTokenType.CloseParenthesis);
				token = Next(SqlTokenType.Values);
				token = Next(SqlTokenType.OpenParenthesis);
				token = NextNonJunk();
				int count = pos;
				// Skips pos commas from the first value, reaching the value at the same ordinal as
				// the removed column.
				while (count-- > 0)
				{
					token = Next(SqlTokenType.Comma);
					token = NextNonJunk();
				}
				removeCommaBlock(pos > 0, type, token, SqlTokenType.CloseParenthesis);
			}
		}

		/// <summary>
		/// Removes "name = value" from the SET list, taking either the comma before it or, for the
		/// first assignment, the comma and space after it.
		/// </summary>
		private void removeUpdateField(string name)
		{
			int pos = 0;
			Index = 0;
			SqlToken token = Next();
			SqlTokenType type = SqlTokenType.Table;
			while (token != null && token.Value != null && (token.Value != name || token.Type == SqlTokenType.Table)
				&& token.Type != SqlTokenType.Where
				&& token.Type != SqlTokenType.GroupBy
				&& token.Type != SqlTokenType.OrderBy
				&& token.Type != SqlTokenType.Having) 
			{
				if (token.Type == SqlTokenType.Field || token.Type == SqlTokenType.Unknown)
				{
					type = token.Type;
					pos++;	
				} 
				token = Next();
			}
			if (token != null && token.Type == SqlTokenType.Field)
			{
				removeCommaBlock(pos > 0, type, token, SqlTokenType.Where);
			}
		}

		/// <summary>
		/// Removes one comma-separated item starting at token. With before set it first deletes
		/// from the preceding comma up to the item. The item itself runs to the next comma or a
		/// token of type moreType. Without before, the following comma and one space go too.
		/// </summary>
		private void removeCommaBlock(bool before, SqlTokenType previous, SqlToken token, SqlTokenType moreType)
		{
			int start = -1;
			// Previous leaves the cursor at the comma, so the forward walk below begins there and,
			// once the removal shifts the list, starts at the item itself.
			if (before)
			{
				SqlToken res = Previous(SqlTokenType.Comma);
				if (res != null)
				{
					start = tokens.IndexOf(res);
				}
				if (start > -1 && token != null) 
				{
					tokens.RemoveRange(start, tokens.IndexOf(token) - start);
				}
				start = -1;
			}
			// start is recomputed because the removal above shifted the item's index.
			if (token != null) 
			{
				start = tokens.IndexOf(token);
			}
			token = Next();
			while (token != null && token.Type != SqlTokenType.Comma && token.Type != moreType) 
			{
				token = Next();
			}
			int end = token != null ? tokens.IndexOf(token) : tokens.Count;
			// For a first item "a, b", the end moves past the comma and one space, leaving "b"
			// without a leading separator.
			if (token != null && token.Type == SqlTokenType.Comma && previous != SqlTokenType.Unknown && !before)
			{
				end++;
				token = Next();
				if (token != null && token.Type == SqlTokenType.Space)
				{
					end++;
				}
			}
			if (start > -1)
			{
				tokens.RemoveRange(start, end - start);
			}
		}

		/// <summary>
		/// Membership by Equals; false when either the value or the list is null.
		/// </summary>
		private bool contains(object source, ArrayList list)
		{
			if (list != null && source != null)
			{
				foreach(object o in list)
				{
					if (source.Equals(o))
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Starts from the current cursor, not the beginning. Collects every Field token after the
		/// next WHERE up to the end of the list, clause keywords after WHERE included. Returns an
		/// empty array when none are found.
		/// </summary>
		public string[] GetWheres()
		{
			SqlToken token = Next(SqlTokenType.Where);
			ArrayList a = new ArrayList();
			while (token != null)
			{
				token = NextNonJunk();
				if (token != null && token.Type == SqlTokenType.Field)
				{
					a.Add(token.Value);
				}
			}
			return (string[])a.ToArray(typeof(string));
		}

		/// <summary>
		/// Finds the condition on name after WHERE and returns its value text; op, IsLiteral,
		/// IsVariable and boolean are filled in. boolean receives the last AND or OR passed before
		/// it and stays as passed when the condition comes first. Null when the table or the field
		/// is not found.
		/// </summary>
		public string GetWhere(string name, ref string boolean, ref bool IsLiteral, ref bool IsVariable, ref string op)
		{
			string f = null;
			string v = null;
			SqlTokenType t = SqlTokenType.Unknown;
			SqlTokenType v_type = SqlTokenType.Unknown;
				
			Index = 0;
			SqlToken token = Next(SqlTokenType.Table);
			if (token != null && db != null)
			{
				// The table is looked up from the first Table token; an unknown table makes the
				// loop below never run.
				Table table = db.Tables[token.Value];
				token = Next(SqlTokenType.Where);
				while (token != null && table != null)
				{
					token = NextNonJunk();
					if (token != null)
					{
						if (token.Type == SqlTokenType.And)
						{
							boolean = "And";
						}
						else if (token.Type == SqlTokenType.Or)
						{
							boolean = "Or";
						}
						else if (token.Type == SqlTokenType.Field)
						{
							f = token.Value;
							token = NextNonJunk();
							t = token.Type;
							token = NextNonJunk();
							if (token != null)
							{
								if (t == SqlTokenType.Between || t == SqlTokenType.NotBetween)
								{
									// The field type's Prefix decides the quoting: a non-empty
									// prefix wraps both bounds in OpenQuote and CloseQuote.
									FieldType fieldType = db.FieldTypes[table.Fields[f].TypeName];
									bool quote = fieldType.Prefix != "";
									string q = token.Type == SqlTokenType.Variable || token.Type == SqlTokenType.LiteralVariable ? "?" : "";
									// With no prefix and variables lo and hi this gives "?lo? AND
									// ?hi?". IsLiteral and IsVariable stay false for BETWEEN
									// because v_type isn't set.
									v = (!quote ? q + token.Value + q : db.OpenQuote + q + token.Value + q + db.CloseQuote) + " AND ";
									// Skips the first bound's successor, the AND inside BETWEEN,
									// and reads the upper bound.
									token = NextNonJunk();
									token = NextNonJunk();
									if (token != null) 
									{
										q = token.Type == SqlTokenType.Variable || token.Type == SqlTokenType.LiteralVariable ? "?" : "";
										v += !quote ? q + token.Value + q : db.OpenQuote + q + token.Value + q + db.CloseQuote;
									}
								}
								else if (t == SqlTokenType.In || t == SqlTokenType.NotIn)
								{
									if (token != null)
									{
										int iStart = Tokens.IndexOf(token);
										// The '(' of the IN list was consumed as token, so
										// NextClosingParenthesis finds its match and the whole
										// list comes back as text, e.g. "(1, 2, 3)".
										v = Sql(Tokens.GetRange(iStart, Tokens.IndexOf(NextClosingParenthesis()) - iStart + 1));
									}
								}
								else
								{
									if (token != null)
									{
										int iStart = Tokens.IndexOf(token);
										if (token.Type == SqlTokenType.OpenParenthesis)
										{
											v = Sql(Tokens.GetRange(iStart, Tokens.IndexOf(NextClosingParenthesis()) - iStart + 1));
										}
										else if (token.Type == SqlTokenType.Function)
										{
											// Steps past the function's '(' so the depth count
											// ends at the call's own ')' and "UPPER(x)" is
											// returned whole.
											NextNonJunk();
											v = Sql(Tokens.GetRange(iStart, Tokens.IndexOf(NextClosingParenthesis()) - iStart + 1));
										}
										else
										{
											v = token.Value;
											v_type = token.Type;
										}
									}
								}
							}
						}
					}
					// Checked after every step; clearing f keeps a field read earlier from
					// matching on a later step.
					if (f != null && f == name)
					{
						IsLiteral = v_type == SqlTokenType.Literal || v_type == SqlTokenType.LiteralVariable;
						IsVariable = v_type == SqlTokenType.Variable || v_type == SqlTokenType.LiteralVariable;
						SqlToken operatorToken = new SqlToken(t);
						op = operatorToken.Value;
						return v;
					}
					else
					{
						f = null;
						v_type = SqlTokenType.Unknown;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Adds or replaces the condition "name op value" in the WHERE clause, joined by boolean
		/// ("And" or "Or"). Any GROUP BY or ORDER BY tail is kept after it. Does nothing when there
		/// is no table or the field isn't in that table's schema.
		/// </summary>
		public void SetWhere(string boolean, bool literal, string name, string op, string variable, string val)
		{
			if (tokens.Count == 0)
			{
				return;
			}

			Index = 0;
			SqlToken token = Next(SqlTokenType.Star);
			// For DELETE the Star and the token after it are removed, so "DELETE * FROM" becomes
			// "DELETE FROM".
			if (token != null && Verb == "Delete")
			{
				int i = tokens.IndexOf(token);
				tokens.RemoveAt(i);
				tokens.RemoveAt(i);
			}

			Reset();
			SqlToken tableToken = Next(SqlTokenType.Table);
			if (tableToken == null) {return;}
			string table = tableToken.Value;
			// The field must exist in the database's description of the table; unknown names
			// change nothing apart from the star removal above.
			Field field = db.Tables[table].Fields[name];
			if (field != null)
			{
				// What follows the conditions (GROUP BY, ORDER BY) is set aside and put back after the new one
				token = Next(SqlTokenType.GroupBy, SqlTokenType.OrderBy);
				// One before GROUP BY or ORDER BY is the space preceding it, so that space travels
				// with the tail and is restored after the new condition.
				int end = token != null ? tokens.IndexOf(token) - 1 : tokens.Count;
				ArrayList rest = new ArrayList(tokens.GetRange(end, tokens.Count - end));
				tokens.RemoveRange(end, rest.Count);
				Reset();
				token = Next(SqlTokenType.Where);
				// With no WHERE yet, " WHERE " is appended, with the leading space only if the
				// list doesn't already end in one.
				if (token == null)
				{
					if ((tokens[tokens.Count - 1] as SqlToken).Type != SqlTokenType.Space)
					{
						tokens.Add(new SqlToken(SqlTokenType.Space));
					}
					tokens.Add(new SqlToken(SqlTokenType.Where));
					tokens.Add(new SqlToken(SqlTokenType.Space));
					Index -= 2;
				}
				// Looks for an existing condition on the same field, Field or Unknown; the empty
				// body is intended, since the header does all the work.
				for (token = Next(SqlTokenType.Field, SqlTokenType.Unknown); token != null && token.Value != null && token.Value != name; token = Next(SqlTokenType.Field, SqlTokenType.Unknown))
				{
				}
				if (token != null)
				{
					// The field's condition is replaced where it stands, the conditions after it set aside too
					int start = tokens.IndexOf(token);
					// Reads the operator so the search for the next AND or OR starts after it.
					token = NextNonJunk();
					// Skips the lower bound and the AND inside BETWEEN x AND y so it isn't taken
					// as the connective.
					if (token != null && (token.Type == SqlTokenType.Between || token.Type == SqlTokenType.NotBetween))
					{
						NextNonJunk();
						NextNonJunk();
					}
					// Everything from the space before the next connective is set aside, so later
					// conditions are appended back after the replacement.
					token = Next(SqlTokenType.And, SqlTokenType.Or);
					end = token != null ? tokens.IndexOf(token) - 1 : tokens.Count;
					rest.InsertRange(0, new ArrayList(tokens.GetRange(end, tokens.Count - end)));
					tokens.RemoveRange(start, tokens.Count - start);
					// After the cut the list may end in the connective that preceded the old
					// condition; it is switched to the requested boolean.
					if (boolean != null && boolean != "" && (LastNonJunk.Type == SqlTokenType.And || LastNonJunk.Type == SqlTokenType.Or))
					{
						LastNonJunk.Type = boolean.ToUpper() == "AND" ? SqlTokenType.And : SqlTokenType.Or;
					}
				}
				// A connective is added only when boolean is given and the list doesn't already
				// end in AND or OR.
				bool addBoolean = boolean != null && boolean != "" && 
					LastNonJunk != null && LastNonJunk.Type != SqlTokenType.And && LastNonJunk.Type != SqlTokenType.Or;
				if (addBoolean)
				{
					tokens.Add(new SqlToken(SqlTokenType.Space));
					tokens.Add(new SqlToken(boolean.ToUpper() == "AND" ? SqlTokenType.And : SqlTokenType.Or));
					tokens.Add(new SqlToken(SqlTokenType.Space));
				}
				tokens.Add(new SqlToken(SqlTokenType.Field, name));
				tokens.Add(new SqlToken(SqlTokenType.Space));
				// Operator text is turned into its token type by SqlToken.GetType, so BETWEEN, IN
				// and their NOT forms get the special value handling below.
				tokens.Add(new SqlToken(SqlToken.GetType(op)));
				tokens.Add(new SqlToken(SqlTokenType.Space));
				// BETWEEN values come either quoted, "'a' AND 'b'", or bare, "1 AND 5", which
				// splits on spaces into three parts and keeps parts 0 and 2.
				if (SqlToken.GetType(op) == SqlTokenType.Between || SqlToken.GetType(op) == SqlTokenType.NotBetween)
				{
					if (val != null) 
					{
						string s = val.Trim();
						if (s.StartsWith(db.OpenQuote) || s.StartsWith("'") || s.StartsWith("\"")) 
						{
							// The first quoted bound ends at the next matching quote: "'a' AND
							// 'b'" gives "a".
							int pos1 = FindNextQuote(s);
							newTokenValue(literal, null, s.Substring(1, pos1 - 1), name);
							s = s.Substring(pos1 + 1);
							pos1 = 0;
							while (pos1 < s.Length && s[pos1].ToString() != db.OpenQuote && s[pos1] != '\'' && s[pos1] != '"') pos1++;
							if (pos1 < s.Length && (s[pos1].ToString() == db.OpenQuote || s[pos1] == '\'' || s[pos1] == '"'))
							{
								tokens.Add(new SqlToken(SqlTokenType.Space));
								tokens.Add(new SqlToken(SqlTokenType.And));
								tokens.Add(new SqlToken(SqlTokenType.Space));
								// The second bound is the text after its opening quote minus the
								// last character, so "'b'" gives "b"; the value is expected to end
								// with a closing quote.
								newTokenValue(literal, null, s.Substring(pos1 + 1, s.Length - pos1 - 2), name);
							}
						}
						else
						{
							// Only exactly three space-separated parts are accepted; "1 AND 5"
							// gives the values 1 and 5, and any other shape adds no values.
							string[] a = val.Trim().Split(' ');
							if (a.Length == 3)
							{
								newTokenValue(literal, null, a[0], name);
								tokens.Add(new SqlToken(SqlTokenType.Space));
								tokens.Add(new SqlToken(SqlTokenType.And));
								tokens.Add(new SqlToken(SqlTokenType.Space));
								newTokenValue(literal, null, a[2], name);
							}
						}
						tokens.AddRange(rest);
						return;
					}
				}
				else if (SqlToken.GetType(op) == SqlTokenType.In || SqlToken.GetType(op) == SqlTokenType.NotIn)
				{
					// The IN list may be given with or without its parentheses; they are stripped
					// and then written back around the items.
					if (val != null) 
					{
						string s = val.Trim();
						if (s.StartsWith("("))
						{
							s = s.Substring(1);
						}
						if (s.EndsWith(")"))
						{
							s = s.Substring(0, s.Length - 1);
						}
						string[] a;
						if (s.StartsWith(db.OpenQuote) || s.StartsWith("'") || s.StartsWith("\"")) 
						{
							a = QuoteSplit(s);
						}
						else
						{
							// Unquoted items split on commas and each item is trimmed by setValue,
							// so "(1,2, 3)" becomes "(1, 2, 3)".
							a = s.Split(',');
						}
						tokens.Add(new SqlToken(SqlTokenType.OpenParenthesis));
						for (int i = 0; i < a.Length; i++)
						{
							newTokenValue(literal, null, a[i], name);
							if (i < a.Length - 1)
							{
								tokens.Add(new SqlToken(SqlTokenType.Comma));
								tokens.Add(new SqlToken(SqlTokenType.Space));
							}
						}
						tokens.Add(new SqlToken(SqlTokenType.CloseParenthesis));
						tokens.AddRange(rest);
						return;
					}
				}
				// Any other operator takes one value; with val empty it becomes a variable, named
				// by variable or by the field itself.
				newTokenValue(literal, variable, val, name);
				tokens.AddRange(rest);
			}
		}

		/// <summary>
		/// Removes the condition on name from the WHERE clause. For a DELETE left with nothing
		/// after WHERE, the statement is rebuilt as DELETE FROM the table.
		/// </summary>
		public void RemoveWhere(string name)
		{
			if (name == null || name.Length == 0)
			{
				return;
			}
			if (tokens.Count == 0)
			{
				return;
			}

			Index = 0;
			SqlToken tableToken = Next(SqlTokenType.Table);
			if (tableToken == null) {return;}
			string table = tableToken.Value;
			Field field = db.Tables[table].Fields[name];
			if (field != null)
			{
				SqlToken token = Next(SqlTokenType.Where);
				if (token != null)
				{
					int pos = 0;
					// Stops at the first token whose value equals name; pos counts the Field
					// tokens passed, so pos > 0 means other conditions come first.
					while (token != null && token.Value != null && token.Value != name)
					{
						if (token.Type == SqlTokenType.Field)
						{
							pos++;
						}
						token = Next();
					}
					if (token != null)
					{
						removeWhereBlock(pos > 0, token);
					}
				}
			}
			// The rebuild goes through SetDelete and SetTable, so the table is written again with
			// the schema prefix when db.Schema is set.
			if (Verb == "Delete")
			{
				Reset();
				string tableName = Next(SqlTokenType.Table).Value;
				Next(SqlTokenType.Where);
				if (NextNonJunk() == null) // No more where blocks
				{
					// The cleared list is rebuilt below from the table name saved before clearing.
					tokens.Clear();
					SetDelete();
					SetTable(tableName);
				}
			}
		}

		/// <summary>
		/// Removes one WHERE condition starting at token. With before set, it first deletes from
		/// the preceding AND or OR up to the condition. The condition then runs to the next AND,
		/// OR, GROUP BY or ORDER BY. Without before, the following connective and one space go too.
		/// </summary>
		private void removeWhereBlock(bool before, SqlToken token)
		{
			int start = -1;
			// Removing b from "a = 1 AND b = 2" deletes "AND " before b and then b through the
			// end, leaving "a = 1" and the space that preceded AND.
			if (before && tokens.Count > 2)
			{
				Index -= 2;
				SqlToken res = (SqlToken)tokens[Index];
				while (Index > 0 && (res.Type != SqlTokenType.And && res.Type != SqlTokenType.Or))
				{
					res = (SqlToken)tokens[--Index];
				}
				if (res != null)
				{
					start = tokens.IndexOf(res);
					if (start > -1 && token != null) 
					{
						tokens.RemoveRange(start, tokens.IndexOf(token) - start);
					}
					start = -1;
				}
			}
			// The cursor is moved to the field so the operator can be read from there.
			if (token != null) 
			{
				start = Index = tokens.IndexOf(token);
				Index++;
				token = NextNonJunk();
				// BETWEEN spans the lower bound, the AND and the upper bound, so all three are
				// skipped and the inner AND isn't taken as the end of the condition.
				if (token.Type == SqlTokenType.Between || token.Type == SqlTokenType.NotBetween)
				{
					token = NextNonJunk();
					token = NextNonJunk();
					token = NextNonJunk();
				}
				else
				{
    	    		token = Next();
				}
			}
			while (token != null && token.Type != SqlTokenType.And && token.Type != SqlTokenType.Or && token.Type != SqlTokenType.GroupBy && token.Type != SqlTokenType.OrderBy)
			{
				token = Next();
			}
			int end = token != null ? tokens.IndexOf(token) : tokens.Count;
			// For a first condition, "a = 1 AND b = 2" loses "a = 1 AND " and keeps "b = 2".
			if (token != null && !before) 
			{
				end++;
				token = Next();
				if (token != null && token.Type == SqlTokenType.Space)
				{
					end++;
				}
			}
			if (start > -1)
			{
				tokens.RemoveRange(start, end - start);
			}
		}

		/// <summary>
		/// Renames the first Table token, or appends one with the skeleton its verb needs. An empty
		/// list starts an INSERT first. SetUpdate then SetTable("t") gives "UPDATE t SET ", and an
		/// INSERT gets "t () VALUES ()" for SetField to fill.
		/// </summary>
		public void SetTable(string name)
		{
			Index = 0;
			if (tokens.Count == 0)
			{
				SetInsert();
			}
			SqlTokenType verb = SqlTokenType.Unknown;
			SqlToken token = Next();
			while (token != null && token.Type != SqlTokenType.Table)
			{
				if (token.Type == SqlTokenType.Insert || token.Type == SqlTokenType.Update || token.Type == SqlTokenType.Delete)
				{
					verb = token.Type;
				}
				token = Next();
			}
			if (token == null)
			{
				// A schema prefix is added only when the database has a Schema, and only when the
				// table is first added, not on rename.
				if (db.Schema != null)
				{
					tokens.Add(new SqlToken(SqlTokenType.Schema, db.Schema.ToString()));
					tokens.Add(new SqlToken(SqlTokenType.Dot));
				}
				tokens.Add(new SqlToken(SqlTokenType.Table, name));
				tokens.Add(new SqlToken(SqlTokenType.Space));
				if (verb == SqlTokenType.Update)
				{
					tokens.Add(new SqlToken(SqlTokenType.Set));
					tokens.Add(new SqlToken(SqlTokenType.Space));
				}
				else if (verb == SqlTokenType.Insert)
				{
					tokens.Add(new SqlToken(SqlTokenType.OpenParenthesis));
					tokens.Add(new SqlToken(SqlTokenType.CloseParenthesis));
					tokens.Add(new SqlToken(SqlTokenType.Space));
					tokens.Add(new SqlToken(SqlTokenType.Values));
					tokens.Add(new SqlToken(SqlTokenType.Space));
					tokens.Add(new SqlToken(SqlTokenType.OpenParenthesis));
					tokens.Add(new SqlToken(SqlTokenType.CloseParenthesis));
				}
			}
			else
			{
				// Only the value changes, so a schema token or the rest of the statement stays as
				// it was.
				token.Value = name;
			}
		}

		/// <summary>
		/// Each Set verb method empties the list and writes the bare opening of its statement;
		/// SetDelete also adds "FROM ", so a later SetTable appends the table directly.
		/// </summary>
		public void SetInsert()
		{
			tokens.Clear();
			if (tokens.Count == 0)
			{
				tokens.Add(new SqlToken(SqlTokenType.Insert));
				tokens.Add(new SqlToken(SqlTokenType.Space));
			}
		}

		public void SetUpdate()
		{
			tokens.Clear();
			if (tokens.Count == 0)
			{
				tokens.Add(new SqlToken(SqlTokenType.Update));
				tokens.Add(new SqlToken(SqlTokenType.Space));
			}
		}

		public void SetDelete()
		{
			tokens.Clear();
			if (tokens.Count == 0)
			{
				tokens.Add(new SqlToken(SqlTokenType.Delete));
				tokens.Add(new SqlToken(SqlTokenType.Space));
				tokens.Add(new SqlToken(SqlTokenType.From));
				tokens.Add(new SqlToken(SqlTokenType.Space));
			}
		}
	}
}
