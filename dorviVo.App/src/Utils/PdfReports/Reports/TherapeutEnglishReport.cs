/*
 * Builds the English therapist report as one MigraDoc section by passing fixed English label
 * strings to ReportHelper. The calls fill the page header, the footer and then a single section
 * table from top to bottom, so the order of the calls sets the order of the report.
 * CreateMainSection stores the report version in a static field before the footer reads it, so
 * that field always holds the version from the most recent call.
 */
using MigraDoc.DocumentObjectModel;
using MigraDoc.DocumentObjectModel.Shapes;
using MigraDoc.DocumentObjectModel.Tables;
using MigraDoc.Rendering;
using System;
using System.Globalization;
using System.Threading;
using Document = MigraDoc.DocumentObjectModel.Document;
using Table = MigraDoc.DocumentObjectModel.Tables.Table;

namespace dorviVo.App.Utils.PdfReports.Reports
{
    class TherapeutEnglishReport
    {
        /// <summary>
        /// Written by CreateMainSection and read when the footer is built; it is shared by all
        /// calls, not kept per document.
        /// </summary>
        private static string mReportVersion;

        /// <summary>
        /// Returns the new section to the caller. The doc argument is used only for header setup
        /// and for the "Text" style font.
        /// </summary>
        public static MigraDoc.DocumentObjectModel.Section CreateMainSection(MigraDoc.DocumentObjectModel.Document doc, PdfData data, string reportVersion = "SA_Report_V1")
        {
            mReportVersion = reportVersion;

            MigraDoc.DocumentObjectModel.Section section = new MigraDoc.DocumentObjectModel.Section();
            ReportHelper.SetUpPage(section);

            // This must run after mReportVersion is assigned, because the footer reads that field.
            AddHeaderAndFooter(doc, section, data.Test);
            AddSection(doc, section, data);

            return section;
        }

        private static void AddHeaderAndFooter(MigraDoc.DocumentObjectModel.Document doc, MigraDoc.DocumentObjectModel.Section section, TestBO test)
        {
            // When the test or its user is null, the label is empty, so the header shows no
            // conductor caption.
            string Header_TherapistLabel = (test?.User != null) ? "Conductor: " : "";
            string Header_ExaminationDateLabel = "Performed: ";

            ReportHelper.SetupHeader(doc, section, test, Header_TherapistLabel, Header_ExaminationDateLabel);

            // --- FOOTER
            string Footer_PrintLabel = "Printed on " + string.Format(Thread.CurrentThread.CurrentCulture, "{0:dd.MM.yyyy}", DateTime.Now.Date);
            string Footer_PageLabel = "Page ";
            string Footer_PageOfLabel = " of ";

            ReportHelper.SetupFooter(section, Footer_PrintLabel, Footer_PageLabel, Footer_PageOfLabel, mReportVersion);
        }

        private static void AddSection(MigraDoc.DocumentObjectModel.Document doc, MigraDoc.DocumentObjectModel.Section section, PdfData data)
        {
            TestBO test = data.Test;
            // Stays 0 when the test is missing or its distance is NaN or not positive, so the
            // title then reads "0-Meter Walk Test".
            double Test_Distance = 0.0;
            if (test != null && !Double.IsNaN(test.Distance) && test.Distance > 0.0)
            {
                Test_Distance = test.Distance;
            }

            // Table Data
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // The same line height is used for the patient information and the comment blocks,
            // together with textMeasure.
            double lineHeightCm = 0.394118934869766;
            // The document must define a "Text" style; its font is used to measure text for line
            // layout.
            var textMeasure = new TextMeasurement(doc.Styles["Text"].Font);
            // All later content is appended to this one table in call order, so moving a call
            // moves its block in the report.
            Table table = ReportHelper.GetSectionTable(section);

            // --- TITLE
            string Title_A = "Movement Test, Movement Analysis";
            // The format "F0" rounds to a whole number, so a distance of 10.4 prints "10" and 10.6
            // prints "11".
            string Title_B = Test_Distance.ToString("F0", Thread.CurrentThread.CurrentCulture) + "-Meter Walk Test";


            ReportHelper.AddTitle(table, Title_A, Title_B);

            // === PATIENT INFORMATION ===
            string Patient_FirstLastName = "Anonymous";
            string Patient_BirthdayUnknown = "N/A";

            string PatientInformation_SectionLabel_English = "Patient Information";
            string Patient_DateOfBirthLabel = "Birth Date";

            ReportHelper.AddPatientInformation(
                test, culture, lineHeightCm, textMeasure, table, Patient_FirstLastName, Patient_BirthdayUnknown, PatientInformation_SectionLabel_English, Patient_DateOfBirthLabel);

            // === TEST RESULTS

            string TestResults_SectionLabel = "Test Result";

            string TestResults_TotalDurationLabel = "Duration";
            string TestResults_SpeedLabel = "Speed";
            string PressureTimeDiagramLabel = "Pressure-Time-Diagram";

            // Title_B is passed in again, so the result block names the test with the same
            // distance text as the title.
            ReportHelper.AddTestResult(data, culture, table, Title_B, TestResults_SectionLabel, TestResults_TotalDurationLabel, TestResults_SpeedLabel);

            // This call, unlike the others, also receives the section as well as the table.
            ReportHelper.AddPressureTimeDiagram(section, data, table, PressureTimeDiagramLabel);
            // === BASIC DATA ===
            string BasicData_SectionLabel = "Gait Parameters";
            string BasicData_NumStepsLabel = "Number of Steps";
            string BasicData_StrideLabel = "Stride";
            string BasicData_CadenceLabel = "Cadence";
            string BasicData_GaitLabel = "Gait Cycle";
            string BasicData_DoublestanceLabel = "Double Support";

            ReportHelper.AddBasicData(data, culture, table, BasicData_SectionLabel, BasicData_NumStepsLabel, BasicData_StrideLabel, BasicData_CadenceLabel, BasicData_GaitLabel, BasicData_DoublestanceLabel);


            // These left/right labels are used here and again for the heatmap captions further
            // down.
            string BasicData_LeftFootLabel = "Left";
            string BasicData_RightFootLabel = "Right";

            ReportHelper.AddTable(table, BasicData_LeftFootLabel, BasicData_RightFootLabel);

            string BasicData_StanceLabel = "Stance phase";
            string BasicData_SwingLabel = "Swing phase";
            string BasicData_GroundContactLabel = "Ground contact";
            string BasicData_GroundContactRelLabel = "Ground contact (rel)";


            ReportHelper.AddSymmetryData(data, culture, table, BasicData_StanceLabel, BasicData_SwingLabel, BasicData_GroundContactLabel, BasicData_GroundContactRelLabel);

            // === PRESSURE DATA ===
            string PressureData_TotalPressureLabel = "Total Pressure";
            string PressureData_MedialPressureLabel = "Medial Pressure";
            string PressureData_LateralPressureLabel = "Lateral Pressure";
            string PressureData_ForefootPressureLabel = "Forefoot Pressure";
            string PressureData_HindfootPressureLabel = "Hindfoot Pressure";

            ReportHelper.AddPressureData(data, culture, table, PressureData_TotalPressureLabel, PressureData_MedialPressureLabel, PressureData_LateralPressureLabel, PressureData_ForefootPressureLabel, PressureData_HindfootPressureLabel);


            // === RESULTS ===
            string Results_AidLabel = "Aides";

            // The aids row is filled from the test itself, not from the computed PDF data.
            ReportHelper.AddHilfsMittel(test, table, Results_AidLabel);

            string Results_HeatmapLabel = "Average pressure distribution [%]";

            ReportHelper.AddHeatmapImage(data, table, Results_HeatmapLabel, BasicData_LeftFootLabel, BasicData_RightFootLabel);

            // === COMMENT ===
            string Comment_CommentLabel = "Comments";

            // The comment block comes last and is laid out with the same line height and text
            // measurement as the patient block.
            ReportHelper.AddComment(test, lineHeightCm, textMeasure, table, Comment_CommentLabel);

        } // End: AddSection
    }
}
