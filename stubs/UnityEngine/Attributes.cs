// Part of the engine stand-in: a plain replacement for the Unity engine (no rendering).
// The attributes scripts put on their classes and fields. SerializeField and HideInInspector
// decide what Instantiate copies and what the blank fill fills.
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
	[AttributeUsage(AttributeTargets.Class)] public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }
}
