/*
 * Declares a Unity component that adds no fields, methods or behaviour.
 */
using UnityEngine;

public class OtherController : MonoBehaviour
{
}
