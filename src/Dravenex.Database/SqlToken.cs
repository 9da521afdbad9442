/*
 * Represents one lexical unit of SQL text: a token type, its text and a position, with static
 * helpers that convert between text and type. Setting Type through the property rewrites Value
 * with the canonical text for keyword, operator, punctuation and whitespace types, while SetType
 * changes the type alone. GetType maps upper-cased text back to a type and returns Unknown for
 * anything it does not list, and GetName produces a display form with each word capitalized.
 */
using System;
using System.Data.OleDb;
using Dravenex.Util;
 
namespace Dravenex.Database
{
    /// <summary>
    /// Value and Pos are plain public fields, so callers can change them without affecting the
    /// type.
    /// </summary>
    public class SqlToken
    {
        /// <summary>
        /// The setter is not a plain store: it calls changeType, which replaces Value for listed
        /// types and leaves it unchanged for the rest, including Unknown.
        /// </summary>
        public SqlTokenType Type
        {
            get
            {
                return tokenType;
            }

            set
            {
                tokenType = value;
                changeType();
            }
        }

        /// <summary>
        /// Unknown has no canonical text, so a default token starts with a null Value.
        /// </summary>
        public SqlToken()
		{
            Type = SqlTokenType.Unknown;
		}


        /// <summary>
        /// Type is set before Value, so the text passed in replaces the canonical text; new
        /// SqlToken(SqlTokenType.Select, "select", 5) keeps "select" in lower case.
        /// </summary>
        public SqlToken(SqlTokenType Type, string Value, int Pos)
        {
            this.Type = Type;
            this.Value = Value;
            this.Pos = Pos;
        }

        public SqlToken(SqlTokenType Type, string Value)
        {
            this.Type = Type;
            this.Value = Value;
            this.Pos = 0;
        }

        /// <summary>
        /// Value comes only from changeType here, so it is the canonical text for listed types and
        /// null for any other type.
        /// </summary>
        public SqlToken(SqlTokenType Type, int Pos)
        {
            this.Type = Type;
            this.Pos = Pos;
        }

        public SqlToken(SqlTokenType Type)
        {
            this.Type = Type;
            this.Pos = 0;
        }

        public SqlToken(int Pos)
        {
            this.Type = SqlTokenType.Unknown;
            this.Pos = Pos;
        }

        /// <summary>
        /// Changes the type without rewriting Value, which keeps text already in the token, for
        /// example when reclassifying a token that was read from input.
        /// </summary>
        public void SetType(SqlTokenType t)
        {
            tokenType = t;
        }

        /// <summary>
        /// Several types share the same text: Positive and Add both give "+", Negative and
        /// Substract both give "-", and Star and Multiply both give "*", so the text alone does not
        /// identify the type.
        /// </summary>
        private void changeType()
        {
            switch (tokenType)
            {
                case SqlTokenType.Alter:
                    Value = "ALTER";
                    break;
                case SqlTokenType.Commit:
                    Value = "COMMIT";
                    break;
                case SqlTokenType.Create:
                    Value = "CREATE";
                    break;
                case SqlTokenType.As:
                    Value = "AS";
                    break;
                case SqlTokenType.Delete:
                    Value = "DELETE";
                    break;
                case SqlTokenType.Star:
                    Value = "*";
                    break;
                case SqlTokenType.Drop:
                    Value = "DROP";
                    break;
                case SqlTokenType.Insert:
                    // Insert carries the two-word form, and GetType recognizes only that exact
                    // phrase with one space between the words.
                    Value = "INSERT INTO";
                    break;
                case SqlTokenType.Values:
                    Value = "VALUES";
                    break;
                case SqlTokenType.Rollback:
                    Value = "ROLLBACK";
                    break;
                case SqlTokenType.Select:
                    Value = "SELECT";
                    break;
                case SqlTokenType.From:
                    Value = "FROM";
                    break;
                case SqlTokenType.Asc:
                    Value = "ASC";
                    break;
                case SqlTokenType.Desc:
                    Value = "DESC";
                    break;
                case SqlTokenType.Having:
                    Value = "HAVING";
                    break;
                case SqlTokenType.Union:
                    Value = "UNION";
                    break;
                case SqlTokenType.All:
                    Value = "ALL";
                    break;
                case SqlTokenType.Distinct:
                    Value = "DISTINCT";
                    break;
                case SqlTokenType.Cross:
                    Value = "CROSS";
                    break;
                case SqlTokenType.Join:
                    Value = "JOIN";
                    break;
                case SqlTokenType.On:
                    Value = "ON";
                    break;
                case SqlTokenType.Using:
                    Value = "USING";
                    break;
                case SqlTokenType.Natural:
                    Value = "NATURAL";
                    break;
                case SqlTokenType.Inner:
                    Value = "INNER";
                    break;
                case SqlTokenType.Left:
                    Value = "LEFT";
                    break;
                case SqlTokenType.Right:
                    Value = "RIGHT";
                    break;
                case SqlTokenType.Outer:
                    Value = "OUTER";
                    break;
                case SqlTokenType.Update:
                    Value = "UPDATE";
                    break;
                case SqlTokenType.Set:
                    Value = "SET";
                    break;
                case SqlTokenType.Schema:
                    Value = "SCHEMA";
                    break;
                case SqlTokenType.Dot:
                    Value = ".";
                    break;
                case SqlTokenType.Table:
                    Value = "TABLE";
                    break;
                case SqlTokenType.Field:
                    Value = "FIELD";
                    break;
                case SqlTokenType.Where:
                    Value = "WHERE";
                    break;
                case SqlTokenType.OrderBy:
                    Value = "ORDER BY";
                    break;
                case SqlTokenType.GroupBy:
                    Value = "GROUP BY";
                    break;
                // Positive and Add are distinguished only by the type; GetType maps "+" back to
                // Positive.
                case SqlTokenType.Positive:
                    Value = "+";
                    break;
                case SqlTokenType.Negative:
                    Value = "-";
                    break;
                case SqlTokenType.Add:
                    Value = "+";
                    break;
                case SqlTokenType.Substract:
                    Value = "-";
                    break;
                case SqlTokenType.Multiply:
                    Value = "*";
                    break;
                case SqlTokenType.Divide:
                    Value = "/";
                    break;
                case SqlTokenType.Remain:
                    Value = "%";
                    break;
                case SqlTokenType.Concat:
                    Value = "||";
                    break;
                case SqlTokenType.Is:
                    Value = "IS";
                    break;
                case SqlTokenType.In:
                    Value = "IN";
                    break;
                case SqlTokenType.Between:
                    Value = "BETWEEN";
                    break;
                case SqlTokenType.Like:
                    Value = "LIKE";
                    break;
                case SqlTokenType.Equal:
                    Value = "=";
                    break;
                case SqlTokenType.Greater:
                    Value = ">";
                    break;
                case SqlTokenType.GreaterEqual:
                    Value = ">=";
                    break;
                case SqlTokenType.Lower:
                    Value = "<";
                    break;
                case SqlTokenType.LowerEqual:
                    Value = "<=";
                    break;
                case SqlTokenType.Different:
                    Value = "<>";
                    break;
                case SqlTokenType.IsNot:
                    Value = "IS NOT";
                    break;
                case SqlTokenType.NotBetween:
                    Value = "NOT BETWEEN";
                    break;
                case SqlTokenType.NotIn:
                    Value = "NOT IN";
                    break;
                case SqlTokenType.NotLike:
                    Value = "NOT LIKE";
                    break;
                case SqlTokenType.Not:
                    Value = "NOT";
                    break;
                case SqlTokenType.And:
                    Value = "AND";
                    break;
                case SqlTokenType.Or:
                    Value = "OR";
                    break;
                case SqlTokenType.Null:
                    Value = "NULL";
                    break;
                case SqlTokenType.True:
                    Value = "TRUE";
                    break;
                case SqlTokenType.False:
                    Value = "FALSE";
                    break;
                case SqlTokenType.OpenParenthesis:
                    Value = "(";
                    break;
                case SqlTokenType.CloseParenthesis:
                    Value = ")";
                    break;
                case SqlTokenType.Comma:
                    Value = ",";
                    break;
                case SqlTokenType.Space:
                    Value = " ";
                    break;
                case SqlTokenType.Cr:
                    Value = "\r";
                    break;
                case SqlTokenType.Lf:
                    Value = "\n";
                    break;
                case SqlTokenType.Tab:
                    Value = "\t";
                    break;
            }
        }

		public static string GetName(string val)
		{
            string upper = val.ToUpper();
            switch (upper)
			{
				case "IS NOT":
					return "Is Not";
				case "NOT IN":
					return "Not In";
				case "NOT BETWEEN":
					return "Not Between";
				case "NOT LIKE":
					return "Not Like";
				case "ORDER BY":
					return "Order By";
				case "GROUP BY":
					return "Group By";
				default:
					// The whole string was upper-cased first, so only the first character stays
					// upper-case and the rest is lowered.
					return upper[0] + upper.Substring(1).ToLower();
			}
		}
        /// <summary>
        /// Matching is case-insensitive through ToUpper, but spacing must be exact, so "order  by"
        /// with two spaces is Unknown. Identifiers, numbers and quoted strings also fall to
        /// Unknown.
        /// </summary>
        public static SqlTokenType GetType(string val)
        {
            switch (val.ToUpper())
            {
                case "ALTER":
                    return SqlTokenType.Alter;
                case "COMMIT":
                    return SqlTokenType.Commit;
                case "CREATE":
                    return SqlTokenType.Create;
                case "AS":
                    return SqlTokenType.As;
                case "DELETE":
                    return SqlTokenType.Delete;
                case "DROP":
                    return SqlTokenType.Drop;
                case "INSERT INTO":
                    return SqlTokenType.Insert;
                case "VALUES":
                    return SqlTokenType.Values;
                case "ROLLBACK":
                    return SqlTokenType.Rollback;
                case "SELECT":
                    return SqlTokenType.Select;
                case "FROM":
                    return SqlTokenType.From;
                case "ASC":
                    return SqlTokenType.Asc;
                case "DESC":
                    return SqlTokenType.Desc;
                case "HAVING":
                    return SqlTokenType.Having;
                case "UNION":
                    return SqlTokenType.Union;
                case "ALL":
                    return SqlTokenType.All;
                case "DISTINCT":
                    return SqlTokenType.Distinct;
                case "CROSS":
                    return SqlTokenType.Cross;
                case "JOIN":
                    return SqlTokenType.Join;
                case "ON":
                    return SqlTokenType.On;
                case "USING":
                    return SqlTokenType.Using;
                case "NATURAL":
                    return SqlTokenType.Natural;
                case "INNER":
                    return SqlTokenType.Inner;
                case "LEFT":
                    return SqlTokenType.Left;
                case "RIGHT":
                    return SqlTokenType.Right;
                case "OUTER":
                    return SqlTokenType.Outer;
                case "UPDATE":
                    return SqlTokenType.Update;
                case "SET":
                    return SqlTokenType.Set;
                case "SCHEMA":
                    return SqlTokenType.Schema;
                case ".":
                    return SqlTokenType.Dot;
                case "TABLE":
                    return SqlTokenType.Table;
                case "FIELD":
                    return SqlTokenType.Field;
                case "WHERE":
                    return SqlTokenType.Where;
                case "ORDER BY":
                    return SqlTokenType.OrderBy;
                case "GROUP BY":
                    return SqlTokenType.GroupBy;
                // The ambiguous symbols resolve to one type each: "+" gives Positive, "-" gives
                // Negative and "*" gives Multiply, so Add, Substract and Star never come out of
                // this method.
                case "+":
                    return SqlTokenType.Positive;
                case "-":
                    return SqlTokenType.Negative;
                case "*":
                    return SqlTokenType.Multiply;
                case "/":
                    return SqlTokenType.Divide;
                case "%":
                    return SqlTokenType.Remain;
                case "||":
                    return SqlTokenType.Concat;
                case "IS":
                    return SqlTokenType.Is;
                case "IS NOT":
                    return SqlTokenType.IsNot;
                case "IN":
                    return SqlTokenType.In;
                case "BETWEEN":
                    return SqlTokenType.Between;
                case "LIKE":
                    return SqlTokenType.Like;
                case "NOT IN":
                    return SqlTokenType.NotIn;
                case "NOT BETWEEN":
                    return SqlTokenType.NotBetween;
                case "NOT LIKE":
                    return SqlTokenType.NotLike;
                case "=":
                    return SqlTokenType.Equal;
                case ">":
                    return SqlTokenType.Greater;
                case ">=":
                    return SqlTokenType.GreaterEqual;
                case "<":
                    return SqlTokenType.Lower;
                case "<=":
                    return SqlTokenType.LowerEqual;
                case "<>":
                    return SqlTokenType.Different;
                case "NOT":
                    return SqlTokenType.Not;
                case "AND":
                    return SqlTokenType.And;
                case "OR":
                    return SqlTokenType.Or;
                case "NULL":
                    return SqlTokenType.Null;
                case "TRUE":
                    return SqlTokenType.True;
                case "FALSE":
                    return SqlTokenType.False;
                case "(":
                    return SqlTokenType.OpenParenthesis;
                case ")":
                    return SqlTokenType.CloseParenthesis;
                case ",":
                    return SqlTokenType.Comma;
                // Whitespace characters map to their own types, so a token stream built with this
                // method can keep layout.
                case " ":
                    return SqlTokenType.Space;
                case "\r":
                    return SqlTokenType.Cr;
                case "\n":
                    return SqlTokenType.Lf;
                case "\t":
                    return SqlTokenType.Tab;
                default:
                    break;
            }

            // Reached for every string not matched above.
            return SqlTokenType.Unknown;
        }


        /// <summary>
        /// Holds the type; assigning it here does not touch Value, unlike the Type property.
        /// </summary>
        private SqlTokenType tokenType;

        /// <summary>
        /// Token text, either canonical from changeType or set by the caller; it may be null for
        /// types without canonical text.
        /// </summary>
        public string Value;
        /// <summary>
        /// Position given by the caller; constructors without a position argument set it to 0.
        /// </summary>
        public int Pos;
    }
}
