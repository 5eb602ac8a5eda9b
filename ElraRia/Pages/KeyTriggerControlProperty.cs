/*
 * Holds one constant whose value is its own identifier via nameof.
 */
namespace ElraRia.Pages
{
    public static class KeyTriggerControlProperty
    {
        public const string Trigger = nameof(Trigger);
    }
}
