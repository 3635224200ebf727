// Stand-in for Unity's object model (Object, GameObject, Component, Transform, MonoBehaviour,
// Renderer, Material, Light, Camera, Texture2D, RectTransform, Canvas), written from Unity's
// public documentation. Nothing is drawn; the values are kept so the game and the player can
// read them back.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		public string name { get; set; } = string.Empty;
		internal bool destroyed;

		static bool isNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
		// A destroyed object compares equal to null, as in Unity.
		public static bool operator ==(Object a, Object b)
		{
			if (isNull(a) || isNull(b)) return isNull(a) && isNull(b);
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public override bool Equals(object o) { return ReferenceEquals(this, o); }
		public override int GetHashCode() { return base.GetHashCode(); }
		/// <summary>
		/// Gives only the name, while Unity's ToString adds the type in parentheses.
		/// </summary>
		public override string ToString() { return name; }

		// The game instantiates only GameObjects (its prefabs).
		public static T Instantiate<T>(T original) where T : Object
		{
			// A Component argument fails this cast and throws here, while Unity would clone the
			// component's object and return the copy's component.
			return (T)(Object)((GameObject)(Object)original).cloneTree(null, true);
		}
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			GameObject o = (GameObject)Instantiate(original);
			o.transform.position = position;
			o.transform.rotation = rotation;
			return o;
		}
		// Removal happens at the end of the frame, children with their parent.
		public static void Destroy(Object o)
		{
			if (o == null) return;
			Engine.destroyQueue.Add(o);
		}
		public static void DontDestroyOnLoad(Object o)
		{
			GameObject go = o as GameObject ?? ((Component)o).gameObject;
			while (go.transform.parent != null) go = go.transform.parent.gameObject;
			go.keepOnLoad = true;
		}
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool activeSelf = true;
		internal bool isAsset;
		internal bool keepOnLoad;
		public Transform transform { get; private set; }

		public GameObject() : this("New Game Object") { }
		public GameObject(string name)
		{
			this.name = name;
			isAsset = Engine.loadingAsset;
			transform = new Transform();
			transform.gameObject = this;
			components.Add(transform);
			if (!isAsset) Engine.objects.Add(this);
		}
		public GameObject gameObject { get { return this; } }
		public bool activeInHierarchy
		{
			get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}
		/// <summary>
		/// Only the flag changes. Unlike Unity, no OnEnable or OnDisable runs, and a behaviour
		/// added while its object was inactive is not woken when the object is activated.
		/// </summary>
		public void SetActive(bool value) { activeSelf = value; }

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		// AddComponent runs Awake at once, except while a scene is being built: then the scene's
		// loader wakes every object before any Start.
		public Component AddComponent(Type t)
		{
			Component c = (Component)Activator.CreateInstance(t);
			c.gameObject = this;
			components.Add(c);
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null && !isAsset && !Engine.loadingScene && activeInHierarchy) Engine.wake(mb);
			return c;
		}
		public T GetComponent<T>() where T : class
		{
			foreach (Component c in components) {
				if (c is T && !c.destroyed) return c as T;
			}
			return null;
		}
		/// <summary>
		/// Inactive objects are searched too, while Unity's default overload skips components on
		/// inactive objects.
		/// </summary>
		public T GetComponentInChildren<T>() where T : class
		{
			T found = GetComponent<T>();
			if (found != null) return found;
			foreach (Transform child in transform.children) {
				found = child.gameObject.GetComponentInChildren<T>();
				if (found != null) return found;
			}
			return null;
		}
		public static GameObject Find(string name)
		{
			foreach (GameObject go in Engine.objects.ToArray()) {
				if (go.name == name && !go.destroyed && go.activeInHierarchy) return go;
			}
			return null;
		}

		internal GameObject cloneTree(Transform parent, bool root)
		{
			bool wasAsset = Engine.loadingAsset;
			Engine.loadingAsset = false;
			GameObject copy = new GameObject(root ? name + "(Clone)" : name);
			Engine.loadingAsset = wasAsset;
			copy.activeSelf = activeSelf;
			copy.transform.position = transform.position;
			copy.transform.rotation = transform.rotation;
			copy.transform.localScale = transform.localScale;
			copy.transform.SetParent(parent);
			foreach (Component c in components) {
				if (c is Transform) continue;
				Component cc = c.copy();
				cc.gameObject = copy;
				copy.components.Add(cc);
				MonoBehaviour mb = cc as MonoBehaviour;
				if (mb != null) {
					mb.awoken = mb.started = false;
					if (!Engine.loadingScene && copy.activeInHierarchy) Engine.wake(mb);
				}
			}
			foreach (Transform child in transform.children) child.gameObject.cloneTree(copy.transform, false);
			return copy;
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }
		public T GetComponent<T>() where T : class { return gameObject.GetComponent<T>(); }
		public T GetComponentInChildren<T>() where T : class { return gameObject.GetComponentInChildren<T>(); }
		internal virtual Component copy() { return (Component)MemberwiseClone(); }
	}

	public class Transform : Component
	{
		internal readonly List<Transform> children = new List<Transform>();
		Transform parent_;
		// Positions and rotations are kept in world space; a new parent leaves them as they are.
		public Vector3 position { get; set; }
		public Quaternion rotation { get; set; } = Quaternion.identity;
		public Vector3 localScale { get; set; } = Vector3.one;
		public Transform parent { get { return parent_; } set { SetParent(value); } }
		public void SetParent(Transform p)
		{
			if (parent_ != null) parent_.children.Remove(this);
			parent_ = p;
			if (p != null) p.children.Add(this);
		}
		public int childCount { get { return children.Count; } }
		public Transform GetChild(int i) { return children[i]; }
		public Transform Find(string path)
		{
			Transform t = this;
			foreach (string part in path.Split('/')) {
				t = t.children.Find(c => c.gameObject.name == part && !c.gameObject.destroyed);
				if (t == null) return null;
			}
			return t;
		}
		public Transform FindChild(string path) { return Find(path); }
	}

	public class Behaviour : Component
	{
		public bool enabled { get; set; } = true;
	}

	public class YieldInstruction { }
	public class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal float resumeAt;
		internal int startFrame;
	}
	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, started;
		public static void print(object message) { Debug.Log(message); }
		// Runs the routine up to its first yield now; the engine resumes it after Update.
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			Coroutine c = new Coroutine();
			c.owner = this;
			c.routine = routine;
			if (Engine.step(c)) Engine.coroutines.Add(c);
			return c;
		}
	}

	public class Material
	{
		public readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
		public readonly Dictionary<string, float> floats = new Dictionary<string, float>();
		public readonly HashSet<string> keywords = new HashSet<string>();
		public readonly Dictionary<string, string> tags = new Dictionary<string, string>();
		public Vector2 mainTextureScale { get; set; } = Vector2.one;
		public int renderQueue { get; set; }
		public void SetColor(string n, Color c) { colors[n] = c; }
		public void SetFloat(string n, float f) { floats[n] = f; }
		public void SetInt(string n, int i) { floats[n] = i; }
		public void SetOverrideTag(string tag, string value) { tags[tag] = value; }
		public void EnableKeyword(string k) { keywords.Add(k); }
		public void DisableKeyword(string k) { keywords.Remove(k); }
		internal Material copy()
		{
			Material m = new Material();
			foreach (var kv in colors) m.colors[kv.Key] = kv.Value;
			foreach (var kv in floats) m.floats[kv.Key] = kv.Value;
			foreach (var kv in tags) m.tags[kv.Key] = kv.Value;
			m.keywords.UnionWith(keywords);
			m.mainTextureScale = mainTextureScale;
			m.renderQueue = renderQueue;
			return m;
		}
	}

	public class Renderer : Component
	{
		public Material material { get; set; } = new Material();
		// A clone's renderer gets its own material.
		internal override Component copy()
		{
			Renderer r = (Renderer)base.copy();
			r.material = material.copy();
			return r;
		}
	}

	public class Light : Behaviour
	{
		public float cookieSize { get; set; } = 10f;
	}

	public class Camera : Behaviour
	{
		public float orthographicSize { get; set; } = 5f;
		// Orthographic projection: the camera's right is screen x, its up is screen y, the origin is
		// the bottom-left corner.
		public Vector3 WorldToScreenPoint(Vector3 p)
		{
			// Projection is always orthographic here, while a Unity camera defaults to perspective
			// and uses orthographicSize only when set to orthographic.
			Vector3 v = Quaternion.Inverse(transform.rotation) * (p - transform.position);
			float h = Screen.height / 2f;
			return new Vector3(Screen.width / 2f + v.x / orthographicSize * h, h + v.y / orthographicSize * h, v.z);
		}
	}

	public class Canvas : Behaviour { }

	public class RectTransform : Component
	{
		public Vector2 sizeDelta { get; set; } = new Vector2(100, 30);
		public Rect rect { get { return new Rect(-sizeDelta.x / 2, -sizeDelta.y / 2, sizeDelta.x, sizeDelta.y); } }
	}

	public class Texture { }
	public enum TextureFormat { RGBA32 = 4 }
	public class Texture2D : Texture
	{
		public readonly int width, height;
		Color32[] pixels;
		public Texture2D(int width, int height, TextureFormat format, bool mipChain)
		{
			this.width = width;
			this.height = height;
			pixels = new Color32[width * height];
		}
		public void SetPixels32(Color32[] colors) { pixels = (Color32[])colors.Clone(); }
		// Nothing is uploaded: there is no renderer.
		public void Apply() { }
	}
}
