namespace CalvaTo.FileParsers.Table.Models
{
    using System;

    /// <summary>
    /// Represents a range of cells using indices.
    /// </summary>
    public struct CellRange : IEquatable<CellRange>
    {
        /// <summary>
        /// Gets or sets the zero-based column index starting the range.
        /// </summary>
        public int FromColumn { get; set; }

        /// <summary>
        /// Gets or sets the zero-based column index ending the range.
        /// </summary>
        public int ToColumn { get; set; }

        /// <summary>
        /// Gets or sets the zero-based row index starting the range.
        /// </summary>
        public int FromRow { get; set; }

        /// <summary>
        /// Gets or sets the zero-based row index ending the range.
        /// </summary>
        public int ToRow { get; set; }

        /// <summary>
        /// Constructs a <see cref="CellRange"/> from a <see cref="ExcelDataReader.CellRange"/>.
        /// </summary>
        public static CellRange FromCellRange(ExcelDataReader.CellRange cellRange)
        {
            // Indices are copied as given, with no check that a From value is not greater than its
            // To value.
            return new CellRange()
            {
                FromColumn = cellRange.FromColumn,
                ToColumn = cellRange.ToColumn,
                FromRow = cellRange.FromRow,
                ToRow = cellRange.ToRow
            };
        }

        public override bool Equals(object obj)
        {
            // A null argument or any other type gives false. A boxed CellRange is unboxed and
            // compared by value.
            if (obj is CellRange cellRange)
            {
                return this.Equals(cellRange);
            }

            return false;
        }

        public bool Equals(CellRange other)
        {
            // All four indices must match, so ranges with From and To swapped are not equal.
            return this.FromColumn == other.FromColumn && this.FromRow == other.FromRow &&
                this.ToColumn == other.ToColumn && this.ToRow == other.ToRow;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            // Columns 1 to 3 and rows 0 to 2 print as "Columns: [1 : 3], Rows: [0 : 2]".
            return $"Columns: [{this.FromColumn} : {this.ToColumn}], Rows: [{this.FromRow} : {this.ToRow}]";
        }
    }
}
