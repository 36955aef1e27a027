/*
 * Exposes the application's settings as typed properties over the ApplicationSettingsBase indexer,
 * with one shared, synchronized instance in Default. User-scoped properties have setters and
 * change only the in-memory value until the settings are saved; application-scoped ones are
 * read-only. Each property's default is given as text in its DefaultSettingValue attribute and is
 * converted to the property's type when no stored value exists.
 */
namespace dorviVo.App.Properties
{
    /// <summary>
    ///   The application's settings: user-scoped settings are stored in the user's user.config,
    ///   application-scoped ones are read-only and take their default unless the app's .config sets them.
    /// </summary>
    public sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the instance so its members can be used from several threads. The
        /// static field is set once, when the class is first used, and every caller of Default
        /// shares it.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        /// <summary>
        /// Always returns the same instance, so a change set through it is seen everywhere, even
        /// before any save.
        /// </summary>
        public static Settings Default
        {
            get
            {
                // Returns the field without a lock or null check, since the static initializer has
                // already run by the time this getter is read.
                return defaultInstance;
            }
        }

        /// <summary>
        /// Starts as True in a fresh user settings file; nothing in this class sets it, so turning
        /// it off is up to the callers.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool IsUpgradeRequired
        {
            get
            {
                // The indexer returns the value already converted to the property's type from the
                // attribute text or the stored value, so the cast to bool unboxes the right type.
                return ((bool)(this["IsUpgradeRequired"]));
            }
            set
            {
                // Assigning through the indexer raises the settings change events and keeps the
                // value for the next Save; nothing is written to disk here.
                this["IsUpgradeRequired"] = value;
            }
        }

        /// <summary>
        /// Defaults to an empty string, not null, so readers get a string on a fresh config.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string StoragePath
        {
            get
            {
                // Returns whatever text the user config holds, which may differ from the empty
                // default once it has been set.
                return ((string)(this["StoragePath"]));
            }
            set
            {
                // Not written to disk until Save is called on this instance.
                this["StoragePath"] = value;
            }
        }

        /// <summary>
        /// An int counter that starts at 0; when it is raised is decided only by the callers.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int VisSettingVersion
        {
            get
            {
                return ((int)(this["VisSettingVersion"]));
            }
            set
            {
                this["VisSettingVersion"] = value;
            }
        }

        /// <summary>
        /// These three COP flags start True and are stored under separate keys, so each can be
        /// toggled without the others.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool IsLeftCOPVisible
        {
            get
            {
                return ((bool)(this["IsLeftCOPVisible"]));
            }
            set
            {
                this["IsLeftCOPVisible"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool IsRightCOPVisible
        {
            get
            {
                return ((bool)(this["IsRightCOPVisible"]));
            }
            set
            {
                this["IsRightCOPVisible"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool IsCenterCOPVisible
        {
            get
            {
                return ((bool)(this["IsCenterCOPVisible"]));
            }
            set
            {
                this["IsCenterCOPVisible"] = value;
            }
        }

        /// <summary>
        /// The COP line flags and the cyclogram flag start False, unlike the COP flags above.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsLeftCOPLineVisible
        {
            get
            {
                return ((bool)(this["IsLeftCOPLineVisible"]));
            }
            set
            {
                this["IsLeftCOPLineVisible"] = value;
            }
        }

        /// <summary>
        /// Kept apart from the left line flag, so the two sides can differ.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsRightCOPLineVisible
        {
            get
            {
                return ((bool)(this["IsRightCOPLineVisible"]));
            }
            set
            {
                this["IsRightCOPLineVisible"] = value;
            }
        }

        /// <summary>
        /// Not a COP flag, but it shares the False default of the COP line flags.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsCyclogramVisible
        {
            get
            {
                return ((bool)(this["IsCyclogramVisible"]));
            }
            set
            {
                this["IsCyclogramVisible"] = value;
            }
        }

        /// <summary>
        /// The live COP flags are separate keys from the non-live ones above, so changing one group
        /// leaves the other as it was; all three start True.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool IsLiveLeftCOPVisible
        {
            get
            {
                return ((bool)(this["IsLiveLeftCOPVisible"]));
            }
            set
            {
                this["IsLiveLeftCOPVisible"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool IsLiveRightCOPVisible
        {
            get
            {
                return ((bool)(this["IsLiveRightCOPVisible"]));
            }
            set
            {
                this["IsLiveRightCOPVisible"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool IsLiveCenterCOPVisible
        {
            get
            {
                return ((bool)(this["IsLiveCenterCOPVisible"]));
            }
            set
            {
                this["IsLiveCenterCOPVisible"] = value;
            }
        }

        /// <summary>
        /// Stored as plain text with a default of "English"; the value is not checked against any
        /// list here.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("English")]
        public string Language
        {
            get
            {
                return ((string)(this["Language"]));
            }
            set
            {
                this["Language"] = value;
            }
        }

        /// <summary>
        /// Camera, SoleDevice, ComPort and Institute all default to an empty string and are free
        /// text to this class; any format is up to their readers.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Camera
        {
            get
            {
                return ((string)(this["Camera"]));
            }
            set
            {
                this["Camera"] = value;
            }
        }

        /// <summary>
        /// Holds the stored device as text; its format is set by whatever writes it, not by this
        /// class.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SoleDevice
        {
            get
            {
                return ((string)(this["SoleDevice"]));
            }
            set
            {
                this["SoleDevice"] = value;
            }
        }

        /// <summary>
        /// A string with an empty default; this class checks it against no list of ports.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ComPort
        {
            get
            {
                return ((string)(this["ComPort"]));
            }
            set
            {
                this["ComPort"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Institute
        {
            get
            {
                return ((string)(this["Institute"]));
            }
            set
            {
                this["Institute"] = value;
            }
        }

        /// <summary>
        /// Of the four sensor flags only pressure starts on; each flag has a SamplePeriod setting
        /// with the same prefix further below.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool IsPressureActivated
        {
            get
            {
                return ((bool)(this["IsPressureActivated"]));
            }
            set
            {
                this["IsPressureActivated"] = value;
            }
        }

        /// <summary>
        /// Starts False, like the gyro and magn flags that follow.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsAccelerationActivated
        {
            get
            {
                return ((bool)(this["IsAccelerationActivated"]));
            }
            set
            {
                this["IsAccelerationActivated"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsGyroActivated
        {
            get
            {
                return ((bool)(this["IsGyroActivated"]));
            }
            set
            {
                this["IsGyroActivated"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsMagnActivated
        {
            get
            {
                return ((bool)(this["IsMagnActivated"]));
            }
            set
            {
                this["IsMagnActivated"] = value;
            }
        }

        /// <summary>
        /// The four sample periods are ushort, so a stored value must fit 0 to 65535; all default
        /// to 16, in a unit this class does not set.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("16")]
        public ushort PressureSamplePeriod
        {
            get
            {
                return ((ushort)(this["PressureSamplePeriod"]));
            }
            set
            {
                this["PressureSamplePeriod"] = value;
            }
        }

        /// <summary>
        /// Same ushort type and default of 16 as the pressure period.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("16")]
        public ushort AccelerationSamplePeriod
        {
            get
            {
                return ((ushort)(this["AccelerationSamplePeriod"]));
            }
            set
            {
                this["AccelerationSamplePeriod"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("16")]
        public ushort GyroSamplePeriod
        {
            get
            {
                return ((ushort)(this["GyroSamplePeriod"]));
            }
            set
            {
                this["GyroSamplePeriod"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("16")]
        public ushort MagnSamplePeriod
        {
            get
            {
                return ((ushort)(this["MagnSamplePeriod"]));
            }
            set
            {
                this["MagnSamplePeriod"] = value;
            }
        }

        /// <summary>
        /// Starts False; the OSC address and port below are kept whether or not it is on.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool UseOSC
        {
            get
            {
                return ((bool)(this["UseOSC"]));
            }
            set
            {
                this["UseOSC"] = value;
            }
        }

        /// <summary>
        /// Kept as text; nothing here parses or checks it as an address.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("127.0.0.1")]
        public string OSCIPAddress
        {
            get
            {
                return ((string)(this["OSCIPAddress"]));
            }
            set
            {
                this["OSCIPAddress"] = value;
            }
        }

        /// <summary>
        /// An int, so its type alone does not keep it within the 0 to 65535 port range.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("12345")]
        public int OSCPort
        {
            get
            {
                return ((int)(this["OSCPort"]));
            }
            set
            {
                this["OSCPort"] = value;
            }
        }

        /// <summary>
        /// Starts True in a fresh user settings file.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool IsRecordStartSoundActivated
        {
            get
            {
                return ((bool)(this["IsRecordStartSoundActivated"]));
            }
            set
            {
                this["IsRecordStartSoundActivated"] = value;
            }
        }

        /// <summary>
        /// From here on the settings are application-scoped: they have no setter and take their
        /// value from the application's config file if it sets one, or from the attribute text
        /// otherwise.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("license.lic")]
        public string LicenseFilename
        {
            get
            {
                // With no setter, code cannot change this at run time through this class.
                return ((string)(this["LicenseFilename"]));
            }
        }

        /// <summary>
        /// Read-only like the license name; changing it means editing the application config file.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("dorviVo.log")]
        public string LogFileName
        {
            get
            {
                return ((string)(this["LogFileName"]));
            }
        }

        /// <summary>
        /// Defaults to an empty string, like StoragePath, but unlike that setting it is read-only
        /// at run time.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string DatabasePath
        {
            get
            {
                return ((string)(this["DatabasePath"]));
            }
        }

        /// <summary>
        /// The four .bin names follow the same pressure, acceleration, gyro and magn prefixes as
        /// the sensor flags above.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("pressure.bin")]
        public string PressureDataFilename
        {
            get
            {
                return ((string)(this["PressureDataFilename"]));
            }
        }

        /// <summary>
        /// Same read-only pattern as the pressure file name.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("acceleration.bin")]
        public string AccelerationDataFilename
        {
            get
            {
                return ((string)(this["AccelerationDataFilename"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("gyro.bin")]
        public string GyroDataFilename
        {
            get
            {
                return ((string)(this["GyroDataFilename"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("magn.bin")]
        public string MagnDataFilename
        {
            get
            {
                return ((string)(this["MagnDataFilename"]));
            }
        }

        /// <summary>
        /// The CSV names repeat those four prefixes with a .csv extension and add a metadata file.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("pressure.csv")]
        public string PressureCsvDataFilename
        {
            get
            {
                return ((string)(this["PressureCsvDataFilename"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("acceleration.csv")]
        public string AccelerationCsvDataFilename
        {
            get
            {
                return ((string)(this["AccelerationCsvDataFilename"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("gyro.csv")]
        public string GyroCsvDataFilename
        {
            get
            {
                return ((string)(this["GyroCsvDataFilename"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("magn.csv")]
        public string MagnCsvDataFilename
        {
            get
            {
                return ((string)(this["MagnCsvDataFilename"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("metadata.csv")]
        public string MetadataCsvDataFilename
        {
            get
            {
                return ((string)(this["MetadataCsvDataFilename"]));
            }
        }

        /// <summary>
        /// The last read-only name, with an .avi default; like the others it is a bare file name
        /// with no folder.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("video.avi")]
        public string VideoFilename
        {
            get
            {
                // Like every application-scoped getter here, this casts the indexer result to
                // string.
                return ((string)(this["VideoFilename"]));
            }
        }
    }
}
