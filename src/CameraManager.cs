/*
 * Exposes GUI and main camera references through a SingleBehaviour component.
 */
using UnityEngine;

public class CameraManager : SingleBehaviour<CameraManager> {

    public Camera guiCamera;
    public Camera mainCamera;
}
