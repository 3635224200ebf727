/*
 * Main menu. Start restores the saved player name and jumps straight into the game scene when
 * Context asks for no menu. The buttons set Context.runModeRequest and load the game, settings or
 * skin scene. playerName treats some short entries as shortcut codes and stores any other text as
 * the player name.
 */
using UnityEngine;
using UnityEngine.UI;

public class StartUI : MonoBehaviour
{

	Context ctx;
	public InputField name;


	public StartUI ()
	{
		
	}
	// Use this for initialization
	void Start ()
	{
		ctx = Context.getContext ();
		if (ctx.myName.Length>0) {
			name.text = ctx.myName;
		}
		// When noServerUI is set, the menu is skipped at once with run-mode request 1.
		if (ctx.noServerUI) {
			ctx.runModeRequest=1;
			Application.LoadLevel (ctx.GAME_SCENE);
		}
		Debug.Log("StartUI: Start: ctx.runMode="+ctx.runMode);
	}
	
	// Update is called once per frame
	void Update ()
	{
		if (Input.GetKeyDown(KeyCode.P)) {
			// The supersize factor 3 captures at three times screen resolution, and the shared
			// pInd counter keeps file names unique.
			Application.CaptureScreenshot("Screenshot-"+ctx.pInd+"+.png",3);
			ctx.pInd++;
		}
		if (Input.GetKeyDown(KeyCode.Escape)) {
			Application.Quit();
		}
	}

	public void playAgainstAI(){
		ctx.runModeRequest=3;
		Application.LoadLevel (ctx.GAME_SCENE);
	}
	public void playAgainstHumans(){
		ctx.runModeRequest=2;
		Application.LoadLevel (ctx.GAME_SCENE);
	}



	public void restorePurchases() {
	}
	public void selectSkin() {
		Application.LoadLevel (ctx.SELECTSNAKE_SCENE);
	}

	public void playerName(){
		Debug.Log("name="+name.text);
		// Codes 0, 1 and 2 pick a fixed server address and request mode 2, code 3 requests mode 1,
		// and code 4 opens settings.
		if (name.text=="0") {
			ctx.serverIP="192.168.1.2";

			ctx.runModeRequest=2;
			Application.LoadLevel (ctx.GAME_SCENE);
			name.text="";
		}
		if (name.text=="1") {
			ctx.serverIP="127.0.0.1";
			ctx.runModeRequest=2;
			Application.LoadLevel (ctx.GAME_SCENE);
			name.text="";
		}
		if (name.text=="2") {
			ctx.serverIP="203.0.113.10";
			ctx.runModeRequest=2;
			Application.LoadLevel (ctx.GAME_SCENE);
			name.text="";
		}
		if (name.text=="4") {
			Application.LoadLevel (ctx.SETTINGS_SCENE);
			name.text="";
		}
		if (name.text=="3") {
			ctx.runModeRequest=1;
			Application.LoadLevel (ctx.GAME_SCENE);
			name.text="";
		}
		// Each code clears the field first, so entering "1" leaves myName unchanged, while text
		// such as "abc" becomes the player name.
		if (name.text.Length>0) {
			ctx.myName=name.text;
		}


	}
}
