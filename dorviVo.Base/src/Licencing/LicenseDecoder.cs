/*
 * Checks a signed license text and returns its content. The JSON between the license markers is
 * parsed into LicenseContent, re-serialized with indented formatting to UTF-8 bytes, and verified
 * against the Base64 signature between the signature markers using the public key stored in
 * DecoderResource.
 */
using System;
using System.Text.Json;

namespace dorviVo.Base.Licencing
{
    public class LicenseDecoder
    {
        protected readonly string mClearTextHeader = "-----BEGIN LICENSE-----";
        protected readonly string mClearTextFooter = "-----END LICENSE-----";
        protected readonly string mSignatureHeader = "-----BEGIN SIGNATURE-----";
        protected readonly string mSignatureFooter = "-----END SIGNATURE-----";

        public LicenseContent Decode(string LicenseText)
        {
            // This check runs before the try block, so a missing key surfaces as
            // ApplicationException rather than InvalidLicenseException.
            string PubKey = DecoderResource.ResourceManager.GetString("PublicKey", System.Globalization.CultureInfo.InvariantCulture);
            if (PubKey == null)
                throw new ApplicationException("Public Key not set");

            int NameStart = LicenseText.IndexOf(mClearTextHeader);
            int NameEnd = LicenseText.IndexOf(mClearTextFooter);
            int SignatureStart = LicenseText.IndexOf(mSignatureHeader);
            int SignatureEnd = LicenseText.IndexOf(mSignatureFooter);

            if (NameStart == -1 || NameEnd == -1 || SignatureStart == -1 || SignatureEnd == -1)
                throw new InvalidLicenseException();

            try
            {
                //Nach der Kopfzeile starten und mit von der Länge der Info abziehen
                //NameStart + Länge Text links + CRLF
                //Ergebnis minus NameStart = Länge der Nutzdaten
                int ContentStart = NameStart + mClearTextHeader.Length + Environment.NewLine.Length;
                // Example: with the header at index 0 and a two-character newline, ContentStart is
                // 0 + 23 + 2 = 25, and a footer at 60 gives 35 characters. A footer placed before
                // its header makes the length negative, so Substring throws and the catch below
                // wraps the error.
                int ContentLength = NameEnd - ContentStart;
                string content = LicenseText.Substring(ContentStart, ContentLength);

                int SignatureLineStart = SignatureStart + mSignatureHeader.Length + Environment.NewLine.Length;
                int SignatureLength = SignatureEnd - SignatureLineStart;
                string signature = LicenseText.Substring(SignatureLineStart, SignatureLength);

                LicenseContent licenseContent = JsonSerializer.Deserialize<LicenseContent>(content);

                JsonSerializerOptions options =  new JsonSerializerOptions() { WriteIndented = true };
                // The signature is checked against these re-serialized bytes, not the original
                // text, so it only matches bytes produced the same way, as
                // LicenseContent.SerializeUtf8 does with identical options.
                byte[] contentBytes = JsonSerializer.SerializeToUtf8Bytes(licenseContent, options);

                RSAFileHelper rsa = new RSAFileHelper(PubKey, null);
                if (rsa.VerifyBytes(signature, contentBytes))
                    return licenseContent;
                else
                    throw new InvalidLicenseException();

            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                // Every failure inside the try block ends here, including the
                // InvalidLicenseException thrown for a failed verification, and is rethrown
                // wrapped.
                throw new InvalidLicenseException("license decoding failed", e);
            }

        }
    }
}
