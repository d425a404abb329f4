using System.Security.Cryptography;
using System.Text;
using System.IO;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Paddings;
using Org.BouncyCastle.Crypto.Parameters;

/// <summary>
/// Output layout is salt (32 bytes), then IV (32 bytes), then cipher text. Decrypt reads these
/// exact offsets.
/// </summary>
public static class StringCipher
{
	// This constant is used to determine the keysize of the encryption algorithm in bits.
	// We divide this by 8 within the code below to get the equivalent number of bytes.
	private const int Keysize = 256;

	// This constant determines the number of iterations for the password bytes generation function.
	private const int DerivationIterations = 1000;

	/// <summary>
	/// A fresh salt and IV make every output different for the same bytes and passphrase. With
	/// 32-byte blocks and PKCS7, n input bytes give 64 + 32 × (n / 32 + 1) bytes. For example, 10
	/// gives 96 and 32 gives 128.
	/// </summary>
	public static byte[] Encrypt(byte[] bytes, string passPhrase)
	{
		// Salt and IV is randomly generated each time, but is preprended to encrypted cipher text
		// so that the same Salt and IV values can be used when decrypting.  
		var saltStringBytes = Generate256BitsOfRandomEntropy();
		var ivStringBytes = Generate256BitsOfRandomEntropy();
		using (var password = new Rfc2898DeriveBytes(passPhrase, saltStringBytes, DerivationIterations))
		{
			var keyBytes = password.GetBytes(Keysize / 8);
			// The block size is 256 bits, so the 32-byte IV fits it. Changing either one stops
			// existing payloads from decrypting.
			return Concat(Concat(saltStringBytes, ivStringBytes), Rijndael(true, keyBytes, ivStringBytes).DoFinal(bytes));
		}
	}

	// Rijndael with 256-bit blocks in CBC with PKCS7 (BouncyCastle: .NET refuses that block size).
	static IBufferedCipher Rijndael(bool encrypt, byte[] key, byte[] iv) {
		var cipher = new PaddedBufferedBlockCipher(new CbcBlockCipher(new RijndaelEngine(Keysize)), new Pkcs7Padding());
		cipher.Init(encrypt, new ParametersWithIV(new KeyParameter(key), iv));
		return cipher;
	}

	static byte[] Concat(byte[] arr1, byte[] arr2) {
		byte[] result = new byte[arr1.Length + arr2.Length];
		for(int i = 0; i < arr1.Length; i++) {
			result[i] = arr1[i];
		}
		for(int i = 0; i < arr2.Length; i++) {
			result[i + arr1.Length] = arr2[i];
		}
		return result;
	}

	static byte[] Take(byte[] arr, int start, int count) {
		byte[] result = new byte[count];
		for(int i = 0; i < count; i++) {
			result[i] = arr[start + i];
		}
		return result;
	}

	/// <summary>
	/// The first 64 bytes must be the salt and IV as Encrypt writes them, and passPhrase and
	/// DerivationIterations must match. Input shorter than 64 bytes throws when the cipher text
	/// array is sized.
	/// </summary>
	public static byte[] Decrypt(byte[] bytes, string passPhrase)
	{
		// Get the salt
		var saltStringBytes = Take(bytes, 0, 32);
		// Get the IV
		var ivStringBytes = Take(bytes, 32, 32);
		// Get the actual cipher text
		var cipherTextBytes = Take(bytes, 64, bytes.Length - 64);
		using (var password = new Rfc2898DeriveBytes(passPhrase, saltStringBytes, DerivationIterations))
		{
			var keyBytes = password.GetBytes(Keysize / 8);
			return Rijndael(false, keyBytes, ivStringBytes).DoFinal(cipherTextBytes);
		}
	}


	private static byte[] Generate256BitsOfRandomEntropy()
	{
		var randomBytes = new byte[32]; // 32 Bytes will give us 256 bits.
		using (var rngCsp = new RNGCryptoServiceProvider())
		{
			// Fill the array with cryptographically secure random bytes.
			rngCsp.GetBytes(randomBytes);
		}
		return randomBytes;
	}
}
