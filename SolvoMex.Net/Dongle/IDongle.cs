using System.ComponentModel;
using System.Threading.Tasks;

namespace SolvoMex.Net.Dongle
{
	/// <summary>
	/// A board attached over USB; ToString names the device.
	/// </summary>
	public interface IDongle
	{
		void Connect();

		void Disconnect();

		string SerialNumber { get; }
	}

	public enum DongleBootStatus
	{
		Waiting,
		Uploading,
		Done
	}

	/// <summary>
	/// A board in its bootloader, ready to take a firmware image.
	/// </summary>
	public interface IDongleBootloader : IDongle, INotifyPropertyChanged
	{
		DongleBootStatus BootStatus { get; }

		/// <summary>
		/// Share of the image written, 0..1, raised by PropertyChanged.
		/// </summary>
		double BootProgress { get; }

		Task BootFirmwareAsync(byte[] firmware);
	}
}
