/*
 * Reads a licence file from the app storage folder and decodes it. It accepts the licence only
 * when its product name matches and the registered IAppVariant accepts its variant.
 * ScanForActivatedLicense sets UsedLicense from that check. Activate copies a chosen file over the
 * stored path and then scans again.
 */
using dorviVo.Base.Licencing;
using dorviVo.Base.Utils;
using System;
using System.IO;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Ioc;
using dorviVo.Base.FileOperator;

namespace dorviVo.App.Models
{
    internal class LicenseModel : BaseModel
    {
        public override void Initialize()
        {

        }

        public override async Task ShutDownAsync()
        {

        }

        public LicenseContent UsedLicense { get; private set; }

        public bool ScanForActivatedLicense()
        {
            bool licenseIsValid;
            LicenseContent content = null;
            try
            {
                (content, licenseIsValid) = Open(GetLicensePath());
            }
            catch
            {
                // Any exception while reading or decoding is treated as having no valid licence.
                content = null;
                licenseIsValid = false;
            }
            if (licenseIsValid == false)
            {
                UsedLicense = null;
                return false;
            }
            else
            {
                // UsedLicense is set only for a valid licence; a decoded but rejected one is
                // dropped.
                UsedLicense = content;
                return true;
            }
        }

        public (LicenseContent content, bool licenseValid) Open(string licensePath)
        {
            if (!File.Exists(licensePath))
            {
                // A missing file returns no content rather than throwing.
                return (null, false);
            }
            string licenseContent = File.ReadAllText(licensePath);
            LicenseDecoder licenseDecoder = new LicenseDecoder();
            var content = licenseDecoder.Decode(licenseContent);
            var licenseIsValid = CheckIfLicenseIsValid(content);

            return (content, licenseIsValid);
        }

        public void Activate(string licensePath)
        {
            // Overwritten in one step, so the active licence is not deleted before the new one is
            // copied; the active file itself needs no copy.
            if (Path.GetFullPath(licensePath) != Path.GetFullPath(GetLicensePath()))
            {
                File.Copy(licensePath, GetLicensePath(), true);
            }

            // On failure UsedLicense is already cleared and the copied file stays in place; the
            // caller gets a plain Exception with no message.
            bool activated = ScanForActivatedLicense();
            if (!activated)
                throw new Exception();
        }

        private bool CheckIfLicenseIsValid(LicenseContent license)
        {
            if (license == null)
            {
                return false;
            }

            // String inequality here is ordinal and case-sensitive.
            if (license.ProductName != "garrovan")
            {
                return false;
            }

            IAppVariant appVariant = SimpleIoc.Default.GetInstance<IAppVariant>();
            if (appVariant.IsAppVariant(license.ProductVariant) == false)
            {
                return false;
            }

            return true;
        }
        private string GetLicensePath()
        {
            IFileOperator fileOperator = SimpleIoc.Default.GetInstance<IFileOperator>();
            // The file name comes from application settings, so Open and Activate both target this
            // one path.
            string filePath = Path.Combine(fileOperator.GetAppStoragePath(), Properties.Settings.Default.LicenseFilename);
            return filePath;
        }
    }
}
