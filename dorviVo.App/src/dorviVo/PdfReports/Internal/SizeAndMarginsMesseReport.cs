/*
 * Collects the layout measures for one report as MigraDoc Units: page and header/footer margins,
 * cell padding, logo height and a comment border. It also holds fractional column widths grouped
 * by table area. GetWidth turns a section's page format and margins into the width available for
 * content. CustomStyles also reads TableCellPaddingTop through its spc alias.
 */
using System.Windows;
using MigraDoc.DocumentObjectModel;
using MigraDoc.DocumentObjectModel.Tables;

namespace dorviVo.PdfReports.Internal
{
    internal class SizeAndMarginsMesseReport
    {
        /// <summary>
        /// The top margin is much larger than HeaderMargin, which leaves space between the header's
        /// start and the body for the logo and header content.
        /// </summary>
        public static readonly Unit TopPageMargin = "4.7cm";
        public static readonly Unit BottomPageMargin = "2.3cm";
        public static readonly Unit LeftRightPageMargin = "1.6cm";
        public static readonly Unit HeaderMargin = "1.3cm";
        public static readonly Unit FooterMargin = "0.9cm";
        public static readonly Unit TableCellPadding = "0.0cm";
        /// <summary>
        /// Besides padding cells, this 0.2cm value is the left indent of the CommentText style.
        /// </summary>
        public static readonly Unit TableCellPaddingTop = "0.2cm";
        public static readonly Unit LogoHeight = "1.6cm";
        public static readonly Unit CommentBorder = "0.005cm";

        // Table column relative widths:
        public const double FirstCellWidth = .19;
        public const double SecondCellWidth = .21;
        public const double ThirdCellWidth = .32;
        public const double FourthCellWidth = .28;

        public const double FirstMidSectionWidth = .48;
        public const double SecondMidSectionWidth = .04;
        public const double ThirdMidSectionWidth = .56;

        public const double FirstBottomSectionWidth = .15;
        public const double SecondBottomSectionWidth = .48;
        public const double ThirdBottomSectionWidth = .37;

        /// <summary>
        /// The header split sums to 1.00, as do the four cell widths and the bottom-section widths.
        /// </summary>
        public const double FirstHeaderWidth = .76;
        public const double SecondHeaderWidth = 0.24;

        public const double FirstQRWidth = 0.1;
        public const double SecondQRWidth = 0.05;
        public const double ThirdQRWidth = 0.7;

        /// <summary>
        /// GetWidth reads only PageFormat and the two side margins; Orientation and any PageWidth
        /// setting are not consulted. The float casts work in points. Example: A4 is 21cm wide, so
        /// with 1.6cm margins on both sides the result is 17.8cm.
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
