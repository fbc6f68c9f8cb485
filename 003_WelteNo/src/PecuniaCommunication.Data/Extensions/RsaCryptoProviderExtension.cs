/*
 * Loads an RSA private key, given as base64 of a DER-encoded PKCS#1 RSAPrivateKey, into an
 * RSACryptoServiceProvider. BouncyCastle parses the key, and each component is copied into
 * RSAParameters and left-padded to the lengths ImportParameters expects.
 */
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
      // Line breaks are stripped so wrapped base64 decodes; PEM header lines are not removed and
      // would make decoding fail.
      keyBase64 = keyBase64.Replace("\r\n", "").Replace("\r", "").Replace("\n", "");
      RsaPrivateKeyStructure asn1PrivateKey = RsaPrivateKeyStructure.GetInstance((Asn1Sequence)Asn1Object.FromByteArray(Convert.FromBase64String(keyBase64)));

      RSAParameters parameters = new RSAParameters();
      parameters.Modulus = asn1PrivateKey.Modulus.ToByteArrayUnsigned();
      parameters.Exponent = asn1PrivateKey.PublicExponent.ToByteArrayUnsigned();
      // Halves round up: a 256-byte modulus gives 128 bytes, and a 257-byte one gives 129.
      int halfLength = (parameters.Modulus.Length + 1) / 2;
      parameters.D = PadLeft(asn1PrivateKey.PrivateExponent.ToByteArrayUnsigned(), parameters.Modulus.Length);
      parameters.P = PadLeft(asn1PrivateKey.Prime1.ToByteArrayUnsigned(), halfLength);
      parameters.Q = PadLeft(asn1PrivateKey.Prime2.ToByteArrayUnsigned(), halfLength);
      parameters.DP = PadLeft(asn1PrivateKey.Exponent1.ToByteArrayUnsigned(), halfLength);
      parameters.DQ = PadLeft(asn1PrivateKey.Exponent2.ToByteArrayUnsigned(), halfLength);
      parameters.InverseQ = PadLeft(asn1PrivateKey.Coefficient.ToByteArrayUnsigned(), halfLength);
      provider.ImportParameters(parameters);
    }

    private static byte[] PadLeft(byte[] value, int length)
    {
      // Values already long enough are returned as is, and shorter ones get zero bytes in front:
      // 127 bytes padded to 128 gain one leading zero.
      if (value.Length >= length)
        return value;
      byte[] result = new byte[length];
      Buffer.BlockCopy(value, 0, result, length - value.Length, value.Length);
      return result;
    }
  }
}
