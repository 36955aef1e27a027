using System;
using System.Globalization;
using System.IO;
using System.Text;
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
    /// The report's header and diagrams need System.Drawing bitmaps, so the report is driven up to
    /// them: its page, patient and result sections in the report's styles, rendered to a PDF.
    /// </summary>
    [Collection("App")]
    public class ReportTests : AppTestBase
    {
        [Fact]
        public void PatientAndResultSectionsRenderWithTheReportFontsAndNoGaitCycle()
        {
            if (GlobalFontSettings.FontResolver == null)
            {
                GlobalFontSettings.FontResolver = new CustomFontResolver();
            }
            var test = new TestBO { Date = new DateTime(2024, 5, 6), Patient = new PatientBO { FirstName = "Eva", LastName = "Roth", Birthday = new DateTime(1970, 3, 4) } };
            var document = new Document();
            CustomStylesTherapeutReport.Define(document);
            Section section = document.AddSection();
            ReportHelper.SetUpPage(section);
            var table = ReportHelper.GetSectionTable(section);
            var culture = new CultureInfo("de-DE");

            ReportHelper.AddTitle(table, "Bewegungstest", "0-Meter-Gehtest");
            ReportHelper.AddPatientInformation(test, culture, 0.39, new TextMeasurement(document.Styles["Text"].Font), table, "Anonym", "k. A.", "Patienten-Stammdaten", "Geburtsdatum");
            ReportHelper.AddTestResult(new PdfData(test, null, null), culture, table, "0-Meter-Gehtest", "Testergebnis", "Dauer", "Geschwindigkeit");
            var renderer = new PdfDocumentRenderer { Document = document };
            renderer.RenderDocument();
            string path = Path.Combine(mFolder, "report.pdf");
            renderer.PdfDocument.Options.CompressContentStreams = false;
            renderer.PdfDocument.Save(path);

            string pdf = Encoding.Latin1.GetString(File.ReadAllBytes(path));
            Assert.Contains("Open#20Sans", pdf);
            foreach (string text in new[] { "(Eva", "(Roth", "(04.03.1970", "(Geburtsdatum", "(Geschwindigkeit" })
            {
                Assert.Contains(text, pdf);
            }
        }
    }
}
