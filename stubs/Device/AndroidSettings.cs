// Device stand-in: the phone's settings screen for the app. A registered setting keeps its
// default until the player changes it there; the values live in PlayerPrefs, where the game reads them.
using StandIn;
using UnityEngine;

public static class AndroidSettings
{
    public class ToggleSetting
    {
        public readonly string key;
        public readonly bool defaultValue;

        public ToggleSetting(string key, bool defaultValue)
        {
            this.key = key;
            this.defaultValue = defaultValue;
        }
    }

    /// <summary>A toggle that the settings screen confirms with an alert before it changes.</summary>
    public class ToggleAlertSetting : ToggleSetting
    {
        public ToggleAlertSetting(string key, bool defaultValue) : base(key, defaultValue)
        {
        }
    }

    public static void RegisterSetting(ToggleSetting setting)
    {
        if (!PlayerPrefs.HasKey(setting.key))
        {
            PlayerPrefs.SetInt(setting.key, setting.defaultValue ? 1 : 0);
        }
        Output.Line("AndroidSettings: " + setting.key + " = " + (PlayerPrefs.GetInt(setting.key) != 0 ? "on" : "off"));
    }

    /// <summary>The player turns a setting on or off on the device's settings screen.</summary>
    public static void Change(string key, bool value)
    {
        PlayerPrefs.SetInt(key, value ? 1 : 0);
        Output.Line("AndroidSettings: changed " + key + " = " + (value ? "on" : "off"));
    }
}
