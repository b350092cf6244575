/*
 * Declares an empty MonoBehaviour, so attaching it only tags a GameObject with this type.
 */
using UnityEngine;

public class GolfTee : MonoBehaviour
{
}
