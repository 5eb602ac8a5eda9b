/*
 * Wraps a platform GATT characteristic behind ICharacteristic. It translates reads, writes and
 * client configuration descriptor access between the platform enums and the library's own
 * CacheMode, WriteOption and ConfigurationDescriptorValue. For all four operations, a status other
 * than Success becomes a PeripheralException. Notifications go from the platform event through
 * Characteristic_ValueChanged, which copies the buffer into a byte array, logs it as hex and
 * raises ValueChanged. The platform subscription exists only while ValueChanged has at least one
 * subscriber.
 */
using NLog;
using System;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Storage.Streams;
using TypedEventHandler = Windows.Foundation.TypedEventHandler<SolvoMex.Net.Gatt.ICharacteristic, SolvoMex.Net.Gatt.ICharacteristicValueChangedEventArgs>;

namespace SolvoMex.Net.Gatt {
    /// <summary>
    /// UWP GattCharacteristic wrapper.
    /// </summary>
	public class Characteristic : ICharacteristic	{

        /// <summary>
        /// The wrapped platform object, set once by the constructor; every member delegates to it.
        /// </summary>
        private GattCharacteristic characteristic;

        /// <summary>
        /// Static, so one logger is shared by all instances.
        /// </summary>
        private static Logger logger = LogManager.GetCurrentClassLogger();

        public Characteristic(GattCharacteristic characteristic) {
            this.characteristic = characteristic;
        }
        public Guid Uuid {
            get {
                return characteristic.Uuid;
            }
        }

		/// <summary>
		/// Backing delegate for ValueChanged; null means no subscribers, and the add and remove
		/// accessors use that to attach or detach the platform handler.
		/// </summary>
		private event TypedEventHandler valueChanged;
		public event TypedEventHandler ValueChanged {
			add {
				// The platform handler is attached for the first subscriber only, and detached after
				// the last one leaves.
				if (valueChanged == null) {
					characteristic.ValueChanged += Characteristic_ValueChanged;
				}
				valueChanged += value;
			}
			remove {
				valueChanged -= value;
				if (valueChanged == null) {
					characteristic.ValueChanged -= Characteristic_ValueChanged;
				}
			}
		}

        /// <summary>
        /// Handles UWP value changes and invokes SolvoMex value changes.
        /// </summary>
		private void Characteristic_ValueChanged(GattCharacteristic sender, GattValueChangedEventArgs args) {
            // The platform buffer is copied into a fresh array of the same length, so a 3-byte
            // value gives a 3-byte resultBytes that subscribers receive.
            byte[] resultBytes = new byte[args.CharacteristicValue.Length];
            DataReader.FromBuffer(args.CharacteristicValue).ReadBytes(resultBytes);
            // BitConverter gives dash-separated pairs, so bytes 0x01 and 0xAB log as "01 AB" after
            // the dashes are replaced.
            string hexBytes = BitConverter.ToString(resultBytes).Replace("-", " ");
            logger.Trace("Changed characteristic value " + sender.Uuid + " [" + hexBytes + "]");

            // A subscriber may leave while a value arrives; with none left, no event is raised.
            if (valueChanged != null) {
                // Subscribers see this wrapper as sender, not the platform object, together with
                // the copied bytes and the platform timestamp.
                CharacteristicValueChangedEventArgs eventArgs = new CharacteristicValueChangedEventArgs() {
                    CharacteristicValue = resultBytes,
                    Timestamp = args.Timestamp
                };
                valueChanged(this, eventArgs);
            }
        }

		/// <summary>
		/// Defaults to Cached, so the value may come from the system cache rather than a fresh read
		/// from the device.
		/// </summary>
		public Task<byte[]> ReadValueAsync() {
            return ReadValueAsync(CacheMode.Cached);
		}
        public async Task<byte[]> ReadValueAsync(CacheMode cacheMode) {
            byte[] val = null;
            GattReadResult readResult = null;
            switch (cacheMode) {
                case CacheMode.Cached:
                    readResult = await characteristic.ReadValueAsync(Windows.Devices.Bluetooth.BluetoothCacheMode.Cached);
                    break;
                case CacheMode.Uncached:
                    readResult = await characteristic.ReadValueAsync(Windows.Devices.Bluetooth.BluetoothCacheMode.Uncached);
                    break;
            }
            // Only a Success status returns bytes; any other status throws a PeripheralException
            // with no message.
            if (readResult.Status == GattCommunicationStatus.Success) {
                val = new byte[readResult.Value.Length];
                DataReader.FromBuffer(readResult.Value).ReadBytes(val);
                return val;
            }
            throw new PeripheralException();
        }

        /// <summary>
        /// Defaults to WriteWithResponse, so the device's acknowledgement decides the status
        /// checked below.
        /// </summary>
        public async Task WriteValueAsync(byte[] value) {
            await WriteValueAsync(value, WriteOption.WriteWithResponse);
        }
		public async Task WriteValueAsync(byte[] value, WriteOption writeOption) {
            // Starting from Unreachable means any writeOption other than the two handled cases
            // reaches the status check as a failure and throws.
            var result = GattCommunicationStatus.Unreachable;
            switch (writeOption) {
                case WriteOption.WriteWithResponse:
                    result = await characteristic.WriteValueAsync(value.AsBuffer(), GattWriteOption.WriteWithResponse);
                    break;
                case WriteOption.WriteWithoutResponse:
                    result = await characteristic.WriteValueAsync(value.AsBuffer(), GattWriteOption.WriteWithoutResponse);
                    break;
            }
            if (result != GattCommunicationStatus.Success) {
                throw new PeripheralException();
            }
		}

		/// <summary>
		/// Reads which of None, Notify or Indicate is currently set for this client, throwing
		/// PeripheralException if the read fails.
		/// </summary>
		public async Task<ConfigurationDescriptorValue> ReadClientCharacteristicConfigurationDescriptorAsync() {

            GattReadClientCharacteristicConfigurationDescriptorResult result = await characteristic.ReadClientCharacteristicConfigurationDescriptorAsync();

            if (result.Status != GattCommunicationStatus.Success) {
                throw new PeripheralException();
            }

            // Any platform descriptor value outside the three mapped cases is returned as None.
            ConfigurationDescriptorValue val = ConfigurationDescriptorValue.None;
            switch(result.ClientCharacteristicConfigurationDescriptor) {
                case GattClientCharacteristicConfigurationDescriptorValue.None:
                    val = ConfigurationDescriptorValue.None;
                    break;
                case GattClientCharacteristicConfigurationDescriptorValue.Indicate:
                    val = ConfigurationDescriptorValue.Indicate;
                    break;
                case GattClientCharacteristicConfigurationDescriptorValue.Notify:
                    val = ConfigurationDescriptorValue.Notify;
                    break;
            }
			return val;
		}

		public async Task WriteClientCharacteristicConfigurationDescriptorAsync(
				ConfigurationDescriptorValue value) {

            // Maps the library value to the platform enum; any value outside the three cases is
            // written as None.
            GattClientCharacteristicConfigurationDescriptorValue val = GattClientCharacteristicConfigurationDescriptorValue.None;
            switch (value) {
                case ConfigurationDescriptorValue.None:
                    val = GattClientCharacteristicConfigurationDescriptorValue.None;
                    break;
                case ConfigurationDescriptorValue.Indicate:
                    val = GattClientCharacteristicConfigurationDescriptorValue.Indicate;
                    break;
                case ConfigurationDescriptorValue.Notify:
                    val = GattClientCharacteristicConfigurationDescriptorValue.Notify;
                    break;
            }
            // Writing Notify or Indicate asks the peripheral to push value changes, which arrive
            // through Characteristic_ValueChanged.
            GattCommunicationStatus status = await characteristic.WriteClientCharacteristicConfigurationDescriptorAsync(val);
            if (status != GattCommunicationStatus.Success) {
                // The message names the requested value; it is both logged as an error and carried
                // by the thrown exception.
                string msg = "Unable to set configuration descriptor " + value;
                logger.Error(msg);
                throw new PeripheralException(msg);
            }
            logger.Trace("Set configuration descriptor " + value + " for " + this.Uuid);


		}
	}
}
