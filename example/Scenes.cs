// The four scenes, built in code with the objects and wired fields that the game's scripts expect.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Scenes
{
	/// <summary>
	/// A level outside 0 to 3 builds nothing, so the scene is left empty.
	/// </summary>
	public static void Build(int level)
	{
		if (level == 0) start();
		if (level == 1) game();
		if (level == 2) settings();
		if (level == 3) skins();
	}

	/// <summary>
	/// A null parent makes a root object.
	/// </summary>
	static GameObject obj(string name, Transform parent)
	{
		GameObject go = new GameObject(name);
		go.transform.SetParent(parent);
		return go;
	}
	static Text text(string name, Transform parent)
	{
		GameObject go = obj(name, parent);
		go.AddComponent<RectTransform>();
		return go.AddComponent<Text>();
	}
	static Button button(string name, Transform parent, string label, UnityAction handler)
	{
		Button b = obj(name, parent).AddComponent<Button>();
		b.onClick.AddListener(handler);
		// The label is a child Text named Text, which the player's show command reads as the
		// button's caption.
		text("Text", b.transform).text = label;
		return b;
	}
	static InputField field(string name, Transform parent, UnityAction handler)
	{
		InputField f = obj(name, parent).AddComponent<InputField>();
		// The edited string is dropped, and the handler is called with no argument.
		f.onEndEdit.AddListener(s => handler());
		return f;
	}
	static Transform canvas()
	{
		return obj("Canvas", null).AddComponent<Canvas>().transform;
	}
	// The camera looks straight down on the board from above.
	static void camera()
	{
		GameObject cam = obj("Main Camera", null);
		cam.AddComponent<Camera>();
		cam.transform.position = new Vector3(0, 10, 0);
		cam.transform.rotation = Quaternion.Euler(90, 0, 0);
		cam.AddComponent<CamScript>();
		// The light is a child of the camera, so it moves with the camera.
		obj("Directional light", cam.transform).AddComponent<Light>();
	}
	static void board()
	{
		camera();
		GameObject floor = obj("Floor", null);
		obj("FloorTexture", floor.transform).AddComponent<Renderer>();
		floor.AddComponent<Floor>();
		obj("NetworkPart", null).AddComponent<NetworkPart>();
	}
	static Transform commonUI()
	{
		Transform c = canvas();
		// CommonUI is given the canvas it sits on.
		c.gameObject.AddComponent<CommonUI>().canvas = c.GetComponent<Canvas>();
		GameObject hud = obj("Hud", c);
		hud.AddComponent<RawImage>();
		hud.AddComponent<Hud>();
		return c;
	}

	static void start()
	{
		obj("InitContextObject", null).AddComponent<InitContextObject>();
		Transform c = canvas();
		StartUI ui = obj("StartUI", null).AddComponent<StartUI>();
		// StartUI's name field holds the name input; finishing an edit there calls playerName.
		ui.name = field("name", c, ui.playerName);
		button("playAgainstAI", c, "Play against AI", ui.playAgainstAI);
		button("playAgainstHumans", c, "Play online", ui.playAgainstHumans);
		button("selectSkin", c, "Select skin", ui.selectSkin);
		button("restorePurchases", c, "Restore purchases", ui.restorePurchases);
	}

	static void game()
	{
		board();
		Transform c = commonUI();
		GameUI ui = obj("GameUI", null).AddComponent<GameUI>();
		ui.debugTest = text("debugTest", c);
		ui.infoText = text("infoText", c);
		ui.msgText = text("msgText", c);
		// Only the play button is kept on GameUI; the menu button is wired but not stored.
		ui.playButton = button("playButton", c, "Play again", ui.playAgainMenu);
		button("menuButton", c, "Menu", ui.selectMenu);
	}

	static void settings()
	{
		Transform c = canvas();
		SettingsUI ui = obj("SettingsUI", null).AddComponent<SettingsUI>();
		ui.clientF = field("clientF", c, ui.clientBotNum);
		ui.serverF = field("serverF", c, ui.serverBotNum);
		ui.commandF = field("commandF", c, ui.commandText);
		ui.serverIPF = field("serverIPF", c, ui.serverIP);
		button("mainMenu", c, "Main menu", ui.mainMenu);
		button("runServer", c, "Run server", ui.runServer);
	}

	// SelectSnakeUI comes first, so its Start sets up the demo before the board and the view
	// read the context.
	static void skins()
	{
		SelectSnakeUI ui = obj("SelectSnakeUI", null).AddComponent<SelectSnakeUI>();
		board();
		Transform c = commonUI();
		obj("EventSystem", null).AddComponent<EventSystem>();
		// The arrows and Select are stored as their game objects, not as Button components.
		ui.prev = button("prev", c, "<", ui.previous).gameObject;
		ui.next1 = button("next1", c, ">", ui.next).gameObject;
		ui.curr = button("curr", c, "Select", ui.select).gameObject;
	}
}
