/*
 * A callback that takes a touch's index, its TouchType and a Vector3 position.
 */
using UnityEngine;

public delegate void TouchEventDelegate(int touchIndex, TouchType type, Vector3 position);
