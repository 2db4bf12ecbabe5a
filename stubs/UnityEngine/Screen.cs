// Engine stand-in: the device screen, sized by the driver.
namespace UnityEngine
{
    public static class Screen
    {
        public static int width { get; set; } = 900;

        public static int height { get; set; } = 1400;

        public static float dpi { get; set; } = 320f;
    }
}
