/*
 * Creates a CentralManager that lists Bluetooth LE devices through Windows device enumeration and
 * wraps each one as a Peripheral keyed by its device container. A Peripheral collects its GATT
 * services in DiscoverServicesAsync, with the board service first. It follows its connection
 * through a Plug and Play watcher on device containers and raises PropertyChanged for Status on
 * every update. Each Service wraps one GattDeviceService and caches one Characteristic per UUID.
 * GetService finds nothing until DiscoverServicesAsync has run, and Status only follows the device
 * after StartAsync.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Devices.Enumeration;
using Windows.Devices.Enumeration.Pnp;

namespace SolvoMex.Net.Gatt {
	public static class GattFactory {
		public static ICentralManager MakeCentralManager() {
			return new CentralManager();
		}
	}

	public class CharacteristicValueChangedEventArgs : ICharacteristicValueChangedEventArgs {
		public byte[] CharacteristicValue { get; set; }
		public DateTimeOffset Timestamp { get; set; }
	}

	/// <summary>
	/// Finds Bluetooth LE devices through Windows device enumeration.
	/// </summary>
	public class CentralManager : ICentralManager {
		public IReadOnlyList<IPeripheral> Peripherals { get; private set; } = new IPeripheral[0];

		public async Task DiscoverPeripherals(string aqsFilter) {
			// The container id is requested here so that the Peripheral constructor can read it
			// from Properties; aqsFilter alone decides which devices are listed.
			var devices = await DeviceInformation.FindAllAsync(aqsFilter, new[] { "System.Devices.ContainerId" });
			Peripherals = devices.Select(x => new Peripheral(x)).ToArray();
		}
	}

	/// <summary>
	/// One Bluetooth LE device, its Id being its device container (stable across runs); its
	/// connection is watched on that container.
	/// </summary>
	public class Peripheral : IPeripheral {
		private static Logger logger = LogManager.GetCurrentClassLogger();
		private readonly DeviceInformation deviceInformation;
		private PnpObjectWatcher watcher;

		public event PropertyChangedEventHandler PropertyChanged;

		public Peripheral(DeviceInformation deviceInformation) {
			this.deviceInformation = deviceInformation;
			object containerId;
			deviceInformation.Properties.TryGetValue("System.Devices.ContainerId", out containerId);
			// When the container id property is absent or null, the Id falls back to the device's
			// own id string.
			Id = containerId?.ToString() ?? deviceInformation.Id;
		}

		public string Id { get; }

		public string Name => deviceInformation.Name;

		public IReadOnlyList<IService> Services { get; private set; } = new IService[0];

		public PeripheralStatus Status { get; private set; } = PeripheralStatus.Disconnected;

		/// <summary>
		/// Takes the board service this device was found by, and every other service of the
		/// device, the battery service among them.
		/// </summary>
		public async Task DiscoverServicesAsync() {
			var boardService = await GattDeviceService.FromIdAsync(deviceInformation.Id);
			var services = new List<IService> { new Service(boardService) };
			// The other services are read from the device that owns the board service. If that
			// read does not succeed, Services holds only the board service.
			var result = await boardService.Device.GetGattServicesAsync();
			if (result.Status == GattCommunicationStatus.Success) {
				// The board service is left out here so that its UUID is not wrapped twice, since
				// it is already first in the list.
				services.AddRange(result.Services.Where(x => x.Uuid != boardService.Uuid).Select(x => new Service(x)));
			}
			Services = services;
		}

		public IService GetService(Guid serviceUuid) {
			// This gives null before DiscoverServicesAsync has run, or when no service has that
			// UUID.
			return Services.FirstOrDefault(x => x.Uuid == serviceUuid);
		}

		public async Task StartAsync() {
			// The watcher covers every device container and uses an empty filter, so the Updated
			// handler has to pick out this device's container itself.
			watcher = PnpObject.CreateWatcher(PnpObjectType.DeviceContainer, new[] { "System.Devices.Connected" }, "");
			watcher.Updated += async (sender, update) => {
				// Both ids are compared without braces and ignoring case, so "{AB12…}" and "ab12…"
				// count as the same container.
				if (update.Id.Trim('{', '}').Equals(Id.Trim('{', '}'), StringComparison.OrdinalIgnoreCase)) {
					await UpdateStatusAsync();
				}
			};
			watcher.Start();
			// The status is read once here because the watcher only reports later changes.
			await UpdateStatusAsync();
		}

		public Task StopAsync() {
			watcher?.Stop();
			watcher = null;
			// Stopping always raises a Status change, even when the status was already
			// Disconnected.
			SetStatus(PeripheralStatus.Disconnected);
			return Task.CompletedTask;
		}

		private async Task UpdateStatusAsync() {
			try {
				// The Id is stored without braces, so they are added back to form the container
				// id. Any failure, including a malformed Id, ends in Disconnected through the
				// catch below.
				var container = await PnpObject.CreateFromIdAsync(PnpObjectType.DeviceContainer, "{" + Id + "}", new[] { "System.Devices.Connected" });
				SetStatus(container.IsConnected() ? PeripheralStatus.Connected : PeripheralStatus.Disconnected);
			} catch (Exception e) {
				logger.Error("Unable to read connection of " + Name + ": " + e.Message);
				SetStatus(PeripheralStatus.Disconnected);
			}
		}

		private void SetStatus(PeripheralStatus status) {
			Status = status;
			// Every call raises the event, whether or not the status actually changed.
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(PeripheralProperty.Status));
		}
	}

	/// <summary>
	/// GattDeviceService wrapper; one Characteristic per UUID, so subscribing and unsubscribing
	/// reach the same instance.
	/// </summary>
	public class Service : IService {
		private readonly GattDeviceService service;
		private readonly Dictionary<Guid, ICharacteristic> characteristics = new Dictionary<Guid, ICharacteristic>();

		public Service(GattDeviceService service) {
			this.service = service;
		}

		public Guid Uuid => service.Uuid;

		public ICharacteristic GetCharacteristic(Guid characteristicUuid) {
			// The lock keeps two concurrent callers from creating two Characteristic instances for
			// one UUID.
			lock (characteristics) {
				ICharacteristic characteristic;
				if (!characteristics.TryGetValue(characteristicUuid, out characteristic)) {
					var found = service.GetCharacteristics(characteristicUuid).FirstOrDefault();
					if (found == null) {
						// A missing characteristic is not cached, so the next call searches the
						// service again.
						throw new ServiceException("No characteristic " + characteristicUuid);
					}
					characteristic = new Characteristic(found);
					characteristics[characteristicUuid] = characteristic;
				}
				return characteristic;
			}
		}
	}
}
