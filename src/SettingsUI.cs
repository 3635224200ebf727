/*
 * Settings form backed by the shared Context. Start fills the fields with the current bot counts,
 * the saved command and the server address. Each handler copies one field back when the UI invokes
 * it.
 */
using UnityEngine;
using UnityEngine.UI;

public class SettingsUI : MonoBehaviour
{
	public InputField clientF;
	public InputField serverF;
	public InputField commandF;
	public InputField serverIPF;
	Context ctx;
	public SettingsUI ()
	{
		
	}
	// Use this for initialization
	void Start ()
	{
		ctx = Context.getContext ();
		serverF.text=""+ctx.serverBotNum;
		clientF.text=""+ctx.clientBotNum;
		commandF.text = ctx.getOldCmd ();
		serverIPF.text = ctx.serverIP;
	}

	// Update is called once per frame
	void Update ()
	{
		
	}

	public void mainMenu(){
		Application.LoadLevel (ctx.START_SCENE);
	}

	public void serverBotNum() {
		// int.Parse throws FormatException on empty or non-numeric text, leaving the count
		// unchanged.
		ctx.serverBotNum = int.Parse(serverF.text);
	}

	public void serverIP() {
		ctx.serverIP = serverIPF.text;
		ctx.serverIP = ctx.serverIP.Trim ();
		// The shortcut entries 1 and 2 expand to fixed server addresses, and an empty entry falls
		// back to the loopback address.
		if (ctx.serverIP=="1") {
			ctx.serverIP="127.0.0.1";
		}
		if (ctx.serverIP=="2") {
			ctx.serverIP="203.0.113.10";
		}
		if (ctx.serverIP.Length==0) {
			ctx.serverIP="127.0.0.1";
		}
		// The expanded address is written back so that the field shows what was stored.
		serverIPF.text = ctx.serverIP;
		Debug.Log ("serverIP set to "+ctx.serverIP);
	}

	public void clientBotNum() {
		ctx.clientBotNum = int.Parse(clientF.text);
	}

	public void runServer() {
		// runModeRequest 1 starts this client as the server.
		ctx.runModeRequest=1;
		Application.LoadLevel (ctx.GAME_SCENE);
	}

	public void commandText(){
		ctx.parceCmd (commandF.text);
	}

}
