using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;

namespace dorviVo.Base.Licencing
{
    public class RSAFileHelper
    {
        public string PubKeyString { get; private set; }
        public string PrivKeyString { get; private set; }

        public RSAFileHelper(string pubKeyString, string privKeyString)
        {

            PubKeyString = pubKeyString;
            PrivKeyString = privKeyString;
        }

        //Generate a public/private key pair. 
        public void GenKeys()
        {
            //Generate a public/private key pair.  
            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(2048);
            RSAParameters privKey = rsa.ExportParameters(true);
            RSAParameters pubKey = rsa.ExportParameters(false);
            //Save the public key information to an RSAParameters structure.  

            string pubKeyString;
            //we need some buffer
            var sw = new StringWriter();
            //we need a serializer
            var xs = new XmlSerializer(typeof(RSAParameters));
            //serialize the key into the stream
            xs.Serialize(sw, pubKey);
            //get the string from the stream
            pubKeyString = sw.ToString();

            //priv Key
            string privKeyString;
            //we need some buffer
            var sw1 = new StringWriter();
            //we need a serializer
            var xs1 = new XmlSerializer(typeof(RSAParameters));
            //serialize the key into the stream
            xs1.Serialize(sw1, privKey);
            //get the string from the stream
            privKeyString = sw1.ToString();

            PubKeyString = pubKeyString;
            PrivKeyString = privKeyString;
        }

        public string SignBytes(byte[] bytesClearText)
        {
            XmlSerializer xs = new XmlSerializer(typeof(RSAParameters));

            RSACryptoServiceProvider privRsa = new RSACryptoServiceProvider();

            //get the object back from the stream
            privRsa.ImportParameters((RSAParameters)xs.Deserialize(new MemoryStream(Encoding.Unicode.GetBytes(PrivKeyString))));


            //Sign data using RSA.  
            byte[] signedBytes = privRsa.SignData(bytesClearText, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);

            return Convert.ToBase64String(signedBytes, Base64FormattingOptions.InsertLineBreaks);
        }

        public bool VerifyBytes(string signature, byte[] bytesClearText)
        {

            XmlSerializer xs = new XmlSerializer(typeof(RSAParameters));
            RSACryptoServiceProvider pubRsa = new RSACryptoServiceProvider();
            RSAParameters pubKey = (RSAParameters)xs.Deserialize(new MemoryStream(Encoding.Unicode.GetBytes(PubKeyString)));
            pubRsa.ImportParameters(pubKey);
            //Verify signature using RSA.  
            byte[] signedBytes = Convert.FromBase64String(signature);
            bool success = pubRsa.VerifyData(bytesClearText, new SHA256CryptoServiceProvider(), signedBytes);
            return success;
        }
    }
}
