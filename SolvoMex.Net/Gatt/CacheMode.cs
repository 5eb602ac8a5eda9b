/*
 * Passed to ReadValueAsync to choose a cached or an uncached characteristic read.
 */
namespace SolvoMex.Net.Gatt
{
	public enum CacheMode
	{
		Cached,
		Uncached,
	}
}
