namespace Dravenex.Database
{
    #region SqlTokenType enumeration

    /// <summary>
    /// Define all possible token types for an SQL statement.
    /// </summary>
    public enum SqlTokenType
    {
        // DDL commands (Data Definition Language)
        Alter,
        Commit,
        Create,
        As,

        // DML commands (Data Modification Language)
        Delete,
        /// <summary>
        /// A '*' directly after SELECT or DELETE, kept apart from Multiply though both render as
        /// "*".
        /// </summary>
        Star,
        Drop,
        /// <summary>
        /// Member names reach callers as text through SqlTokeniser.Verb, which is compared with
        /// "Delete"; renaming Insert, Update or Delete changes that text.
        /// </summary>
        Insert,
        Values,
        Rollback,
        Select,
        From,
        Asc,
        Desc,
        Having,
        Union,
        All,
        Distinct,
        Cross,
        Join,
        On,
        Using,
        Natural,
        Inner,
        Left,
        Right,
        Outer,
        Update,
        Set,

        // Identifier types
        Schema,
        Dot,
        Table,
        Field,

        // WHERE keyword
        Where,

        // Misc keywords
        OrderBy,
        GroupBy,

        // Numerical operators
        Positive, Negative, Add, Substract, Multiply, Divide, Remain, Concat,

        // Text operators
        Is, IsNot, In, Between, Like,

        // Logical operators
        Equal, Greater, GreaterEqual, Lower, LowerEqual, Different,
        Not, NotIn, NotBetween, NotLike,
        And, Or,

        // Logicial values
        Null, True, False,

        // Functions
        Function,

        // Literals
        Literal, Number, Value,

        // Others
        OpenParenthesis, CloseParenthesis,
        OpenTag, CloseTag, OpenQuote, CloseQuote,
        /// <summary>
        /// Variable holds a name written between '?' marks; LiteralVariable holds the same inside
        /// quotes.
        /// </summary>
        Variable, LiteralVariable, Comma,
        Space, Cr, Lf, Tab, Unknown,
    }
    #endregion

    #region StoredProcedureType enumeration

    /// <summary>
    /// The stored procedure type.
    /// </summary>
    public enum StoredProcedureType
    {
        /// <summary>
        /// The type is unknown.
        /// </summary>
        Unknown,

        /// <summary>
        /// A stored procedure.
        /// </summary>
        Procedure,

        /// <summary>
        /// A function.
        /// </summary>
        Function
    }

    #endregion
}
