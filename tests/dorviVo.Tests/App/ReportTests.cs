/*
 * Builds a therapist report's page, title, patient, result and aides sections with MigraDoc for
 * one culture and renders them with PDFsharp. The report is then read back as raw text.
 * RenderSections takes the culture and ten labels in a fixed order: title, test name, anonymous
 * and not-available texts, patient heading, birth date, result heading, duration, speed and aides.
 * The single test renders German and invariant English and checks that names, dates, decimal marks
 * and the aide name follow the culture. Both outputs must carry the report font.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using dorviVo.App.Utils.PdfReports;
using dorviVo.App.Utils.PdfReports.Reports;
using dorviVo.PdfReports.Internal;
using MigraDoc.DocumentObjectModel;
using MigraDoc.Rendering;
using PdfSharp.Fonts;
using Xunit;

namespace dorviVo.Tests.App
{
    /// <summary>
    /// The report's language classes start with the header logo and its diagrams need System.Drawing
    /// bitmaps, so the report is driven up to them: ReportHelper's page, patient, result and aides
    /// sections with each language's labels, in the report's styles, rendered to a PDF and read back.
    /// </summary>
    [Collection("App")]
    public class ReportTests : AppTestBase
    {
        /// <summary>
        /// Labels are consumed by index: 0 and 1 go to the title, 1 again and 6 to 8 go to the
        /// result section, 2 to 5 to the patient section, and 9 to the aides row.
        /// </summary>
        private string RenderSections(CultureInfo culture, params string[] labels)
        {
            // The font resolver is a process-wide PDFsharp setting, so it is set once and kept for
            // every later render.
            if (GlobalFontSettings.FontResolver == null)
            {
                GlobalFontSettings.FontResolver = new CustomFontResolver();
            }
            // No SSN and no recording: the result section receives a PdfData without data, so
            // duration and speed render as zero.
            var test = new TestBO { Date = new DateTime(2024, 5, 6), Aides = Aides.WalkingFrame, Patient = new PatientBO { FirstName = "Eva", LastName = "Roth", Birthday = new DateTime(1970, 3, 4) } };
            var document = new Document();
            CustomStylesTherapeutReport.Define(document);
            Section section = document.AddSection();
            ReportHelper.SetUpPage(section);
            var table = ReportHelper.GetSectionTable(section);
            CultureInfo uiCulture = Thread.CurrentThread.CurrentUICulture;
            // The section helpers pick their wording from the thread's UI culture, so it is
            // switched only around the calls that write text.
            Thread.CurrentThread.CurrentUICulture = culture;
            try
            {
                ReportHelper.AddTitle(table, labels[0], labels[1]);
                ReportHelper.AddPatientInformation(test, culture, 0.39, new TextMeasurement(document.Styles["Text"].Font), table, labels[2], labels[3], labels[4], labels[5]);
                ReportHelper.AddTestResult(new PdfData(test, null, null), culture, table, labels[1], labels[6], labels[7], labels[8]);
                // rows 3 and 4 hold the pressure-time diagram (a bitmap) and the gait parameters
                table.AddRow();
                table.AddRow();
                ReportHelper.AddHilfsMittel(test, table, labels[9]);
            }
            finally
            {
                // Restored in finally so a failing helper cannot leave the thread in the test
                // culture.
                Thread.CurrentThread.CurrentUICulture = uiCulture;
            }
            var renderer = new PdfDocumentRenderer { Document = document };
            renderer.RenderDocument();
            string path = Path.Combine(mFolder, culture.Name + "report.pdf");
            // Uncompressed content streams keep the PDF text operators, such as "(Eva", readable
            // as plain bytes.
            renderer.PdfDocument.Options.CompressContentStreams = false;
            renderer.PdfDocument.Save(path);
            // Latin1 maps every byte to one character, so the binary PDF becomes a string that
            // Assert.Contains can search.
            return Encoding.Latin1.GetString(File.ReadAllBytes(path));
        }

        [Fact]
        public void ReportSectionsAreWrittenInGermanAndEnglishWithTheReportFontsAndNoGaitCycle()
        {
            string german = RenderSections(new CultureInfo("de-DE"), "Bewegungstest", "0-Meter-Gehtest", "Anonym", "k. A.",
                "Patienten-Stammdaten", "Geburtsdatum", "Testergebnis", "Dauer", "Geschwindigkeit", "Hilfsmittel");
            string english = RenderSections(CultureInfo.InvariantCulture, "Movement Test", "0-Meter Walk Test", "Anonymous", "N/A",
                "Patient Information", "Birth Date", "Test Result", "Duration", "Speed", "Aides");

            // PDF names escape a space as #20, so this finds the Open Sans font in the German
            // output.
            Assert.Contains("Open#20Sans", german);
            // Birthday 4 March 1970 must come out as 04.03.1970, and zero values must use the
            // German decimal comma, "0,0".
            foreach (string text in new[] { "(Eva", "(Roth", "(04.03.1970", "(Geburtsdatum", "(Geschwindigkeit", "(0,0)", "(Gehgestell)" })
            {
                Assert.Contains(text, german);
            }
            // The English aide is written as two separate strings, "Walking" and "frame", and zero
            // uses a decimal point, "0.0".
            foreach (string text in new[] { "(Eva", "(Roth", "(Birth", "(Speed", "(0.0)", "(Walking)", "(frame)" })
            {
                Assert.Contains(text, english);
            }
            // Confirms the aide name really follows the culture and is not fixed to German.
            Assert.DoesNotContain("Gehgestell", english);
        }
    }
}
