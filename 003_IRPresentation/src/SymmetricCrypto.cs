/*
 * Encrypts and decrypts byte arrays with one RC2 instance, which the constructor sets up with a
 * fixed key and IV. SecurityManager uses it to wrap the blobs it keeps in the registry and data
 * files. Each call makes its own transform from the shared instance. Decryption returns null
 * instead of throwing when the data can't be decrypted.
 */
using System.IO;
using System.Collections;
using System.Security.Cryptography;

namespace IRPresentation
{
	/// <summary>
	/// SymmetricCrypto wraps the Symmetric cryptography from System.Security.Cryptography
	/// </summary>
	internal class SymmetricCrypto
	{
		private SymmetricAlgorithm sa = null;
		private byte[] mLegalKey = new byte[] {0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 
												  0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00};
		private byte[] mLegalIV = new byte[] {0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00};

		public SymmetricCrypto()
		{
			sa = SymmetricAlgorithm.Create("RC2");
			// KeySize is set before Key, and 128 bits matches the 16-byte array assigned next.
			sa.KeySize = 128;
			sa.Key = mLegalKey;
			sa.IV = mLegalIV;
		}

		public byte[] EncryptData(byte[] data)
		{
			MemoryStream ms = new MemoryStream();
			ICryptoTransform ct = sa.CreateEncryptor();
			CryptoStream cs = new CryptoStream(ms, ct, CryptoStreamMode.Write);
			
			cs.Write(data, 0, data.Length);
			// FlushFinalBlock writes the padded last block; without it the stream would hold too
			// few bytes.
			cs.FlushFinalBlock();

			byte[] encryptedData = new byte[ms.Length];
			ms.Position = 0;
			ms.Read(encryptedData, 0, (int) ms.Length);

			cs.Close();
			ms.Close();

			return encryptedData;
		}

		public byte[] DecryptData(byte[] data)
		{
			byte[] decryptedData = null;

			try
			{
				ICryptoTransform ct = sa.CreateDecryptor();
				MemoryStream ms = new MemoryStream();
				ms.Write(data, 0, data.Length);
				ms.Position = 0;

				CryptoStream cs = new CryptoStream(ms, ct, CryptoStreamMode.Read);
				ArrayList al = new ArrayList();
				int b;
				// Reads until end of stream because the decrypted length isn't known beforehand;
				// bad padding raises CryptographicException here.
				while ((b = cs.ReadByte()) != -1)
				{
					al.Add((byte) b);
				}

				decryptedData = new byte[al.Count];
				for (int i = 0; i < al.Count; i++)
				{
					decryptedData[i] = (byte) al[i];
				}

				cs.Close();
				ms.Close();
			}
			catch (CryptographicException)
			{
				// Callers take null as no usable data and leave the serial or counter unset.
				decryptedData = null;
			}

			return decryptedData;
		}
	}
}
