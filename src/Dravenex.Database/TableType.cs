namespace Dravenex.Database
{
    /// <summary>
    /// Defines a type of table object.
    /// </summary>
    public enum TableType
    {
        /// <summary>
        /// An alias.
        /// </summary>
        Alias,

        /// <summary>
        /// A table.
        /// </summary>
        Table,

        /// <summary>
        /// A view.
        /// </summary>
        View,

        /// <summary>
        /// A synonym.
        /// </summary>
        Synonym,

        /// <summary>
        /// A system table.
        /// </summary>
        SystemTable,

        /// <summary>
        /// A system view.
        /// </summary>
        SystemView,

        /// <summary>
        /// A global temporary table or view.
        /// </summary>
        GlobalTemporary,

        /// <summary>
        /// A local temporary table or view.
        /// </summary>
        LocalTemporary,

        /// <summary>
        /// A linked table.
        /// </summary>
        Link,

        /// <summary>
        /// A schema.
        /// </summary>
        Schema,

        /// <summary>
        /// A procedure.
        /// </summary>
        Procedure
    }
}
