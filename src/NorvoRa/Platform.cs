/*
 * Platforms the app can target; Unknown comes first, so it is the enum's default value, 0.
 */
namespace NorvoRa
{
    public enum Platform
    {
        Unknown,
        iOS,
        GooglePlay,
        Kindle,
        KindleFreeTime,
        WindowsStore,
        WindowsPhone,
        AmazonTeal,
        SmartEducation,
        Leapfrog,
        Putao,
        Thales,
        Bemobi,
        Fingerprint,
        Ziosk
    }
}
