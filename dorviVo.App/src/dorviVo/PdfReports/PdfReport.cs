/*
 * Builds MigraDoc documents for two kinds of report, renders them to PDF with PdfSharp, and saves
 * the result to one or more paths. PdfReporter is the entry point. It makes sure a custom font
 * resolver is installed before rendering, turns each MigraDoc Document into a PdfDocument, and on
 * failure returns false or null rather than throwing. MesseReport lays out a single A4 section top
 * to bottom: page setup, header and footer, chart, heatmap and gait-cycle images, info and comment
 * tables, and a QR block. It embeds bitmaps as base64 image names. TherapeutReport picks a German
 * or English layout from the current thread culture. PdfReporter merges several such reports, plus
 * optional explanation pages, into one PDF.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using dorviVo.App.Utils.PdfReports;
using MigraDoc.DocumentObjectModel;
using MigraDoc.DocumentObjectModel.Tables;
using MigraDoc.Rendering;
using PdfSharp.Fonts;
using dorviVo.PdfReports.Internal;
using PdfSharp.Pdf;
using System.IO;
using PdfSharp.Pdf.IO;
using dorviVo.App.Properties;
using System.Linq;

namespace dorviVo.PdfReports
{
    public static class PdfReporter
    {
        #region PDF
        /// <summary>
        /// Only the first bitmap in the heatmap list is used. Rendering and saving run only after
        /// the argument checks pass.
        /// </summary>
        public static bool CreateMesseReport(string pathAndFilename, List<System.Drawing.Bitmap> heatmap, System.Drawing.Bitmap chart, System.Drawing.Bitmap gaitCycle, TestBO data)
        {
            // An empty path or a missing heatmap, chart or data returns false before any document
            // is built.
            if (pathAndFilename.Length == 0 || heatmap == null || chart == null || data == null)
            {
                Debugger.Break();
                return false;
            }

            Document report = MesseReport.CreateReport(heatmap[0], chart, gaitCycle, data);
            var pdfDocument = RenderPdf(report);
            return ExportPdf(pathAndFilename, pdfDocument);
        }

        /// <summary>
        /// Renders each test as its own PDF and concatenates the pages in order. It optionally
        /// appends the bundled explanation pages and then writes the same merged document to every
        /// path.
        /// </summary>
        public static bool CreateTherapeutReport(IEnumerable<string> reportPaths, IEnumerable<PdfData> tests, bool appendExplanation)
        {
            try
            {
                // The font resolver is global to PdfSharp and can be assigned only once, so it is
                // set only when none exists yet.
                if (GlobalFontSettings.FontResolver == null)
                    GlobalFontSettings.FontResolver = new Internal.CustomFontResolver();
            }
            catch
            {
                Debugger.Break();
                return false;
            }

            PdfDocument document = null;
            // The first rendered test becomes the target document, and later tests are appended to
            // it page by page. Any test that fails to render aborts the whole report with false.
            foreach (var test in tests)
            {
                if (document == null)
                {
                    document = RenderPdf(TherapeutReport.CreateReport(test));
                    if (document == null)
                        return false;
                }
                else
                {
                    var toAppend = RenderPdf(TherapeutReport.CreateReport(test));
                    if (toAppend == null)
                        return false;
                    appendDocument(document, toAppend);
                }
            }

            // The explanation PDF comes from embedded resource bytes and is opened in Import mode,
            // because PdfSharp only lets pages from an imported document be added to another
            // document.
            if (appendExplanation)
            {
                using (MemoryStream stream = new MemoryStream(Resources.report_explainations))
                {
                    PdfDocument explanationDocument = PdfReader.Open(stream, PdfDocumentOpenMode.Import);
                    foreach (var page in explanationDocument.Pages)
                    {
                        document.AddPage(page);
                    }
                }
            }

            var success = true;
            // Every path is attempted even after a failure. The &= makes the result true only if
            // all saves succeeded.
            foreach (var reportPath in reportPaths)
            {
                success &= ExportPdf(reportPath, document);
            }
            return success;
        }

        /// <summary>
        /// A freshly rendered document cannot supply pages directly, so it is saved to memory and
        /// reopened in Import mode. Its pages are then copied onto the end of the target document.
        /// </summary>
        private static void appendDocument(PdfDocument document, PdfDocument toAppend)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                toAppend.Save(stream);
                PdfDocument loadedDocument = PdfReader.Open(stream, PdfDocumentOpenMode.Import);
                foreach (var page in loadedDocument.Pages)
                {
                    document.AddPage(page);
                }
            }
        }

        /// <summary>
        /// Lays out and renders a MigraDoc document. It returns null on any exception, which
        /// callers treat as failure.
        /// </summary>
        private static PdfDocument RenderPdf(Document report)
        {
            try
            {
                if (GlobalFontSettings.FontResolver == null)
                    GlobalFontSettings.FontResolver = new Internal.CustomFontResolver();

                // Create a renderer for the MigraDoc document.
                var pdfRenderer = new PdfDocumentRenderer { Document = report };

                // Layout and render document to PDF
                pdfRenderer.RenderDocument();
                return pdfRenderer.PdfDocument;
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex);
                if (Debugger.IsAttached) Debugger.Break();
                return null;
            }
        }

        /// <summary>
        /// Returns false instead of throwing if saving fails, for example when the path cannot be
        /// written.
        /// </summary>
        private static bool ExportPdf(string pathAndFilename, PdfDocument pdfDocument)
        {
            // Save the document...
            try
            {
                pdfDocument.Save(pathAndFilename);
            }
            catch
            {
                Debugger.Break();
                return false;
            }
            return true;
        }
        #endregion
    }

    public static class MesseReport
    {
        public static Document CreateReport(System.Drawing.Bitmap heatmap, System.Drawing.Bitmap chart, System.Drawing.Bitmap gaitCycle, TestBO data)
        {           
            // Create a new MigraDoc document.
            Document document = new Document();

            // Define styles.
            Internal.CustomStyles.Define(document);

            // Create document page section.
            document.Add(CreateMainSection(heatmap, chart, gaitCycle, data));

            return document;
        }

        /// <summary>
        /// Content is appended to the section in call order, so the call order here is the vertical
        /// order on the page.
        /// </summary>
        static Section CreateMainSection(System.Drawing.Bitmap heatmap, System.Drawing.Bitmap chart, System.Drawing.Bitmap gaitCycle, TestBO data)
        {
            var section = new Section();
            SetUpPage(section);
            AddHeaderAndFooter(section, data);
            AddChart(section, chart);
            AddMidSection(section, heatmap, gaitCycle);
            AddBottomSection(section, data);
            AddQRCodeAndSlogan(section);

            return section;
        }

        private static void SetUpPage(Section section)
        {
            section.PageSetup.PageFormat = PageFormat.A4;
            section.PageSetup.LeftMargin = Internal.SizeAndMarginsMesseReport.LeftRightPageMargin;
            section.PageSetup.TopMargin = Internal.SizeAndMarginsMesseReport.TopPageMargin;
            section.PageSetup.RightMargin = Internal.SizeAndMarginsMesseReport.LeftRightPageMargin;
            section.PageSetup.BottomMargin = Internal.SizeAndMarginsMesseReport.BottomPageMargin;
            section.PageSetup.HeaderDistance = Internal.SizeAndMarginsMesseReport.HeaderMargin;
            section.PageSetup.FooterDistance = Internal.SizeAndMarginsMesseReport.FooterMargin;
        }

        private static void AddHeaderAndFooter(Section section, TestBO data)
        {
            // Header
            var header = section.Headers.Primary.AddTable();
            FormatTable(header);

            // The usable width between the margins, set in SetUpPage. Every column width in this
            // class is a fraction of it.
            var width = Internal.SizeAndMarginsMesseReport.GetWidth(section);
            header.AddColumn(width * Internal.SizeAndMarginsMesseReport.FirstHeaderWidth);
            header.AddColumn(width * Internal.SizeAndMarginsMesseReport.SecondHeaderWidth);
            var headerRow = header.AddRow();
            var headerLeft = headerRow.Cells[0].AddParagraph();
            headerLeft.Style = "ColumnHeader";
            // Without test data, the header shows only the fixed bold text and the logo.
            if (data != null)
            {
                string vorname = "";
                string nachname = "";
                string sub = "";
                if (data.Patient != null)
                {
                    // Names are upper-cased with the invariant culture, and a missing name becomes
                    // an empty string. The header line reads as last name, then first name.
                    vorname = data.Patient.FirstName?.ToUpper(System.Globalization.CultureInfo.InvariantCulture) ?? string.Empty;
                    nachname = data.Patient.LastName?.ToUpper(System.Globalization.CultureInfo.InvariantCulture) ?? string.Empty;
                    sub = data.Patient.Id.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    if (data.Patient.Birthday != null)
                    {
                        var dt = ((DateTime)data.Patient.Birthday);
                        // With the invariant culture the '/' separators are written literally, so
                        // a birthday appears as 05/03/1980 in every locale.
                        sub = sub + ", " + string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:dd/MM/yyyy}", dt);
                    }
                }
                headerLeft.AddFormattedText(nachname + " " + vorname, TextFormat.Bold);
                headerLeft.AddSpace(2);
                headerLeft.AddText(sub ?? "");
                headerLeft.AddLineBreak();
                headerLeft.AddLineBreak();
                // The analysis timestamp is followed by the test id in parentheses, both in the
                // AnalyseHeader style.
                headerLeft.AddFormattedText(Resources.PdfReport_Analysis + " " + string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:dd/MM/yyyy, HH:mm:ss}", data.Date), "AnalyseHeader");
                headerLeft.AddSpace(2);
                headerLeft.AddFormattedText(string.Format("({0})", data.Id), "AnalyseHeader");
                headerLeft.AddLineBreak();
                headerLeft.AddLineBreak();
            }
            headerLeft.AddFormattedText("WCPT 2019", TextFormat.Bold);

            // The logo bitmap is converted to BMP bytes and embedded through a base64 image name.
            // It is right-aligned in the second header column, with its width following its fixed
            // height.
            var image = headerRow.Cells[1].AddImage(MigraDocFilenameFromByteArray(ImageToByte(Resources.GarroVan_Logo_Report)));
            image.LockAspectRatio = true;
            image.Height = Internal.SizeAndMarginsMesseReport.LogoHeight;
            image.Left = MigraDoc.DocumentObjectModel.Shapes.ShapePosition.Right;

            // Footer
            var footer = section.Footers.Primary.AddTable();
            FormatTable(footer);
            footer.Style = "ColumnFooter";
            // The four footer columns hold company and address, contact, bank details, and
            // register details, each filled from resource strings.
            footer.AddColumn(width * Internal.SizeAndMarginsMesseReport.FirstCellWidth);
            footer.AddColumn(width * Internal.SizeAndMarginsMesseReport.SecondCellWidth);
            footer.AddColumn(width * Internal.SizeAndMarginsMesseReport.ThirdCellWidth);
            footer.AddColumn(width * Internal.SizeAndMarginsMesseReport.FourthCellWidth);
            var footerRow = footer.AddRow();
            var footerLeft = footerRow.Cells[0].AddParagraph();
            footerLeft.AddFormattedText(Resources.PdfReport_Company, TextFormat.Bold);
            footerLeft.AddLineBreak();
            footerLeft.AddText(Resources.PdfReport_Street);
            footerLeft.AddLineBreak();
            footerLeft.AddText(Resources.PdfReport_City);

            var footerMidLeft = footerRow.Cells[1].AddParagraph();
            footerMidLeft.AddText(Resources.PdfReport_Email);
            footerMidLeft.AddText(Resources.PdfReport_Homepage);

            var footerMidRight = footerRow.Cells[2].AddParagraph();
            footerMidRight.AddText(Resources.PdfReport_BankAddress);
            footerMidRight.AddLineBreak();
            footerMidRight.AddText(Resources.PdfReport_IBAN);
            footerMidRight.AddLineBreak();
            footerMidRight.AddText(Resources.PdfReport_BIC);

            var footerRight = footerRow.Cells[3].AddParagraph();
            footerRight.AddText(Resources.PdfReport_CompanyRegister);
            footerRight.AddLineBreak();
            footerRight.AddText(Resources.PdfReport_DistrictCourt);
        }
        /// <summary>
        /// The layout has three columns: the heatmap on the left, an empty middle column acting as
        /// a gap, and the gait cycle on the right.
        /// </summary>
        private static void AddMidSection(Section section, System.Drawing.Bitmap heatmap, System.Drawing.Bitmap gaitcycle)
        {
            var paragraph0 = section.AddParagraph();
            // KeepWithNext keeps the spacing paragraph on the same page as the table that follows
            // it.
            paragraph0.Format.KeepWithNext = true;
            paragraph0.AddLineBreak();
            var table = section.AddTable();
            FormatTable(table);

            var width = Internal.SizeAndMarginsMesseReport.GetWidth(section);
            table.AddColumn(width * Internal.SizeAndMarginsMesseReport.FirstMidSectionWidth);
            table.AddColumn(width * Internal.SizeAndMarginsMesseReport.SecondMidSectionWidth);
            table.AddColumn(width * 0.48);

            var row = table.AddRow();
            AddHeatmap(row.Cells[0], heatmap);
            AddGaitCycle(row.Cells[2], gaitcycle);
        }
        /// <summary>
        /// A two-column table (63% / 37%) holds the section titles. A separate three-column table
        /// beneath it holds the info labels, the info texts and the bordered comment box.
        /// </summary>
        private static void AddBottomSection(Section section, TestBO data)
        {
            var paragraph0 = section.AddParagraph();
            paragraph0.AddLineBreak();
            var table = section.AddTable();
            FormatTable(table);
            var width = Internal.SizeAndMarginsMesseReport.GetWidth(section);
            table.AddColumn(width * 0.63);
            table.AddColumn(width * 0.37);
            var row = table.AddRow();
            row.Cells[0].AddParagraph().AddFormattedText(Resources.PdfReport_TitleGeneralInformation ?? "", "Info");
            row.Cells[1].AddParagraph().AddFormattedText(Resources.PdfReport_TitleComment ?? "", "Info");

            var table2 = section.AddTable();
            FormatTable(table2);
            table2.AddColumn(width * Internal.SizeAndMarginsMesseReport.FirstBottomSectionWidth);
            table2.AddColumn(width * Internal.SizeAndMarginsMesseReport.SecondBottomSectionWidth);
            table2.AddColumn(width * Internal.SizeAndMarginsMesseReport.ThirdBottomSectionWidth);
            var row2 = table2.AddRow();
            AddGeneralInfo(row2.Cells[0]);
            AddGeneralInfoText(row2.Cells[1]);
            AddComment(row2.Cells[2], data);
        }

        /// <summary>
        /// The chart is scaled to the full content width with its aspect ratio kept, under a title
        /// paragraph and one blank line.
        /// </summary>
        private static void AddChart(Section section, System.Drawing.Bitmap chart)
        {
            // Add Chart
            var paragraph = section.AddParagraph();
            paragraph.Style = "Title";
            paragraph.AddText(Resources.PdfReport_TitlePressureDistribution);
            section.AddParagraph().AddLineBreak();
            var image = section.AddImage(MigraDocFilenameFromByteArray(ImageToByte(chart)));
            image.LockAspectRatio = true;
            image.Width = Internal.SizeAndMarginsMesseReport.GetWidth(section);
            image.Left = MigraDoc.DocumentObjectModel.Shapes.ShapePosition.Center;
        }

        private static void AddHeatmap(Cell cell, System.Drawing.Bitmap heatmap)
        {
            var paragraph = cell.AddParagraph();
            paragraph.Style = "Title";
            paragraph.AddText(Resources.PdfReport_TitleBalance);
            cell.AddParagraph().AddLineBreak();

            var image = cell.AddImage(MigraDocFilenameFromByteArray(ImageToByte(heatmap)));
            // Both images in the mid section are sized to 48% of the content width, with the
            // height derived from the aspect ratio.
            var width = Internal.SizeAndMarginsMesseReport.GetWidth(cell.Section) * 0.48;
            image.LockAspectRatio = true;
            image.Width = width;
        }

        private static void AddGaitCycle(Cell cell, System.Drawing.Bitmap gaitCycle)
        {
            var paragraph = cell.AddParagraph();
            paragraph.Style = "Title";
            paragraph.AddText(Resources.PdfReport_TitleGaitCycle);
            cell.AddParagraph().AddLineBreak();

            var image = cell.AddImage(MigraDocFilenameFromByteArray(ImageToByte(gaitCycle)));
            var width = Internal.SizeAndMarginsMesseReport.GetWidth(cell.Section);
            image.LockAspectRatio = true;
            image.Width = width * 0.48;
            image.Left = MigraDoc.DocumentObjectModel.Shapes.ShapePosition.Center;
        }

        /// <summary>
        /// The comment cell is framed with a gray border, and a null comment prints an empty box.
        /// </summary>
        private static void AddComment(Cell cell, TestBO data)
        {
            cell.Borders.Width = Internal.SizeAndMarginsMesseReport.CommentBorder;
            cell.Borders.Color = Colors.Gray;
            var paragraph = cell.AddParagraph();
            paragraph.Style = "CommentText";
            paragraph.AddText(data.Comment ?? string.Empty);
        }

        private static void AddGeneralInfoText(Cell cell)
        {
            var paragraph = cell.AddParagraph();
            paragraph.Style = "Text";
            paragraph.AddText(Resources.PdfReport_GaitCycleTxt);
            paragraph.AddLineBreak();
            paragraph.AddText(Resources.PdfReport_CadenceTxt);
            paragraph.AddLineBreak();
            paragraph.AddText(Resources.PdfReport_DoubleSupTxt);
            paragraph.AddLineBreak();
            paragraph.AddText(Resources.PdfReport_Sym1Txt);
            paragraph.AddLineBreak();
            paragraph.AddText(Resources.PdfReport_Sym2Txt);
            paragraph.AddLineBreak();
            paragraph.AddText(Resources.PdfReport_Sym3Txt);
            paragraph.AddLineBreak();
            paragraph.AddText(Resources.PdfReport_StanceTxt);
            paragraph.AddLineBreak();
            paragraph.AddText(Resources.PdfReport_SwingTxt);
        }

        /// <summary>
        /// The extra line breaks after the symmetry entry keep the left labels level with the three
        /// symmetry lines in the neighbouring text column.
        /// </summary>
        private static void AddGeneralInfo(Cell cell)
        {
            var paragraph = cell.AddParagraph();
            paragraph.Style = "Text";
            paragraph.AddText(Resources.PdfReport_GaitCycleInfo);
            paragraph.AddLineBreak();
            paragraph.AddText(Resources.PdfReport_CadenceInfo);
            paragraph.AddLineBreak();
            paragraph.AddText(Resources.PdfReport_DoubleSupInfo);
            paragraph.AddLineBreak();
            paragraph.AddText(Resources.PdfReport_SymInfo);
            paragraph.AddLineBreak();
            paragraph.AddLineBreak();
            paragraph.AddLineBreak();
            paragraph.AddText(Resources.PdfReport_StanceInfo);
            paragraph.AddLineBreak();
            paragraph.AddText(Resources.PdfReport_SwingInfo);
        }
        /// <summary>
        /// A small QR image (10% of the width) sits in the first column. The second column stays
        /// empty as a gap, and the third column holds three text lines.
        /// </summary>
        private static void AddQRCodeAndSlogan(Section section)
        {
            section.AddParagraph().AddLineBreak();

            var QRTable = section.AddTable();
            FormatTable(QRTable);
            var width = Internal.SizeAndMarginsMesseReport.GetWidth(section);
            QRTable.AddColumn(width * Internal.SizeAndMarginsMesseReport.FirstQRWidth);
            QRTable.AddColumn(width * Internal.SizeAndMarginsMesseReport.SecondQRWidth);
            QRTable.AddColumn(width * Internal.SizeAndMarginsMesseReport.ThirdQRWidth);
            var row = QRTable.AddRow();
            var cell = row.Cells[0];
            var image = cell.AddImage(MigraDocFilenameFromByteArray(ImageToByte(Resources.garrovan_com_demo)));
            image.LockAspectRatio = true;
            image.Width = width * 0.1;

            var text = row.Cells[2].AddParagraph();
            text.Style = "Text";
            text.AddLineBreak();
            text.AddText(Resources.PdfReport_QR1Txt);
            text.AddLineBreak();
            text.AddText(Resources.PdfReport_QR2Txt);
            text.AddLineBreak();
            text.AddText(Resources.PdfReport_QR3Txt);
        }
        /// <summary>
        /// Gives every table in this report the same left, top and bottom padding, no right
        /// padding, and matching paragraph indents.
        /// </summary>
        private static void FormatTable(Table table)
        {
            table.LeftPadding = Internal.SizeAndMarginsMesseReport.TableCellPadding;
            table.TopPadding = Internal.SizeAndMarginsMesseReport.TableCellPaddingTop;
            table.RightPadding = 0;
            table.BottomPadding = Internal.SizeAndMarginsMesseReport.TableCellPaddingTop;
            table.Format.LeftIndent = Internal.SizeAndMarginsMesseReport.TableCellPadding;
            table.Format.RightIndent = Internal.SizeAndMarginsMesseReport.TableCellPadding;
        }
        /// <summary>
        /// MigraDoc accepts an image name with a "base64:" prefix as embedded image data, so no
        /// temporary file is needed.
        /// </summary>
        private static string MigraDocFilenameFromByteArray(byte[] image)
        {
            return "base64:" + Convert.ToBase64String(image);
        }
        /// <summary>
        /// Every bitmap is re-encoded as BMP before it is embedded, whatever its source format.
        /// </summary>
        private static byte[] ImageToByte(System.Drawing.Image image)
        {
            using (MemoryStream memoryStream = new MemoryStream())
            {
                image.Save(memoryStream, System.Drawing.Imaging.ImageFormat.Bmp);
                return memoryStream.ToArray();
            }
        }
    }

    public static class TherapeutReport
    {
        /// <summary>
        /// Passed unchanged to the language-specific section builders.
        /// </summary>
        private static readonly String REPORT_VERSION = "SA_Report_V2";
        public static Document CreateReport(PdfData data)
        {
            // Create a new MigraDoc document.
            Document document = new Document();

            // Define styles.
            Internal.CustomStylesTherapeutReport.Define(document);

            // The match is ordinal and exact, so only "de-DE" selects the German layout. Other
            // German cultures, such as "de-AT", get the English one.
            if (String.Equals(System.Threading.Thread.CurrentThread.CurrentCulture.Name, "de-DE", StringComparison.Ordinal))
            {
                document.Add(App.Utils.PdfReports.Reports.TherapeutGermanReport.CreateMainSection(document, data, REPORT_VERSION));
            }
            else
            {
                document.Add(App.Utils.PdfReports.Reports.TherapeutEnglishReport.CreateMainSection(document, data, REPORT_VERSION));
            }

            return document;
        }
    }
}
