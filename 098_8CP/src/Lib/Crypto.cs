/*
 * Wraps the .NET RSA, DSA and SHA-1 providers behind string-based helpers, with keys passed in as
 * the XML text that FromXmlString reads. String inputs become bytes through StringToBytes, which
 * keeps one byte per char. Each public crypto method builds a provider, exports the key part it
 * needs and hands those parameters to a private helper that imports them into a fresh provider.
 * DSA signing of text hashes it with CreateHash first, and VerifyDSA repeats that hashing so both
 * sides work on the same digest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security.Cryptography;

namespace CopyProtectorLib
{
     public class Crypto
     {
          #region Encrypt and Decrypt Data.
          /// <summary>
          /// Returns null when either argument is null; otherwise it keeps only the public half of
          /// the XML key via ExportParameters(false) and uses PKCS#1 v1.5 padding, since OAEP is
          /// passed as false.
          /// </summary>
          public static string EncryptRSA(string dataToEncrypt, string rsaKeys)
          {
               if ((dataToEncrypt != null) && (rsaKeys != null))
               {
                    //get RSA keys
                    byte[] toEncrypt = StringToBytes(dataToEncrypt);
                    RSACryptoServiceProvider RSA = new RSACryptoServiceProvider();
                    RSA.FromXmlString(rsaKeys);
                    byte[] enc = RSAEncrypt(toEncrypt, RSA.ExportParameters(false), false);
                    // The ciphertext bytes are read in pairs as UTF-16 chars, so the 128-byte
                    // output of a 1024-bit key becomes a 64-char string.
                    return BytesToUTF(enc);
               }
               else
                    return null;
          }

          /// <summary>
          /// Returns null on null input; ExportParameters(true) needs the XML to hold the private
          /// key, otherwise the provider throws.
          /// </summary>
          public static string DecryptRSA(string dataToDecrypt, string rsaKeys)
          {
               if ((dataToDecrypt != null) && (rsaKeys != null))
               {
                    //get RSA keys
                    byte[] toDecrypt = StringToBytes(dataToDecrypt);
                    RSACryptoServiceProvider RSA = new RSACryptoServiceProvider();
                    RSA.FromXmlString(rsaKeys);
                    byte[] dec = RSAEncrypt(toDecrypt, RSA.ExportParameters(true), false);
                    return BytesToUTF(dec);
               }
               else
                    return null;
          }

          /// <summary>
          /// Importing into a new provider means the operation uses exactly the key part the caller
          /// exported.
          /// </summary>
          private static byte[] RSAEncrypt(byte[] DataToEncrypt, RSAParameters RSAKeyInfo, bool DoOAEPPadding)
          {
               RSACryptoServiceProvider RSA = new RSACryptoServiceProvider();
               RSA.ImportParameters(RSAKeyInfo);
               return RSA.Encrypt(DataToEncrypt, DoOAEPPadding);
          }

          private static byte[] RSADecrypt(byte[] DataToDecrypt, RSAParameters RSAKeyInfo, bool DoOAEPPadding)
          {
               RSACryptoServiceProvider RSA = new RSACryptoServiceProvider();
               RSA.ImportParameters(RSAKeyInfo);
               return RSA.Decrypt(DataToDecrypt, DoOAEPPadding);
          }

          /// <summary>
          /// Hashes the one-byte-per-char form of the text with SHA-1, then signs that 20-byte
          /// digest with the private DSA key.
          /// </summary>
          public static byte[] SignDSA(String dataToEncrypt, String dsaKeys)
          {
               if ((dataToEncrypt != null) && (dsaKeys != null))
               {
                    //get DSA keys
                    byte[] data = CreateHash(StringToBytes(dataToEncrypt));
                    DSACryptoServiceProvider DSAkey = new DSACryptoServiceProvider();
                    DSAkey.FromXmlString(dsaKeys);
                    return SignData(data, DSAkey.ExportParameters(true), "SHA1");
               }
               else return null;
          }

          /// <summary>
          /// Unlike the string overload, this does no hashing: bs goes straight to the formatter as
          /// the digest, so it should be a 20-byte SHA-1 hash such as CreateHash(byte[]) returns.
          /// </summary>
          public static byte[] SignDSA(byte[] bs, String dsaKeys)
          {
               if ((bs != null) && (dsaKeys != null))
               { 
                    //get DSA keys
                    DSACryptoServiceProvider DSAkey = new DSACryptoServiceProvider();
                    DSAkey.FromXmlString(dsaKeys);
                    return SignData(bs, DSAkey.ExportParameters(true), "SHA1");
               }
               else
                    return null;
          }

          /// <summary>
          /// Returns false if the signature or key is null; only public parameters are exported, so
          /// a public-only key XML is enough.
          /// </summary>
          public static bool VerifyDSA(string origData, byte[] toDecryptB, String dsaKeys)
          {
               if ((toDecryptB != null) && (dsaKeys != null))
               {
                    //get DSA keys
                    byte[] data = CreateHash(StringToBytes(origData));
                    DSACryptoServiceProvider DSAkey = new DSACryptoServiceProvider();
                    DSAkey.FromXmlString(dsaKeys);
                    return VerifyDataSignature(data, toDecryptB, DSAkey.ExportParameters(false), "SHA1");
               }
               else
                    return false;
          }

          /// <summary>
          /// hashAlgorithm is cast to string and names the digest the data was hashed with; every
          /// caller here passes "SHA1".
          /// </summary>
          private static byte[] SignData(byte[] data, DSAParameters key, object hashAlgorithm)
          {
               DSACryptoServiceProvider dsa = new DSACryptoServiceProvider();
               dsa.ImportParameters(key);
               DSASignatureFormatter signatureFormatter = new DSASignatureFormatter(dsa);
               signatureFormatter.SetHashAlgorithm((string)hashAlgorithm);
               return signatureFormatter.CreateSignature(data);
          }
          
          private static bool VerifyDataSignature(byte[] data, byte[] signature, DSAParameters key, object hashAlgorithm)
          {
               DSACryptoServiceProvider dsa = new DSACryptoServiceProvider();
               dsa.ImportParameters(key);
               DSASignatureDeformatter signatureDeformatter = new DSASignatureDeformatter(dsa);
               signatureDeformatter.SetHashAlgorithm((string)hashAlgorithm);
               return signatureDeformatter.VerifySignature(data, signature);
          }

          /// <summary>
          /// Yields the SHA-1 digest as 40 lowercase hex characters, two per byte.
          /// </summary>
          public static string CreateHash(string dataToEncrypt)
          {
               return BytesToHex(CreateHash(StringToBytes(dataToEncrypt)),2);
          }
          
          public static byte[] CreateHash(byte[] data)
          {
               return new SHA1CryptoServiceProvider().ComputeHash(data);
          }

          public static byte[] StringToBytes(String str)
          {
               if (str != null)
               {
                    // Each char keeps only its low 8 bits: 'A' (65) stays 65, while U+20AC becomes
                    // 0xAC, so texts differing above U+00FF can map to the same bytes.
                    char[] charArray = str.ToCharArray();
                    byte[] ret = new byte[charArray.Length];
                    for (int i = 0; i < charArray.Length; i++)
                         ret[i] = (byte)charArray[i];
                    return ret;
               }
               else return null;
          }

          public static String BytesToHex(byte[] bytes,int group)
          {
               StringBuilder sb = new StringBuilder();
               for (int i = 0; i < bytes.Length; i++)
               {
                    // Builds the format "x" plus group, so group 2 gives "x2" and byte 10 prints
                    // "0a"; with group 1 the same byte prints "a" and output width varies.
                    sb.Append(bytes[i].ToString("x".ToString() + group));
               }
               return sb.ToString();
          }

          public static byte[] HexToBytes(String str, int group)
          {
               if ((str != null) && (group > 0))
               {
                    // Length is the count of whole groups; a trailing partial group is never
                    // parsed, so "0af" with group 2 yields the single byte 0x0a.
                    byte[] bytes = new byte[(int)Math.Floor((double)str.Length / group)];
                    char[] charArray = str.ToCharArray();
                    int j = 0;
                    // Capacity and max capacity both equal group, which holds because the builder
                    // is emptied each time it fills.
                    StringBuilder sb = new StringBuilder(group, group);
                    int k = 0;
                    for (int i = 0; i < charArray.Length; i++)
                    {
                         sb.Append(charArray[i]);
                         j++;
                         if (j == group)
                         {
                              // Parses the group as base 16, so "ff" becomes 255; non-hex chars
                              // throw FormatException and values above 255 throw
                              // OverflowException.
                              bytes[k++] = Convert.ToByte(sb.ToString(), 16);
                              j = 0;
                              sb.Remove(0, group);
                         }
                    }
                    return bytes;
               }
               else return null;
          }

          public static String BytesToUTF(byte[] bytes)
          {
               // Decodes little-endian UTF-16, so bytes 0x41, 0x00 become "A"; this reads two
               // bytes per char, whereas StringToBytes writes one byte per char.
               return new UnicodeEncoding().GetString(bytes);
          }
          #endregion Encrypt and Decrypt Data
     }
}
