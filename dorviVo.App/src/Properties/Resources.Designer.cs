namespace dorviVo.App.Properties
{

[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
public class Resources
{
    
    private static global::System.Resources.ResourceManager resourceMan;
    
    private static global::System.Globalization.CultureInfo resourceCulture;
    
    internal Resources()
    {
    }
    
    /// <summary>
    ///   Returns the cached ResourceManager instance used by this class.
    /// </summary>
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
    public static global::System.Resources.ResourceManager ResourceManager
    {
        get
        {
            if ((Properties.Resources.resourceMan == null))
            {
                global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("dorviVo.App.Properties.Resources", typeof(Resources).Assembly);
                Properties.Resources.resourceMan = temp;
            }
            return Properties.Resources.resourceMan;
        }
    }
    
    /// <summary>
    ///   Overrides the current thread's CurrentUICulture property for all
    ///   resource lookups using this strongly typed resource class.
    /// </summary>
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
    public static global::System.Globalization.CultureInfo Culture
    {
        get
        {
            return Properties.Resources.resourceCulture;
        }
        set
        {
            Properties.Resources.resourceCulture = value;
        }
    }
    
    public static string Aides_AxillaryCrutches
    {
        get
        {
            return ResourceManager.GetString("Aides_AxillaryCrutches", resourceCulture);
        }
    }
    
    public static string Aides_AxillaryCrutchLeft
    {
        get
        {
            return ResourceManager.GetString("Aides_AxillaryCrutchLeft", resourceCulture);
        }
    }
    
    public static string Aides_AxillaryCrutchRight
    {
        get
        {
            return ResourceManager.GetString("Aides_AxillaryCrutchRight", resourceCulture);
        }
    }
    
    public static string Aides_BarLeft
    {
        get
        {
            return ResourceManager.GetString("Aides_BarLeft", resourceCulture);
        }
    }
    
    public static string Aides_BarRight
    {
        get
        {
            return ResourceManager.GetString("Aides_BarRight", resourceCulture);
        }
    }
    
    public static string Aides_BarsBothSides
    {
        get
        {
            return ResourceManager.GetString("Aides_BarsBothSides", resourceCulture);
        }
    }
    
    public static string Aides_NoAides
    {
        get
        {
            return ResourceManager.GetString("Aides_NoAides", resourceCulture);
        }
    }
    
    public static string Aides_Rollator
    {
        get
        {
            return ResourceManager.GetString("Aides_Rollator", resourceCulture);
        }
    }
    
    public static string Aides_SeeComment
    {
        get
        {
            return ResourceManager.GetString("Aides_SeeComment", resourceCulture);
        }
    }
    
    public static string Aides_UnderarmCrutches
    {
        get
        {
            return ResourceManager.GetString("Aides_UnderarmCrutches", resourceCulture);
        }
    }
    
    public static string Aides_UnderarmCrutchLeft
    {
        get
        {
            return ResourceManager.GetString("Aides_UnderarmCrutchLeft", resourceCulture);
        }
    }
    
    public static string Aides_UnderarmCrutchRight
    {
        get
        {
            return ResourceManager.GetString("Aides_UnderarmCrutchRight", resourceCulture);
        }
    }
    
    public static string Aides_WalkingFrame
    {
        get
        {
            return ResourceManager.GetString("Aides_WalkingFrame", resourceCulture);
        }
    }
    
    public static string Aides_WalkingStickLeft
    {
        get
        {
            return ResourceManager.GetString("Aides_WalkingStickLeft", resourceCulture);
        }
    }
    
    public static string Aides_WalkingStickRight
    {
        get
        {
            return ResourceManager.GetString("Aides_WalkingStickRight", resourceCulture);
        }
    }
    
    public static string Aides_WalkingSticks
    {
        get
        {
            return ResourceManager.GetString("Aides_WalkingSticks", resourceCulture);
        }
    }
    
    public static string Button_BackToRecording
    {
        get
        {
            return ResourceManager.GetString("Button_BackToRecording", resourceCulture);
        }
    }
    
    public static string Button_Cancel
    {
        get
        {
            return ResourceManager.GetString("Button_Cancel", resourceCulture);
        }
    }
    
    public static string Button_Data_Export
    {
        get
        {
            return ResourceManager.GetString("Button_Data_Export", resourceCulture);
        }
    }
    
    public static string Button_Delete
    {
        get
        {
            return ResourceManager.GetString("Button_Delete", resourceCulture);
        }
    }
    
    public static string Button_DiscardData
    {
        get
        {
            return ResourceManager.GetString("Button_DiscardData", resourceCulture);
        }
    }
    
    public static string Button_DiscardTest
    {
        get
        {
            return ResourceManager.GetString("Button_DiscardTest", resourceCulture);
        }
    }
    
    public static string Button_ImportData
    {
        get
        {
            return ResourceManager.GetString("Button_ImportData", resourceCulture);
        }
    }
    
    public static string Button_Login
    {
        get
        {
            return ResourceManager.GetString("Button_Login", resourceCulture);
        }
    }
    
    public static string Button_NewRecording
    {
        get
        {
            return ResourceManager.GetString("Button_NewRecording", resourceCulture);
        }
    }
    
    public static string Button_Pdf_Export
    {
        get
        {
            return ResourceManager.GetString("Button_Pdf_Export", resourceCulture);
        }
    }
    
    public static string Button_Save
    {
        get
        {
            return ResourceManager.GetString("Button_Save", resourceCulture);
        }
    }
    
    public static string Camera_not_found_warning
    {
        get
        {
            return ResourceManager.GetString("Camera_not_found_warning", resourceCulture);
        }
    }
    
    public static string Checkbox_Pdf_Export_Append_Info
    {
        get
        {
            return ResourceManager.GetString("Checkbox_Pdf_Export_Append_Info", resourceCulture);
        }
    }
    
    public static string Closing_Dialog_Syncing_Text
    {
        get
        {
            return ResourceManager.GetString("Closing_Dialog_Syncing_Text", resourceCulture);
        }
    }
    
    public static string Common_Cancel
    {
        get
        {
            return ResourceManager.GetString("Common_Cancel", resourceCulture);
        }
    }
    
    public static string Common_Cancelling
    {
        get
        {
            return ResourceManager.GetString("Common_Cancelling", resourceCulture);
        }
    }
    
    public static string Common_DeletePatient
    {
        get
        {
            return ResourceManager.GetString("Common_DeletePatient", resourceCulture);
        }
    }
    
    public static string Common_Dialog_Delete_Recording_Text
    {
        get
        {
            return ResourceManager.GetString("Common_Dialog_Delete_Recording_Text", resourceCulture);
        }
    }
    
    public static string Common_Dialog_Delete_Recording_Title
    {
        get
        {
            return ResourceManager.GetString("Common_Dialog_Delete_Recording_Title", resourceCulture);
        }
    }
    
    public static string Common_Dialog_Discard_Data_On_Insoles_Text
    {
        get
        {
            return ResourceManager.GetString("Common_Dialog_Discard_Data_On_Insoles_Text", resourceCulture);
        }
    }
    
    public static string Common_Dialog_Discard_Data_On_insoles_Title
    {
        get
        {
            return ResourceManager.GetString("Common_Dialog_Discard_Data_On_insoles_Title", resourceCulture);
        }
    }
    
    public static string Common_Dialog_Discard_Recording_Text
    {
        get
        {
            return ResourceManager.GetString("Common_Dialog_Discard_Recording_Text", resourceCulture);
        }
    }
    
    public static string Common_Dialog_Discard_Recording_Title
    {
        get
        {
            return ResourceManager.GetString("Common_Dialog_Discard_Recording_Title", resourceCulture);
        }
    }
    
    public static string Common_Dialog_Syncing_Abort
    {
        get
        {
            return ResourceManager.GetString("Common_Dialog_Syncing_Abort", resourceCulture);
        }
    }
    
    public static string Common_Dialog_Syncing_Text
    {
        get
        {
            return ResourceManager.GetString("Common_Dialog_Syncing_Text", resourceCulture);
        }
    }
    
    public static string Common_Dialog_Syncing_Title
    {
        get
        {
            return ResourceManager.GetString("Common_Dialog_Syncing_Title", resourceCulture);
        }
    }
    
    public static string Common_Dialog_Unsafed_Text
    {
        get
        {
            return ResourceManager.GetString("Common_Dialog_Unsafed_Text", resourceCulture);
        }
    }
    
    public static string Common_Dialog_Unsafed_Title
    {
        get
        {
            return ResourceManager.GetString("Common_Dialog_Unsafed_Title", resourceCulture);
        }
    }
    
    public static string Common_Discard
    {
        get
        {
            return ResourceManager.GetString("Common_Discard", resourceCulture);
        }
    }
    
    public static string Common_Disconnected
    {
        get
        {
            return ResourceManager.GetString("Common_Disconnected", resourceCulture);
        }
    }
    
    public static string Common_Left
    {
        get
        {
            return ResourceManager.GetString("Common_Left", resourceCulture);
        }
    }
    
    public static string Common_Loading
    {
        get
        {
            return ResourceManager.GetString("Common_Loading", resourceCulture);
        }
    }
    
    public static string Common_No
    {
        get
        {
            return ResourceManager.GetString("Common_No", resourceCulture);
        }
    }
    
    public static string Common_Ok
    {
        get
        {
            return ResourceManager.GetString("Common_Ok", resourceCulture);
        }
    }
    
    public static string Common_Right
    {
        get
        {
            return ResourceManager.GetString("Common_Right", resourceCulture);
        }
    }
    
    public static string Common_Save
    {
        get
        {
            return ResourceManager.GetString("Common_Save", resourceCulture);
        }
    }
    
    public static string Common_Wait
    {
        get
        {
            return ResourceManager.GetString("Common_Wait", resourceCulture);
        }
    }
    
    public static string Common_Yes
    {
        get
        {
            return ResourceManager.GetString("Common_Yes", resourceCulture);
        }
    }
    
    public static string Date_String_Format
    {
        get
        {
            return ResourceManager.GetString("Date_String_Format", resourceCulture);
        }
    }
    
    public static string DateTime_String_Format
    {
        get
        {
            return ResourceManager.GetString("DateTime_String_Format", resourceCulture);
        }
    }
    
    public static string DefaultStorageSubPath
    {
        get
        {
            return ResourceManager.GetString("DefaultStorageSubPath", resourceCulture);
        }
    }
    
    public static string DefaultStorageSubPathMedical
    {
        get
        {
            return ResourceManager.GetString("DefaultStorageSubPathMedical", resourceCulture);
        }
    }
    
    public static string DefaultStorageSubPathPhysio
    {
        get
        {
            return ResourceManager.GetString("DefaultStorageSubPathPhysio", resourceCulture);
        }
    }
    
    public static string DefaultStorageSubPathResearch
    {
        get
        {
            return ResourceManager.GetString("DefaultStorageSubPathResearch", resourceCulture);
        }
    }
    
    public static string DefaultStorageSubPathTherapy
    {
        get
        {
            return ResourceManager.GetString("DefaultStorageSubPathTherapy", resourceCulture);
        }
    }
    
    public static string DefaultStorageSubPathTrainer
    {
        get
        {
            return ResourceManager.GetString("DefaultStorageSubPathTrainer", resourceCulture);
        }
    }
    
    public static string Dialog_DeletePatient_Button_Delete
    {
        get
        {
            return ResourceManager.GetString("Dialog_DeletePatient_Button_Delete", resourceCulture);
        }
    }
    
    public static string Dialog_DeletePatient_Text
    {
        get
        {
            return ResourceManager.GetString("Dialog_DeletePatient_Text", resourceCulture);
        }
    }
    
    public static string Dialog_DeletePatient_Title
    {
        get
        {
            return ResourceManager.GetString("Dialog_DeletePatient_Title", resourceCulture);
        }
    }
    
    public static string Dialog_Error_Ok
    {
        get
        {
            return ResourceManager.GetString("Dialog_Error_Ok", resourceCulture);
        }
    }
    
    public static string Dialog_Error_Title
    {
        get
        {
            return ResourceManager.GetString("Dialog_Error_Title", resourceCulture);
        }
    }
    
    public static string DiscardData_Dialog_Syncing_Text
    {
        get
        {
            return ResourceManager.GetString("DiscardData_Dialog_Syncing_Text", resourceCulture);
        }
    }
    
    public static string Error_Could_Not_Create_PDF_Report
    {
        get
        {
            return ResourceManager.GetString("Error_Could_Not_Create_PDF_Report", resourceCulture);
        }
    }
    
    public static string Error_CouldNotConnect
    {
        get
        {
            return ResourceManager.GetString("Error_CouldNotConnect", resourceCulture);
        }
    }
    
    public static string Error_InvalidCredentials
    {
        get
        {
            return ResourceManager.GetString("Error_InvalidCredentials", resourceCulture);
        }
    }
    
    public static string Error_LoggingUnexpectedException
    {
        get
        {
            return ResourceManager.GetString("Error_LoggingUnexpectedException", resourceCulture);
        }
    }
    
    public static string Error_Migration_DestinationExists
    {
        get
        {
            return ResourceManager.GetString("Error_Migration_DestinationExists", resourceCulture);
        }
    }
    
    public static string Error_NoComPortSelected
    {
        get
        {
            return ResourceManager.GetString("Error_NoComPortSelected", resourceCulture);
        }
    }
    
    public static string Error_Sole_CouldNotEraseData
    {
        get
        {
            return ResourceManager.GetString("Error_Sole_CouldNotEraseData", resourceCulture);
        }
    }
    
    public static string Error_Sole_Disconnected
    {
        get
        {
            return ResourceManager.GetString("Error_Sole_Disconnected", resourceCulture);
        }
    }
    
    public static string Error_Sole_SecondaryDisconnected
    {
        get
        {
            return ResourceManager.GetString("Error_Sole_SecondaryDisconnected", resourceCulture);
        }
    }
    
    public static string Error_Sole_SecondaryNoAddressStored
    {
        get
        {
            return ResourceManager.GetString("Error_Sole_SecondaryNoAddressStored", resourceCulture);
        }
    }
    
    public static string Error_Sole_SecondaryStatusUnknown
    {
        get
        {
            return ResourceManager.GetString("Error_Sole_SecondaryStatusUnknown", resourceCulture);
        }
    }
    
    public static string Error_Sole_StartRecording
    {
        get
        {
            return ResourceManager.GetString("Error_Sole_StartRecording", resourceCulture);
        }
    }
    
    public static string Error_Sole_StartRecordingFailed
    {
        get
        {
            return ResourceManager.GetString("Error_Sole_StartRecordingFailed", resourceCulture);
        }
    }
    
    public static string Error_Sole_StopRecording
    {
        get
        {
            return ResourceManager.GetString("Error_Sole_StopRecording", resourceCulture);
        }
    }
    
    public static string Error_Sole_StopRecording_NoData
    {
        get
        {
            return ResourceManager.GetString("Error_Sole_StopRecording_NoData", resourceCulture);
        }
    }
    
    public static string Error_Sole_StopRecordingFailed
    {
        get
        {
            return ResourceManager.GetString("Error_Sole_StopRecordingFailed", resourceCulture);
        }
    }
    
    public static string Error_Test_IO_Error_While_Reassign
    {
        get
        {
            return ResourceManager.GetString("Error_Test_IO_Error_While_Reassign", resourceCulture);
        }
    }
    
    public static string Error_UnexpectedException
    {
        get
        {
            return ResourceManager.GetString("Error_UnexpectedException", resourceCulture);
        }
    }
    
    public static string Header_Analyze
    {
        get
        {
            return ResourceManager.GetString("Header_Analyze", resourceCulture);
        }
    }
    
    public static string Header_Record
    {
        get
        {
            return ResourceManager.GetString("Header_Record", resourceCulture);
        }
    }
    
    public static string Header_Settings
    {
        get
        {
            return ResourceManager.GetString("Header_Settings", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Sucht eine lokalisierte Bild-Ressource vom Typ System.Drawing.Bitmap.
    /// </summary>
    public static System.Drawing.Bitmap insole_42_complete_350p
    {
        get
        {
            object obj = ResourceManager.GetObject("insole_42_complete_350p", resourceCulture);
            return ((System.Drawing.Bitmap)(obj));
        }
    }
    
    /// <summary>
    ///   Sucht eine lokalisierte Bild-Ressource vom Typ System.Drawing.Bitmap.
    /// </summary>
    public static System.Drawing.Bitmap insole_42_complete_380p
    {
        get
        {
            object obj = ResourceManager.GetObject("insole_42_complete_380p", resourceCulture);
            return ((System.Drawing.Bitmap)(obj));
        }
    }
    
    /// <summary>
    ///   Sucht eine lokalisierte Bild-Ressource vom Typ System.Drawing.Bitmap.
    /// </summary>
    public static System.Drawing.Bitmap insole_42_complete_700p
    {
        get
        {
            object obj = ResourceManager.GetObject("insole_42_complete_700p", resourceCulture);
            return ((System.Drawing.Bitmap)(obj));
        }
    }
    
    /// <summary>
    ///   Sucht eine lokalisierte Bild-Ressource vom Typ System.Drawing.Bitmap.
    /// </summary>
    public static System.Drawing.Bitmap insole_42_outline_350p
    {
        get
        {
            object obj = ResourceManager.GetObject("insole_42_outline_350p", resourceCulture);
            return ((System.Drawing.Bitmap)(obj));
        }
    }
    
    /// <summary>
    ///   Sucht eine lokalisierte Bild-Ressource vom Typ System.Drawing.Bitmap.
    /// </summary>
    public static System.Drawing.Bitmap insole_42_outline_700p
    {
        get
        {
            object obj = ResourceManager.GetObject("insole_42_outline_700p", resourceCulture);
            return ((System.Drawing.Bitmap)(obj));
        }
    }
    
    public static string License_ActivateFailed
    {
        get
        {
            return ResourceManager.GetString("License_ActivateFailed", resourceCulture);
        }
    }
    
    public static string License_Address
    {
        get
        {
            return ResourceManager.GetString("License_Address", resourceCulture);
        }
    }
    
    public static string License_Dialog_Button_Activate
    {
        get
        {
            return ResourceManager.GetString("License_Dialog_Button_Activate", resourceCulture);
        }
    }
    
    public static string License_Dialog_Button_Select
    {
        get
        {
            return ResourceManager.GetString("License_Dialog_Button_Select", resourceCulture);
        }
    }
    
    public static string License_Dialog_CloseApplication
    {
        get
        {
            return ResourceManager.GetString("License_Dialog_CloseApplication", resourceCulture);
        }
    }
    
    public static string License_Dialog_Text
    {
        get
        {
            return ResourceManager.GetString("License_Dialog_Text", resourceCulture);
        }
    }
    
    public static string License_Dialog_Title
    {
        get
        {
            return ResourceManager.GetString("License_Dialog_Title", resourceCulture);
        }
    }
    
    public static string License_Invalid
    {
        get
        {
            return ResourceManager.GetString("License_Invalid", resourceCulture);
        }
    }
    
    public static string License_Mismatch
    {
        get
        {
            return ResourceManager.GetString("License_Mismatch", resourceCulture);
        }
    }
    
    public static string License_Owner
    {
        get
        {
            return ResourceManager.GetString("License_Owner", resourceCulture);
        }
    }
    
    public static string License_Variant
    {
        get
        {
            return ResourceManager.GetString("License_Variant", resourceCulture);
        }
    }
    
    public static string Link_Tests
    {
        get
        {
            return ResourceManager.GetString("Link_Tests", resourceCulture);
        }
    }
    
    public static string Login_LoginButton
    {
        get
        {
            return ResourceManager.GetString("Login_LoginButton", resourceCulture);
        }
    }
    
    public static string Login_PasswordTitle
    {
        get
        {
            return ResourceManager.GetString("Login_PasswordTitle", resourceCulture);
        }
    }
    
    public static string Login_UserTitle
    {
        get
        {
            return ResourceManager.GetString("Login_UserTitle", resourceCulture);
        }
    }
    
    public static string Navigate_ToAnalyze
    {
        get
        {
            return ResourceManager.GetString("Navigate_ToAnalyze", resourceCulture);
        }
    }
    
    public static string Navigate_ToRecord
    {
        get
        {
            return ResourceManager.GetString("Navigate_ToRecord", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Sucht eine lokalisierte Ressource vom Typ System.Byte[].
    /// </summary>
    public static byte[] OpenSans_Bold
    {
        get
        {
            object obj = ResourceManager.GetObject("OpenSans_Bold", resourceCulture);
            return ((byte[])(obj));
        }
    }
    
    /// <summary>
    ///   Sucht eine lokalisierte Ressource vom Typ System.Byte[].
    /// </summary>
    public static byte[] OpenSans_BoldItalic
    {
        get
        {
            object obj = ResourceManager.GetObject("OpenSans_BoldItalic", resourceCulture);
            return ((byte[])(obj));
        }
    }
    
    /// <summary>
    ///   Sucht eine lokalisierte Ressource vom Typ System.Byte[].
    /// </summary>
    public static byte[] OpenSans_ExtraBold
    {
        get
        {
            object obj = ResourceManager.GetObject("OpenSans_ExtraBold", resourceCulture);
            return ((byte[])(obj));
        }
    }
    
    /// <summary>
    ///   Sucht eine lokalisierte Ressource vom Typ System.Byte[].
    /// </summary>
    public static byte[] OpenSans_ExtraBoldItalic
    {
        get
        {
            object obj = ResourceManager.GetObject("OpenSans_ExtraBoldItalic", resourceCulture);
            return ((byte[])(obj));
        }
    }
    
    /// <summary>
    ///   Sucht eine lokalisierte Ressource vom Typ System.Byte[].
    /// </summary>
    public static byte[] OpenSans_Italic
    {
        get
        {
            object obj = ResourceManager.GetObject("OpenSans_Italic", resourceCulture);
            return ((byte[])(obj));
        }
    }
    
    /// <summary>
    ///   Sucht eine lokalisierte Ressource vom Typ System.Byte[].
    /// </summary>
    public static byte[] OpenSans_Light
    {
        get
        {
            object obj = ResourceManager.GetObject("OpenSans_Light", resourceCulture);
            return ((byte[])(obj));
        }
    }
    
    /// <summary>
    ///   Sucht eine lokalisierte Ressource vom Typ System.Byte[].
    /// </summary>
    public static byte[] OpenSans_LightItalic
    {
        get
        {
            object obj = ResourceManager.GetObject("OpenSans_LightItalic", resourceCulture);
            return ((byte[])(obj));
        }
    }
    
    /// <summary>
    ///   Sucht eine lokalisierte Ressource vom Typ System.Byte[].
    /// </summary>
    public static byte[] OpenSans_Regular
    {
        get
        {
            object obj = ResourceManager.GetObject("OpenSans_Regular", resourceCulture);
            return ((byte[])(obj));
        }
    }
    
    /// <summary>
    ///   Sucht eine lokalisierte Ressource vom Typ System.Byte[].
    /// </summary>
    public static byte[] OpenSans_SemiBold
    {
        get
        {
            object obj = ResourceManager.GetObject("OpenSans_SemiBold", resourceCulture);
            return ((byte[])(obj));
        }
    }
    
    /// <summary>
    ///   Sucht eine lokalisierte Ressource vom Typ System.Byte[].
    /// </summary>
    public static byte[] OpenSans_SemiBoldItalic
    {
        get
        {
            object obj = ResourceManager.GetObject("OpenSans_SemiBoldItalic", resourceCulture);
            return ((byte[])(obj));
        }
    }
    
    /// <summary>
    ///   Sucht eine lokalisierte Ressource vom Typ System.Byte[].
    /// </summary>
    public static byte[] Orbitron_Black
    {
        get
        {
            object obj = ResourceManager.GetObject("Orbitron_Black", resourceCulture);
            return ((byte[])(obj));
        }
    }
    
    /// <summary>
    ///   Sucht eine lokalisierte Ressource vom Typ System.Byte[].
    /// </summary>
    public static byte[] Orbitron_Bold
    {
        get
        {
            object obj = ResourceManager.GetObject("Orbitron_Bold", resourceCulture);
            return ((byte[])(obj));
        }
    }
    
    /// <summary>
    ///   Sucht eine lokalisierte Ressource vom Typ System.Byte[].
    /// </summary>
    public static byte[] Orbitron_Medium
    {
        get
        {
            object obj = ResourceManager.GetObject("Orbitron_Medium", resourceCulture);
            return ((byte[])(obj));
        }
    }
    
    /// <summary>
    ///   Sucht eine lokalisierte Ressource vom Typ System.Byte[].
    /// </summary>
    public static byte[] Orbitron_Regular
    {
        get
        {
            object obj = ResourceManager.GetObject("Orbitron_Regular", resourceCulture);
            return ((byte[])(obj));
        }
    }
    
    public static string Patient
    {
        get
        {
            return ResourceManager.GetString("Patient", resourceCulture);
        }
    }
    
    public static string Patient_Birthday
    {
        get
        {
            return ResourceManager.GetString("Patient_Birthday", resourceCulture);
        }
    }
    
    public static string Patient_Choose
    {
        get
        {
            return ResourceManager.GetString("Patient_Choose", resourceCulture);
        }
    }
    
    public static string Patient_Comment
    {
        get
        {
            return ResourceManager.GetString("Patient_Comment", resourceCulture);
        }
    }
    
    public static string Patient_FirstName
    {
        get
        {
            return ResourceManager.GetString("Patient_FirstName", resourceCulture);
        }
    }
    
    public static string Patient_Gender
    {
        get
        {
            return ResourceManager.GetString("Patient_Gender", resourceCulture);
        }
    }
    
    public static string Patient_LastName
    {
        get
        {
            return ResourceManager.GetString("Patient_LastName", resourceCulture);
        }
    }
    
    public static string Patient_SSN
    {
        get
        {
            return ResourceManager.GetString("Patient_SSN", resourceCulture);
        }
    }
    
    public static string PatientDialog_CreateError
    {
        get
        {
            return ResourceManager.GetString("PatientDialog_CreateError", resourceCulture);
        }
    }
    
    public static string PatientDialog_Delete
    {
        get
        {
            return ResourceManager.GetString("PatientDialog_Delete", resourceCulture);
        }
    }
    
    public static string PatientDialog_DuplicateSSN
    {
        get
        {
            return ResourceManager.GetString("PatientDialog_DuplicateSSN", resourceCulture);
        }
    }
    
    public static string PatientDialog_IOError
    {
        get
        {
            return ResourceManager.GetString("PatientDialog_IOError", resourceCulture);
        }
    }
    
    public static string PatientDialog_MissingSSN
    {
        get
        {
            return ResourceManager.GetString("PatientDialog_MissingSSN", resourceCulture);
        }
    }
    
    public static string PatientDialog_SSN_Contains_Invalid_Char
    {
        get
        {
            return ResourceManager.GetString("PatientDialog_SSN_Contains_Invalid_Char", resourceCulture);
        }
    }
    
    public static string PatientDialog_SSN_Too_Long
    {
        get
        {
            return ResourceManager.GetString("PatientDialog_SSN_Too_Long", resourceCulture);
        }
    }
    
    public static string PatientDialog_TitleCreate
    {
        get
        {
            return ResourceManager.GetString("PatientDialog_TitleCreate", resourceCulture);
        }
    }
    
    public static string PatientDialog_TitleEdit
    {
        get
        {
            return ResourceManager.GetString("PatientDialog_TitleEdit", resourceCulture);
        }
    }
    
    public static string PatientDialog_UpdateError
    {
        get
        {
            return ResourceManager.GetString("PatientDialog_UpdateError", resourceCulture);
        }
    }
    
    public static string PdfReport_Analysis
    {
        get
        {
            return ResourceManager.GetString("PdfReport_Analysis", resourceCulture);
        }
    }
    
    public static string PdfReport_BankAddress
    {
        get
        {
            return ResourceManager.GetString("PdfReport_BankAddress", resourceCulture);
        }
    }
    
    public static string PdfReport_BIC
    {
        get
        {
            return ResourceManager.GetString("PdfReport_BIC", resourceCulture);
        }
    }
    
    public static string PdfReport_CadenceInfo
    {
        get
        {
            return ResourceManager.GetString("PdfReport_CadenceInfo", resourceCulture);
        }
    }
    
    public static string PdfReport_CadenceTxt
    {
        get
        {
            return ResourceManager.GetString("PdfReport_CadenceTxt", resourceCulture);
        }
    }
    
    public static string PdfReport_City
    {
        get
        {
            return ResourceManager.GetString("PdfReport_City", resourceCulture);
        }
    }
    
    public static string PdfReport_Company
    {
        get
        {
            return ResourceManager.GetString("PdfReport_Company", resourceCulture);
        }
    }
    
    public static string PdfReport_CompanyRegister
    {
        get
        {
            return ResourceManager.GetString("PdfReport_CompanyRegister", resourceCulture);
        }
    }
    
    public static string PdfReport_DistrictCourt
    {
        get
        {
            return ResourceManager.GetString("PdfReport_DistrictCourt", resourceCulture);
        }
    }
    
    public static string PdfReport_DoubleSupInfo
    {
        get
        {
            return ResourceManager.GetString("PdfReport_DoubleSupInfo", resourceCulture);
        }
    }
    
    public static string PdfReport_DoubleSupTxt
    {
        get
        {
            return ResourceManager.GetString("PdfReport_DoubleSupTxt", resourceCulture);
        }
    }
    
    public static string PdfReport_Email
    {
        get
        {
            return ResourceManager.GetString("PdfReport_Email", resourceCulture);
        }
    }
    
    public static string PdfReport_GaitCycleInfo
    {
        get
        {
            return ResourceManager.GetString("PdfReport_GaitCycleInfo", resourceCulture);
        }
    }
    
    public static string PdfReport_GaitCycleTxt
    {
        get
        {
            return ResourceManager.GetString("PdfReport_GaitCycleTxt", resourceCulture);
        }
    }
    
    public static string PdfReport_Homepage
    {
        get
        {
            return ResourceManager.GetString("PdfReport_Homepage", resourceCulture);
        }
    }
    
    public static string PdfReport_IBAN
    {
        get
        {
            return ResourceManager.GetString("PdfReport_IBAN", resourceCulture);
        }
    }
    
    public static string PdfReport_QR1Txt
    {
        get
        {
            return ResourceManager.GetString("PdfReport_QR1Txt", resourceCulture);
        }
    }
    
    public static string PdfReport_QR2Txt
    {
        get
        {
            return ResourceManager.GetString("PdfReport_QR2Txt", resourceCulture);
        }
    }
    
    public static string PdfReport_QR3Txt
    {
        get
        {
            return ResourceManager.GetString("PdfReport_QR3Txt", resourceCulture);
        }
    }
    
    public static string PdfReport_StanceInfo
    {
        get
        {
            return ResourceManager.GetString("PdfReport_StanceInfo", resourceCulture);
        }
    }
    
    public static string PdfReport_StanceTxt
    {
        get
        {
            return ResourceManager.GetString("PdfReport_StanceTxt", resourceCulture);
        }
    }
    
    public static string PdfReport_Street
    {
        get
        {
            return ResourceManager.GetString("PdfReport_Street", resourceCulture);
        }
    }
    
    public static string PdfReport_SwingInfo
    {
        get
        {
            return ResourceManager.GetString("PdfReport_SwingInfo", resourceCulture);
        }
    }
    
    public static string PdfReport_SwingTxt
    {
        get
        {
            return ResourceManager.GetString("PdfReport_SwingTxt", resourceCulture);
        }
    }
    
    public static string PdfReport_Sym1Txt
    {
        get
        {
            return ResourceManager.GetString("PdfReport_Sym1Txt", resourceCulture);
        }
    }
    
    public static string PdfReport_Sym2Txt
    {
        get
        {
            return ResourceManager.GetString("PdfReport_Sym2Txt", resourceCulture);
        }
    }
    
    public static string PdfReport_Sym3Txt
    {
        get
        {
            return ResourceManager.GetString("PdfReport_Sym3Txt", resourceCulture);
        }
    }
    
    public static string PdfReport_SymInfo
    {
        get
        {
            return ResourceManager.GetString("PdfReport_SymInfo", resourceCulture);
        }
    }
    
    public static string PdfReport_TitleBalance
    {
        get
        {
            return ResourceManager.GetString("PdfReport_TitleBalance", resourceCulture);
        }
    }
    
    public static string PdfReport_TitleComment
    {
        get
        {
            return ResourceManager.GetString("PdfReport_TitleComment", resourceCulture);
        }
    }
    
    public static string PdfReport_TitleGaitCycle
    {
        get
        {
            return ResourceManager.GetString("PdfReport_TitleGaitCycle", resourceCulture);
        }
    }
    
    public static string PdfReport_TitleGeneralInformation
    {
        get
        {
            return ResourceManager.GetString("PdfReport_TitleGeneralInformation", resourceCulture);
        }
    }
    
    public static string PdfReport_TitlePressureDistribution
    {
        get
        {
            return ResourceManager.GetString("PdfReport_TitlePressureDistribution", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Sucht eine lokalisierte Bild-Ressource vom Typ System.Drawing.Bitmap.
    /// </summary>
    public static System.Drawing.Bitmap Placeholder
    {
        get
        {
            object obj = ResourceManager.GetObject("Placeholder", resourceCulture);
            return ((System.Drawing.Bitmap)(obj));
        }
    }
    
    public static string Product_Line_Name
    {
        get
        {
            return ResourceManager.GetString("Product_Line_Name", resourceCulture);
        }
    }
    
    public static string Product_Variant_Medical_Name
    {
        get
        {
            return ResourceManager.GetString("Product_Variant_Medical_Name", resourceCulture);
        }
    }
    
    public static string Product_Variant_Physio_Name
    {
        get
        {
            return ResourceManager.GetString("Product_Variant_Physio_Name", resourceCulture);
        }
    }
    
    public static string Product_Variant_Research_Name
    {
        get
        {
            return ResourceManager.GetString("Product_Variant_Research_Name", resourceCulture);
        }
    }
    
    public static string Product_Variant_Therapy_Name
    {
        get
        {
            return ResourceManager.GetString("Product_Variant_Therapy_Name", resourceCulture);
        }
    }
    
    public static string Product_Variant_Trainer_Name
    {
        get
        {
            return ResourceManager.GetString("Product_Variant_Trainer_Name", resourceCulture);
        }
    }
    
    public static string Record_Dialog_Recording_Text
    {
        get
        {
            return ResourceManager.GetString("Record_Dialog_Recording_Text", resourceCulture);
        }
    }
    
    public static string Record_Dialog_Recording_Title
    {
        get
        {
            return ResourceManager.GetString("Record_Dialog_Recording_Title", resourceCulture);
        }
    }
    
    public static string Record_Dialog_Syncing_Text
    {
        get
        {
            return ResourceManager.GetString("Record_Dialog_Syncing_Text", resourceCulture);
        }
    }
    
    public static string Record_Dialog_Syncing_Title
    {
        get
        {
            return ResourceManager.GetString("Record_Dialog_Syncing_Title", resourceCulture);
        }
    }
    
    public static string Record_Dialog_Unsaved_Text
    {
        get
        {
            return ResourceManager.GetString("Record_Dialog_Unsaved_Text", resourceCulture);
        }
    }
    
    public static string Record_Dialog_Unsaved_Title
    {
        get
        {
            return ResourceManager.GetString("Record_Dialog_Unsaved_Title", resourceCulture);
        }
    }
    
    public static string Record_Note_Sync_In_Progress
    {
        get
        {
            return ResourceManager.GetString("Record_Note_Sync_In_Progress", resourceCulture);
        }
    }
    
    public static string Record_SavingDataError
    {
        get
        {
            return ResourceManager.GetString("Record_SavingDataError", resourceCulture);
        }
    }
    
    public static string Record_SavingErrorTitle
    {
        get
        {
            return ResourceManager.GetString("Record_SavingErrorTitle", resourceCulture);
        }
    }
    
    public static string Record_SavingVideoError
    {
        get
        {
            return ResourceManager.GetString("Record_SavingVideoError", resourceCulture);
        }
    }
    
    public static string Record_Title
    {
        get
        {
            return ResourceManager.GetString("Record_Title", resourceCulture);
        }
    }
    
    public static string Record_Toggle_Heatmap
    {
        get
        {
            return ResourceManager.GetString("Record_Toggle_Heatmap", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Sucht eine lokalisierte Ressource vom Typ System.IO.UnmanagedMemoryStream ähnelt.
    /// </summary>
    public static System.IO.UnmanagedMemoryStream RecordStartSound
    {
        get
        {
            return ResourceManager.GetStream("RecordStartSound", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Sucht eine lokalisierte Ressource vom Typ System.Byte[].
    /// </summary>
    public static byte[] report_explainations
    {
        get
        {
            object obj = ResourceManager.GetObject("report_explainations", resourceCulture);
            return ((byte[])(obj));
        }
    }
    
    public static string Save_Dialog_Syncing_Text
    {
        get
        {
            return ResourceManager.GetString("Save_Dialog_Syncing_Text", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Sucht eine lokalisierte Bild-Ressource vom Typ System.Drawing.Bitmap.
    /// </summary>
    public static System.Drawing.Bitmap sensors_42_outline_350p
    {
        get
        {
            object obj = ResourceManager.GetObject("sensors_42_outline_350p", resourceCulture);
            return ((System.Drawing.Bitmap)(obj));
        }
    }
    
    /// <summary>
    ///   Sucht eine lokalisierte Bild-Ressource vom Typ System.Drawing.Bitmap.
    /// </summary>
    public static System.Drawing.Bitmap sensors_42_outline_700p
    {
        get
        {
            object obj = ResourceManager.GetObject("sensors_42_outline_700p", resourceCulture);
            return ((System.Drawing.Bitmap)(obj));
        }
    }
    
    public static string SerialPort_Error
    {
        get
        {
            return ResourceManager.GetString("SerialPort_Error", resourceCulture);
        }
    }
    
    public static string Settings_About_Content
    {
        get
        {
            return ResourceManager.GetString("Settings_About_Content", resourceCulture);
        }
    }
    
    public static string Settings_About_Title
    {
        get
        {
            return ResourceManager.GetString("Settings_About_Title", resourceCulture);
        }
    }
    
    public static string Settings_Button_Change
    {
        get
        {
            return ResourceManager.GetString("Settings_Button_Change", resourceCulture);
        }
    }
    
    public static string Settings_Button_Connect
    {
        get
        {
            return ResourceManager.GetString("Settings_Button_Connect", resourceCulture);
        }
    }
    
    public static string Settings_Button_Disconnect
    {
        get
        {
            return ResourceManager.GetString("Settings_Button_Disconnect", resourceCulture);
        }
    }
    
    public static string Settings_Camera
    {
        get
        {
            return ResourceManager.GetString("Settings_Camera", resourceCulture);
        }
    }
    
    public static string Settings_ComPort
    {
        get
        {
            return ResourceManager.GetString("Settings_ComPort", resourceCulture);
        }
    }
    
    public static string Settings_DataConfig
    {
        get
        {
            return ResourceManager.GetString("Settings_DataConfig", resourceCulture);
        }
    }
    
    public static string Settings_DataConfig_Acceleration
    {
        get
        {
            return ResourceManager.GetString("Settings_DataConfig_Acceleration", resourceCulture);
        }
    }
    
    public static string Settings_DataConfig_Both
    {
        get
        {
            return ResourceManager.GetString("Settings_DataConfig_Both", resourceCulture);
        }
    }
    
    public static string Settings_DataConfig_Gyro
    {
        get
        {
            return ResourceManager.GetString("Settings_DataConfig_Gyro", resourceCulture);
        }
    }
    
    public static string Settings_DataConfig_Hz
    {
        get
        {
            return ResourceManager.GetString("Settings_DataConfig_Hz", resourceCulture);
        }
    }
    
    public static string Settings_DataConfig_Magn
    {
        get
        {
            return ResourceManager.GetString("Settings_DataConfig_Magn", resourceCulture);
        }
    }
    
    public static string Settings_DataConfig_ms
    {
        get
        {
            return ResourceManager.GetString("Settings_DataConfig_ms", resourceCulture);
        }
    }
    
    public static string Settings_DataConfig_Pressure
    {
        get
        {
            return ResourceManager.GetString("Settings_DataConfig_Pressure", resourceCulture);
        }
    }
    
    public static string Settings_DataConfig_RecordStartSound
    {
        get
        {
            return ResourceManager.GetString("Settings_DataConfig_RecordStartSound", resourceCulture);
        }
    }
    
    public static string Settings_Error_Data_Path_Too_Long
    {
        get
        {
            return ResourceManager.GetString("Settings_Error_Data_Path_Too_Long", resourceCulture);
        }
    }
    
    public static string Settings_Error_Data_Path_Too_Long_Title
    {
        get
        {
            return ResourceManager.GetString("Settings_Error_Data_Path_Too_Long_Title", resourceCulture);
        }
    }
    
    public static string Settings_Examiner
    {
        get
        {
            return ResourceManager.GetString("Settings_Examiner", resourceCulture);
        }
    }
    
    public static string Settings_Female
    {
        get
        {
            return ResourceManager.GetString("Settings_Female", resourceCulture);
        }
    }
    
    public static string Settings_Institute
    {
        get
        {
            return ResourceManager.GetString("Settings_Institute", resourceCulture);
        }
    }
    
    public static string Settings_Language
    {
        get
        {
            return ResourceManager.GetString("Settings_Language", resourceCulture);
        }
    }
    
    public static string Settings_Male
    {
        get
        {
            return ResourceManager.GetString("Settings_Male", resourceCulture);
        }
    }
    
    public static string Settings_NoCamera
    {
        get
        {
            return ResourceManager.GetString("Settings_NoCamera", resourceCulture);
        }
    }
    
    public static string Settings_OSC_Config
    {
        get
        {
            return ResourceManager.GetString("Settings_OSC_Config", resourceCulture);
        }
    }
    
    public static string Settings_OSC_Disabled
    {
        get
        {
            return ResourceManager.GetString("Settings_OSC_Disabled", resourceCulture);
        }
    }
    
    public static string Settings_OSC_Enabled
    {
        get
        {
            return ResourceManager.GetString("Settings_OSC_Enabled", resourceCulture);
        }
    }
    
    public static string Settings_OSC_IP
    {
        get
        {
            return ResourceManager.GetString("Settings_OSC_IP", resourceCulture);
        }
    }
    
    public static string Settings_OSC_Port
    {
        get
        {
            return ResourceManager.GetString("Settings_OSC_Port", resourceCulture);
        }
    }
    
    public static string Settings_SelectFolderDialogTitle
    {
        get
        {
            return ResourceManager.GetString("Settings_SelectFolderDialogTitle", resourceCulture);
        }
    }
    
    public static string Settings_SoleConnect
    {
        get
        {
            return ResourceManager.GetString("Settings_SoleConnect", resourceCulture);
        }
    }
    
    public static string Settings_SoleReconnect
    {
        get
        {
            return ResourceManager.GetString("Settings_SoleReconnect", resourceCulture);
        }
    }
    
    public static string Settings_Soles
    {
        get
        {
            return ResourceManager.GetString("Settings_Soles", resourceCulture);
        }
    }
    
    public static string Settings_StoragePath
    {
        get
        {
            return ResourceManager.GetString("Settings_StoragePath", resourceCulture);
        }
    }
    
    public static string Settings_Title
    {
        get
        {
            return ResourceManager.GetString("Settings_Title", resourceCulture);
        }
    }
    
    public static string Settings_User_Title
    {
        get
        {
            return ResourceManager.GetString("Settings_User_Title", resourceCulture);
        }
    }
    
    public static string Sole_Graph_1
    {
        get
        {
            return ResourceManager.GetString("Sole_Graph_1", resourceCulture);
        }
    }
    
    public static string Sole_Graph_2
    {
        get
        {
            return ResourceManager.GetString("Sole_Graph_2", resourceCulture);
        }
    }
    
    public static string Sole_Graph_3
    {
        get
        {
            return ResourceManager.GetString("Sole_Graph_3", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Sucht eine lokalisierte Bild-Ressource vom Typ System.Drawing.Bitmap.
    /// </summary>
    public static System.Drawing.Bitmap garrovan_com_demo
    {
        get
        {
            object obj = ResourceManager.GetObject("garrovan_com_demo", resourceCulture);
            return ((System.Drawing.Bitmap)(obj));
        }
    }
    
    /// <summary>
    ///   Sucht eine lokalisierte Bild-Ressource vom Typ System.Drawing.Bitmap.
    /// </summary>
    public static System.Drawing.Bitmap GarroVan_Logo_Report
    {
        get
        {
            object obj = ResourceManager.GetObject("GarroVan_Logo_Report", resourceCulture);
            return ((System.Drawing.Bitmap)(obj));
        }
    }
    
    /// <summary>
    ///   Sucht eine lokalisierte Bild-Ressource vom Typ System.Drawing.Bitmap.
    /// </summary>
    public static System.Drawing.Bitmap GarroVan_Logo_RGB_RZ
    {
        get
        {
            object obj = ResourceManager.GetObject("GarroVan_Logo_RGB_RZ", resourceCulture);
            return ((System.Drawing.Bitmap)(obj));
        }
    }
    
    public static string Test_Aides
    {
        get
        {
            return ResourceManager.GetString("Test_Aides", resourceCulture);
        }
    }
    
    public static string Test_Comment
    {
        get
        {
            return ResourceManager.GetString("Test_Comment", resourceCulture);
        }
    }
    
    public static string Test_Direction
    {
        get
        {
            return ResourceManager.GetString("Test_Direction", resourceCulture);
        }
    }
    
    public static string Test_Distance
    {
        get
        {
            return ResourceManager.GetString("Test_Distance", resourceCulture);
        }
    }
    
    public static string Test_Rating
    {
        get
        {
            return ResourceManager.GetString("Test_Rating", resourceCulture);
        }
    }
    
    public static string TestDetail_Aides
    {
        get
        {
            return ResourceManager.GetString("TestDetail_Aides", resourceCulture);
        }
    }
    
    public static string TestDetail_Cadence
    {
        get
        {
            return ResourceManager.GetString("TestDetail_Cadence", resourceCulture);
        }
    }
    
    public static string TestDetail_Distance
    {
        get
        {
            return ResourceManager.GetString("TestDetail_Distance", resourceCulture);
        }
    }
    
    public static string TestDetail_DoubleSupport
    {
        get
        {
            return ResourceManager.GetString("TestDetail_DoubleSupport", resourceCulture);
        }
    }
    
    public static string TestDetail_Duration
    {
        get
        {
            return ResourceManager.GetString("TestDetail_Duration", resourceCulture);
        }
    }
    
    public static string TestDetail_EstStepLength
    {
        get
        {
            return ResourceManager.GetString("TestDetail_EstStepLength", resourceCulture);
        }
    }
    
    public static string TestDetail_Forefoot
    {
        get
        {
            return ResourceManager.GetString("TestDetail_Forefoot", resourceCulture);
        }
    }
    
    public static string TestDetail_Forth
    {
        get
        {
            return ResourceManager.GetString("TestDetail_Forth", resourceCulture);
        }
    }
    
    public static string TestDetail_ForthAndBack
    {
        get
        {
            return ResourceManager.GetString("TestDetail_ForthAndBack", resourceCulture);
        }
    }
    
    public static string TestDetail_GaitCycle
    {
        get
        {
            return ResourceManager.GetString("TestDetail_GaitCycle", resourceCulture);
        }
    }
    
    public static string TestDetail_Graph1
    {
        get
        {
            return ResourceManager.GetString("TestDetail_Graph1", resourceCulture);
        }
    }
    
    public static string TestDetail_Graph2
    {
        get
        {
            return ResourceManager.GetString("TestDetail_Graph2", resourceCulture);
        }
    }
    
    public static string TestDetail_Graph3
    {
        get
        {
            return ResourceManager.GetString("TestDetail_Graph3", resourceCulture);
        }
    }
    
    public static string TestDetail_Hindfoot
    {
        get
        {
            return ResourceManager.GetString("TestDetail_Hindfoot", resourceCulture);
        }
    }
    
    public static string TestDetail_InvalidDistanceInput
    {
        get
        {
            return ResourceManager.GetString("TestDetail_InvalidDistanceInput", resourceCulture);
        }
    }
    
    public static string TestDetail_InvalidDistanceInput_Title
    {
        get
        {
            return ResourceManager.GetString("TestDetail_InvalidDistanceInput_Title", resourceCulture);
        }
    }
    
    public static string TestDetail_Label_Video_Data_Offset
    {
        get
        {
            return ResourceManager.GetString("TestDetail_Label_Video_Data_Offset", resourceCulture);
        }
    }
    
    public static string TestDetail_Lateral
    {
        get
        {
            return ResourceManager.GetString("TestDetail_Lateral", resourceCulture);
        }
    }
    
    public static string TestDetail_Left
    {
        get
        {
            return ResourceManager.GetString("TestDetail_Left", resourceCulture);
        }
    }
    
    public static string TestDetail_Left_Foot
    {
        get
        {
            return ResourceManager.GetString("TestDetail_Left_Foot", resourceCulture);
        }
    }
    
    public static string TestDetail_Legend_SoleLeft
    {
        get
        {
            return ResourceManager.GetString("TestDetail_Legend_SoleLeft", resourceCulture);
        }
    }
    
    public static string TestDetail_Legend_SoleRight
    {
        get
        {
            return ResourceManager.GetString("TestDetail_Legend_SoleRight", resourceCulture);
        }
    }
    
    public static string TestDetail_Medial
    {
        get
        {
            return ResourceManager.GetString("TestDetail_Medial", resourceCulture);
        }
    }
    
    public static string TestDetail_MissingData
    {
        get
        {
            return ResourceManager.GetString("TestDetail_MissingData", resourceCulture);
        }
    }
    
    public static string TestDetail_MissingTitle
    {
        get
        {
            return ResourceManager.GetString("TestDetail_MissingTitle", resourceCulture);
        }
    }
    
    public static string TestDetail_MissingVideo
    {
        get
        {
            return ResourceManager.GetString("TestDetail_MissingVideo", resourceCulture);
        }
    }
    
    public static string TestDetail_NoPatientAssigned
    {
        get
        {
            return ResourceManager.GetString("TestDetail_NoPatientAssigned", resourceCulture);
        }
    }
    
    public static string TestDetail_Overall
    {
        get
        {
            return ResourceManager.GetString("TestDetail_Overall", resourceCulture);
        }
    }
    
    public static string TestDetail_Regularity
    {
        get
        {
            return ResourceManager.GetString("TestDetail_Regularity", resourceCulture);
        }
    }
    
    public static string TestDetail_Right
    {
        get
        {
            return ResourceManager.GetString("TestDetail_Right", resourceCulture);
        }
    }
    
    public static string TestDetail_Right_Foot
    {
        get
        {
            return ResourceManager.GetString("TestDetail_Right_Foot", resourceCulture);
        }
    }
    
    public static string TestDetail_Sidebar_Section_Additional_Info
    {
        get
        {
            return ResourceManager.GetString("TestDetail_Sidebar_Section_Additional_Info", resourceCulture);
        }
    }
    
    public static string TestDetail_Sidebar_Section_Basic_Data
    {
        get
        {
            return ResourceManager.GetString("TestDetail_Sidebar_Section_Basic_Data", resourceCulture);
        }
    }
    
    public static string TestDetail_Sidebar_Section_InternalMeanSD
    {
        get
        {
            return ResourceManager.GetString("TestDetail_Sidebar_Section_InternalMeanSD", resourceCulture);
        }
    }
    
    public static string TestDetail_Sidebar_Section_Pressure_Distribution
    {
        get
        {
            return ResourceManager.GetString("TestDetail_Sidebar_Section_Pressure_Distribution", resourceCulture);
        }
    }
    
    public static string TestDetail_Sidebar_Section_Quality_Of_Movement
    {
        get
        {
            return ResourceManager.GetString("TestDetail_Sidebar_Section_Quality_Of_Movement", resourceCulture);
        }
    }
    
    public static string TestDetail_Sidebar_Section_Stance_Swing
    {
        get
        {
            return ResourceManager.GetString("TestDetail_Sidebar_Section_Stance_Swing", resourceCulture);
        }
    }
    
    public static string TestDetail_Sidebar_Section_Vis_Settings
    {
        get
        {
            return ResourceManager.GetString("TestDetail_Sidebar_Section_Vis_Settings", resourceCulture);
        }
    }
    
    public static string TestDetail_Speed
    {
        get
        {
            return ResourceManager.GetString("TestDetail_Speed", resourceCulture);
        }
    }
    
    public static string TestDetail_StancePhase
    {
        get
        {
            return ResourceManager.GetString("TestDetail_StancePhase", resourceCulture);
        }
    }
    
    public static string TestDetail_Steps
    {
        get
        {
            return ResourceManager.GetString("TestDetail_Steps", resourceCulture);
        }
    }
    
    public static string TestDetail_Stride
    {
        get
        {
            return ResourceManager.GetString("TestDetail_Stride", resourceCulture);
        }
    }
    
    public static string TestDetail_SubTitle
    {
        get
        {
            return ResourceManager.GetString("TestDetail_SubTitle", resourceCulture);
        }
    }
    
    public static string TestDetail_SwingPhase
    {
        get
        {
            return ResourceManager.GetString("TestDetail_SwingPhase", resourceCulture);
        }
    }
    
    public static string TestDetail_Symmetry
    {
        get
        {
            return ResourceManager.GetString("TestDetail_Symmetry", resourceCulture);
        }
    }
    
    public static string TestDetail_Unit_Sec
    {
        get
        {
            return ResourceManager.GetString("TestDetail_Unit_Sec", resourceCulture);
        }
    }
    
    public static string TestDetail_XAxis
    {
        get
        {
            return ResourceManager.GetString("TestDetail_XAxis", resourceCulture);
        }
    }
    
    public static string TestDetail_YAxis
    {
        get
        {
            return ResourceManager.GetString("TestDetail_YAxis", resourceCulture);
        }
    }
    
    public static string TestListFilter
    {
        get
        {
            return ResourceManager.GetString("TestListFilter", resourceCulture);
        }
    }
    
    public static string TestListHeader_AnalysisFrom
    {
        get
        {
            return ResourceManager.GetString("TestListHeader_AnalysisFrom", resourceCulture);
        }
    }
    
    public static string TestListHeader_Comment
    {
        get
        {
            return ResourceManager.GetString("TestListHeader_Comment", resourceCulture);
        }
    }
    
    public static string TestListHeader_Compare
    {
        get
        {
            return ResourceManager.GetString("TestListHeader_Compare", resourceCulture);
        }
    }
    
    public static string TestListHeader_Number
    {
        get
        {
            return ResourceManager.GetString("TestListHeader_Number", resourceCulture);
        }
    }
    
    public static string TestListHeader_PatientIdBirthday
    {
        get
        {
            return ResourceManager.GetString("TestListHeader_PatientIdBirthday", resourceCulture);
        }
    }
    
    public static string TestListNoPatientAssigned
    {
        get
        {
            return ResourceManager.GetString("TestListNoPatientAssigned", resourceCulture);
        }
    }
    
    public static string TestListTitle
    {
        get
        {
            return ResourceManager.GetString("TestListTitle", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Sucht eine lokalisierte Ressource vom Typ System.Byte[].
    /// </summary>
    public static byte[] therapeut_report_additional_info
    {
        get
        {
            object obj = ResourceManager.GetObject("therapeut_report_additional_info", resourceCulture);
            return ((byte[])(obj));
        }
    }
    
    public static string Usermanagement_Add_User
    {
        get
        {
            return ResourceManager.GetString("Usermanagement_Add_User", resourceCulture);
        }
    }
    
    public static string Usermanagement_Dialog_Delete_No
    {
        get
        {
            return ResourceManager.GetString("Usermanagement_Dialog_Delete_No", resourceCulture);
        }
    }
    
    public static string Usermanagement_Dialog_Delete_Text
    {
        get
        {
            return ResourceManager.GetString("Usermanagement_Dialog_Delete_Text", resourceCulture);
        }
    }
    
    public static string Usermanagement_Dialog_Delete_Title
    {
        get
        {
            return ResourceManager.GetString("Usermanagement_Dialog_Delete_Title", resourceCulture);
        }
    }
    
    public static string Usermanagement_Dialog_Delete_Yes
    {
        get
        {
            return ResourceManager.GetString("Usermanagement_Dialog_Delete_Yes", resourceCulture);
        }
    }
    
    public static string Usermanagement_DisplayName
    {
        get
        {
            return ResourceManager.GetString("Usermanagement_DisplayName", resourceCulture);
        }
    }
    
    public static string Usermanagement_Error_DisplayNameEmpty
    {
        get
        {
            return ResourceManager.GetString("Usermanagement_Error_DisplayNameEmpty", resourceCulture);
        }
    }
    
    public static string Usermanagement_Error_LoginNameDuplicate
    {
        get
        {
            return ResourceManager.GetString("Usermanagement_Error_LoginNameDuplicate", resourceCulture);
        }
    }
    
    public static string Usermanagement_Error_LoginNameEmpty
    {
        get
        {
            return ResourceManager.GetString("Usermanagement_Error_LoginNameEmpty", resourceCulture);
        }
    }
    
    public static string Usermanagement_Error_PasswordEmpty
    {
        get
        {
            return ResourceManager.GetString("Usermanagement_Error_PasswordEmpty", resourceCulture);
        }
    }
    
    public static string Usermanagement_Error_PasswordMismatch
    {
        get
        {
            return ResourceManager.GetString("Usermanagement_Error_PasswordMismatch", resourceCulture);
        }
    }
    
    public static string Usermanagement_Error_PasswordTooShort
    {
        get
        {
            return ResourceManager.GetString("Usermanagement_Error_PasswordTooShort", resourceCulture);
        }
    }
    
    public static string Usermanagement_IsAdmin
    {
        get
        {
            return ResourceManager.GetString("Usermanagement_IsAdmin", resourceCulture);
        }
    }
    
    public static string Usermanagement_IsEnabled
    {
        get
        {
            return ResourceManager.GetString("Usermanagement_IsEnabled", resourceCulture);
        }
    }
    
    public static string Usermanagement_ListTitle
    {
        get
        {
            return ResourceManager.GetString("Usermanagement_ListTitle", resourceCulture);
        }
    }
    
    public static string Usermanagement_LoginName
    {
        get
        {
            return ResourceManager.GetString("Usermanagement_LoginName", resourceCulture);
        }
    }
    
    public static string Usermanagement_Password
    {
        get
        {
            return ResourceManager.GetString("Usermanagement_Password", resourceCulture);
        }
    }
    
    public static string Usermanagement_RepeatedPassword
    {
        get
        {
            return ResourceManager.GetString("Usermanagement_RepeatedPassword", resourceCulture);
        }
    }
    
    public static string Usermanagement_Revert
    {
        get
        {
            return ResourceManager.GetString("Usermanagement_Revert", resourceCulture);
        }
    }
    
    public static string Usermanagement_Title
    {
        get
        {
            return ResourceManager.GetString("Usermanagement_Title", resourceCulture);
        }
    }
    
    public static string Usermanagement_Title_Add
    {
        get
        {
            return ResourceManager.GetString("Usermanagement_Title_Add", resourceCulture);
        }
    }
    
    public static string Usermanagement_Title_Edit
    {
        get
        {
            return ResourceManager.GetString("Usermanagement_Title_Edit", resourceCulture);
        }
    }
    
    public static string Vis_Settings_COP_Curve_Per_Foot
    {
        get
        {
            return ResourceManager.GetString("Vis_Settings_COP_Curve_Per_Foot", resourceCulture);
        }
    }
    
    public static string Vis_Settings_COP_Point_Overall
    {
        get
        {
            return ResourceManager.GetString("Vis_Settings_COP_Point_Overall", resourceCulture);
        }
    }
    
    public static string Vis_Settings_COP_Point_Per_Foot
    {
        get
        {
            return ResourceManager.GetString("Vis_Settings_COP_Point_Per_Foot", resourceCulture);
        }
    }
    
    public static string Vis_Settings_Cyclogram
    {
        get
        {
            return ResourceManager.GetString("Vis_Settings_Cyclogram", resourceCulture);
        }
    }
    
    public static string Wmp10_Dialog_Text
    {
        get
        {
            return ResourceManager.GetString("Wmp10_Dialog_Text", resourceCulture);
        }
    }
    
    public static string Wmp10_Dialog_Title
    {
        get
        {
            return ResourceManager.GetString("Wmp10_Dialog_Title", resourceCulture);
        }
    }
}

}
