/*
 * Value type grouping an enabled flag, key target, limit, value range, six key slots and a repeat
 * delay.
 */
using SolvoMex.Base;

namespace ElraRia.Pages
{
    public struct Trigger
    {
        /// <summary>
        /// Copies of Empty share its Keys array, because copying a struct copies only the array
        /// reference.
        /// </summary>
        public static Trigger Empty = new Trigger()
        {
            IsEnabled = true,
            Target = default(KeyTarget),
            Limit = 0,
            MinValue = 40,
            MaxValue = 60,
            Keys = new short[6],
        };

        public bool IsEnabled;
        public KeyTarget Target;
        public byte Limit;
        public long MinValue;
        public long MaxValue;

        public short[] Keys;

        public double RepeatDelay;

        public void WritePrimaryKey(short key)
        {
            // Replacing the array rather than editing it leaves any copies that share the old
            // array unchanged.
            Keys = new short[6] { key, 0, 0, 0, 0, 0 };
        }
    }
}
