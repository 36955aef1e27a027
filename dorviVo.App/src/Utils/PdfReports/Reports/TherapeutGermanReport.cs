/*
 * Builds one MigraDoc section for a walking-test report with German labels. It sets up the page,
 * then the header and footer, then fills a single table in a fixed order: title, patient data,
 * test results, pressure-time diagram, gait parameters, left/right table, symmetry and pressure
 * data, aids, heatmap and comment. ReportHelper does all the layout; this class supplies only the
 * German texts and the call order. The report version travels through a static field, so it is
 * shared by every caller.
 */
using MigraDoc.DocumentObjectModel;
using MigraDoc.DocumentObjectModel.Shapes;
using MigraDoc.DocumentObjectModel.Tables;
using MigraDoc.Rendering;
using System;
using System.Threading;
using Document = MigraDoc.DocumentObjectModel.Document;
using Table = MigraDoc.DocumentObjectModel.Tables.Table;

namespace dorviVo.App.Utils.PdfReports.Reports
{
    class TherapeutGermanReport
    {
        /// <summary>
        /// Each CreateMainSection call overwrites this field, and AddHeaderAndFooter reads it. It
        /// therefore always holds the version of the most recent call.
        /// </summary>
        private static string mReportVersion;

        public static MigraDoc.DocumentObjectModel.Section CreateMainSection(MigraDoc.DocumentObjectModel.Document doc, PdfData data, string reportVersion = "SA_Report_V1")
        {
            // This must be set before AddHeaderAndFooter runs, because that method hands the field
            // to the footer.
            mReportVersion = reportVersion;

            MigraDoc.DocumentObjectModel.Section section = new MigraDoc.DocumentObjectModel.Section();
            // The page has to be set up before the header, footer and table are attached to the
            // section.
            ReportHelper.SetUpPage(section);

            AddHeaderAndFooter(doc, section, data.Test);
            AddSection(doc, section, data);

            return section;
        }

        private static void AddHeaderAndFooter(MigraDoc.DocumentObjectModel.Document doc, MigraDoc.DocumentObjectModel.Section section, TestBO test)
        {
            // A null test or a test without a user gives an empty therapist label.
            string Header_TherapistLabel = (test?.User != null) ? "Versuchsleiter: " : "";
            string Header_ExaminationDateLabel = "Durchgeführt: ";

            ReportHelper.SetupHeader(doc, section, test, Header_TherapistLabel, Header_ExaminationDateLabel);

            // --- FOOTER
            string Footer_PrintLabel = "Gedruckt am " + string.Format(Thread.CurrentThread.CurrentCulture, "{0:dd.MM.yyyy}", DateTime.Now.Date);
            string Footer_PageLabel = "Seite ";
            string Footer_PageOfLabel = " von ";

            ReportHelper.SetupFooter(section, Footer_PrintLabel, Footer_PageLabel, Footer_PageOfLabel, mReportVersion);
        }

        private static void AddSection(MigraDoc.DocumentObjectModel.Document doc, MigraDoc.DocumentObjectModel.Section section, PdfData data)
        {
            TestBO test = data.Test;

            double Test_Distance = 0.0;
            // A null test, a NaN distance, or a distance of zero or less all leave 0. The title
            // then reads "0-Meter-Gehtest".
            if (test != null && !Double.IsNaN(test.Distance) && test.Distance > 0.0)
            {
                Test_Distance = test.Distance;
            }

            // Table Data
            System.Globalization.CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // This fixed height in centimetres is passed unchanged to the patient information and
            // the comment, which lay out measured text.
            double lineHeightCm = 0.394118934869766;
            var textMeasure = new TextMeasurement(doc.Styles["Text"].Font);
            // Every later Add call appends to this one table, so the order of the calls is the
            // order of the rows.
            Table table = ReportHelper.GetSectionTable(section);

            // --- TITLE
            string Title_A = "Bewegungstest, Bewegungsanalyse";
            // F0 rounds to whole metres in the current culture, so a distance of 10.2 gives
            // "10-Meter-Gehtest".
            string Title_B = Test_Distance.ToString("F0", Thread.CurrentThread.CurrentCulture) + "-Meter-Gehtest";


            ReportHelper.AddTitle(table, Title_A, Title_B);

            // === PATIENT INFORMATION ===
            string Patient_FirstLastName = "Anonym";
            string Patient_BirthdayUnknown = "k. A.";

            string PatientInformation_SectionLabel_German = "Patienten-Stammdaten";
            string Patient_DateOfBirthLabel = "Geburtsdatum";

            // The anonymous name and the "k. A." birthday text are handed over as fallbacks; the
            // helper decides when they are used.
            ReportHelper.AddPatientInformation(
                test, culture, lineHeightCm, textMeasure, table, Patient_FirstLastName, Patient_BirthdayUnknown, PatientInformation_SectionLabel_German, Patient_DateOfBirthLabel);

            // === TEST RESULTS

            string TestResults_SectionLabel = "Testergebnis";

            string TestResults_TotalDurationLabel = "Dauer";
            string TestResults_SpeedLabel = "Geschwindigkeit";
            string PressureTimeDiagramLabel = "Druck-Zeit-Diagramm";

            // The title's second line is reused here as the test label.
            ReportHelper.AddTestResult(data, culture, table, Title_B, TestResults_SectionLabel, TestResults_TotalDurationLabel, TestResults_SpeedLabel);

            // Unlike the other helpers, this one also receives the section.
            ReportHelper.AddPressureTimeDiagram(section, data, table, PressureTimeDiagramLabel);
            // === BASIC DATA ===
            string BasicData_SectionLabel = "Gangparameter";
            string BasicData_NumStepsLabel = "Anzahl der Schritte";
            string BasicData_StrideLabel = "Doppelschrittlänge";
            string BasicData_CadenceLabel = "Kadenz";
            string BasicData_GaitLabel = "Gangzyklusdauer";
            string BasicData_DoublestanceLabel = "Zweibeinstandphase";

            ReportHelper.AddBasicData(data, culture, table, BasicData_SectionLabel, BasicData_NumStepsLabel, BasicData_StrideLabel, BasicData_CadenceLabel, BasicData_GaitLabel, BasicData_DoublestanceLabel);


            string BasicData_LeftFootLabel = "Links";
            string BasicData_RightFootLabel = "Rechts";

            // The Left/Right labels are reused for the heatmap further down.
            ReportHelper.AddTable(table, BasicData_LeftFootLabel, BasicData_RightFootLabel);

            string BasicData_StanceLabel = "Standphase";
            string BasicData_SwingLabel = "Schwungphase";
            string BasicData_GroundContactLabel = "Bodenkontaktzeit";
            string BasicData_GroundContactRelLabel = "Bodenkontaktzeit (rel)";


            ReportHelper.AddSymmetryData(data, culture, table, BasicData_StanceLabel, BasicData_SwingLabel, BasicData_GroundContactLabel, BasicData_GroundContactRelLabel);

            // === PRESSURE DATA ===
            string PressureData_TotalPressureLabel = "Druck Gesamt";
            string PressureData_MedialPressureLabel = "Druck Medial";
            string PressureData_LateralPressureLabel = "Druck Lateral";
            string PressureData_ForefootPressureLabel = "Druck Vorfuß";
            string PressureData_HindfootPressureLabel = "Druck Rückfuß";

            ReportHelper.AddPressureData(data, culture, table, PressureData_TotalPressureLabel, PressureData_MedialPressureLabel, PressureData_LateralPressureLabel, PressureData_ForefootPressureLabel, PressureData_HindfootPressureLabel);


            // === RESULTS ===
            string Results_AidLabel = "Hilfsmittel";

            // The aids are read from the test itself, not from the PdfData.
            ReportHelper.AddHilfsMittel(test, table, Results_AidLabel);

            string Results_HeatmapLabel = "Durchschnittliche Druckverteilung [%]";

            ReportHelper.AddHeatmapImage(data, table, Results_HeatmapLabel, BasicData_LeftFootLabel, BasicData_RightFootLabel);


            // === COMMENT ===
            string Comment_CommentLabel = "Kommentar";

            // The comment comes last and is measured with the same font measurement and line
            // height as the patient information.
            ReportHelper.AddComment(test, lineHeightCm, textMeasure, table, Comment_CommentLabel);

        } // End: AddSection
    }
}
