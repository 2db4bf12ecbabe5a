/*
 * Scene component base that gives each scene audio hub a general AudioHub reference.
 */
using UnityEngine;

public class SceneAudioHub : MonoBehaviour
{
    public AudioHub general;
}
