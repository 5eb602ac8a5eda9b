/*
 * Byte-backed enum with values Both = 0, Left = 1 and Right = 2.
 */
namespace ElraRia
{
    public enum RangeMode : byte
    {
        Both,
        Left,
        Right
    }
}
