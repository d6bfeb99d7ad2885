// Stand-in for the Unity engine: the script attributes the game uses.
using System;

namespace UnityEngine {
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class RequireComponent : Attribute {
		public Type[] types;
		public RequireComponent(Type type) { types = new[] { type }; }
	}
	[AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute {}
	[AttributeUsage(AttributeTargets.Field)] public class HideInInspector : Attribute {}
	/// <summary>
	/// This stub drops the header text, unlike Unity's HeaderAttribute, which keeps it in a header
	/// field.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) {} }
	[AttributeUsage(AttributeTargets.Class)] public class ExecuteInEditMode : Attribute {}
	[AttributeUsage(AttributeTargets.Method)] public class RPC : Attribute {}
}
