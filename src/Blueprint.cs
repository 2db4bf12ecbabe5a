/*
 * Empty ScriptableObject base that every blueprint asset derives from.
 */
using UnityEngine;

public class Blueprint : ScriptableObject
{
}
