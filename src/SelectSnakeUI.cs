/*
 * Runs the skin selection scene. Start sets the shared Context up as a local demo and restores
 * keyboard focus to the button used last. next and previous cycle the skin manager's style through
 * 1..maxInd with wraparound. They shift skinId within its bounds and reload this scene so the demo
 * shows the new style. select clears the demo flag, restores Context defaults and returns to the
 * start scene.
 */
using UnityEngine;
using UnityEngine.EventSystems;


public class SelectSnakeUI : MonoBehaviour
{

	Context ctx;
	public GameObject prev;
	public GameObject next1;
	public GameObject curr;
	float serverMode = 1f;
	float clientMode = 2f;
	float clientModeLocal = 3f;

	public SelectSnakeUI ()
	{
		
	}
	/// <summary>
	/// Static, so it keeps its value across scene reloads that reset every instance field: 0
	/// focuses curr, 1 next1, 2 prev.
	/// </summary>
	private static int curInd = 0;
	// Use this for initialization
	/// <summary>
	/// Configures the shared context so this scene runs as a static-camera demo with no bots or
	/// food.
	/// </summary>
	void Start ()
	{
		ctx = Context.getContext ();
		ctx.floorHSize=0.1f;
		ctx.crashTest=false;
		ctx.keepMyAlive=false;
		ctx.staticCamera=true;
		ctx.orthographicSize = 0.25f;
		ctx.serverBotNum=0;
		ctx.clientBotNum=0;
		ctx.myIsBot=true;
		ctx.foodAmount=0;
		ctx.maxFoodAmount=0;
		ctx.eatFood = true;
		ctx.noServerUI = false;
		ctx.runMode=clientModeLocal;
		ctx.demoMode=1;
		ctx.netPart.init ();
		EventSystem es = GameObject.Find ("EventSystem").GetComponent<EventSystem> ();
		// Focus goes back to the button that triggered the reload, so repeated presses keep
		// cycling in the same direction.
		if (curInd==2) {
			es.firstSelectedGameObject = prev;
		}
		if (curInd==1) {
			es.firstSelectedGameObject = next1;
		}
		if (curInd==0) {
			es.firstSelectedGameObject = curr;
		}
	}

	// Update is called once per frame
	void Update ()
	{
		if (Input.GetButtonDown("Pause")) {
			select ();
			return;
		}

		if (Input.GetKeyDown (KeyCode.P)) {
			// The supersize factor 3 captures at three times screen resolution; pInd lives in
			// Context, so numbering continues across scenes.
			Application.CaptureScreenshot ("Screenshot" + ctx.pInd + "+.png", 3);
			ctx.pInd++;
		}
	}
	public void select() {
		ctx.demoMode = 0;
		ctx.setDefault ();
		Application.LoadLevel (ctx.START_SCENE);
		// Resetting curInd makes the next visit to this scene focus the current-style button.
		curInd = 0;
	}

	public void next(){
		ctx.skinManager.curStyle++;
		// Wraps around; with maxInd 9, style 9 becomes 10 and then 1.
		if (ctx.skinManager.curStyle>ctx.skinManager.maxInd){
			ctx.skinManager.curStyle = 1;
		}
		Debug.Log("curStyle="+ctx.skinManager.curStyle);
		Application.LoadLevel (ctx.SELECTSNAKE_SCENE);
		// skinId moves opposite to curStyle and is kept within 0..skinIdMax.
		if (ctx.skinId>0) {
			ctx.skinId--;
		}
		curInd = 1;
	}

	public void previous(){
		ctx.skinManager.curStyle--;
		if (ctx.skinManager.curStyle<1){
			ctx.skinManager.curStyle=ctx.skinManager.maxInd;
		}
		Debug.Log("curStyle="+ctx.skinManager.curStyle);
		Application.LoadLevel (ctx.SELECTSNAKE_SCENE);
		if (ctx.skinId<ctx.skinIdMax) {
			ctx.skinId++;
		}
		curInd=2;
	}
}
