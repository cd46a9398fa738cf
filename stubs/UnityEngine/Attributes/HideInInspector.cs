// Stand-in for Unity's UnityEngine.HideInInspector (not the engine): editor display hint, no effect here.
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HideInInspector : Attribute
	{
	}
}
