/*
 * Exposes one static, reassignable string field whose value starts as "Descriptor".
 */
namespace ElraRia.Pages
{
    public static class BoardImuControlProperty
    {
        public static string Descriptor = "Descriptor";
    }
}
