/*
 * Value struct for text formatting (font name, size, bold, italic, indexing) in which a blank
 * name, a size of 0 and false flags count as unset. Styles can be compared field by field, reduced
 * to what differs from another style with minus, filled in from another style with plus, or
 * matched against one another with TryGetIntesect.
 */
using CalvaTo.FileParsers.Document.Enums;

namespace CalvaTo.FileParsers.Document.Models.Data
{
    public struct TextStyle
    {
        /// <summary>
        /// Setters are private, so only the constructor, the operators and Copy inside this struct
        /// can assign fields on a new instance.
        /// </summary>
        public double FontSize { get; private set; }
        public string FontName { get; private set; }
        public bool IsBold { get; private set; }
        public bool IsItalic { get; private set; }
        public TextIndexing TextIndexing { get; private set; }

        /// <summary>
        /// True for a style that carries indexing alone. For example, a style with indexing set and
        /// every other field blank, 0 or false gives true, while adding a font size of 10 gives
        /// false.
        /// </summary>
        public bool FillOnlyTextIndexing => string.IsNullOrEmpty(FontName) && FontSize == 0 && !IsBold && !IsItalic && TextIndexing != TextIndexing.Unknown;

        public TextStyle(double fontSize, string fontName, bool isBold, bool isItalic, TextIndexing textIndexing)
        {
            FontSize = fontSize;
            FontName = fontName;
            IsBold = isBold;
            IsItalic = isItalic;
            TextIndexing = textIndexing;
        }

        /// <summary>
        /// Compares the same five fields as the == operator, so Equals and == agree for boxed
        /// TextStyle values.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is TextStyle style &&
                   FontName == style.FontName &&
                   FontSize == style.FontSize &&
                   IsBold == style.IsBold &&
                   IsItalic == style.IsItalic &&
                   TextIndexing == style.TextIndexing;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public static bool operator ==(TextStyle a, TextStyle b)
        {
            return a.FontSize == b.FontSize && a.FontName == b.FontName && a.IsBold == b.IsBold && a.IsItalic == b.IsItalic && a.TextIndexing == b.TextIndexing;
        }

        public static bool operator !=(TextStyle a, TextStyle b)
        {
            return !(a == b);
        }

        /// <summary>
        /// Keeps a field from a only where it differs from b; fields that match stay at their
        /// default. Example: a = size 12 bold, b = size 12 not bold gives size 0 bold.
        /// </summary>
        public static TextStyle operator -(TextStyle a, TextStyle b)
        {
            // A parameterless new gives a null name, size 0, false flags and the enum's default
            // value, and these are the unset values the result starts from.
            TextStyle result = new TextStyle();

            // Because a false value in a is the same as unset, a = not bold against b = bold gives
            // false, so the result cannot record that bold was turned off.
            if (a.FontName != b.FontName) result.FontName = a.FontName;
            if (a.FontSize != b.FontSize) result.FontSize = a.FontSize;
            if (a.IsBold != b.IsBold) result.IsBold = a.IsBold;
            if (a.IsItalic != b.IsItalic) result.IsItalic = a.IsItalic;
            if (a.TextIndexing != b.TextIndexing) result.TextIndexing = a.TextIndexing;

            return result;
        }

        /// <summary>
        /// Fields left unset in a (blank name, size 0, false, Unknown) are filled from b, and a's set
        /// values win. Example: a = size 0 italic, b = size 11 bold gives size 11, bold and italic.
        /// </summary>
        public static TextStyle operator +(TextStyle a, TextStyle b)
        {
            TextStyle result = new TextStyle();

            // Here a name of only whitespace also counts as unset and is replaced by b's name,
            // unlike the IsNullOrEmpty checks used elsewhere in this struct.
            if (string.IsNullOrWhiteSpace(a.FontName) && a.FontName != b.FontName) result.FontName = b.FontName;
            else result.FontName = a.FontName;

            if (a.FontSize == 0 && a.FontSize != b.FontSize) result.FontSize = b.FontSize;
            else result.FontSize = a.FontSize;

            if (a.IsBold == false && a.IsBold != b.IsBold) result.IsBold = b.IsBold;
            else result.IsBold = a.IsBold;

            if (a.IsItalic == false && a.IsItalic != b.IsItalic) result.IsItalic = b.IsItalic;
            else result.IsItalic = a.IsItalic;

            if (a.TextIndexing == TextIndexing.Unknown && a.TextIndexing != b.TextIndexing) result.TextIndexing = b.TextIndexing;
            else result.TextIndexing = a.TextIndexing;

            return result;
        }

        /// <summary>
        /// Only fields that are set in this style (a non-empty name, a size above 0, a true flag,
        /// indexing other than Unknown) and equal in other are copied. It returns true if at least one
        /// field matched, so two plain styles give false even when they are equal.
        /// </summary>
        public bool TryGetIntesect(TextStyle other, out TextStyle result)
        {
            var success = false;
            // Fields that fail their checks keep the defaults set here, so the result holds only
            // the shared, set values.
            result = new TextStyle();

            if (!string.IsNullOrEmpty(FontName) && FontName == other.FontName)
            {
                result.FontName = FontName;
                success = true;
            }

            if (FontSize > 0 && FontSize == other.FontSize)
            {
                result.FontSize = FontSize;
                success = true;
            }

            if (IsBold && IsBold == other.IsBold)
            {
                result.IsBold = IsBold;
                success = true;
            }

            if (IsItalic && IsItalic == other.IsItalic)
            {
                result.IsItalic = IsItalic;
                success = true;
            }

            if (TextIndexing != TextIndexing.Unknown && TextIndexing == other.TextIndexing)
            {
                result.TextIndexing = TextIndexing;
                success = true;
            }

            return success;
        }

        /// <summary>
        /// The object initializer can assign the private setters because it runs inside the struct,
        /// and it produces a new instance with the same five field values.
        /// </summary>
        public TextStyle Copy()
        {
            return new TextStyle
            {
                FontSize = FontSize,
                FontName = FontName,
                IsBold = IsBold,
                IsItalic = IsItalic,
                TextIndexing = TextIndexing
            };
        }
    }
}
