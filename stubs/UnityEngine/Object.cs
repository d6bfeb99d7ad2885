// Stand-in for the Unity engine: Object, with destroy, find and Instantiate (a copy of the whole hierarchy).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
	public class Object {
		[NonSerialized] internal bool destroyed;
		[NonSerialized] string objectName = "";

		public virtual string name { get { return objectName; } set { objectName = value; } }

		static bool IsNull(Object o) { return (object)o == null || o.destroyed; }
		public static bool operator ==(Object a, Object b) {
			if (IsNull(a) || IsNull(b)) return IsNull(a) && IsNull(b);
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !IsNull(o); }
		public override bool Equals(object o) { return ReferenceEquals(this, o) || (o == null && destroyed); }
		public override int GetHashCode() { return base.GetHashCode(); }

		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void Destroy(Object obj, float t) {
			if (!IsNull(obj)) FrameLoop.ScheduleDestroy(obj, Time.time + t);
		}
		public static void DestroyImmediate(Object obj) { if (!IsNull(obj)) obj.DestroyNow(); }
		internal virtual void DestroyNow() { destroyed = true; }
		/// <summary>
		/// Does nothing in this stub; Unity keeps the target alive across scene loads.
		/// </summary>
		public static void DontDestroyOnLoad(Object target) {}

		public static Object[] FindObjectsOfType(Type type) {
			var found = new List<Object>();
			foreach (GameObject go in GameObject.all.ToArray()) {
				if (go.isPrefab || go.destroyed || !go.activeInHierarchy) continue;
				if (type.IsInstanceOfType(go)) found.Add(go);
				foreach (Component c in go.components) if (!c.destroyed && type.IsInstanceOfType(c)) found.Add(c);
			}
			return found.ToArray();
		}
		public static Object FindObjectOfType(Type type) {
			Object[] found = FindObjectsOfType(type);
			return found.Length > 0 ? found[0] : null;
		}

		public static Object Instantiate(Object original) { return Instantiate(original, null, null, null); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Instantiate(original, position, rotation, null); }

		internal static Object Instantiate(Object original, Vector3? position, Quaternion? rotation, Action<GameObject> beforeAwake) {
			GameObject root = original as GameObject ?? ((Component)original).gameObject;
			var map = new Dictionary<Object, Object>();
			GameObject copy;
			GameObject.wakeSuspended++;
			try {
				copy = CopyHierarchy(root, null, map);
				copy.name = root.name + "(Clone)";
				foreach (var pair in map) {
					if (pair.Key is Component) CopyFields(pair.Key, pair.Value, map);
				}
			} finally {
				GameObject.wakeSuspended--;
			}
			if (position.HasValue) copy.transform.position = position.Value;
			if (rotation.HasValue) copy.transform.rotation = rotation.Value;
			if (beforeAwake != null) beforeAwake(copy);
			copy.WakeTree();
			return original is GameObject ? copy : map[original];
		}

		static GameObject CopyHierarchy(GameObject source, Transform parent, Dictionary<Object, Object> map) {
			var copy = new GameObject(source.name);
			map[source] = copy;
			copy.tag = source.tag;
			copy.layer = source.layer;
			copy.activeSelfField = source.activeSelf;
			if (parent != null) copy.transform.SetParentLocal(parent);
			foreach (Component c in source.components) {
				if (c.destroyed) continue;
				if (c is Transform) { map[c] = copy.transform; continue; }
				map[c] = copy.AddComponentInternal(c.GetType(), false);
			}
			foreach (Transform child in source.transform) CopyHierarchy(child.gameObject, copy.transform, map);
			return copy;
		}

		static readonly Dictionary<Type, FieldInfo[]> copiedFields = new Dictionary<Type, FieldInfo[]>();
		static readonly Assembly engine = typeof(Object).Assembly;

		static FieldInfo[] FieldsToCopy(Type type) {
			FieldInfo[] fields;
			if (copiedFields.TryGetValue(type, out fields)) return fields;
			var list = new List<FieldInfo>();
			for (Type t = type; t != typeof(Component) && t != typeof(Object) && t != null; t = t.BaseType) {
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if ((f.Attributes & FieldAttributes.NotSerialized) != 0 || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
					if (t.Assembly == engine || f.IsPublic || f.IsDefined(typeof(SerializeField), false)) list.Add(f);
				}
			}
			copiedFields[type] = fields = list.ToArray();
			return fields;
		}

		static void CopyFields(object source, object target, Dictionary<Object, Object> map) {
			foreach (FieldInfo f in FieldsToCopy(source.GetType()))
				f.SetValue(target, f.FieldType == typeof(string) ? f.GetValue(source) ?? "" : CopyValue(f.GetValue(source), map));
		}

		static object CopyValue(object value, Dictionary<Object, Object> map) {
			if (value == null || value is string || value.GetType().IsPrimitive || value.GetType().IsEnum) return value;
			Object obj = value as Object;
			if ((object)obj != null) {
				Object mapped;
				return map.TryGetValue(obj, out mapped) ? mapped : obj;
			}
			Type type = value.GetType();
			if (type.IsArray) {
				var source = (Array)value;
				Array copy = Array.CreateInstance(type.GetElementType(), source.Length);
				for (int i = 0; i < source.Length; i++) copy.SetValue(CopyValue(source.GetValue(i), map), i);
				return copy;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) {
				var copy = (IList)Activator.CreateInstance(type);
				foreach (object item in (IList)value) copy.Add(CopyValue(item, map));
				return copy;
			}
			if (type.IsDefined(typeof(SerializableAttribute), false) && !type.IsValueType && type.Assembly != typeof(object).Assembly) {
				object copy = Activator.CreateInstance(type, true);
				CopyFields(value, copy, map);
				return copy;
			}
			// Any other reference type, such as a Dictionary or HashSet in a public field, is
			// shared between original and clone here; Unity does not serialize such types, so its
			// clone keeps the value its own field initializer set.
			return value;
		}
	}
}
