using HidSharp;
using NLog;
using SolvoMex.Net.Errors;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace SolvoMex.Net.Dongle
{
	public static class DongleFactory
	{
		public static IDongleManager MakeDongleManager()
		{
			return new HidDongleManager();
		}
	}

	/// <summary>
	/// Finds boards attached over USB HID. The running board and its bootloader share the vendor
	/// id and are told apart by product id.
	///
	/// Report layout: every output report is [report id 0, command, payload...] padded to the
	/// device's report length; the device answers each with one input report
	/// [report id 0, command, status, length, data...], status 0 meaning done. Commands of the
	/// running board: 0x01 firmware version, 0x02 read device name, 0x03 write device name (ASCII),
	/// 0x04 write serial number (ASCII), 0x05 reboot, 0x06 reboot to bootloader. Commands of the
	/// bootloader: 0x10 begin (image length, 4 bytes little-endian), 0x11 block (offset, 4 bytes
	/// little-endian, then the block), 0x12 end (CRC-16/CCITT-FALSE of the image, 2 bytes
	/// little-endian), after which the bootloader starts the new image.
	/// </summary>
	internal sealed class HidDongleManager : IDongleManager
	{
		public const int VendorId = 0x1915;
		public const int PeripheralProductId = 0x5A10;
		public const int BootloaderProductId = 0x5A11;

		public IEnumerable<IDonglePeripheral> Peripherals { get; private set; } = new IDonglePeripheral[0];

		public IEnumerable<IDongleBootloader> Bootloaders { get; private set; } = new IDongleBootloader[0];

		public Task DiscoverPeripheralsAsync()
		{
			return Task.Run(() =>
			{
				Peripherals = Find(PeripheralProductId).Select(x => new HidDonglePeripheral(x)).ToArray();
			});
		}

		public Task DiscoverBootloadersAsync()
		{
			return Task.Run(() =>
			{
				Bootloaders = Find(BootloaderProductId).Select(x => new HidDongleBootloader(x)).ToArray();
			});
		}

		private static IEnumerable<HidDevice> Find(int productId)
		{
			try
			{
				return DeviceList.Local.GetHidDevices(VendorId, productId).ToArray();
			}
			catch (Exception)
			{
				// No HID support on this machine counts as no device.
				return new HidDevice[0];
			}
		}
	}

	/// <summary>
	/// One HID device speaking the report layout of HidDongleManager.
	/// </summary>
	internal class HidDongle : IDongle, INotifyPropertyChanged
	{
		protected static Logger logger = LogManager.GetCurrentClassLogger();

		private readonly HidDevice device;
		private HidStream stream;

		public event PropertyChangedEventHandler PropertyChanged;

		public HidDongle(HidDevice device)
		{
			this.device = device;
		}

		public string SerialNumber { get; private set; } = "";

		public void Connect()
		{
			if (device == null || !device.TryOpen(out stream))
			{
				throw new DongleException("Unable to open " + this);
			}
			stream.ReadTimeout = 2000;
			SerialNumber = device.GetSerialNumber();
			NotifyPropertyChanged(nameof(SerialNumber));
		}

		public void Disconnect()
		{
			stream?.Dispose();
			stream = null;
		}

		/// <summary>
		/// Sends one command and returns the data of its answer.
		/// </summary>
		internal virtual byte[] Transfer(byte command, byte[] payload)
		{
			if (stream == null)
			{
				throw new DongleException(this + " is not connected");
			}
			try
			{
				var report = new byte[device.GetMaxOutputReportLength()];
				report[1] = command;
				Array.Copy(payload, 0, report, 2, payload.Length);
				stream.Write(report);
				var answer = stream.Read();
				if (answer.Length < 4 || answer[1] != command || answer[2] != 0)
				{
					throw new DongleException($"{this} refused command {command:X2}");
				}
				return answer.Skip(4).Take(Math.Min(answer[3], answer.Length - 4)).ToArray();
			}
			catch (TimeoutException e)
			{
				throw new DongleException(this + " does not answer", e);
			}
		}

		protected void NotifyPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		public override string ToString()
		{
			try
			{
				return device.GetProductName();
			}
			catch
			{
				return "USB board";
			}
		}
	}

	internal sealed class HidDonglePeripheral : HidDongle, IDonglePeripheral
	{
		public HidDonglePeripheral(HidDevice device) : base(device) { }

		public string FirmwareVersion { get; private set; } = "";

		public string DeviceName { get; private set; } = "";

		public void ReadFirmwareVersion()
		{
			FirmwareVersion = Encoding.ASCII.GetString(Transfer(0x01, new byte[0])).TrimEnd('\0');
			NotifyPropertyChanged(nameof(FirmwareVersion));
		}

		public void ReadDeviceName()
		{
			DeviceName = Encoding.ASCII.GetString(Transfer(0x02, new byte[0])).TrimEnd('\0');
			NotifyPropertyChanged(nameof(DeviceName));
		}

		public void WriteDeviceName(string value)
		{
			Transfer(0x03, Encoding.ASCII.GetBytes(value));
			DeviceName = value;
			NotifyPropertyChanged(nameof(DeviceName));
		}

		public void WriteSerialNumber(string value)
		{
			Transfer(0x04, Encoding.ASCII.GetBytes(value));
		}

		public void Reboot()
		{
			Transfer(0x05, new byte[0]);
		}

		public void RebootToBootloader()
		{
			Transfer(0x06, new byte[0]);
		}
	}

	internal class HidDongleBootloader : HidDongle, IDongleBootloader
	{
		/// <summary>
		/// Image bytes carried by one block report.
		/// </summary>
		public const int BlockSize = 48;

		public HidDongleBootloader(HidDevice device) : base(device) { }

		public DongleBootStatus BootStatus { get; private set; } = DongleBootStatus.Waiting;

		public double BootProgress { get; private set; }

		public Task BootFirmwareAsync(byte[] firmware)
		{
			return Task.Run(() =>
			{
				BootStatus = DongleBootStatus.Uploading;
				BootProgress = 0;
				NotifyPropertyChanged(nameof(BootStatus));
				NotifyPropertyChanged(nameof(BootProgress));

				Transfer(0x10, BitConverter.GetBytes(firmware.Length));
				for (int offset = 0; offset < firmware.Length; offset += BlockSize)
				{
					int length = Math.Min(BlockSize, firmware.Length - offset);
					var block = new byte[4 + length];
					Array.Copy(BitConverter.GetBytes(offset), block, 4);
					Array.Copy(firmware, offset, block, 4, length);
					Transfer(0x11, block);

					BootProgress = (double)(offset + length) / firmware.Length;
					NotifyPropertyChanged(nameof(BootProgress));
				}
				Transfer(0x12, BitConverter.GetBytes(Core.Crc16.ComputeChecksum(firmware, 0, firmware.Length)));

				logger.Info("Firmware of " + firmware.Length + " bytes written to " + this);
				BootStatus = DongleBootStatus.Done;
				NotifyPropertyChanged(nameof(BootStatus));
			});
		}
	}
}
