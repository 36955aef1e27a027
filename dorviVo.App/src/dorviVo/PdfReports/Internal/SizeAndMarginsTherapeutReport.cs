/*
 * Holds the page margins, padding, logo height and fractional column widths for the report whose
 * styles come from CustomStylesTherapeutReport. It matches SizeAndMarginsMesseReport in shape, but
 * with its own values: wider side margins, a taller top margin and simpler column splits. GetWidth
 * gives the content width of a section.
 */
using System.Windows;
using MigraDoc.DocumentObjectModel;
using MigraDoc.DocumentObjectModel.Tables;

namespace dorviVo.PdfReports.Internal
{
    internal class SizeAndMarginsTherapeutReport
    {
        public static readonly Unit TopPageMargin = "4.9cm";
        public static readonly Unit BottomPageMargin = "2.3cm";
        public static readonly Unit LeftRightPageMargin = "1.8cm";
        public static readonly Unit HeaderMargin = "1.3cm";
        public static readonly Unit FooterMargin = "1.1cm";
        public static readonly Unit TableCellPadding = "0.0cm";
        public static readonly Unit TableCellPaddingTop = "0.2cm";
        public static readonly Unit LogoHeight = "1.45cm";

        // Table column relative widths:

        public const double FirstCellWidth = .33;
        public const double SecondCellWidth = .33;
        public const double ThirdCellWidth = .33;

        public const double FirstSectionWidth = .50;
        public const double SecondSectionWidth = .50;

        public const double FirstHeaderWidth = .55;
        public const double SecondHeaderWidth = .45;

        /// <summary>
        /// GetWidth subtracts the left and right margins, in points, from the width of the page
        /// format. Example: on A4 (21cm) with 1.8cm margins on each side, 17.4cm remains.
        /// </summary>
        public static Unit GetWidth(Section section)
        {
            PageSetup.GetPageSize(section.PageSetup.PageFormat,
                out var width, out _);

            return (float)width - (float)section.PageSetup.LeftMargin -
                   (float)section.PageSetup.RightMargin;
        }
    }
}
