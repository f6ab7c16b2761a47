// Part of the Unity engine stand-in: objects, game objects, components, transforms and behaviours.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Player")]

namespace UnityEngine
{
	[Flags]
	public enum HideFlags { HideInHierarchy = 1, HideAndDontSave = 13 }

	public class Object
	{
		static int _nextId;
		int _id = ++_nextId;
		internal bool destroyed;

		public virtual string name { get; set; }
		public HideFlags hideFlags { get; set; }

		public int GetInstanceID() { return _id; }

		// Unity destroys at the end of the frame; here it happens at once.
		public static void Destroy(Object obj)
		{
			if ((object)obj != null && !obj.destroyed)
				obj.OnDestroyed();
		}
		public static void DestroyImmediate(Object obj) { Destroy(obj); }
		public static void DestroyObject(Object obj) { Destroy(obj); }

		internal virtual void OnDestroyed() { destroyed = true; }

		public static Object Instantiate(Object original)
		{
			if ((object)original == null)
				throw new ArgumentException("The thing you want to instantiate is null.");
			return original.Clone();
		}

		internal virtual Object Clone() { return Copy(); }

		internal Object Copy()
		{
			Object copy = (Object)MemberwiseClone();
			copy._id = ++_nextId;
			return copy;
		}

		public static bool operator ==(Object x, Object y)
		{
			bool xn = (object)x == null || x.destroyed, yn = (object)y == null || y.destroyed;
			return xn || yn ? xn && yn : ReferenceEquals(x, y);
		}
		public static bool operator !=(Object x, Object y) { return !(x == y); }

		public override bool Equals(object o) { return o is Object ? this == (Object)o : o == null && destroyed; }
		public override int GetHashCode() { return _id; }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }
	}

	public sealed class GameObject : Object
	{
		// Every game object not destroyed, for Find and for the player's frames.
		internal static readonly List<GameObject> all = new List<GameObject>();

		internal readonly List<Component> components = new List<Component>();
		bool _activeSelf = true;

		public int layer { get; set; }
		public Transform transform { get; private set; }
		public GameObject gameObject { get { return this; } }

		public GameObject() : this("New Game Object") { }
		public GameObject(string name)
		{
			this.name = name;
			all.Add(this);
			transform = new Transform();
			Attach(transform);
		}
		public bool activeInHierarchy
		{
			get { return _activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}

		public void SetActive(bool value)
		{
			// Only Awake is sent here; Unity also sends OnEnable or OnDisable to the behaviours
			// whose active state changes.
			_activeSelf = value;
			if (activeInHierarchy)
				AwakeAll(this);
		}

		static void AwakeAll(GameObject g)
		{
			foreach (Component c in g.components.ToArray())
				if (c is MonoBehaviour)
					((MonoBehaviour)c).AwakeOnce();
			foreach (Transform child in g.transform.children.ToArray())
				if (child.gameObject._activeSelf)
					AwakeAll(child.gameObject);
		}

		void Attach(Component c)
		{
			c.gameObject = this;
			components.Add(c);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type type)
		{
			Component c = (Component)Activator.CreateInstance(type, true);
			Attach(c);
			// Only Awake is sent in this stub; Unity also sends OnEnable to an enabled behaviour
			// added to an active object.
			if (c is MonoBehaviour && activeInHierarchy)
				((MonoBehaviour)c).AwakeOnce();
			return c;
		}

		// The class name is looked up in UnityEngine and then in every loaded assembly.
		public Component AddComponent(string className)
		{
			Type type = Type.GetType("UnityEngine." + className);
			if (type == null)
				foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
					if ((type = a.GetType(className)) != null)
						break;
			return type == null ? null : AddComponent(type);
		}

		public T GetComponent<T>() where T : Component
		{
			foreach (Component c in components)
				if (c is T t)
					return t;
			return null;
		}

		public T[] GetComponents<T>() where T : Component
		{
			List<T> list = new List<T>();
			foreach (Component c in components)
				if (c is T t)
					list.Add(t);
			return list.ToArray();
		}

		// Those of this object and its active descendants.
		public T[] GetComponentsInChildren<T>() where T : Component
		{
			List<T> list = new List<T>();
			Collect(this, list);
			return list.ToArray();
		}

		static void Collect<T>(GameObject g, List<T> list) where T : Component
		{
			if (!g.activeInHierarchy)
				return;
			list.AddRange(g.GetComponents<T>());
			foreach (Transform child in g.transform.children)
				Collect(child.gameObject, list);
		}

		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public ParticleEmitter particleEmitter { get { return GetComponent<ParticleEmitter>(); } }

		// Finds an active game object by name, or by a path of names separated by '/'.
		public static GameObject Find(string name)
		{
			string[] path = name.TrimStart('/').Split('/');
			foreach (GameObject g in all)
			{
				if (g.name != path[path.Length - 1] || !g.activeInHierarchy)
					continue;
				Transform t = g.transform;
				int i = path.Length - 1;
				while (i > 0 && t.parent != null && t.parent.name == path[i - 1])
				{
					t = t.parent;
					i--;
				}
				if (i == 0 && (!name.StartsWith("/") || t.parent == null))
					return g;
			}
			return null;
		}

		internal override void OnDestroyed()
		{
			base.OnDestroyed();
			foreach (Transform child in transform.children.ToArray())
				Destroy(child.gameObject);
			transform.parent = null;
			// The components are marked destroyed without any OnDestroy message, unlike Unity,
			// which sends one to each MonoBehaviour.
			foreach (Component c in components.ToArray())
				c.destroyed = true;
			components.Clear();
			all.Remove(this);
		}

		internal override Object Clone()
		{
			// The copy keeps the original's name in this stub; Unity's Instantiate appends "
			// (Clone)" to it.
			GameObject copy = new GameObject(name);
			copy.layer = layer;
			copy.hideFlags = hideFlags;
			copy._activeSelf = _activeSelf;
			Transform t = copy.transform;
			t.localPosition = transform.localPosition;
			t.localRotation = transform.localRotation;
			t.localScale = transform.localScale;
			foreach (Component c in components)
			{
				if (c is Transform)
					continue;
				// A memberwise copy, so fields that refer to objects inside the original hierarchy
				// still refer to the originals, whereas Unity points such references at the
				// matching copies.
				Component cc = (Component)c.Copy();
				MonoBehaviour m = cc as MonoBehaviour;
				if (m != null)
				{
					m.awoken = false;
					m.started = false;
				}
				copy.Attach(cc);
			}
			foreach (Transform child in transform.children)
			{
				GameObject cg = (GameObject)child.gameObject.Clone();
				cg.transform.SetParentLocal(t);
			}
			foreach (Component c in copy.components.ToArray())
				if (c is MonoBehaviour && copy.activeInHierarchy)
					((MonoBehaviour)c).AwakeOnce();
			return copy;
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
		public Transform transform { get { return gameObject.transform; } }
		public Renderer renderer { get { return gameObject.renderer; } }

		internal override void OnDestroyed()
		{
			// Destroying a Transform destroys its whole game object in this stub; Unity refuses to
			// destroy a Transform and logs an error instead.
			if (this is Transform)
			{
				Destroy(gameObject);
				return;
			}
			base.OnDestroyed();
			gameObject.components.Remove(this);
		}

		// Instantiating a component copies its whole game object, as Unity does.
		internal override Object Clone()
		{
			GameObject g = (GameObject)gameObject.Clone();
			return g.components[gameObject.components.IndexOf(this)];
		}
	}

	public class Behaviour : Component
	{
		/// <summary>
		/// A plain property in this stub: changing it sends no OnEnable or OnDisable, which Unity
		/// sends to MonoBehaviours.
		/// </summary>
		public bool enabled { get; set; } = true;
	}

	public class MonoBehaviour : Behaviour
	{
		static readonly Dictionary<(Type, string), MethodInfo> _messages = new Dictionary<(Type, string), MethodInfo>();

		internal bool awoken, started;

		internal void AwakeOnce()
		{
			if (awoken)
				return;
			awoken = true;
			SendMessage("Awake");
		}

		// Calls the parameterless method of that name, of any visibility, as Unity's messages do; false if there is none.
		internal bool SendMessage(string methodName)
		{
			MethodInfo method = FindMessage(GetType(), methodName);
			if (method == null)
				return false;
			try
			{
				method.Invoke(this, null);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
			}
			return true;
		}

		internal static MethodInfo FindMessage(Type type, string methodName)
		{
			lock (_messages)
			{
				if (_messages.TryGetValue((type, methodName), out MethodInfo found))
					return found;
				for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
					found = t.GetMethod(methodName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				_messages[(type, methodName)] = found;
				return found;
			}
		}
	}

	public class Transform : Component, IEnumerable
	{
		Transform _parent;
		internal readonly List<Transform> children = new List<Transform>();

		public Vector3 localPosition { get; set; }
		public Quaternion localRotation { get; set; } = Quaternion.identity;
		public Vector3 localScale { get; set; } = Vector3.one;

		// Keeps the world pose, as Unity does.
		public Transform parent
		{
			get { return _parent; }
			set
			{
				Vector3 p = position;
				Quaternion r = rotation;
				Vector3 s = lossyScale;
				SetParentLocal(value);
				position = p;
				rotation = r;
				Vector3 ps = value == null ? Vector3.one : value.lossyScale;
				localScale = new Vector3(s.x / ps.x, s.y / ps.y, s.z / ps.z);
			}
		}

		internal void SetParentLocal(Transform value)
		{
			if (_parent != null)
				_parent.children.Remove(this);
			_parent = value;
			if (value != null)
				value.children.Add(this);
		}

		public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }

		public Matrix4x4 localToWorldMatrix
		{
			get
			{
				Matrix4x4 m = Matrix4x4.TRS(localPosition, localRotation, localScale);
				return _parent == null ? m : _parent.localToWorldMatrix * m;
			}
		}
		public Matrix4x4 worldToLocalMatrix { get { return localToWorldMatrix.inverse; } }

		public Vector3 position
		{
			get { return _parent == null ? localPosition : _parent.localToWorldMatrix.MultiplyPoint3x4(localPosition); }
			set { localPosition = _parent == null ? value : _parent.worldToLocalMatrix.MultiplyPoint3x4(value); }
		}

		public Quaternion rotation
		{
			get { return _parent == null ? localRotation : _parent.rotation * localRotation; }
			set { localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value; }
		}

		public Vector3 lossyScale
		{
			get { return _parent == null ? localScale : Vector3.Scale(_parent.lossyScale, localScale); }
		}

		public Vector3 localEulerAngles { get { return localRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }

		public Vector3 forward { get { return rotation * Vector3.forward; } }
		public Vector3 up { get { return rotation * Vector3.up; } }
		public Vector3 right { get { return rotation * Vector3.right; } }

		public Vector3 TransformDirection(Vector3 direction) { return rotation * direction; }
		public Vector3 InverseTransformDirection(Vector3 direction) { return Quaternion.Inverse(rotation) * direction; }
		public Vector3 TransformPoint(Vector3 point) { return localToWorldMatrix.MultiplyPoint3x4(point); }
		public Vector3 InverseTransformPoint(Vector3 point) { return worldToLocalMatrix.MultiplyPoint3x4(point); }

		public void LookAt(Vector3 worldPosition, Vector3 worldUp)
		{
			Vector3 d = worldPosition - position;
			if (d != Vector3.zero)
				rotation = Quaternion.LookRotation(d, worldUp);
		}

		// Unity 4's obsolete form: about a world axis through its own position, the angle in radians.
		public void RotateAround(Vector3 axis, float angle) { rotation = Quaternion.AngleAxis(angle * Mathf.Rad2Deg, axis) * rotation; }
	}

	public class UnityException : Exception
	{
		public UnityException(string message) : base(message) { }
	}

	public class MissingComponentException : Exception { }

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class AddComponentMenu : Attribute
	{
		public AddComponentMenu(string menuName) { }
	}
}
