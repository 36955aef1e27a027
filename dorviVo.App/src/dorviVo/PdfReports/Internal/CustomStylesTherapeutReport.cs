/*
 * Registers the paragraph styles for the report laid out by SizeAndMarginsTherapeutReport on a
 * MigraDoc document. Every style derives from "Normal", and most are set in black "arial" text.
 * Only some of the declared names get a style here: ColumnHeader, ColumnFooter, Title, SubTitle,
 * Text, RefText and Parameters are added, plus "TitleBulletList", which has no constant. Report
 * code must use the same strings when assigning styles.
 */
using MigraDoc.DocumentObjectModel;

namespace dorviVo.PdfReports.Internal
{
    internal class CustomStylesTherapeutReport
    {
        public const string ColumnHeader = "ColumnHeader";
        public const string ColumnFooter = "ColumnFooter";
        public const string AnalyseHeader = "AnalyseHeader";
        public const string CommentHeader = "CommentHeader";
        public const string CommentRating = "CommentRating";
        public const string CommentText = "CommentText";
        public const string Title = "Title";
        public const string SubTitle = "SubTitle";
        public const string Text = "Text";
        public const string Info = "Info";
        public const string RefText = "RefText";
        public const string Parameters = "Parameters";

        public static void Define(Document doc)
        {
            // "arial" matches neither family handled by CustomFontResolver, so it comes from the
            // system when installed and is otherwise set in OpenSans.
            var fontname = "arial";

            // The style names are qualified by the class name here, but Parameters below uses the
            // bare constant; both refer to the same strings.
            var style = doc.Styles.AddStyle(CustomStylesTherapeutReport.ColumnHeader, "Normal");
            style.ParagraphFormat.Font.Name = fontname;
            style.ParagraphFormat.Font.Size = 10;
            style.ParagraphFormat.Font.Color = Colors.Black;

            style = doc.Styles.AddStyle(CustomStylesTherapeutReport.ColumnFooter, "Normal");
            style.ParagraphFormat.Font.Name = fontname;
            style.ParagraphFormat.Font.Size = 8;
            style.ParagraphFormat.Font.Color = Colors.Black;

            style = doc.Styles.AddStyle(CustomStylesTherapeutReport.Title, "Normal");
            style.ParagraphFormat.Font.Name = fontname;
            style.ParagraphFormat.Font.Size = 14;
            style.ParagraphFormat.Font.Bold = true;
            style.ParagraphFormat.Font.Color = Colors.Black;
            style.ParagraphFormat.Alignment = ParagraphAlignment.Center;

            style = doc.Styles.AddStyle(CustomStylesTherapeutReport.SubTitle, "Normal");
            style.ParagraphFormat.Font.Name = fontname;
            style.ParagraphFormat.Font.Size = 10;
            style.ParagraphFormat.Alignment = ParagraphAlignment.Left;
            style.ParagraphFormat.Font.Color = Colors.Black;
            // SubTitle is underlined by a 0.5 pt black bottom border 1.1 pt below the text.
            // SpaceAfter of 3 (points) separates that rule from the next paragraph.
            Border subTitleBottomBorder = new Border();
            subTitleBottomBorder.Width = "0.5pt";
            subTitleBottomBorder.Color = Colors.Black;
            style.ParagraphFormat.Borders.Bottom = subTitleBottomBorder;
            style.ParagraphFormat.Borders.DistanceFromBottom = "1.1pt";
            style.ParagraphFormat.SpaceAfter = 3;

            style = doc.Styles.AddStyle(CustomStylesTherapeutReport.Text, "Normal");
            style.ParagraphFormat.Font.Name = fontname;
            style.ParagraphFormat.Font.Size = 10;
            style.ParagraphFormat.Alignment = ParagraphAlignment.Left;
            style.ParagraphFormat.Font.Color = Colors.Black;

            // RefText is identical to Text except for its grey color (79, 87, 90).
            style = doc.Styles.AddStyle(CustomStylesTherapeutReport.RefText, "Normal");
            style.ParagraphFormat.Font.Name = fontname;
            style.ParagraphFormat.Font.Size = 10;
            style.ParagraphFormat.Alignment = ParagraphAlignment.Left;
            style.ParagraphFormat.Font.Color = Color.FromRgb(79, 87, 90);

            // No font is set, so Parameters uses Normal's font. ClearAll removes any inherited tab
            // stops, so tabbed text lines up only on the four stops at 0.6, 4.5, 6.0 and 7.5 cm.
            style = doc.Styles.AddStyle(Parameters, "Normal");
            style.ParagraphFormat.LeftIndent = "0.2cm";
            style.ParagraphFormat.TabStops.ClearAll();
            style.ParagraphFormat.TabStops.AddTabStop(Unit.FromCentimeter(0.6), TabAlignment.Left);
            style.ParagraphFormat.TabStops.AddTabStop(Unit.FromCentimeter(4.5), TabAlignment.Left);
            style.ParagraphFormat.TabStops.AddTabStop(Unit.FromCentimeter(6.0), TabAlignment.Left);
            style.ParagraphFormat.TabStops.AddTabStop(Unit.FromCentimeter(7.5), TabAlignment.Left);

            // This style is added by a string literal, so callers must spell "TitleBulletList"
            // exactly. Its 0.2cm indent and single 0.6cm tab stop leave room for a marker before
            // the bold 14 pt text.
            style = doc.Styles.AddStyle("TitleBulletList", "Normal");
            style.ParagraphFormat.LeftIndent = "0.2cm";
            style.ParagraphFormat.TabStops.ClearAll();
            style.ParagraphFormat.TabStops.AddTabStop(Unit.FromCentimeter(0.6), TabAlignment.Left);
            style.ParagraphFormat.Font.Bold = true;
            style.ParagraphFormat.Font.Name = fontname;
            style.ParagraphFormat.Font.Size = 14;
        }
    }
}
