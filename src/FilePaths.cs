/*
 * Builds the save-file and chart-screenshot locations inside an application folder under Unity's
 * persistent data path, joined with forward slashes.
 */
using UnityEngine;

/// <summary>
/// File paths.
/// </summary>
public static class FilePaths
{
    #region Application
    public static string ApplicationSaveData()
    {
        return Application.persistentDataPath + "/application/application.data";
    }
    #endregion

    public static string ChartScreenshot() {
        return Application.persistentDataPath + "/application/chartscreenshot.png";
    }
}
