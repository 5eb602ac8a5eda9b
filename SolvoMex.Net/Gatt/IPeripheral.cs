/*
 * Models a GATT peripheral with an id, a name, a connection status and services; services are
 * discovered, then looked up by Guid, and StartAsync and StopAsync change its use.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;

namespace SolvoMex.Net.Gatt
{
	public interface IPeripheral : INotifyPropertyChanged
	{
		string Id { get; }

		string Name { get; }

		IReadOnlyList<IService> Services { get; }

		Task DiscoverServicesAsync();

		IService GetService(Guid serviceUuid);

		PeripheralStatus Status { get; }

		Task StartAsync();

		Task StopAsync();
	}

	public enum PeripheralStatus
	{
	    Disconnected,
	    Connected
	}
}
