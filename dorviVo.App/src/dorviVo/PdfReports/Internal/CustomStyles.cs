/*
 * Registers nine named paragraph styles on a MigraDoc document. Each is based on "Normal", is set
 * in "opensans" (served by CustomFontResolver from embedded data), and overrides only size, color,
 * weight, alignment or indent. Report code refers to these styles by the string constants, so each
 * name must be passed to AddStyle exactly as declared. The class has no state; Define does all the
 * work on the document it is given.
 */
using MigraDoc.DocumentObjectModel;

namespace dorviVo.PdfReports.Internal
{
    using spc = SizeAndMarginsMesseReport;

    /// <summary>
    /// Several name strings are the same as those in CustomStylesTherapeutReport, but the
    /// formatting behind them differs between the two classes.
    /// </summary>
    internal class CustomStyles
    {
        public const string ColumnHeader = "ColumnHeader";
        public const string ColumnFooter = "ColumnFooter";
        public const string AnalyseHeader = "AnalyseHeader";
        public const string CommentHeader = "CommentHeader";
        public const string CommentRating = "CommentRating";
        public const string CommentText = "CommentText";
        public const string Title = "Title";
        public const string Text = "Text";
        public const string Info = "Info";

        public static void Define(Document doc)
        {
            // Anything not set below, such as spacing, is inherited from Normal.
            var style = doc.Styles.AddStyle(ColumnHeader, "Normal");
            style.ParagraphFormat.Font.Name = "opensans";
            style.ParagraphFormat.Font.Size = 10;
            // The dark color (42, 67, 70) is shared by most styles here. AnalyseHeader and
            // CommentHeader use the lighter (144, 179, 182) instead.
            style.ParagraphFormat.Font.Color = Color.FromRgb(42, 67, 70);

            style = doc.Styles.AddStyle(ColumnFooter, "Normal");
            style.ParagraphFormat.Font.Name = "opensans";
            style.ParagraphFormat.Font.Size = 7;
            // At 7 pt in pure black, ColumnFooter is the smallest style and the only black one.
            style.ParagraphFormat.Font.Color = Color.FromRgb(0, 0, 0);

            style = doc.Styles.AddStyle(AnalyseHeader, "Normal");
            style.ParagraphFormat.Font.Name = "opensans";
            style.ParagraphFormat.Font.Size = 10;
            style.ParagraphFormat.Font.Color = Color.FromRgb(144, 179, 182);

            style = doc.Styles.AddStyle(CommentHeader, "Normal");
            style.ParagraphFormat.Font.Name = "opensans";
            style.ParagraphFormat.Font.Size = 9;
            // CommentHeader differs from AnalyseHeader only in size, 9 pt against 10 pt.
            style.ParagraphFormat.Font.Color = Color.FromRgb(144, 179, 182);

            style = doc.Styles.AddStyle(CommentRating, "Normal");
            style.ParagraphFormat.Font.Name = "opensans";
            style.ParagraphFormat.Font.Size = 9;
            style.ParagraphFormat.Font.Bold = true;
            style.ParagraphFormat.Font.Color = Color.FromRgb(42, 67, 70);

            style = doc.Styles.AddStyle(CommentText, "Normal");
            style.ParagraphFormat.Font.Name = "opensans";
            style.ParagraphFormat.Font.Size = 8;
            style.ParagraphFormat.Font.Color = Color.FromRgb(42, 67, 70);
            // Through the spc alias, CommentText is indented by the Messe report's cell top
            // padding of 0.2cm.
            style.ParagraphFormat.LeftIndent = spc.TableCellPaddingTop;

            style = doc.Styles.AddStyle(Title, "Normal");
            style.ParagraphFormat.Font.Name = "opensans";
            style.ParagraphFormat.Font.Size = 12;
            style.ParagraphFormat.Font.Bold = true;
            style.ParagraphFormat.Font.Color = Color.FromRgb(42, 67, 70);
            // Title and Info share font, 12 pt bold and color. They differ only in alignment:
            // centered here, left for Info.
            style.ParagraphFormat.Alignment = ParagraphAlignment.Center;

            style = doc.Styles.AddStyle(Text, "Normal");
            style.ParagraphFormat.Font.Name = "opensans";
            style.ParagraphFormat.Font.Size = 8;
            style.ParagraphFormat.Alignment = ParagraphAlignment.Left;
            style.ParagraphFormat.Font.Color = Color.FromRgb(42, 67, 70);

            style = doc.Styles.AddStyle(Info, "Normal");
            style.ParagraphFormat.Font.Name = "opensans";
            style.ParagraphFormat.Font.Size = 12;
            style.ParagraphFormat.Font.Bold = true;
            style.ParagraphFormat.Font.Color = Color.FromRgb(42, 67, 70);
            style.ParagraphFormat.Alignment = ParagraphAlignment.Left;
        }
    }
}
