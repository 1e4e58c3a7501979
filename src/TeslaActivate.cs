/*
 * Encrypts a JSON string with DES, using a key and IV derived from a secret, and returns the
 * result as Base64 text. PKCSKeyGenerator builds the key material by hashing the secret's UTF-8
 * bytes, followed by a salt, with MD5 repeated many times; the first eight bytes become the key
 * and the next eight the IV. Encrypt runs it with one segment and 20 iterations and uses the
 * provider's default mode and padding.
 */
using System;
using System.Text;
using System.Security.Cryptography;

public static class TeslaActivate
{
	public class PKCSKeyGenerator
	{
		/// <summary>
		/// Filled by Generate; GetKey and GetIV return clones, so changing a returned array does
		/// not change these fields.
		/// </summary>
		private byte[] key = new byte[8];
		private byte[] iv = new byte[8];

		public PKCSKeyGenerator()
		{
		}

		public PKCSKeyGenerator(string keystring, byte[] salt, int md5iterations, int segments, DESCryptoServiceProvider provider)
		{
			// The encryptor returned by Generate is disposed at once; only the key and IV are
			// kept.
			using (Generate(keystring,salt,md5iterations,segments,provider)) {}
		}

		public byte[] GetKey()
		{
			return (byte[])key.Clone();
		}

		public byte[] GetIV()
		{
			return (byte[])iv.Clone();
		}

		public ICryptoTransform Encryptor(DESCryptoServiceProvider provider)
		{
			return provider.CreateEncryptor(key,iv); 
		}

		public ICryptoTransform Generate(string keystring, byte[] salt, int md5iterations, int segments, DESCryptoServiceProvider provider)
		{
			int hashLength = 16;
			// Each segment adds one 16-byte MD5 digest. One segment gives 16 bytes, exactly key
			// plus IV, so segments must be at least 1.
			byte[] keymaterial = new byte[hashLength * segments];
			byte[] psswdbytes = Encoding.UTF8.GetBytes(keystring);
			byte[] preHashBytes = new byte[psswdbytes.Length + salt.Length];
			Array.Copy(psswdbytes, preHashBytes, psswdbytes.Length);
			Array.Copy(salt, 0, preHashBytes, psswdbytes.Length, salt.Length);

			MD5 hash = new MD5CryptoServiceProvider();

			byte[] thisHash = null;
			byte[] lastHash = new byte[hashLength + preHashBytes.Length];


			for(int round = 0; round < segments; ++round)
			{
				if (round == 0)
				{
					thisHash = preHashBytes;
				}
				else
				{
					// From the second segment on, the input is the previous 16-byte digest
					// followed by the secret-and-salt bytes.
					Array.Copy(thisHash, lastHash, thisHash.Length);
					Array.Copy(preHashBytes, 0, lastHash, thisHash.Length, preHashBytes.Length);
					thisHash = lastHash;
				}

				// Applies MD5 md5iterations times; Encrypt passes 20. At least one pass is needed
				// so the block copied below is 16 bytes long.
				for(int i=0; i < md5iterations; i++)
				{
					thisHash = hash.ComputeHash(thisHash);
				}

				Array.Copy(thisHash, 0, keymaterial, round * hashLength, thisHash.Length);
			}

			// Bytes 0–7 become the DES key and bytes 8–15 the IV.
			Array.Copy(keymaterial, 0, key, 0, 8);
			Array.Copy(keymaterial, 8, iv, 0, 8);

			return Encryptor(provider);
		}
	}

	public static string Encrypt(string json, string tokenSecret)
	{
		using (DESCryptoServiceProvider tripleDESalg = new DESCryptoServiceProvider())
		{
			var coder = new PKCSKeyGenerator(tokenSecret,new byte[] { 0, 0, 0, 0, 0, 0, 0, 0 },20,1,tripleDESalg);

			using (ICryptoTransform encryptor = coder.Encryptor(tripleDESalg))
			{
				string jsonToProcess = json;
				var jsonBytes = Encoding.UTF8.GetBytes(jsonToProcess);
				// Encrypts the whole input in a single call, with the final block padded by the
				// provider's default padding.
				var encryptedData = encryptor.TransformFinalBlock(jsonBytes, 0, jsonBytes.Length);
				var str2 = Convert.ToBase64String(encryptedData);
				return str2;
			}
		}
	}
}
