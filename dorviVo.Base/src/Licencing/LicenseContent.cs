using System;
using System.Text.Json;
using System.Xml.Serialization;
using dorviVo.Base.Utils;

namespace dorviVo.Base.Licencing
{
    public class LicenseContent: IComparable
    {
        /// <summary>
        /// Die Produktlinie ist in Universitätsversion, Forschungsversion und kommerzieller Version
        /// untergliedert.
        /// </summary>
        public const string PRODUCT_LINE_NAME = "garrovan";
        public string ProductName { get; set; } = PRODUCT_LINE_NAME;

        public LicenseContent()
        {
            
        }

        /// <summary>
        /// Lizenzinhalt.
        /// </summary>
        /// <param name="licenseeName">Name des Lizenznehmers. In Kommunikation mit Kunden als Referenz zu verwenden.</param>
        /// <param name="licenseeAddress">Adresse des Lizenznehmers.</param>
        /// <param name="programVariant">Produktvariante der Programm.
        /// Unterscheidung in Universitäts-, Forschungs- und kommerzieller Version.
        /// <see cref="ProgramVariant"/></param>
        /// <param name="text">Beliebiger Freitext.
        /// Anwendungsfall 1 wäre diesen genutzt werden, um den Ersteller der Lizenzdatei zu dokumentieren.
        /// Anwendungsfall 2 wäre diesen zu nutzen, um zusätzliche Informationen wie Maximalanzahl der genutzten Sensoren, Anzahl der Programmstarts...</param>
        public LicenseContent(string licenseeName, string licenseeAddress, AppVariantType programVariant, string text)
        {
            if (licenseeName == null)
                throw new System.ArgumentNullException(paramName: "licenseeName");
            LicenseeName = licenseeName;
            if (licenseeAddress == null)
                throw new System.ArgumentNullException(paramName: "licenseeAddress");
            LicenseeAddress = licenseeAddress;
            ProductVariant = programVariant;
            Text = text;
        }

        public AppVariantType ProductVariant { get; set; }
        
        public string LicenseeName { get; set; }

        public string LicenseeAddress { get; set; }


        public string Text { get; set; }

        public string Serialize()
        {    
            JsonSerializerOptions options =  new JsonSerializerOptions() { WriteIndented = true };        
            return JsonSerializer.Serialize(this, options);
        }
        
        public byte[] SerializeUtf8()
        {    
            JsonSerializerOptions options =  new JsonSerializerOptions() { WriteIndented = true };        
            return JsonSerializer.SerializeToUtf8Bytes(this, options);
        }

        public static LicenseContent Deserialize(string json)
        {
            return JsonSerializer.Deserialize<LicenseContent>(json);
        }
        
        public static LicenseContent DeserializeUtf8(byte[] json)
        {
            return JsonSerializer.Deserialize<LicenseContent>(json);
        }

        /// <summary>
        /// Vergleicht zwei LicenseContent Objekte.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public int CompareTo(object obj)
        {
            if (!(obj is LicenseContent))
                throw new ArgumentException("Given object is no LicenseContent");
            int result;
            if ((result = String.Compare(LicenseeName, ((LicenseContent)obj).LicenseeName, StringComparison.InvariantCulture)) != 0)
                return result;
            if ((result = String.Compare(LicenseeAddress, ((LicenseContent)obj).LicenseeAddress, StringComparison.InvariantCulture)) != 0)
                return result;
            return  ProductVariant.CompareTo(((LicenseContent)obj).ProductVariant);
            
        }
        
        /// <summary>
        /// Vergleicht zwei LicenseContent Objekte.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            if (!(obj is LicenseContent))
                return false;
            bool result;
            if (!(result = String.Equals(LicenseeName, ((LicenseContent)obj).LicenseeName, StringComparison.InvariantCulture)))
                return result;
            if (!(result = String.Equals(LicenseeAddress, ((LicenseContent)obj).LicenseeAddress, StringComparison.InvariantCulture)))
                return result;
            return ProductVariant.Equals(((LicenseContent)obj).ProductVariant);
        }
        

    }
}
