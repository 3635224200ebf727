// Stand-in for Unity's UI (UnityEngine.UI, UnityEngine.EventSystems, UnityEngine.Events): the
// values are kept and the handlers a scene wires are called; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	public class UnityEvent
	{
		readonly List<UnityAction> calls = new List<UnityAction>();
		public void AddListener(UnityAction call) { calls.Add(call); }
		public void Invoke() { foreach (UnityAction a in calls.ToArray()) a(); }
		// The names of the wired methods, so a player can find a button by its handler.
		public List<string> Handlers() { return calls.ConvertAll(a => a.Method.Name); }
	}

	public class UnityEvent<T0>
	{
		readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();
		public void AddListener(UnityAction<T0> call) { calls.Add(call); }
		public void Invoke(T0 arg0) { foreach (UnityAction<T0> a in calls.ToArray()) a(arg0); }
	}
}

namespace UnityEngine.UI
{
	using UnityEngine.Events;

	public class Text : Behaviour
	{
		public string text { get; set; } = string.Empty;
		public int fontSize { get; set; } = 14;
		// No font is laid out: each character is taken as half the font size wide.
		public float preferredWidth { get { return text.Length * fontSize * 0.5f; } }
	}

	public class InputField : Behaviour
	{
		public string text { get; set; } = string.Empty;
		public UnityEvent<string> onEndEdit { get; } = new UnityEvent<string>();
	}

	public class Button : Behaviour
	{
		public UnityEvent onClick { get; } = new UnityEvent();
	}

	public class RawImage : Behaviour
	{
		public Texture texture { get; set; }
	}
}

namespace UnityEngine.EventSystems
{
	public class EventSystem : Behaviour
	{
		public GameObject firstSelectedGameObject { get; set; }
	}
}

namespace UnityEngine.Rendering
{
	public enum BlendMode { Zero = 0, One = 1, SrcAlpha = 5, OneMinusSrcAlpha = 10 }
}
