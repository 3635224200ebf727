// Stand-in for the Unity player's run time: the scene, the MonoBehaviour life cycle, coroutines,
// Time, Input, Screen, Application, QualitySettings, Debug and Resources, written from Unity's
// public documentation. Engine is the host side that a real player hides: the example player
// builds scenes through sceneBuilder and drives Frame; the renderer is not rebuilt.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<Object> destroyQueue = new List<Object>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static bool loadingScene, loadingAsset;
		internal static int pendingLevel = -1;
		static float fixedTime;
		static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();

		// Builds scene N; set by the player.
		public static Action<int> sceneBuilder;
		public static int loadedLevel { get; private set; } = -1;
		// The frame at whose end the last scene loaded; its Starts run in the next frame.
		public static int loadFrame { get; private set; }
		public static bool quitRequested { get; internal set; }

		// The live scene objects, persistent ones included; prefabs are assets and not listed.
		public static List<GameObject> SceneObjects()
		{
			return objects.FindAll(o => !o.destroyed);
		}

		static List<MonoBehaviour> behaviours()
		{
			List<MonoBehaviour> list = new List<MonoBehaviour>();
			foreach (GameObject go in objects.ToArray()) {
				foreach (Component c in go.components.ToArray()) {
					if (c is MonoBehaviour) list.Add((MonoBehaviour)c);
				}
			}
			return list;
		}
		static bool live(MonoBehaviour b)
		{
			return !b.destroyed && !b.gameObject.destroyed && b.gameObject.activeInHierarchy && b.enabled;
		}

		// Calls a message such as Update on a behaviour that defines it; an exception is logged and
		// the loop goes on, as in Unity.
		internal static void send(MonoBehaviour b, string message)
		{
			MethodInfo m = find(b.GetType(), message);
			if (m == null) return;
			try {
				m.Invoke(b, null);
			} catch (TargetInvocationException e) {
				Debug.Log(e.InnerException);
			}
		}
		static MethodInfo find(Type t, string message)
		{
			string key = t.FullName + ":" + message;
			MethodInfo m;
			if (methods.TryGetValue(key, out m)) return m;
			for (Type s = t; m == null && s != null && s != typeof(MonoBehaviour); s = s.BaseType) {
				m = s.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
			}
			methods[key] = m;
			return m;
		}
		internal static void wake(MonoBehaviour b)
		{
			b.awoken = true;
			send(b, "Awake");
			if (b.enabled) send(b, "OnEnable");
		}

		// Loads a scene now: every object not kept by DontDestroyOnLoad goes, the builder makes the
		// new ones, then each new behaviour gets Awake and OnEnable before any Start.
		public static void LoadLevel(int level)
		{
			foreach (GameObject go in objects.ToArray()) {
				GameObject root = go;
				while (root.transform.parent != null) root = root.transform.parent.gameObject;
				if (!root.keepOnLoad) destroyNow(go);
			}
			loadingScene = true;
			try {
				sceneBuilder(level);
			} finally {
				loadingScene = false;
			}
			loadedLevel = level;
			loadFrame = Time.frameCount;
			foreach (MonoBehaviour b in behaviours()) {
				if (!b.awoken && live(b)) wake(b);
			}
		}

		// One frame: Start for new behaviours, FixedUpdate at the fixed rate, Update, coroutines,
		// then the end of the frame: destroyed objects go and a requested scene loads.
		public static void Frame(float dt)
		{
			Time.deltaTime = dt;
			Time.time += dt;
			Time.frameCount++;
			List<MonoBehaviour> bs = behaviours();
			foreach (MonoBehaviour b in bs) {
				if (!live(b)) continue;
				if (!b.awoken) wake(b);
				if (!b.started) {
					b.started = true;
					send(b, "Start");
				}
			}
			for (int i = 0; i < 5 && fixedTime + Time.fixedDeltaTime <= Time.time; i++) {
				fixedTime += Time.fixedDeltaTime;
				foreach (MonoBehaviour b in bs) {
					if (b.started && live(b)) send(b, "FixedUpdate");
				}
			}
			if (fixedTime + Time.fixedDeltaTime <= Time.time) fixedTime = Time.time;
			foreach (MonoBehaviour b in bs) {
				if (b.started && live(b)) send(b, "Update");
			}
			foreach (Coroutine c in coroutines.ToArray()) {
				if (!live(c.owner)) {
					coroutines.Remove(c);
				} else if (Time.time >= c.resumeAt && Time.frameCount > c.startFrame) {
					if (!step(c)) coroutines.Remove(c);
				}
			}
			while (destroyQueue.Count > 0) {
				Object[] list = destroyQueue.ToArray();
				destroyQueue.Clear();
				foreach (Object o in list) destroyNow(o);
			}
			if (pendingLevel >= 0) {
				int level = pendingLevel;
				pendingLevel = -1;
				LoadLevel(level);
			}
			Input.endFrame();
		}

		// Runs a coroutine to its next yield; false when it has ended.
		internal static bool step(Coroutine c)
		{
			c.startFrame = Time.frameCount;
			try {
				if (!c.routine.MoveNext()) return false;
			} catch (Exception e) {
				Debug.Log(e);
				return false;
			}
			WaitForSeconds w = c.routine.Current as WaitForSeconds;
			c.resumeAt = Time.time + (w != null ? w.seconds : 0f);
			return true;
		}

		static void destroyNow(Object o)
		{
			if (o.destroyed) return;
			GameObject go = o as GameObject;
			if (go == null) {
				Component c = (Component)o;
				c.destroyed = true;
				c.gameObject.components.Remove(c);
				return;
			}
			foreach (Transform child in go.transform.children.ToArray()) destroyNow(child.gameObject);
			go.destroyed = true;
			foreach (Component c in go.components) c.destroyed = true;
			go.transform.SetParent(null);
			objects.Remove(go);
		}

		// Sends OnApplicationQuit to every live behaviour.
		public static void Quit()
		{
			foreach (MonoBehaviour b in behaviours()) {
				if (live(b)) send(b, "OnApplicationQuit");
			}
		}

		public static void PressKey(KeyCode k) { Input.down.Add(k); }
		public static void HoldKey(KeyCode k) { Input.held.Add(k); Input.down.Add(k); }
		public static void ReleaseKey(KeyCode k) { Input.held.Remove(k); }
		public static void Scroll(float d) { Input.scroll = d; }
		public static void MoveMouse(float x, float y)
		{
			Input.dx = (x - Input.mousePosition.x) * 0.1f;
			Input.dy = (y - Input.mousePosition.y) * 0.1f;
			Input.mousePosition = new Vector3(x, y, 0);
		}
	}

	public static class Time
	{
		public static float deltaTime { get; internal set; }
		public static float time { get; internal set; }
		public static int frameCount { get; internal set; }
		public static float fixedDeltaTime { get; set; } = 0.02f;
	}

	public enum KeyCode
	{
		None, Backspace, Tab, Return, Escape, Space,
		Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		UpArrow, DownArrow, RightArrow, LeftArrow, LeftShift, RightShift, LeftControl, RightControl,
		Mouse0, Mouse1, Mouse2
	}

	public struct Touch
	{
		public int tapCount;
		public Vector2 position;
	}

	public static class Input
	{
		internal static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
		internal static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
		internal static float scroll, dx, dy;
		public static Vector3 mousePosition { get; internal set; }
		public static bool touchSupported { get { return false; } }
		public static int touchCount { get { return 0; } }
		public static Touch GetTouch(int index) { return new Touch(); }
		public static bool GetKeyDown(KeyCode k) { return down.Contains(k); }
		public static bool GetKey(KeyCode k) { return held.Contains(k) || down.Contains(k); }
		public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
		// The only virtual button the game asks for is "Pause", mapped to Escape.
		public static bool GetButtonDown(string button) { return button == "Pause" && GetKeyDown(KeyCode.Escape); }
		public static float GetAxis(string axis)
		{
			if (axis == "Mouse X") return dx;
			if (axis == "Mouse Y") return dy;
			if (axis == "Mouse ScrollWheel") return scroll;
			return 0f;
		}
		internal static void endFrame()
		{
			down.Clear();
			scroll = dx = dy = 0f;
		}
	}

	public static class Screen
	{
		public static int width { get { return 1280; } }
		public static int height { get { return 720; } }
	}

	public static class QualitySettings
	{
		public static int vSyncCount { get; set; }
	}

	public static class Application
	{
		public static bool runInBackground { get; set; }
		public static int targetFrameRate { get; set; } = -1;
		// The level loads at the end of the frame.
		public static void LoadLevel(int index) { Engine.pendingLevel = index; }
		public static void Quit() { Engine.quitRequested = true; }

		// Nothing is rendered, so the screenshot is a blank (black) PNG of the screen's size.
		public static void CaptureScreenshot(string filename, int superSize)
		{
			int w = Screen.width * Math.Max(1, superSize), h = Screen.height * Math.Max(1, superSize);
			MemoryStream data = new MemoryStream();
			using (ZLibStream z = new ZLibStream(data, CompressionLevel.Optimal, true)) z.Write(new byte[(w + 1) * h]);
			using (FileStream f = File.Create(filename)) {
				f.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
				MemoryStream head = new MemoryStream();
				head.Write(bigEndian(w));
				head.Write(bigEndian(h));
				head.Write(new byte[] { 8, 0, 0, 0, 0 });
				chunk(f, "IHDR", head.ToArray());
				chunk(f, "IDAT", data.ToArray());
				chunk(f, "IEND", new byte[0]);
			}
			Debug.Log("screenshot written: " + filename);
		}
		static byte[] bigEndian(int v) { return new byte[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v }; }
		static void chunk(Stream s, string type, byte[] data)
		{
			byte[] body = new byte[4 + data.Length];
			System.Text.Encoding.ASCII.GetBytes(type).CopyTo(body, 0);
			data.CopyTo(body, 4);
			uint crc = 0xFFFFFFFF;
			foreach (byte b in body) {
				crc ^= b;
				for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
			}
			s.Write(bigEndian(data.Length));
			s.Write(body);
			s.Write(bigEndian((int)~crc));
		}
	}

	public static class Debug
	{
		public static void Log(object message) { Console.Error.WriteLine(message); }
		public static void DrawLine(Vector3 start, Vector3 end) { }
	}

	// Prefabs are text files under Resources/ beside the program, a line each object:
	// "PATH COMPONENT..." where PATH is "." for the root or a child path such as Head/REye.
	public static class Resources
	{
		static readonly Dictionary<string, GameObject> loaded = new Dictionary<string, GameObject>();
		public static Object Load(string path)
		{
			GameObject root;
			if (loaded.TryGetValue(path, out root)) return root;
			string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".txt");
			if (!File.Exists(file)) return null;
			Engine.loadingAsset = true;
			try {
				root = new GameObject(Path.GetFileName(path));
				foreach (string line in File.ReadAllLines(file)) {
					string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
					if (words.Length == 0) continue;
					Transform t = root.transform;
					if (words[0] != ".") {
						foreach (string part in words[0].Split('/')) {
							Transform child = t.Find(part);
							if (child == null) {
								child = new GameObject(part).transform;
								child.SetParent(t);
							}
							t = child;
						}
					}
					for (int i = 1; i < words.Length; i++) {
						Type type = typeof(Object).Assembly.GetType("UnityEngine." + words[i]) ?? typeof(Object).Assembly.GetType("UnityEngine.UI." + words[i]);
						t.gameObject.AddComponent(type);
					}
				}
			} finally {
				Engine.loadingAsset = false;
			}
			loaded[path] = root;
			return root;
		}
	}
}
