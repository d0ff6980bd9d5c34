namespace CalvaTo.FileParsers.Document.Models
{
    /// <summary>
    /// Value type holding page coordinates; Height and Width are derived each time rather than
    /// stored.
    /// </summary>
    public struct DocumentBoundingBox
    {
        /// <summary>
        /// От вреха страницы.
        /// </summary>
        public double Top { get; private set; }

        /// <summary>
        /// От левого края страницы.
        /// </summary>
        public double Left { get; private set; }

        /// <summary>
        /// От левого края страницы.
        /// </summary>
        public double Right { get; private set; }

        /// <summary>
        /// От верха страницы.
        /// </summary>
        public double Bottom { get; private set; }

        /// <summary>
        /// Top and Bottom are both measured from the page top, so Height is Bottom minus Top; a box
        /// with Top 100 and Bottom 112 is 12 high.
        /// </summary>
        public double Height { get { return Bottom - Top; } }

        public double Width { get { return Right - Left; } }

        public DocumentBoundingBox(double top, double left, double right, double bottom)
        {
            Top = top;
            Left = left;
            Right = right;
            Bottom = bottom;
        }

        public override string ToString()
        {
            // Debug text only; Height and Width run together with no separator.
            return $"Height: {Height}Width: {Width} [Top: {Top}Left: {Left} Right: {Right} Bottom: {Bottom}]";
        }
    }
}
