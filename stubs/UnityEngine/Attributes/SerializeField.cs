// Stand-in for Unity's UnityEngine.SerializeField (not the engine): a private field Instantiate copies.
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute
	{
	}
}
