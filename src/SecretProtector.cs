/*
 * Converts an XML element to AES-encrypted bytes and back, using a key and IV held in static
 * delegates. SetKey and SetIv must both run first; otherwise either method throws
 * InvalidOperationException. The arrays are captured by reference, so later changes to them affect
 * later calls.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Xml.Linq;

internal static class SecretProtector
{
	private static Func<byte[]>? _keyProvider;
	private static Func<byte[]>? _ivProvider;

	internal static void SetKey(byte[] key)
	{
		_keyProvider = () => key;
	}

	internal static void SetIv(byte[] iv)
	{
		_ivProvider = () => iv;
	}

	public static byte[] Encrypt(XElement element)
	{
		if (_keyProvider is null || _ivProvider is null)
			throw new InvalidOperationException("SecretProtector has not been initialized. Call SetKey/SetIv first.");

		using var aes = Aes.Create();
		using var encryptor = aes.CreateEncryptor(_keyProvider(), _ivProvider());
		using var ms = new MemoryStream();
		using (var cs = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
		{
			element.Save(cs);
			// Writes the final padded block so ms holds the complete ciphertext before ToArray.
			cs.FlushFinalBlock();
			return ms.ToArray();
		}
	}

	public static XElement Decrypt(byte[] data)
	{
		if (_keyProvider is null || _ivProvider is null)
			throw new InvalidOperationException("SecretProtector has not been initialized. Call SetKey/SetIv first.");

		using var aes = Aes.Create();
		using var decryptor = aes.CreateDecryptor(_keyProvider(), _ivProvider());
		using var ms = new MemoryStream();
		using (var cs = new CryptoStream(ms, decryptor, CryptoStreamMode.Write))
		{
			cs.Write(data);
			cs.FlushFinalBlock();
			// Rewinds the stream so XElement.Load parses the plaintext from its start.
			ms.Position = 0;
			return XElement.Load(ms);
		}
	}
}
