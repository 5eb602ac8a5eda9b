/*
 * Chooses whether a characteristic write waits for a GATT response.
 */
namespace SolvoMex.Net.Gatt
{
	public enum WriteOption
	{
		WriteWithResponse,
        WriteWithoutResponse
	}
}
