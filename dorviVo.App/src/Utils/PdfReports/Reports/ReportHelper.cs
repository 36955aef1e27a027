/*
 * Builds the MigraDoc layout of a gait-test PDF report: page setup, a header with logo, licensee
 * address, user name and test date, a footer with page numbers, and a two-column body table. The
 * body is filled by content methods that write into fixed row indices. The title goes in row 0,
 * patient data in row 1, the test result in row 2, the pressure-time chart in row 3, gait
 * parameters and heatmap in row 4, and comments from row 5 on. They must therefore run in that
 * order. GetSectionTable must run first, because it sets the static width fields that the patient,
 * comment and heatmap methods read.
 */
using dorviVo.App.Models;
using MigraDoc.DocumentObjectModel;
using MigraDoc.DocumentObjectModel.Shapes;
using MigraDoc.DocumentObjectModel.Tables;
using MigraDoc.Rendering;
using PdfSharp;
using System;
using System.IO;
using System.Drawing.Imaging;
using System.Collections.Generic;
using GalaSoft.MvvmLight.Ioc;
using dorviVo.App.Properties;
using System.Linq;
using System.Globalization;
using System.Threading;
using dorviVo.PdfReports.Internal;
using System.IO;
using PdfSharp;
using PdfSharp.Drawing;

namespace dorviVo.App.Utils.PdfReports.Reports
{
    class ReportHelper
    {
        #region Properties

        /// <summary>
        /// Half of the usable page width in centimetres, set by GetSectionTable; used to size the
        /// patient name, subtitle indents and comment lines.
        /// </summary>
        private static double leftSectionWithCm;

        /// <summary>
        /// The other half of the usable width; leftSectionWithCm + rightSectionWithCm equals the
        /// full width measured in GetSectionTable.
        /// </summary>
        private static double rightSectionWithCm;

        /// <summary>
        /// Full usable page width stored by GetSectionTable and read by AddHeatmapImage;
        /// SetupHeader and SetupFooter use their own local copy instead.
        /// </summary>
        private static Unit width;

        #endregion

        #region Methods

        /// <summary>
        /// Applies A4 format and the margins, header and footer distances from
        /// SizeAndMarginsTherapeutReport to the given section; the width returned by GetWidth
        /// elsewhere depends on these margins, so this should run before any table is sized.
        /// </summary>
        public static void SetUpPage(Section section)
        { 
            // page 
            section.PageSetup.PageFormat = PageFormat.A4;

            section.PageSetup.LeftMargin = SizeAndMarginsTherapeutReport.LeftRightPageMargin;
            section.PageSetup.TopMargin = SizeAndMarginsTherapeutReport.TopPageMargin;
            section.PageSetup.RightMargin = SizeAndMarginsTherapeutReport.LeftRightPageMargin;
            section.PageSetup.BottomMargin = SizeAndMarginsTherapeutReport.BottomPageMargin;
            section.PageSetup.HeaderDistance = SizeAndMarginsTherapeutReport.HeaderMargin;
            section.PageSetup.FooterDistance = SizeAndMarginsTherapeutReport.FooterMargin;
        }

        #region Header and Footer

        /// <summary>
        /// Fills the primary header with a two-column table: the logo on the left, and on the right
        /// the license address, an optional user-name block and a date line. Each right-hand block
        /// is a text frame whose height is computed from measured text, so long content is cut to a
        /// fixed number of lines. Requires a "ColumnHeader" style in doc.Styles and a LicenseModel
        /// registered in SimpleIoc.
        /// </summary>
        public static void SetupHeader(Document doc, Section section, TestBO test, string userNameTitle, string dateTitle)
        {
            // Height of one header text line in centimetres; every frame height in the header is a
            // multiple of this value.
            double lineHeightCm = 0.394118934869766;
            // Caps how many address lines and display-name lines the frames are sized for.
            int addressLinesMax = 4;
            int userDisplayNameLinesMax = 4;
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // Measures with the same font as the "ColumnHeader" paragraph style, so the computed
            // widths match the rendered text.
            var tmHeader = new TextMeasurement(doc.Styles["ColumnHeader"].Font);

            // Get the header of the section, create an Table object, and
            // set placement information for it.

            Table table = section.Headers.Primary.AddTable();
            FormatTable(table);

            // Local width, which hides the static field of the same name; the header never updates
            // the shared state.
            Unit width = SizeAndMarginsTherapeutReport.GetWidth(section);

            // Columns split 55/45; with an 18 cm usable width this gives 9.9 cm for the logo and
            // 8.1 cm for the right column.
            double col1Part = 0.55;
            double col2Part = 0.45;

            // Before you can add a row, you must define the columns of the table.
            // define the width of the columns.
            double col1Width = width.Centimeter * col1Part;
            double col2Width = width.Centimeter * col2Part;
            table.AddColumn(Unit.FromCentimeter(col1Width));
            table.AddColumn(Unit.FromCentimeter(col2Width));

            // Add one row to the table.
            table.AddRow();

            // Add a Paragraph to the  header cell.
            Paragraph paragraph = table[0, 0].AddParagraph();
            paragraph.Format.Alignment = ParagraphAlignment.Left;
            // The logo resource is converted to BMP bytes and embedded as a base64 image name, so
            // no temporary file is written.
            Image logo = paragraph.AddImage(MigraDocFilenameFromByteArray(ImageToByte(Resources.GarroVan_Logo_Report)));
            logo.LockAspectRatio = true;
            logo.Height = SizeAndMarginsTherapeutReport.LogoHeight;
            logo.Left = ShapePosition.Left;

            //AddressFrame
            var textFrame = table[0, 1].AddTextFrame();
            textFrame.Left = ShapePosition.Left;
            // The licensee address is split on '\n'; each part is trimmed and followed by a line
            // break in the frame.
            string[] adressSplit = SimpleIoc.Default.GetInstance<LicenseModel>().UsedLicense.LicenseeAddress.Split('\n');
            // The frame is sized for at most four lines: six address lines give 4 × lineHeightCm ≈
            // 1.58 cm, while all six parts are still added as text.
            double textframeHeightAdress = lineHeightCm * Math.Min(adressSplit.Length, addressLinesMax);
            Console.WriteLine($"addressFrameHeight: {textframeHeightAdress}cm");
            textFrame.Height = $"{textframeHeightAdress}cm";
            textFrame.Width = $"{col2Width}cm";
            Paragraph paragraphAddress = textFrame.AddParagraph();
            paragraphAddress.Style = "ColumnHeader";
            paragraphAddress.Format.Alignment = ParagraphAlignment.Left;
            foreach (var adressPart in adressSplit)
            {
                paragraphAddress.AddFormattedText(adressPart.Trim());
                paragraphAddress.AddLineBreak();
            }

            paragraph = table[0, 1].AddParagraph();

            //Username Textblock
            XSize usernameTextSize = tmHeader.MeasureString(userNameTitle, UnitType.Centimeter);
            XSize dateTextSize = tmHeader.MeasureString(dateTitle, UnitType.Centimeter);
            double usernameAndDateTextFrameMaxWidth = Math.Max(usernameTextSize.Width, dateTextSize.Width);
            Console.WriteLine($"usernameTextFrameWidth = {col2Width} - {usernameAndDateTextFrameMaxWidth}");
            double fullNameTextFrameWidth = col2Width - usernameAndDateTextFrameMaxWidth;

            // The user block is written only when a test with a user is given;
            // fullNameTextFrameWidth is still computed and used by the date table either way.
            if (test?.User != null) {

                var usernameTextFrame = table[0, 1].AddTextFrame();
                usernameTextFrame.Left = ShapePosition.Left;

                (XSize fullNameTextSize, List<string> fullNameTextBlockParts) = tmHeader.MeasureTextBlock(test.User.DisplayName, width: fullNameTextFrameWidth, height: userDisplayNameLinesMax * lineHeightCm + lineHeightCm / 4, UnitType.Centimeter);
                double fullNameTextFrameHeight = fullNameTextSize.Height;
                Console.WriteLine($"Username Textblock size: {fullNameTextSize.Width} x {fullNameTextSize.Height}");

                // Both the outer and inner frames take the measured block height, so the date
                // frame added afterwards follows directly below the name.
                usernameTextFrame.Height = $"{fullNameTextFrameHeight}cm";
                usernameTextFrame.Width = $"{col2Width}cm";

                // A nested two-column table puts the title label and the wrapped name side by side
                // inside the frame; its columns add up to col2Width.
                Table textFrameTable = usernameTextFrame.AddTable();
                textFrameTable.AddColumn(Unit.FromCentimeter(usernameAndDateTextFrameMaxWidth));
                textFrameTable.AddColumn(Unit.FromCentimeter(fullNameTextFrameWidth));
                textFrameTable.AddRow();

                paragraph = textFrameTable[0, 0].AddParagraph();
                paragraph.Style = "ColumnHeader";
                paragraph.Format.Alignment = ParagraphAlignment.Left;
                paragraph.AddFormattedText(userNameTitle);

                var fullNameTextFrame = textFrameTable[0, 1].AddTextFrame();
                fullNameTextFrame.Left = ShapePosition.Left;
                fullNameTextFrame.Height = $"{fullNameTextFrameHeight}cm";
                fullNameTextFrame.Width = $"{fullNameTextFrameWidth}cm";

                paragraph = fullNameTextFrame.AddParagraph();
                paragraph.Style = "ColumnHeader";
                paragraph.Format.Alignment = ParagraphAlignment.Left;

                // Add usertext
                int allTextSize = 0;
                // Each wrapped line is appended with a line break between lines but not after the
                // last one.
                for(int i = 0; i < fullNameTextBlockParts.Count; i++)
                {
                    string fullNameTextBlockPart = fullNameTextBlockParts[i];
                    allTextSize += fullNameTextBlockPart.Length;
                    // When the last line is reached and the summed line lengths are still shorter
                    // than the full display name, the measurement cut text off; the last three
                    // characters of that line are replaced by "..." to mark the cut.
                    if( i + 1 == fullNameTextBlockParts.Count && allTextSize < test.User.DisplayName.Length)
                    {
                        // remaining text caputured
                        fullNameTextBlockPart = fullNameTextBlockPart.Substring(0, fullNameTextBlockPart.Length - 3) + "...";
                    }
                    paragraph.AddFormattedText(fullNameTextBlockPart);
                    if (i + 1 < fullNameTextBlockParts.Count)
                    {
                        paragraph.AddLineBreak();
                    }
                }
            }

            //Date Textblock
            String dateString = double.NaN.ToString(culture);
            if ( test != null)
            {
                // The test timestamp is written as day.month.year hours:minutes, e.g. 05.03.2021
                // 14:07.
                dateString = String.Format(culture, "{0:dd.MM.yyyy HH:mm}", test.Date);
            }

            var dateTextFrame = table[0, 1].AddTextFrame();
            dateTextFrame.Left = ShapePosition.Left;
            // The date frame is exactly one line high; the nested table reuses the label and value
            // column widths of the user block so both rows align.
            dateTextFrame.Height = $"{lineHeightCm}cm";
            dateTextFrame.Width = col2Width.ToString() + "cm";
            Table dateTable = dateTextFrame.AddTable();
            dateTable.TopPadding = "0.1cm";
            dateTable.AddColumn(Unit.FromCentimeter(usernameAndDateTextFrameMaxWidth));
            dateTable.AddColumn(Unit.FromCentimeter(fullNameTextFrameWidth));
            dateTable.AddRow();

            paragraph = dateTable[0, 0].AddParagraph();
            paragraph.Style = "ColumnHeader";
            paragraph.Format.Alignment = ParagraphAlignment.Left;
            paragraph.AddFormattedText(dateTitle);

            paragraph = dateTable[0, 1].AddParagraph();
            paragraph.Style = "ColumnHeader";
            paragraph.Format.Alignment = ParagraphAlignment.Left;
            paragraph.AddFormattedText(dateString);
        }

        /// <summary>
        /// Fills the primary footer with a three-column table: print info and page numbers on the
        /// left, the version in the centre, and the homepage and e-mail resources on the right.
        /// </summary>
        public static void SetupFooter(Section section, string printedOnText, string pageText, string pageOfText, string version)
        {
            Unit width = SizeAndMarginsTherapeutReport.GetWidth(section);

            Table table = section.Footers.Primary.AddTable();
            FormatTable(table);
            table.Style = "ColumnFooter";

            // Each column takes 0.33 of the usable width, so the three together span 99 % of it.
            table.AddColumn((Unit)(width * 0.33));
            table.AddColumn((Unit)(width * 0.33));
            table.AddColumn((Unit)(width * 0.33));

            //FOOTER
            table.AddRow();
            // Two rows are added and only the second is filled; the empty first row acts as
            // spacing above the footer text.
            table.AddRow();
            Paragraph p1 = table[1, 0].AddParagraph();
            p1.Format.Alignment = ParagraphAlignment.Left;
            p1.AddText(printedOnText);
            p1.AddLineBreak();
            p1.AddText(pageText);
            // Page and total-page fields are resolved by the renderer, giving text of the form
            // pageText + current page + pageOfText + page count.
            p1.AddPageField();
            p1.AddText(pageOfText);
            p1.AddNumPagesField();

            Paragraph p2 = table[1, 1].AddParagraph();
            p2.Format.Alignment = ParagraphAlignment.Center;
            // The leading line break puts the version on the same line as the page-number line of
            // the left cell.
            p2.AddLineBreak();
            p2.AddText("Version " + version);

            Paragraph p3 = table[1, 2].AddParagraph();
            p3.Format.Alignment = ParagraphAlignment.Right;
            p3.AddText(Resources.PdfReport_Homepage);
            p3.AddLineBreak();
            p3.AddText(Resources.PdfReport_Email);
        }

        #endregion

        #region Content

        /// <summary>
        /// Writes row 0 of the body table: an empty "Text" paragraph, the title, the gait-test line
        /// in "TitleBulletList" style, and another empty paragraph as spacing.
        /// </summary>
        public static void AddTitle(Table tTable, string movementTestText, string gaitTestText)
        {
            tTable.AddRow();
            tTable[0, 0].AddParagraph().Style = ("Text");
            Paragraph tP1 = tTable[0, 0].AddParagraph();
            tP1.Style = ("Title");
            tP1.Format.Alignment = ParagraphAlignment.Left;
            tP1.AddFormattedText(movementTestText);
            tTable[0, 0].AddParagraph(gaitTestText).Style = "TitleBulletList";
            tTable[0, 0].AddParagraph().Style = "Text";
        }

        /// <summary>
        /// Writes row 1, spanning both columns: a "Patient information" subtitle, then the name and
        /// birthday lines. The clientName and patientBirthday arguments are fallbacks that are
        /// replaced only when the test carries patient data. Reads the static section widths, so
        /// GetSectionTable must have run.
        /// </summary>
        public static void AddPatientInformation(TestBO test, CultureInfo culture, double lineHeightCm, TextMeasurement tm, Table tTable, string clientName, string patientBirthday, string patientInformationText, string birthdayText)
        {
            // username
            if (test != null && test.Patient != null)
            {
                // The name uses whichever parts are present: only a first name, only a last name,
                // or both joined by a space.
                if (test.Patient.FirstName != null || test.Patient.LastName != null)
                {
                    if (test.Patient.LastName == null)
                    {
                        clientName = test.Patient.FirstName;
                    }
                    else if (test.Patient.FirstName == null)
                    {
                        clientName = test.Patient.LastName;
                    }
                    else
                    {
                        clientName =  test.Patient.FirstName + " " + test.Patient.LastName;
                    }
                }
            }
            // patient birthday
            if (test != null && test.Patient != null)
            {
                if (test.Patient.Birthday != null)
                {
                    // The birthday is formatted as day.month.year in the supplied culture.
                    patientBirthday = string.Format(culture, "{0:dd.MM.yyyy}", test.Patient.Birthday.Date);
                }
            }

            // MergeRight = 1 makes the new row's first cell span both columns.
            tTable.AddRow().Cells[0].MergeRight = 1;
            Paragraph tP2 = tTable[1, 0].AddParagraph();
            tP2.Style = ("SubTitle");
            tP2.AddFormattedText(patientInformationText);
            // The right indent is the right half width plus 5.06 cm, which narrows the subtitle's
            // paragraph area.
            tP2.Format.RightIndent = (rightSectionWithCm + 5.06).ToString() + "cm";

            // Only the first wrapped line of the name is kept: the height limit is one line plus a
            // quarter, and the width is the full width minus 5 cm.
            var nameText = tm.MeasureTextBlock(clientName, leftSectionWithCm + rightSectionWithCm - 5, lineHeightCm + lineHeightCm / 4, UnitType.Centimeter).Item2.FirstOrDefault();
            // If that first line is shorter than the whole name, "..." is appended, so a name
            // wrapped onto two lines is shown as its first line followed by "...".
            tTable[1, 0].AddParagraph("Name\t" + nameText + ( clientName.Length > nameText.Length ? "..." : "")).Style = "Parameters";
            tTable[1, 0].AddParagraph(birthdayText + '\t' + patientBirthday).Style = "Parameters";
        }

		/// <summary>
		/// Writes row 2: the test-result subtitle, the test duration in whole seconds and the
		/// stride speed with its reference range.
		/// </summary>
		public static void AddTestResult(PdfData data, CultureInfo culture, Table tTable, string gaitTestText, string testResultText, string durationText, string strideSpeedText)
		{
            double durationSeconds = 0;
            double stride_speed = 0;
            // Without a gait cycle both values stay 0; with one, a TestDuration of 12400 becomes
            // 12.4 and is printed as "12 s".
            if(data.GaitCycle != null)
            {
                durationSeconds = data.GaitCycle.TestDuration / 1000.0;
                stride_speed = data.GaitCycle.StrideSpeed;
            }

			tTable.AddRow();
			Paragraph tP3 = tTable[2, 0].AddParagraph();
			tP3.Style = ("SubTitle");
			tP3.AddFormattedText(testResultText + ": " + gaitTestText);
			tP3.Format.RightIndent = "3,66cm";
			tTable[2, 0].AddParagraph(durationText + '\t' + durationSeconds.ToString("F0", culture) + " s").Style = "Parameters";
			Paragraph tP4 = tTable[2, 0].AddParagraph(strideSpeedText + '\t' + stride_speed.ToString("F1", culture) + " m/s");
			// The reference hint is printed as ">0.5" with the culture's decimal separator, after
			// a tab and in "RefText" style.
			AddRefText(tP4, (">" + 0.5.ToString("F1", culture)));
			tP4.Style = "Parameters";
		}

        /// <summary>
        /// Writes row 3: a subtitle and the line-chart bitmap scaled to the width from
        /// SizeAndMarginsMesseReport, keeping its aspect ratio.
        /// </summary>
        public static void AddPressureTimeDiagram(Section section, PdfData data, Table tTable, string pressureTimeDiagramText)
        {
            Row row6 = tTable.AddRow();
            Paragraph tP5 = tTable[3, 0].AddParagraph();
            tP5.Style = ("SubTitle");
            tP5.AddFormattedText(pressureTimeDiagramText);
            tP5.Format.RightIndent = "3,66cm";
            Paragraph pBildP = tTable[3, 0].AddParagraph();
            pBildP.Format.Borders.DistanceFromTop = "0.2pt";
            Image lineChartImage = pBildP.AddImage(MigraDocFilenameFromByteArray(ImageToByte(data.Bitmaps.LineChart)));
            lineChartImage.LockAspectRatio = true;
            lineChartImage.Width = SizeAndMarginsMesseReport.GetWidth(section);
            lineChartImage.Left = ShapePosition.Center;
            // Negative bottom padding pulls the next row up toward the chart.
            row6.BottomPadding = "-0.3cm";
        }

		#region basic date

		/// <summary>
		/// Adds row 4 and writes the gait parameters into its left cell, each as a tab-separated
		/// label and value, most with a bracketed reference. Unlike AddTestResult it reads
		/// data.GaitCycle without a null check.
		/// </summary>
		public static void AddBasicData(PdfData data, CultureInfo culture, Table tTable, string gaitParametersText, string numberOfStepsText, string strideLengthText, string cadenceText, string gaitCycleText, string doubleSupport)
		{
            Row row9 = tTable.AddRow();
            // Negative bottom padding tightens the space under this row.
            row9.BottomPadding = @"-0.425cm";
            Paragraph tP6 = tTable[4, 0].AddParagraph();
            tP6.Style = ("SubTitle");
            tP6.AddFormattedText(gaitParametersText);
            tP6.Format.RightIndent = "5.5cm";
            var numberOfSteps = numberOfStepsText + '\t' + data.GaitCycle.StrideCount.ToString(culture);
            // Stride length is scaled by 100 and shown in centimetres, e.g. 0.63 becomes "63 cm";
            // double support works the same way, 0.11 becoming "11 %".
            var stride_length = strideLengthText + '\t' + (data.GaitCycle.StrideLength * 100).ToString("F0", culture) + " cm";
            var cadence = cadenceText + '\t' + data.GaitCycle.Cadence.ToString("F0", culture) + " spm";
            var gaitCycle = gaitCycleText + '\t' + data.GaitCycle.GaitCycleDuration.TotalSeconds.ToString("F1", culture) + " s";
            var doubleSuppport = doubleSupport + '\t' + (data.GaitCycle.DoubleSupportPercentage * 100).ToString("F0", culture) + " %";
            tTable[4, 0].AddParagraph(numberOfSteps).Style = "Parameters";
            Paragraph p1 = tTable[4, 0].AddParagraph(stride_length);
            AddRefText(p1, ">50");
            p1.Style = "Parameters";
            Paragraph p2 = tTable[4, 0].AddParagraph(cadence);
            AddRefText(p2, ">75");
            p2.Style = "Parameters";
            Paragraph p3 = tTable[4, 0].AddParagraph(gaitCycle);
            double refGaitCycleMin = 1.0;
            double refGaitCycleMax = 1.2;
            // The gait-cycle reference range is formatted with the culture, e.g. "1.0-1.2" or
            // "1,0-1,2".
            AddRefText(p3, refGaitCycleMin.ToString("F1", culture) + "-" + refGaitCycleMax.ToString("F1", culture));
            p3.Style = "Parameters";
            Paragraph p4 = tTable[4, 0].AddParagraph(doubleSuppport);
            AddRefText(p4, "<12");
            p4.Style = "Parameters";
        }

		/// <summary>
		/// Adds a column-heading line, such as left and right labels, to the left cell of row 4
		/// above the two-column values that follow.
		/// </summary>
		public static void AddTable(Table tTable, string leftText, string rightText)
		{
			// An empty paragraph with a line break leaves a blank line before the headings.
			tTable[4, 0].AddParagraph().AddLineBreak();
			Paragraph a3 = tTable[4, 0].AddParagraph("\t" + leftText + "\t" + rightText);
			a3.Format.TabStops.ClearAll();
			// The leading tab moves leftText to the 4.5 cm stop and rightText to the 6 cm stop, so
			// the headings line up over the left and right values of the following rows.
			a3.Format.TabStops.AddTabStop(Unit.FromCentimeter(4.5), TabAlignment.Left);
			a3.Format.TabStops.AddTabStop(Unit.FromCentimeter(6), TabAlignment.Left);
			AddParaSeparator(a3);
		}

		/// <summary>
		/// Appends stance, swing, ground-contact time and relative ground-contact time lines to row
		/// 4, each with left and right values separated by a tab.
		/// </summary>
		public static void AddSymmetryData(PdfData data, CultureInfo culture, Table tTable, string stancePhaseText, string swingPhaseText, string groundContactTimeText, string groundContactTimeRelText)
		{
            // NaN percentages are replaced by 0 so that formatting prints "0" rather than "NaN".
            double groundcontactLeft = Double.IsNaN(data.GaitCycle.GroundContactPercentageLeft) ? 0 : data.GaitCycle.GroundContactPercentageLeft;
            double groundcontactRight = Double.IsNaN(data.GaitCycle.GroundContactPercentageRight) ? 0 : data.GaitCycle.GroundContactPercentageRight;
            var airCount = (Double.IsNaN(data.GaitCycle.AirPercentageLeft) ? 0 : 1) +
                           (Double.IsNaN(data.GaitCycle.AirPercentageRight) ? 0 : 1);

            var airPercentageLeft = Double.IsNaN(data.GaitCycle.AirPercentageLeft) ? 0 : data.GaitCycle.AirPercentageLeft;
            var airPercentageRight = Double.IsNaN(data.GaitCycle.AirPercentageRight) ? 0 : data.GaitCycle.AirPercentageRight;
            var stance = stancePhaseText + '\t';
			var swing = swingPhaseText + '\t';
            var gct = groundContactTimeText + '\t';
            var gctREl = groundContactTimeRelText + '\t';

            // With no strides, every value is shown as "- %" or "- s" instead of numbers.
            if (data.GaitCycle.StrideCount == 0)
            {
                stance += "- %" + "\t" + "- %";
                swing += "- %" + "\t" + "- %" + " ";
                gct += "- s" + "\t" + "- s";
                gctREl += "- %" + "\t" + "- %";
            }
            else
            {
                // Fractions are scaled to whole percent, e.g. a ground-contact fraction of 0.62
                // prints "62 %".
                stance += (groundcontactLeft * 100).ToString("F0", culture) + " %" + '\t' + (groundcontactRight * 100).ToString("F0", culture) + " %";
                swing += (airPercentageLeft * 100).ToString("F0", culture) + " %" + '\t' + (airPercentageRight * 100).ToString("F0", culture) + " %" + " ";
                gct += data.GaitCycle.GroundContactDurationLeft.TotalSeconds.ToString("F1", culture) + " s" + '\t' + data.GaitCycle.GroundContactDurationRight.TotalSeconds.ToString("F1", culture) + " s";
                // Symmetry s in [−1, 1] is split into shares: right = (1 + s) / 2 and left = 1 −
                // right; s = 0.2 gives left 40 % and right 60 %.
                gctREl += ((1 - (1 + data.GaitCycle.Symmetry) / 2) * 100).ToString("F0", culture) + " %" + '\t' + ((1 + data.GaitCycle.Symmetry) / 2 * 100).ToString("F0", culture) + " %";
            }
            // With exactly one stride, a GroundPressureSymmetry of −1 shows only the left stance
            // and swing values and +1 only the right, with a dash on the other side; the two
            // ground-contact lines keep both values.
            if (data.GaitCycle.StrideCount == 1)
            {
                if (data.GaitCycle.GroundPressureSymmetry == -1)
                {
                    stance = stancePhaseText + '\t' + (groundcontactLeft * 100).ToString("F0", culture) + " %" + '\t' + "- %";
                    swing = swingPhaseText + '\t' + (airPercentageLeft * 100).ToString("F0", culture) + " %" + '\t' + "- %" + " ";
                }
                else if (data.GaitCycle.GroundPressureSymmetry == 1)
                {
                    stance = stancePhaseText + '\t' + "- %" + '\t' + (groundcontactRight * 100).ToString("F0", culture) + " %";
                    swing = swingPhaseText + '\t' + "- %" + '\t' + (airPercentageRight * 100).ToString("F0", culture) + " %" + " ";
                }
            }
            Paragraph p1 = tTable[4, 0].AddParagraph(stance);
            AddRefText(p1, "62");
            p1.Style = "Parameters";
            // The stance and swing lines get a light grey background to group them.
            p1.Format.Shading.Color = Color.FromRgb(226, 231, 232);

            Paragraph p2 = tTable[4, 0].AddParagraph(swing);
            AddRefText(p2, "38");
            p2.Style = "Parameters";
            p2.Format.Shading.Color = Color.FromRgb(226, 231, 232);
            // Extra space after swing and after the relative contact line separates the groups
            // visually.
            AddParaSeparator(p2);

            tTable[4, 0].AddParagraph(gct).Style = "Parameters";

            Paragraph p3 = tTable[4, 0].AddParagraph(gctREl);
            AddRefText(p3, "50");
            p3.Style = "Parameters";
            AddParaSeparator(p3);
        }

		/// <summary>
		/// Appends total, medial, lateral, forefoot and hindfoot pressure distribution lines to row
		/// 4, each with left and right percentages.
		/// </summary>
		public static void AddPressureData(PdfData data,  CultureInfo culture, Table tTable, string totalPressureText, string medialPressureText, string lateralPressureText, string forefootPressureText, string hindfootPressureText)
		{
			var total = totalPressureText + '\t';
			var medial = medialPressureText + '\t';
			var lateral = lateralPressureText + '\t';
			var forefoot = forefootPressureText + '\t';
			var hindfoot = hindfootPressureText + '\t';

            // With no strides every pressure value is a dash.
            if (data.GaitCycle.StrideCount == 0)
            {
                total += "- %" + "\t" + "- %";
                medial += "- %" + "\t" + "- %";
                lateral += "- %" + "\t" + "- %";
                forefoot += "- %" + "\t" + "- %";
                hindfoot += "- %" + "\t" + "- %";
            }
            else
            {
                // Total pressure splits GroundPressureSymmetry into left and right shares the same
                // way as the contact time: s = −0.2 gives left 60 % and right 40 %.
                total += ((1 - (1 + data.GaitCycle.GroundPressureSymmetry) / 2) * 100).ToString("F0", culture) + " %" + '\t' + ((1 + data.GaitCycle.GroundPressureSymmetry) / 2 * 100).ToString("F0", culture) + " %";
                // Per foot, lateral = (1 + v) / 2 and medial is the rest; v = −0.2 gives lateral
                // 40 % and medial 60 %.
                medial += ((1 - (1 + data.GaitCycle.GroundPressureSymmetryInsideOutsideLeft) / 2) * 100).ToString("F0", culture) + " %" + '\t' + ((1 - (1 + data.GaitCycle.GroundPressureSymmetryInsideOutsideRight) / 2) * 100).ToString("F0", culture) + " %";
                lateral += ((1 + data.GaitCycle.GroundPressureSymmetryInsideOutsideLeft) / 2 * 100).ToString("F0", culture) + " %" + '\t' + ((1 + data.GaitCycle.GroundPressureSymmetryInsideOutsideRight) / 2 * 100).ToString("F0", culture) + " %";
                // Forefoot = (1 + v) / 2 of the back/front value and hindfoot is its complement.
                forefoot += ((1 + data.GaitCycle.GroundPressureSymmetryBackFrontLeft) / 2 * 100).ToString("F0", culture) + " %" + '\t' + ((1 + data.GaitCycle.GroundPressureSymmetryBackFrontRight) / 2 * 100).ToString("F0", culture) + " %";
                hindfoot += ((1 - (1 + data.GaitCycle.GroundPressureSymmetryBackFrontLeft) / 2) * 100).ToString("F0", culture) + " %" + '\t' + ((1 - (1 + data.GaitCycle.GroundPressureSymmetryBackFrontRight) / 2) * 100).ToString("F0", culture) + " %";
            }
           
            // With one stride and a symmetry of −1 or +1, only that foot's medial, lateral,
            // forefoot and hindfoot values are shown; the total line keeps its computed values.
            if (data.GaitCycle.StrideCount == 1)
            {
				if (data.GaitCycle.GroundPressureSymmetry == -1)
				{
					medial = medialPressureText + '\t' + ((1 - (1 + data.GaitCycle.GroundPressureSymmetryInsideOutsideLeft) / 2) * 100).ToString("F0", culture) + " %" + '\t' + "- %";
					lateral = lateralPressureText + '\t' + ((1 + data.GaitCycle.GroundPressureSymmetryInsideOutsideLeft) / 2 * 100).ToString("F0", culture) + " %" + '\t' + "- %";
					forefoot = forefootPressureText + '\t' + ((1 + data.GaitCycle.GroundPressureSymmetryBackFrontLeft) / 2 * 100).ToString("F0", culture) + " %" + '\t' + "- %";
                    hindfoot = hindfootPressureText + '\t' + ((1 - (1 + data.GaitCycle.GroundPressureSymmetryBackFrontLeft) / 2) * 100).ToString("F0", culture) + " %" + '\t' + "- %";
				}
				else if (data.GaitCycle.GroundPressureSymmetry == 1)
				{
					medial = medialPressureText + '\t' + "- %" + '\t' + ((1 - (1 + data.GaitCycle.GroundPressureSymmetryInsideOutsideRight) / 2) * 100).ToString("F0", culture) + " %";
					lateral = lateralPressureText + '\t' + "- %" + '\t' + ((1 + data.GaitCycle.GroundPressureSymmetryInsideOutsideRight) / 2 * 100).ToString("F0", culture) + " %";
					forefoot = forefootPressureText + '\t' + "- %" + '\t' + ((1 + data.GaitCycle.GroundPressureSymmetryBackFrontRight) / 2 * 100).ToString("F0", culture) + " %";
                    hindfoot = hindfootPressureText + '\t' + "- %" + '\t' + ((1 - (1 + data.GaitCycle.GroundPressureSymmetryBackFrontRight) / 2) * 100).ToString("F0", culture) + " %";
				}
			}
            Paragraph p1 = tTable[4, 0].AddParagraph(total);
            AddRefText(p1, "50");
            p1.Style = "Parameters";
            p1.Format.Shading.Color = Color.FromRgb(226, 231, 232);
			AddParaSeparator(p1);

			tTable[4, 0].AddParagraph(medial).Style = "Parameters";
			Paragraph p2 = tTable[4, 0].AddParagraph(lateral);
			p2.Style = "Parameters";
			AddParaSeparator(p2);

			Paragraph p3 = tTable[4, 0].AddParagraph(forefoot);
			p3.Format.Shading.Color = Color.FromRgb(226, 231, 232);
			p3.Style = "Parameters";

			Paragraph p4 = tTable[4, 0].AddParagraph(hindfoot);
			p4.Format.Shading.Color = Color.FromRgb(226, 231, 232);
			p4.Style = "Parameters";

            //Workaround to get some space between ref text and heatmap
            Paragraph p5 = tTable[4, 0].AddParagraph();
            p5.AddLineBreak();
            p5.AddLineBreak();
		}
		#endregion

		/// <summary>
		/// Builds the right cell of row 4: a centred subtitle, then a nested five-column table with
		/// the average pressure heatmap, left and right labels, the colour legend and its 0 % and
		/// 100 % ends. Uses the static width, so GetSectionTable must run first.
		/// </summary>
		public static void AddHeatmapImage(PdfData data, Table tTable, string averageMaximumPressureText, string leftText, string rightText)
		{
			tTable[4, 1].Format.Alignment = ParagraphAlignment.Center;
			Paragraph tHeatP = tTable[4, 1].AddParagraph();
			tHeatP.Style = ("SubTitle");
			tHeatP.Format.Alignment = ParagraphAlignment.Center;
			tHeatP.AddFormattedText(averageMaximumPressureText);
			tHeatP.Format.LeftIndent = ("1,40cm");
			tHeatP.Format.RightIndent = ("1,40cm");

			// The nested table is sized from half the page width; Unit converts implicitly to and
			// from points, so this arithmetic is in points.
			Table tHeatImageTable = new Table();
            //https://github.com/empira/MigraDoc/blob/master/Samples/Console/MigraDoc.DocumentObjectModel/Elements/Unit.cs
			double halfpageWidth = 0.5 * width;
			// Columns of 7.5 %, 40 %, 5 %, 40 % and 7.5 % of the half width add up to exactly the
			// right column.
			tHeatImageTable.AddColumn(halfpageWidth * 0.075);
			tHeatImageTable.AddColumn(halfpageWidth * 0.4);
			tHeatImageTable.AddColumn(halfpageWidth * 0.05);
			tHeatImageTable.AddColumn(halfpageWidth * 0.4);
			tHeatImageTable.AddColumn(halfpageWidth * 0.075);

			tHeatImageTable.AddRow();
			tHeatImageTable.AddRow();
			tHeatImageTable.AddRow();
			tHeatImageTable.AddRow();

			// Merging cells 1 to 3 centres the heatmap over the two label columns and the gap
			// between them.
			tHeatImageTable[0, 1].MergeRight = 2;
			Paragraph pHeat = tHeatImageTable[0, 1].AddParagraph();
			pHeat.Format.Alignment = ParagraphAlignment.Center;
			Image nHeat = pHeat.AddImage(MigraDocFilenameFromByteArray((ImageToByte(data.Bitmaps.AvgPressureHeatmap))));
			nHeat.LockAspectRatio = true;
			// The heatmap is 40 % of the full width, i.e. 80 % of the right column, with its
			// aspect ratio kept.
			nHeat.Width = width * 0.5 * 0.8;

			Paragraph pPHeat = tHeatImageTable[1, 1].AddParagraph();
			pPHeat.Format.Alignment = ParagraphAlignment.Center;
			// Border distances of 3 points give the left and right labels some vertical space.
			pPHeat.Format.Borders.DistanceFromTop = 3;
			pPHeat.Format.Borders.DistanceFromBottom = 3;
			pPHeat.AddText(leftText);

			Paragraph pPHeat2 = tHeatImageTable[1, 3].AddParagraph();
			pPHeat2.Format.Alignment = ParagraphAlignment.Center;
			pPHeat2.Format.Borders.DistanceFromTop = 3;
			pPHeat2.Format.Borders.DistanceFromBottom = 3;
			pPHeat2.AddText(rightText);

			//Bar heat
			tHeatImageTable[2, 1].MergeRight = 2;
			Paragraph pBar = tHeatImageTable[2, 1].AddParagraph();
			pBar.Format.Alignment = ParagraphAlignment.Center;
			// The legend bar spans the same merged cells as the heatmap, at 85 % of the right
			// column.
			Image nBar = pBar.AddImage(MigraDocFilenameFromByteArray(ImageToByte((data.Bitmaps.HeatmapLegend))));
            nBar.LockAspectRatio = true;
            nBar.Width = width * 0.5 * 0.85;

            // The scale ends sit under the outer edges of the legend: 0 % left-aligned in column
            // 1, 100 % right-aligned in column 3.
            Paragraph pscalea = tHeatImageTable[3, 1].AddParagraph();
			pscalea.Format.Alignment = ParagraphAlignment.Left;
			pscalea.AddText("0 %");

			Paragraph pscaleb = tHeatImageTable[3, 3].AddParagraph();
			pscaleb.Format.Alignment = ParagraphAlignment.Right;
			pscaleb.AddText("100 %");

			// The nested table is attached only at the end, after all its rows are filled.
			tTable[4, 1].Elements.Add(tHeatImageTable);
		}

		/// <summary>
		/// Writes the aids subtitle and the localized text of test.Aides into the left cell of row
		/// 4, and returns that paragraph so the caller can add more to it; test must not be null.
		/// </summary>
		public static Paragraph AddHilfsMittel(TestBO test, Table tTable, string aidesText)
		{
			Paragraph tHLP = tTable[4, 0].AddParagraph();
			tHLP.Style = ("SubTitle");
			tHLP.AddFormattedText(aidesText);
			tHLP.Format.RightIndent = ("7,14cm");
			tHLP.AddLineBreak();

			Paragraph aidsParagraph = tTable[4, 0].AddParagraph();
			aidsParagraph.Format.Alignment = ParagraphAlignment.Left;
			aidsParagraph.AddText(EnumLocalizer.ToLocalizedString(test.Aides));

			return aidsParagraph;
		}

		/// <summary>
		/// Adds row 5 across both columns with the comment subtitle and the test's comment, wrapped
		/// to the full width; long comments continue in further merged rows. A null test or comment
		/// gives an empty text.
		/// </summary>
		public static void AddComment(TestBO test, double lineHeightCm, TextMeasurement tm, Table tTable, string commentText)
		{
			var commentString = string.Empty;

			if (test != null && test.Comment != null)
			{
                commentString = test.Comment;
			}

			tTable.AddRow().Cells[0].MergeRight = 1;
			Paragraph tP7 = tTable[5, 0].AddParagraph();
			tP7.Style = ("SubTitle");
			tP7.AddFormattedText(commentText);
			// The right indent is the right half width plus 6.86 cm, narrowing the subtitle's
			// paragraph area.
			tP7.Format.RightIndent = (rightSectionWithCm + 6.86).ToString() + "cm";
			tP7.AddLineBreak();

			Paragraph tP8 = tTable[5, 0].AddParagraph();
			tP8.Format.Alignment = ParagraphAlignment.Left;

			// The comment is wrapped to the full table width, with NaN passed as the height limit.
			List<string> measurdCommentLines = tm.MeasureTextBlock(commentString, width: leftSectionWithCm + rightSectionWithCm, height: double.NaN, UnitType.Centimeter).Item2;

            int tablerow = 0;
            int charCount = 0;
            for (int i = 0; i < measurdCommentLines.Count; i++)
            {
                charCount += 1;

                if (tablerow == 0 && charCount > 53 || tablerow > 0 && charCount > 52 )
                {
                    tablerow++;
                    charCount = 0;

                    Row row = tTable.AddRow();
                    row.Cells[0].MergeRight = 1;
					// Each continuation row gets a top padding of two line heights.
					row.TopPadding = (2 * lineHeightCm).ToString() + "cm";

                    // Continuation rows are addressed as 5 + tablerow, so no other rows may be
                    // added after row 5 while the comment is written.
                    tP8 = tTable[5 + tablerow, 0].AddParagraph();
					tP8.Format.Alignment = ParagraphAlignment.Left;
                }

                tP8.AddFormattedText(measurdCommentLines[i]);
                if (i + 1 < measurdCommentLines.Count)
				{
					tP8.AddLineBreak();
				}
			}
		}

		/// <summary>
		/// Creates the two-column body table with equal halves and stores the width and half widths
		/// in the static fields that the content methods rely on.
		/// </summary>
		public static Table GetSectionTable(Section section)
		{
			Table tTable = section.AddTable();
			FormatTable(tTable);

			width = SizeAndMarginsTherapeutReport.GetWidth(section);
			leftSectionWithCm = width.Centimeter * 0.5;
			rightSectionWithCm = width.Centimeter * 0.5;

			tTable.AddColumn(Unit.FromCentimeter(leftSectionWithCm));
			tTable.AddColumn(Unit.FromCentimeter(rightSectionWithCm));
            return tTable;
		}

		#endregion
		#endregion
		#region helper
		/// <summary>
		/// Applies the shared cell padding and indents to a table; right padding is set to zero.
		/// </summary>
		private static void FormatTable(Table table)
		{
			table.LeftPadding = SizeAndMarginsTherapeutReport.TableCellPadding;
			table.TopPadding = SizeAndMarginsTherapeutReport.TableCellPaddingTop;
			table.RightPadding = 0;
			table.BottomPadding = SizeAndMarginsTherapeutReport.TableCellPaddingTop;

			table.Format.LeftIndent = SizeAndMarginsTherapeutReport.TableCellPadding;
			table.Format.RightIndent = SizeAndMarginsTherapeutReport.TableCellPadding;
		}

		/// <summary>
		/// Uses MigraDoc's "base64:" image name form, so image bytes are embedded directly instead
		/// of being referenced by file path.
		/// </summary>
		private static string MigraDocFilenameFromByteArray(byte[] image)
		{
			return "base64:" + Convert.ToBase64String(image);
		}

		/// <summary>
		/// Saves a System.Drawing image as BMP into a memory stream and returns its bytes; the
		/// stream is disposed once the array is copied out.
		/// </summary>
		private static byte[] ImageToByte(System.Drawing.Image image)
		{
			using (var stream = new System.IO.MemoryStream())
			{
				image.Save(stream, ImageFormat.Bmp);
				return stream.ToArray();
			}
		}

		/// <summary>
		/// Appends a tab and a bracketed reference, e.g. "[&gt;50]", in "RefText" style to a value
		/// line.
		/// </summary>
		private static void AddRefText(Paragraph p, String text)
		{
			p.AddTab();
			p.AddFormattedText("[" + text + "]").Style = "RefText";
		}

		/// <summary>
		/// Adds 0.191 cm of space after a paragraph to separate groups of parameter lines.
		/// </summary>
		private static void AddParaSeparator(Paragraph p)
		{
			p.Format.SpaceAfter = "0.191cm";
		}

		#endregion
	}
}
