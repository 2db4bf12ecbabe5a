/*
 * Marker property attribute with no data; only its presence on a field matters.
 */
using UnityEngine;

public class ClipToStringDrawerAttribute : PropertyAttribute { }
