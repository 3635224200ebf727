// The example player: does Unity's part for the game's scripts. It builds the scenes (Scenes.cs),
// runs the frame loop at about 60 frames a second in real time and takes the user's input as
// typed commands, one a line, from standard input; the end of the input quits.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
	/// <summary>
	/// Stopwatch time, in seconds, before which no further command is taken; the wait command sets
	/// it, and at 0 the first command is not held back.
	/// </summary>
	static double waitUntil;

	public static void Main()
	{
		// Invariant culture for this thread and for every new one, so number parsing and the F2
		// output use a dot: "scroll 0.5" reads the same on any machine.
		CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
		CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
		BlockingCollection<string> commands = new BlockingCollection<string>();
		// Standard input is read on its own thread, so the frame loop never blocks on ReadLine. At
		// the end of input, CompleteAdding closes the queue, and once the queue is also empty
		// IsCompleted turns true and the loop quits.
		Thread reader = new Thread(() => {
			string line;
			while ((line = Console.ReadLine()) != null) commands.Add(line);
			commands.CompleteAdding();
		});
		// A background thread, so a ReadLine that is still waiting does not keep the process alive
		// once Main returns.
		reader.IsBackground = true;
		reader.Start();

		Engine.sceneBuilder = Scenes.Build;
		Engine.LoadLevel(0);
		Stopwatch clock = Stopwatch.StartNew();
		double last = 0;
		while (!Engine.quitRequested) {
			double now = clock.Elapsed.TotalSeconds;
			string cmd;
			// A command waits until a new scene has had its first frame.
			if (now >= waitUntil && Time.frameCount > Engine.loadFrame) {
				// At most one command is taken each frame, so every command runs after the frame
				// that the one before it caused.
				if (commands.TryTake(out cmd)) run(cmd.Trim(), now);
				else if (commands.IsCompleted) Application.Quit();
			}
			Engine.Frame((float)(now - last));
			last = now;
			// Milliseconds left of a 1/60 s frame, counted from now. A frame begun at 2.000 s that
			// took 5 ms gives (2.000 + 0.01667 - 2.005) * 1000 = 11.67, so an 11 ms sleep; an
			// overrun frame gives 0 or less and no sleep.
			int rest = (int)((now + 1.0 / 60 - clock.Elapsed.TotalSeconds) * 1000);
			if (rest > 0) Thread.Sleep(rest);
		}
		Engine.Quit();
	}

	static void run(string line, double now)
	{
		// Splits into at most three parts: the command, its first argument and the rest with its
		// spaces kept, so "type name hello world" types "hello world".
		string[] w = line.Split(' ', 3);
		if (line.Length == 0) return;
		string arg = w.Length > 1 ? w[1] : string.Empty;
		string rest = w.Length > 2 ? w[2] : string.Empty;
		float f;
		KeyCode key;
		bool isNumber = float.TryParse(arg, out f);
		// Both readings of the argument are tried up front, and each command uses the one it
		// needs. Enum.TryParse is case-sensitive and also accepts a number, so "key 5" presses the
		// key whose value is 5.
		bool isKey = Enum.TryParse(arg, out key);
		try {
			switch (w[0]) {
			case "load":
				// The number is cut toward zero: "load 1.9" loads scene 1.
				if (isNumber) Application.LoadLevel((int)f);
				else refuse("load takes a scene number");
				break;
			case "type":
				type(arg, rest);
				break;
			case "click":
				click(arg);
				break;
			case "key":
			case "hold":
			case "release":
				if (!isKey) refuse("no such key: " + arg);
				else if (w[0] == "key") Engine.PressKey(key);
				else if (w[0] == "hold") Engine.HoldKey(key);
				else Engine.ReleaseKey(key);
				break;
			case "scroll":
				if (isNumber) Engine.Scroll(f);
				else refuse("scroll takes a number");
				break;
			case "mouse":
				float y;
				if (isNumber && float.TryParse(rest, out y)) Engine.MoveMouse(f, y);
				else refuse("mouse takes X Y");
				break;
			case "wait":
				if (isNumber) waitUntil = now + f;
				else refuse("wait takes seconds");
				break;
			case "show":
				show();
				break;
			case "add":
				// Looked up by full name in the assembly that holds Context, so a script inside a
				// namespace needs its namespace in the name.
				Type t = typeof(Context).Assembly.GetType(arg);
				if (t == null || !t.IsSubclassOf(typeof(MonoBehaviour))) refuse("no such script: " + arg);
				else new GameObject(arg).AddComponent(t);
				break;
			case "quit":
				Application.Quit();
				break;
			default:
				refuse("unknown command: " + w[0]);
				break;
			}
		} catch (Exception e) {
			// A handler's exception is logged, as Unity logs it, and the game goes on.
			UnityEngine.Debug.Log(e);
		}
	}

	static void refuse(string why)
	{
		Console.WriteLine("refused: " + why);
	}

	static bool visible(Behaviour b)
	{
		return b != null && b.enabled && b.gameObject.activeInHierarchy;
	}

	/// <summary>
	/// The first scene object with this name and a shown input field gets the text, then onEndEdit
	/// is raised with it, as when a user finishes typing.
	/// </summary>
	static void type(string name, string text)
	{
		foreach (GameObject go in Engine.SceneObjects()) {
			InputField f = go.GetComponent<InputField>();
			if (go.name == name && visible(f)) {
				f.text = text;
				f.onEndEdit.Invoke(text);
				return;
			}
		}
		refuse("no input field " + name);
	}

	/// <summary>
	/// Buttons are found by the handler wired to them, not by object name; the first shown button
	/// whose onClick lists that handler is clicked.
	/// </summary>
	static void click(string handler)
	{
		foreach (GameObject go in Engine.SceneObjects()) {
			Button b = go.GetComponent<Button>();
			if (visible(b) && b.onClick.Handlers().Contains(handler)) {
				b.onClick.Invoke();
				return;
			}
		}
		refuse("no active button wired to " + handler);
	}

	// What the screen shows: buttons by their handler, input fields, texts, the snakes drawn and
	// the number of food pieces drawn.
	static void show()
	{
		Console.WriteLine("scene " + Engine.loadedLevel);
		int food = 0;
		foreach (GameObject go in Engine.SceneObjects()) {
			if (!go.activeInHierarchy) continue;
			Button b = go.GetComponent<Button>();
			InputField f = go.GetComponent<InputField>();
			Text t = go.GetComponent<Text>();
			RenderSnake rs = go.GetComponent<RenderSnake>();
			Camera cam = go.GetComponent<Camera>();
			if (visible(b)) Console.WriteLine("button " + string.Join(",", b.onClick.Handlers()) + ": " + go.GetComponentInChildren<Text>().text);
			if (visible(f)) Console.WriteLine("field " + go.name + ": " + f.text);
			// A text whose parent has a button is that button's label, already printed on the
			// button line.
			if (visible(t) && t.text.Length > 0 && (go.transform.parent == null || go.transform.parent.GetComponent<Button>() == null)) {
				Console.WriteLine("text " + go.name + ": " + t.text.Replace("\n", " | "));
			}
			// A snake is printed only once it has parts. Its first part counts as the head, its
			// colour comes from the head's Head child, and x and z are given because the camera
			// looks straight down on the board.
			if (rs != null && rs.bPart.Count > 0) {
				Transform head = rs.bPart[0].transform;
				Color c = head.Find("Head").GetComponent<Renderer>().material.colors["_Color"];
				Console.WriteLine("snake " + go.name + " colour " + CUtil.colorToHex(c) + " segments " + rs.bPart.Count
					+ " head " + head.position.x.ToString("F2") + " " + head.position.z.ToString("F2"));
			}
			// Food counts every active object with a FoodMover, enabled or not.
			if (go.GetComponent<FoodMover>() != null) food++;
			if (visible(cam)) Console.WriteLine("camera size " + cam.orthographicSize.ToString("F2"));
		}
		Console.WriteLine("food " + food);
	}
}
