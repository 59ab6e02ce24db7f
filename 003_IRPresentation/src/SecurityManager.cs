using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security;
using Microsoft.Win32;

namespace IRPresentation
{
	/// <summary>
	/// SecurityManager class is a container for information about serial numbers used for disabling the program
	/// </summary>
	internal class SecurityManager
	{
		/// <summary>
		/// Null means no valid serial was found or it was cleared. The properties below then report
		/// a trial with the default count.
		/// </summary>
		private SerialNumber serialNumber = null;

		/// <summary>
		/// Reads the registry and parses the serial number
		/// </summary>
		public SecurityManager()
		{
			Initialize();
		}

		/// <summary>
		/// Rereads both stores and discards any serial held in memory. A serial is kept only if the
		/// registry and the file agree.
		/// </summary>
		public void Initialize()
		{
			ReadSettings();
		}

		/// <summary>
		/// Gets the serial type of the serial currently stored in the registry
		/// </summary>
		public SerialNumber.SerialType SerialType
		{
			get
			{
				if (serialNumber != null)
				{
					return serialNumber.Type;
				}

				// Having no stored serial counts as a trial.
				return IRPresentation.SerialNumber.SerialType.Trial;
			}
		}

		/// <summary>
		/// Gets the trial count of the serial currently stored in the registry
		/// </summary>
		public int TrialCount
		{
			get
			{
				if (serialNumber != null)
				{
					return serialNumber.TrialCount;
				}

				return IRPresentation.SerialNumber.DefaultTrialCount;
			}
		}

		/// <summary>
		/// Gets or sets the serial number contained in the registry
		/// </summary>
		public string SerialNumber
		{
			set
			{
				if (value == null)
				{
					// Clearing still writes both stores. It records that no serial is present
					// rather than deleting anything.
					serialNumber = null;
					WriteSettings();
				}
				else
				{
					if (IsValidSerialNumber(value))
					{
						serialNumber = new SerialNumber(value);
						WriteSettings();
					}
					else
					{
						// When validation fails, the in-memory serial and both stores are left
						// unchanged.
						throw new SecurityException("Invalid serial number");
					}
				}
			}
			get
			{
				if (serialNumber != null)
				{
					return serialNumber.EncodedSerialNumber;
				}

				return null;
			}
		}

		/// <summary>
		/// Gets or sets the trial use counter of the serial number
		/// </summary>
		public int UseCounter
		{
			get
			{
				return ReadUseCounter();
			}
			set
			{
				WriteUseCounter(value);
			}
		}

		/// <summary>
		/// Gets a flag indicating whether the security manager is authorized to let the user use the software.
		/// </summary>
		public bool IsAuthorized
		{
			get
			{
				// Any type other than Full or Trial stays unauthorized.
				bool authorized = false;

				if (SerialType == IRPresentation.SerialNumber.SerialType.Full)
				{
					authorized = true;
				}
				else if (SerialType == IRPresentation.SerialNumber.SerialType.Trial)
				{
					// The counter may equal the limit. With the default of 20, uses up to and
					// including 20 are allowed.
					if (UseCounter <= TrialCount)
					{
						authorized = true;
					}
				}

				return authorized;
			}
		}

		/// <summary>
		/// Verifies if a serialNumber has the correct encoded format
		/// </summary>
		/// <param name="serialNumber"></param>
		/// <returns>True if the serial number is valid, false otherwise</returns>
		public bool IsValidSerialNumber(string serialNumber)
		{
			return IRPresentation.SerialNumber.IsValid(serialNumber);
		}

		/// <summary>
		/// Sets a stream of bytes in the registry
		/// </summary>
		private void WriteSettings()
		{
			// Layout before encryption is the header string, a presence flag, then the encoded
			// serial if present. ReadSettings reads in this order.
			MemoryStream ms = new MemoryStream();
			// This reads the property, so the stored text is the serial re-encoded from its parsed
			// fields.
			bool hasSerial = SerialNumber != null;
			BinaryWriter writer = new BinaryWriter(ms);
			writer.Write(validationHeader);
			writer.Write(hasSerial);
			if (hasSerial)
			{
				writer.Write(this.SerialNumber);
			}

			writer.Flush();
			writer.Close();

			byte[] data = ms.ToArray();
			ms.Close();

			SymmetricCrypto crypto = new SymmetricCrypto();
			data = crypto.EncryptData(data);

			// The same encrypted bytes go to the registry and to the file. ReadSettings accepts
			// them only when both copies are identical.
			RegistryKey key = GetRegistryKey();
			key.SetValue(null, data);
			key.Close();

			string path = GetDataFilePath();
			if (File.Exists(path))
			{
				// The file is left read-only and hidden, and FileMode.Create fails on such a file,
				// so its attributes are cleared before overwriting.
				File.SetAttributes(path, FileAttributes.Normal);
			}
			FileStream fs = File.Open(path, FileMode.Create, FileAccess.Write);
			fs.Write(data, 0, data.Length);
			fs.Close();
			FixDataFileAttributes(path);
		}

		/// <summary>
		/// Sets the specified data file attributes.
		/// </summary>
		/// <param name="path">The path to the data file.</param>
		private void FixDataFileAttributes(string path)
		{
			if (File.Exists(path))
			{
				// Make sure data file is clean (no extended attributes, no change dates - move this to prefs file?, hide it from user if possible)
				File.SetAttributes(path, FileAttributes.Normal);

				// Every read and write ends here, so the file's times always show this fixed value
				// rather than its last use.
				DateTime modDate = new DateTime(2002, 12, 1, 10, 10, 30);
				File.SetCreationTime(path, modDate);
				File.SetLastWriteTime(path, modDate);
				File.SetLastAccessTime(path, modDate);

				File.SetAttributes(path, FileAttributes.ReadOnly | FileAttributes.Hidden);
			}
		}

		/// <summary>
		/// Reads settings from the registry and sets the serial number object with the correct data if all conditions are met
		/// </summary>
		private void ReadSettings()
		{
			// Reset first, so any failed check below leaves this instance reporting a trial.
			serialNumber = null;

			byte[] registryData = null;
			byte[] fileData = null;

			// Get the data from the registry
			RegistryKey key = Registry.LocalMachine.OpenSubKey(SecurityManager.regSubKey, false);
			if (key != null)
			{
				// The key's default value holds the data. A stored value of another type would
				// make this cast throw.
				registryData = (byte[]) key.GetValue(null);
				key.Close();
			}

			// Get the data from the data file
			string path = GetDataFilePath();
			if (File.Exists(path))
			{
				FileStream fs = File.OpenRead(path);
				fileData = new byte[fs.Length];
				fs.Read(fileData, 0, (int) fs.Length);
				fs.Close();
				FixDataFileAttributes(path);
			}

			// A missing file, a missing registry value, or any difference between the two leaves
			// no serial.
			if (fileData != null && AreByteArraysEqual(fileData, registryData))
			{
				SymmetricCrypto crypto = new SymmetricCrypto();
				// decrypt the serial number data
				byte[] data = crypto.DecryptData(registryData);

				// Null means decryption failed, which is treated like missing data.
				if (data != null)
				{
					MemoryStream ms = new MemoryStream(data);
					ms.Position = 0;
					BinaryReader reader = new BinaryReader(ms);

					string readValidationHeader = reader.ReadString();
					if (readValidationHeader == validationHeader)
					{
						bool hasSerial = reader.ReadBoolean();
						if (hasSerial)
						{
							string encodedSerialNumber = reader.ReadString();
							// The decrypted text must still parse, otherwise no serial is kept.
							if (IRPresentation.SerialNumber.IsValid(encodedSerialNumber))
							{
								serialNumber = new SerialNumber(encodedSerialNumber);
							}
						}
					}

					reader.Close();
					ms.Close();
				}
			}
		}

		/// <summary>
		/// Verifies if the values in the byte arrays are equal
		/// </summary>
		/// <param name="byteArray1"></param>
		/// <param name="byteArray2"></param>
		/// <returns></returns>
		private bool AreByteArraysEqual(byte[] byteArray1, byte[] byteArray2)
		{
			// Reference equality also covers both arrays being null, which counts as equal.
			if (byteArray1 == byteArray2)
			{
				return true;
			}

			// One null and one non-null array never compare equal.
			if (byteArray1 != null && byteArray2 != null)
			{
				if (byteArray1.Length == byteArray2.Length)
				{
					for (int i = 0; i < byteArray1.Length; i++)
					{
						if (byteArray1[i] != byteArray2[i])
						{
							return false;
						}
					}

					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Get the data file used for settings.
		/// This is an alternative way of adding the data to the registry, it is done so that if anyone recognizes that
		/// the value is set in the registry they can't simply copy the value to hack the program into thinking the 
		/// serial number is valid.
		/// By placing the file in the system32 directory we can set the correct
		/// file attributes and alter the creation / modification dates so that anyone blindly deleting files would not
		/// have the settings file as the first one to test.
		/// </summary>
		/// <returns></returns>
		private string GetDataFilePath()
		{
			// Environment.SystemDirectory has no trailing separator, hence the added backslash.
			string path = Environment.SystemDirectory + "\\" + fetDataFile;
			return path;
		}

		private RegistryKey GetRegistryKey()
		{
			// Opened writable and created under HKLM when absent, which needs rights to write to
			// HKLM.
			RegistryKey key = Registry.LocalMachine.OpenSubKey(SecurityManager.regSubKey, true);
			if (key == null)
			{
				key = Registry.LocalMachine.CreateSubKey(SecurityManager.regSubKey);
			}
			return key;
		}

		private RegistryKey GetCounterRegistryKey()
		{
			RegistryKey key = Registry.LocalMachine.OpenSubKey(SecurityManager.regCounterKey, true);
			if (key == null)
			{
				key = Registry.LocalMachine.CreateSubKey(SecurityManager.regCounterKey);
			}
			return key;
		}

		#region COUNTER
		/// <summary>
		/// Reads the counter from the registry and from the counter file on disk, keeping both in sync.
		/// Based on the results from these calls, it returns a Use Counter
		/// </summary>
		/// <returns>The use counter.</returns>
		private int ReadUseCounter()
		{
			byte[] registryData = null;
			byte[] fileData = null;

			int useCounter = 0;

			registryData = ReadCounterRegistryData();
			fileData = ReadCounterFileData();

			// When nothing is stored yet, this reports the first use without writing. The first
			// write happens when UseCounter is set.
			if (fileData == null && registryData == null)
			{
				// Fresh install
				useCounter = 1;
			}
			else if (fileData == null && registryData != null)
			{
				// Keep in sync
				SetUseCounterFromData(registryData);
				// SetUseCounterFromData rewrote both stores from the registry copy, so the file is
				// reread to pass the equality check below.
				fileData = ReadCounterFileData();
			}
			else if (registryData == null && fileData != null)
			{
				// Keep in sync
				SetUseCounterFromData(fileData);
				// Both stores were rewritten from the file copy, so the registry is reread to pass
				// the equality check below.
				registryData = ReadCounterRegistryData();
			}

			// If not then counter file has been tampered with, reinstall needed.
			if (fileData != null && AreByteArraysEqual(fileData, registryData))
			{
				SymmetricCrypto crypto = new SymmetricCrypto();
				byte[] data = crypto.DecryptData(registryData);
				if (data != null)
				{
					MemoryStream ms = new MemoryStream(data);
					ms.Position = 0;
					BinaryReader reader = new BinaryReader(ms);

					// don't use this, but keep it for backward compatibility
					string readValidationHeader = reader.ReadString();

					// BinaryWriter stores the int little-endian, so ReadUInt16 takes its low two
					// bytes. Counts round-trip only within 0 to 65535.
					useCounter = reader.ReadUInt16();

					reader.Close();
					ms.Close();
				}
			}

			return useCounter;
		}

		/// <summary>
		/// Reads the counter file data.
		/// </summary>
		/// <returns>The counter file data.</returns>
		private byte[] ReadCounterFileData()
		{
			byte[] fileData = null;
			string path = GetCounterFilePath();
			if (File.Exists(path))
			{
				FileStream fs = File.OpenRead(path);
				fileData = new byte[fs.Length];
				fs.Read(fileData, 0, (int)fs.Length);
				fs.Close();
				FixDataFileAttributes(path);
			}

			return fileData;
		}

		/// <summary>
		/// Reads the counter registry data.
		/// </summary>
		/// <returns>The counter registry data.</returns>
		private byte[] ReadCounterRegistryData()
		{
			byte[] registryData = null;

			RegistryKey key = Registry.LocalMachine.OpenSubKey(SecurityManager.regCounterKey, false);
			if (key != null)
			{
				registryData = (byte[])key.GetValue(null);
				key.Close();
			}

			return registryData;
		}

		/// <summary>
		/// Sets the use counter from the data.
		/// </summary>
		/// <param name="counterData">The counter data.</param>
		private void SetUseCounterFromData(byte[] counterData)
		{
			int useCounter = 0;
			SymmetricCrypto crypto = new SymmetricCrypto();
			byte[] data = crypto.DecryptData(counterData);
			if (data != null)
			{
				MemoryStream ms = new MemoryStream(data);
				ms.Position = 0;
				BinaryReader reader = new BinaryReader(ms);

				// don't use this, but keep it for backward compatibility
				string readValidationHeader = reader.ReadString();

				useCounter = reader.ReadUInt16();

				reader.Close();
				ms.Close();
			}

			// Writes both the registry and the file, so the two copies match afterwards.
			WriteUseCounter(useCounter);
		}

		private void WriteUseCounter(int useCounter)
		{
			MemoryStream ms = new MemoryStream();
			BinaryWriter writer = new BinaryWriter(ms);
			// Layout is the header string, then the counter as a 4-byte int. The readers skip the
			// header and take the counter.
			writer.Write(validationHeader);

			writer.Write(useCounter);

			writer.Flush();
			writer.Close();

			byte[] data = ms.ToArray();
			ms.Close();

			SymmetricCrypto crypto = new SymmetricCrypto();
			data = crypto.EncryptData(data);

			// The registry is written first, then the file, with the same encrypted bytes.
			RegistryKey key = GetCounterRegistryKey();
			key.SetValue(null, data);
			key.Close();

			string path = GetCounterFilePath();
			if (File.Exists(path))
			{
				// Clears the read-only and hidden flags so FileMode.Create can overwrite the file.
				File.SetAttributes(path, FileAttributes.Normal);
			}
			FileStream fs = File.Open(path, FileMode.Create, FileAccess.Write);
			fs.Write(data, 0, data.Length);
			fs.Close();
			FixDataFileAttributes(path);
		}

		/// <summary>
		/// Get the counter file.
		/// This is an alternative way of adding the data to the registry, it is done so that if anyone recognizes that
		/// the value is set in the registry they can't simply copy the value to hack the program into thinking the 
		/// serial number is valid.
		/// By placing the file in the system32 directory we can set the correct
		/// file attributes and alter the creation / modification dates so that anyone blindly deleting files would not
		/// have the settings file as the first one to test.
		/// </summary>
		/// <returns></returns>
		private string GetCounterFilePath()
		{
			string path = Environment.SystemDirectory + "\\" + tretCounterFile;
			return path;
		}
		#endregion

		#region UNINSTALL CLEANUP
		private void DeleteSettings(string path, RegistryKey key, string keyName)
		{
			if (File.Exists(path))
			{
				// File.Delete throws on a read-only file, so the attribute is cleared first.
				File.SetAttributes(path, FileAttributes.Normal);
				File.Delete(path);
			}

			// The key is only tested for existence. The subkey itself is deleted by name.
			if (key != null)
			{
				// DeleteSubKey throws if the key has subkeys of its own.
				Registry.LocalMachine.DeleteSubKey(keyName);
			}
		}

		/// <summary>
		/// Performs a clean-up of full version registry entries
		/// </summary>
		public void DeleteFullVersionEntries()
		{
			// This is the same path as GetDataFilePath.
			string path = Environment.SystemDirectory + "\\" + fetDataFile;
			RegistryKey key = Registry.LocalMachine.OpenSubKey(SecurityManager.regSubKey, true);
			DeleteSettings(path, key, regSubKey);
		}

		/// <summary>
		/// Performs a clean-up of trial version registry entries
		/// </summary>
		public void DeleteTrialVersionEntries()
		{
			string path = Environment.SystemDirectory + "\\" + tretCounterFile;
			RegistryKey key = Registry.LocalMachine.OpenSubKey(SecurityManager.regCounterKey, true);
			DeleteSettings(path, key, regCounterKey);

			// SerialType reflects the serial loaded at construction or last set, not a fresh read.
			// Full-version data survives only for a Full serial.
			if (SerialType != IRPresentation.SerialNumber.SerialType.Full)
			{
				DeleteFullVersionEntries();
			}
		}
		#endregion

		/// <summary>
		/// Readers and writers share these names. Changing the header makes stored settings fail
		/// validation, and changing a key or file name orphans existing data.
		/// </summary>
		private const string regSubKey = @"SOFTWARE\ET\SettingsLS";
		private const string fetDataFile = "fet.dat";
		private const string validationHeader = @"PelbeLio";

		private const string regCounterKey = @"SOFTWARE\ET\SettingsCNT";
		private const string tretCounterFile = "tret.dat";
	}
}
