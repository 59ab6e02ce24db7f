using System;
using System.IO;
using System.Collections;
using System.Security;
using System.Text;

namespace IRPresentation
{
	/// <summary>
	/// Contains data on the serial number, which can be made up of a trial or full 
	/// </summary>
	internal partial class SerialNumber
	{
		/// <summary>
		/// Used when a serial carries no count of its own, as with Full serials and the case where
		/// no serial is stored.
		/// </summary>
		public const int DefaultTrialCount = 20;
		private int trialCount = SerialNumber.DefaultTrialCount;
		private SerialType type;
		private byte softwareMajorVersion;
		private uint userId;
		/// <summary>
		/// Marker byte written before the checksum. Parsing rejects any other value.
		/// </summary>
		const byte validHeader = 5;
		/// <summary>
		/// Hex characters for a Full serial of 8 bytes. A Trial serial adds one count byte, giving
		/// 18.
		/// </summary>
		const int validLength = 16;

		/// <summary>
		/// No validation happens here. EncodedSerialNumber stores the count as one byte, so 300
		/// encodes as 44.
		/// </summary>
		public SerialNumber(SerialType serialType, byte softwareMajorVersion, uint userId, int trialCount)
		{
			this.type = serialType;
			this.softwareMajorVersion = softwareMajorVersion;
			this.userId = userId;
			this.trialCount = trialCount;
		}

		/// <summary>
		/// Attempts to parse an encoded serial number.
		/// Will throw a SecurityException if serial number is not valid.
		/// </summary>
		/// <param name="encodedSerialNumber"></param>
		public SerialNumber(string encodedSerialNumber)
		{
			bool valid = true;

			if (encodedSerialNumber != null)
			{
				// Length is checked before parsing: 16 characters for 8 bytes, or 18 for 9.
				if (encodedSerialNumber.Length == validLength || 
					encodedSerialNumber.Length == validLength + 2)
				{
					try
					{
						byte[] data = ConvertHexStringToByteArray(encodedSerialNumber);
						XorBytes(data);

						MemoryStream ms = new MemoryStream(data);
						ms.Position = 0;
						BinaryReader reader = new BinaryReader(ms);

						this.softwareMajorVersion = reader.ReadByte();
						// Cast without a range check. Any value other than Trial is read with the
						// Full layout.
						this.type = (SerialType) reader.ReadByte();
						if (this.type == SerialType.Trial)
						{
							this.trialCount = (int) reader.ReadByte();
						}
						this.userId = reader.ReadUInt32();
						byte header = reader.ReadByte();
						byte checksum = reader.ReadByte();

						// Rewind to hash every byte before the checksum, which is 7 bytes for Full
						// and 8 for Trial.
						ms.Position = 0;
						// -1 checksum
						int count = 0;
						if (this.type == SerialType.Trial)
						{
							count = 9;
						}
						else
						{
							count = 8;
						}
						byte[] bytes = reader.ReadBytes(count - 1);
						byte calculatedChecksum = CalculateHash(bytes);

						if (checksum != calculatedChecksum || header != validHeader)
						{
							valid = false;
						}

						reader.Close();
						ms.Close();
					}
					catch
					{
						// Bad hex digits or a short buffer land here and are reported as the same
						// SecurityException.
						valid = false;
					}
				}
				else
				{
					valid = false;
				}
			}
			else
			{
				valid = false;
			}

			if (!valid)
			{
				throw new SecurityException("Invalid serial number");
			}
		}

		/// <summary>
		/// Gets the trial count of this serial number.
		/// </summary>
		public int TrialCount
		{
			get
			{
				return trialCount;
			}
		}

		/// <summary>
		/// Gets the SerialType of this serial number.
		/// </summary>
		public SerialType Type
		{
			get
			{
				return type;
			}
		}

		/// <summary>
		/// Gets the software major version for with this serial number is valid.
		/// </summary>
		public byte SoftwareMajorVersion
		{
			get
			{
				return softwareMajorVersion;
			}
		}

		/// <summary>
		/// Gets the user id for this serial number (an int from the NumberGenerator)
		/// </summary>
		public uint UserId
		{
			get
			{
				return userId;
			}
		}

		/// <summary>
		/// Gets an encoded serial number suitable for saving to file or sending in e-mail.
		/// </summary>
		public string EncodedSerialNumber
		{
			get
			{
				MemoryStream ms = new MemoryStream();
				BinaryWriter writer = new BinaryWriter(ms);

				// Field order must match the parser: version, type, optional count, user id (4
				// bytes, little-endian), header, then checksum.
				writer.Write(this.softwareMajorVersion);
				writer.Write((byte) type);

				if (type == SerialType.Trial)
				{
					writer.Write((byte) this.trialCount);
				}
				
				writer.Write(this.userId);

				writer.Write(validHeader);

				writer.Flush();
				writer.Close();

				byte[] data = ms.ToArray();
				ms.Close();

				// The checksum covers every byte before it, for example 7 bytes for a Full serial.
				byte crc = CalculateHash(data);

				byte[] crcData = new byte[data.Length + 1];
				data.CopyTo(crcData, 0);
				crcData[crcData.Length - 1] = crc;

				// Applied after the checksum is appended. The parser calls XorBytes before reading
				// any field.
				XorBytes(crcData);
				
				// Uppercase hex pairs, so 8 bytes give 16 characters.
				string serial = ConvertByteArrayToHexString(crcData);
				return serial;
			}
		}

		/// <summary>
		/// Checks to see if a given serial number can be parsed without throwing an exception.
		/// </summary>
		/// <param name="encodedSerialNumber"></param>
		/// <returns>True if the serial number is valid, false otherwise.</returns>
		public static bool IsValid(string encodedSerialNumber)
		{
			bool valid = true;

			// The constructor turns every parse failure into a SecurityException, so null and
			// malformed input both return false.
			try
			{
				new SerialNumber(encodedSerialNumber);
			}
			catch (SecurityException)
			{
				valid = false;
			}

			return valid;
		}

		public override string ToString()
		{
			return this.EncodedSerialNumber;
		}

		#region Utilities
		/// <summary>
		/// Converts a byte array to a hex string of pairs of characters.
		/// </summary>
		/// <param name="byteArray"></param>
		/// <returns></returns>
		private string ConvertByteArrayToHexString(byte[] byteArray)
		{
			StringBuilder sb = new StringBuilder(byteArray.Length * 2); // 2 characters per byte
			foreach (byte b in byteArray)
			{
				sb.Append(b.ToString("X2"));
			}

			return sb.ToString();
		}

		/// <summary>
		/// Converts hex strings to their corresponding byte format
		/// </summary>
		/// <param name="hexString"></param>
		/// <returns></returns>
		private byte[] ConvertHexStringToByteArray(string hexString)
		{
			// Assumes an even length. Callers pass only 16 or 18 characters.
			byte[] byteArray = new byte[hexString.Length / 2]; // 2 characters per byte
			for (int i = 0; i < hexString.Length; i += 2)
			{
				string hexPair = hexString.Substring(i, 2);
				// validLength is 16 and is used here as the radix.
				byteArray[i / 2] = Convert.ToByte(hexPair, validLength);
			}

			return byteArray;
		}

		/// <summary>
		/// A very simple hash, good for solid data
		/// </summary>
		/// <param name="bytes"></param>
		/// <returns></returns>
		private byte CalculateHash(byte[] bytes)
		{
			// Counts set bits, so {0x03, 0x80} gives 3. With at most 8 bytes the count stays below
			// 65 and the byte cannot wrap.
			BitArray ba = new BitArray(bytes);
			byte count = 0;
			foreach (bool b in ba)
			{
				if (b)
				{
					count++;
				}
			}
			
			return count;
		}
		#endregion

		#region SerialType Enum
		/// <summary>
		/// Stored in serials as a single byte, so renumbering breaks existing serials.
		/// </summary>
		public enum SerialType
		{
			Trial = 0,
			Full
		}
		#endregion
	}
}
