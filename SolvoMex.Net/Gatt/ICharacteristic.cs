/*
 * Abstracts a GATT characteristic keyed by Guid, with byte reads and writes that take optional
 * cache and response choices, and a configuration descriptor that turns ValueChanged notifications
 * or indications on.
 */
using System;
using System.Threading.Tasks;

using Windows.Foundation;

namespace SolvoMex.Net.Gatt
{
	public interface ICharacteristic
	{
		Guid Uuid { get; }

		Task<byte[]> ReadValueAsync();

		Task<byte[]> ReadValueAsync(CacheMode cacheMode);

		Task WriteValueAsync(byte[] value);

		Task WriteValueAsync(byte[] value, WriteOption writeOption);

		Task<ConfigurationDescriptorValue> ReadClientCharacteristicConfigurationDescriptorAsync();

		Task WriteClientCharacteristicConfigurationDescriptorAsync(ConfigurationDescriptorValue value);

		event TypedEventHandler<ICharacteristic, ICharacteristicValueChangedEventArgs> ValueChanged;
	}

	/// <summary>
	/// Data carried by ValueChanged: the new value's bytes and their timestamp.
	/// </summary>
	public interface ICharacteristicValueChangedEventArgs
	{
		byte[] CharacteristicValue { get; }
		
		DateTimeOffset Timestamp { get; }
	}
}
