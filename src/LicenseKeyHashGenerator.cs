/*
 * Turns a license key string into a Base64-encoded MD5 digest, using one MD5 instance created once
 * for the class.
 */
using System.Security.Cryptography;using System.Text;namespace Oblatix.ManicTime.Server.Licensing;public static class LicenseKeyHashGenerator{private static readonly HashAlgorithm HashAlgorithm=MD5.Create();
/// <summary>
/// The key's UTF-8 bytes are hashed into a 16-byte digest, which always encodes to 24 Base64
/// characters; a null key makes GetBytes throw ArgumentNullException.
/// </summary>
public static string GenerateHash(string licenseKey){return System.Convert.ToBase64String(HashAlgorithm.ComputeHash(Encoding.UTF8.GetBytes(licenseKey)));
}}
