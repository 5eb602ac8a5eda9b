/*
 * Holds one constant whose value is its own identifier via nameof.
 */
namespace ElraRia.Pages
{
    public static class MotionLinkControlProperty
    {
        public const string MotionLinks = nameof(MotionLinks);
    }
}
