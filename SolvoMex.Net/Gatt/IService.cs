/*
 * A GATT service, identified by Guid, whose characteristics are looked up by Guid.
 */
using System;

namespace SolvoMex.Net.Gatt
{
	public interface IService
	{
		Guid Uuid { get; }

		ICharacteristic GetCharacteristic(Guid characteristicUuid);
	}
}
