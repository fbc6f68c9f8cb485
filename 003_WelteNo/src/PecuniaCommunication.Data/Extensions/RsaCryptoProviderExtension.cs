using System;
using System.Security.Cryptography;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1;

namespace PecuniaCommunication.Data
{
  public static class RsaCryptoProviderExtension
  {
    public static void ImportPrivateKey(this RSACryptoServiceProvider provider, string keyBase64)
    {
      keyBase64 = keyBase64.Replace("\r\n", "").Replace("\r", "").Replace("\n", "");
      RsaPrivateKeyStructure asn1PrivateKey = RsaPrivateKeyStructure.GetInstance((Asn1Sequence)Asn1Object.FromByteArray(Convert.FromBase64String(keyBase64)));

      RSAParameters parameters = new RSAParameters();
      parameters.Modulus = asn1PrivateKey.Modulus.ToByteArrayUnsigned();
      parameters.Exponent = asn1PrivateKey.PublicExponent.ToByteArrayUnsigned();
      parameters.D = asn1PrivateKey.PrivateExponent.ToByteArrayUnsigned();
      parameters.P = asn1PrivateKey.Prime1.ToByteArrayUnsigned();
      parameters.Q = asn1PrivateKey.Prime2.ToByteArrayUnsigned();
      parameters.DP = asn1PrivateKey.Exponent1.ToByteArrayUnsigned();
      parameters.DQ = asn1PrivateKey.Exponent2.ToByteArrayUnsigned();
      parameters.InverseQ = asn1PrivateKey.Coefficient.ToByteArrayUnsigned();
      provider.ImportParameters(parameters);
    }
  }
}
