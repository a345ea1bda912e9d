/*
 * Reads the raw SMBIOS table that Windows exposes through WMI and turns its structures into typed
 * records. The blob is walked one structure at a time: a type byte, a length byte covering the
 * formatted area, and then a string set of zero-terminated strings closed by an extra zero. Types
 * 0, 1, 2, 4 and 17 become BIOS, system, baseboard, processor and memory objects. Every other
 * type, including 3, is skipped. GetSmBiosInfo returns null when the WMI query throws, and an
 * empty instance when no table data came back.
 */
using welreTix.netcore;
using System;
using System.Collections.Generic;
using System.Management;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Windows
{
	public class MemoryDevice
	{
		public string BankLocator { get; set; }
		public string DeviceLocator { get; set; }
		public string ManufacturerName { get; set; }

		public string PartNumber { get; set; }

		public string SerialNumber { get; set; }

		public int Speed { get; set; }

		/// <summary>
		/// The strings arrive in their SMBIOS string-number order, so index 0 is string 1. Index 4
		/// is never read, and each later field is set only when the structure has that many
		/// strings.
		/// </summary>
		public MemoryDevice(List<string> list, byte[] data)
		{
			DeviceLocator = list[0].Trim();
			if (list.Count > 1)
			{
				BankLocator = list[1].Trim();
			}
			if (list.Count > 2)
			{
				ManufacturerName = list[2].Trim();
			}
			if (list.Count > 3)
			{
				SerialNumber = list[3].Trim();
			}
			if (list.Count > 5)
			{
				PartNumber = list[5].Trim();
			}
			if (data.Length > 22)
			{
				// Speed is the little-endian 16-bit word at offsets 21–22 of the formatted area;
				// for example, bytes 0x40 at 21 and 0x0C at 22 give 0x0C40, which is 3136.
				Speed = data[22] << 8 | data[21];
			}
		}
	}

	public class BiosInformation
	{
		public string Vendor { get; set; }

		public string Version { get; set; }

		public string LastUpdated { get; set; }
    }

	public class SMBiosWindows
	{
		public List<MemoryDevice> Memories { get; set; }

		public List<Proccessor> Proccessors { get; set; }

		public List<BaseBoardDevice> BaseBoards { get; set; }

		public SystemInformation Info { get; set; }

		public BiosInformation BiosInfo { get; set; }


        public SMBiosWindows()
		{
			Memories = new List<MemoryDevice>();
			Proccessors = new List<Proccessor>();
			BaseBoards = new List<BaseBoardDevice>();
			BiosInfo = new BiosInformation();
		}

		public static SMBiosWindows GetSmBiosInfo()
		{
			SMBiosWindows retVal = new SMBiosWindows();
			byte[] rawSmbios = null;

			try
			{
				using (var searcher = new System.Management.ManagementObjectSearcher(@"root\WMI", "SELECT * FROM MSSMBios_RawSMBiosTables"))
				using (var result = searcher.Get())
				{
					// If the query returns several rows, the data of the last row is the one kept.
					foreach (var obj in result)
					{
						rawSmbios = (byte[])((System.Management.ManagementObject)obj)["SMBiosData"];
					}
				}
			}
			catch
			{
				return null;
			}

			if (rawSmbios == null || rawSmbios.Length == 0)
				return retVal;

			int index = 0;
			byte type = rawSmbios[index];

			    // Stops at type 127 or when fewer than five bytes remain, which is too few to hold
			    // another header plus terminator.
			    while ((index + 4) < rawSmbios.Length && type != 127)
			{
				type = rawSmbios[index];
				int len = rawSmbios[index + 1];

				// A length that runs past the end of the blob ends parsing, so data already
				// collected is still returned.
				if (index + len > rawSmbios.Length)
					break;

				byte[] data = new byte[len];
				Array.Copy(rawSmbios, index, data, 0, len);
				index += len;

				var stringList = new List<string>();
				// A structure without strings ends in two zero bytes; this skips the first one,
				// and the index++ after the string loop skips the second.
				if (index < rawSmbios.Length && rawSmbios[index] == 0)
					index++;

				while (index < rawSmbios.Length && rawSmbios[index] != 0)
				{
					var currString = new System.Text.StringBuilder();
					while (index < rawSmbios.Length && rawSmbios[index] != 0)
					{
						// Each byte is widened directly to a char, so the bytes are read as
						// single-byte characters.
						currString.Append((char)rawSmbios[index]);
						index++;
					}

					index++;
					stringList.Add(currString.ToString());
				}

				index++;
				// Structures of any type not listed below are consumed but add nothing to the
				// result.
				switch (type)
				{
					case 0:
						retVal.BiosInfo = new BiosInformation
						{
							Vendor = stringList[0],
							Version = stringList[1],
							LastUpdated = stringList[2]
                        };
						break;
					case 1:
						retVal.Info = new SystemInformation(stringList, data);
						break;
					case 2:
						retVal.BaseBoards.Add(new BaseBoardDevice(stringList));
						break;
					case 3:
						//chassis
						break;
					case 4:
						retVal.Proccessors.Add(new Proccessor(data, stringList));
						break;
					case 17:
						retVal.Memories.Add(new MemoryDevice(stringList, data));
						break;
				}
			}

			return retVal;
		}
	}
}
