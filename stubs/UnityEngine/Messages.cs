// Stand-in for the Unity engine: messages found by name on a script, as the engine calls them.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
	internal static class Messages {
		static readonly Dictionary<(Type, string), MethodInfo[]> cache = new Dictionary<(Type, string), MethodInfo[]>();

		internal static MethodInfo[] Find(Type type, string name) {
			MethodInfo[] found;
			if (cache.TryGetValue((type, name), out found)) return found;
			var list = new List<MethodInfo>();
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (m.Name == name && !list.Exists(o => o.GetBaseDefinition() == m.GetBaseDefinition())) list.Add(m);
			cache[(type, name)] = found = list.ToArray();
			return found;
		}

		static bool Fits(ParameterInfo[] parameters, object[] args) {
			if (parameters.Length == 0) return true;
			if (parameters.Length != args.Length) return false;
			for (int i = 0; i < args.Length; i++) {
				Type p = parameters[i].ParameterType;
				if (p.IsByRef) p = p.GetElementType();
				if (args[i] == null ? p.IsValueType : !p.IsInstanceOfType(args[i])) return false;
			}
			return true;
		}

		internal static bool Invoke(object target, MethodInfo method, object[] args) {
			try {
				method.Invoke(target, method.GetParameters().Length == 0 ? null : args);
			} catch (TargetInvocationException e) {
				Debug.LogError(e.InnerException.GetType().Name + " in " + method.DeclaringType.Name + "." + method.Name + ": " + e.InnerException.Message + "\n" + e.InnerException.StackTrace);
			}
			return true;
		}

		internal static bool Call(MonoBehaviour script, string name, params object[] args) {
			bool called = false;
			foreach (MethodInfo m in Find(script.GetType(), name))
				if (Fits(m.GetParameters(), args)) called |= Invoke(script, m, args);
			return called;
		}

		internal static bool Send(GameObject go, string name, params object[] args) {
			bool called = false;
			foreach (Component c in go.components.ToArray()) {
				var script = c as MonoBehaviour;
				if (script != null && !script.destroyed) called |= Call(script, name, args);
			}
			return called;
		}
	}
}
