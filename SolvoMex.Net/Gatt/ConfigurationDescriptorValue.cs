/*
 * Client characteristic configuration settings that ICharacteristic reads and writes: none, notify
 * or indicate.
 */
namespace SolvoMex.Net.Gatt
{
	public enum ConfigurationDescriptorValue
	{
		None,
		Notify,
		Indicate,
	}
}
