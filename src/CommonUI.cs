/*
 * Draws the shared game view each frame for either the server or a client. It takes the snake list
 * and food store from the shared Context, moves the camera, renders each snake and its name label,
 * and feeds minimap dots to ctx.hud. It also applies scroll-wheel zoom, shows food near the camera
 * and fills a score table. Update drives all of it, and the order matters: hud.initHud runs before
 * snakes add dots and hud.apply after, and zoomControl sets the visible bounds before displayFood
 * uses them. A client view draws nothing until setMCD names the player's snake.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class CommonUI : MonoBehaviour
{
	private TimeCounter showScoreTime1=new TimeCounter(1f);
	private Context ctx;
	private Msg1.GameData mcd;
	/// <summary>
	/// Number of score rows; displayScore builds this many label pairs and reads this many entries
	/// from ctx.scTable.
	/// </summary>
	private int nsc=10;
	private float tfl=100f;
	private float tfh=20f;
	private float tfl1=100f;
	private float tfh1=20f;
	private GameObject foodT1;
	public List<Msg1.GameData> comGDataList;
	/// <summary>
	/// Registers this component as ctx.cUI during Awake, which Unity runs before any Start of scene
	/// objects, so other scripts can read it from their own Start.
	/// </summary>
	void Awake(){
		ctx=Context.getContext();
		ctx.cUI=this;
	}


	// Use this for initialization
	void Start ()
	{
		ctx.cam.orthographicSize=0.3f;
		foodT1=(GameObject)Resources.Load("Parts/food1");
		if(foodT1==null){
			Debug.Log("can't load the food");
		}
		ctx.cam.orthographicSize=ctx.orthographicSize;
		txt1=(GameObject)Resources.Load("Parts/Text1");

		txtST    = (GameObject)Resources.Load ("Parts/ScoreText");
		txtSN    = (GameObject)Resources.Load ("Parts/ScoreNum");
		// All three prefabs are loaded first, then checked in turn; a missing one ends Start
		// early, so the templates after it are not deactivated.
		if (txt1 == null) {
			Debug.Log ("can't load tText1");
			return;
		}
		if (txtST == null) {
			Debug.Log ("can't load ScoreText");
			return;
		}
		if (txtSN == null) {
			Debug.Log ("can't load ScoreNum");
			return;
		}
		// The score templates stay inactive; only the copies that displayScore clones from them
		// are switched on.
		txtST.SetActive(false);
		txtSN.SetActive(false);
	}
	void onGUI(){
	}

	public Text snakeID;
	private FoodStore comFoodStore;
	public Canvas canvas;
	private GameObject txt1;
	private	GameObject txtST;
	private GameObject txtSN;
	private GameObject[] scText;
	private GameObject[] scNum;
	private GameObject scTable;
	
	float xMin,xMax,yMin,yMax;
	
	bool  showFlag=true;
	private TimeCounter showNameTime1=new TimeCounter(2f);
	private GameObject light;
	public void Update ()
	{
		if (ctx == null) {
			return;	
		}

		if (ctx.humansFlag <= 0f) {
			return;
		}

		if (ctx.runMode == 1f && ctx.noServerUI) {
			return;
		}

		// runMode 1 is the server view, with a mouse-panned camera; runMode 2 or higher uses the
		// client lists, with a camera that follows the snake given to setMCD.
		if (ctx.runMode == 1f) {
			comGDataList=ctx.sGDataList;
			comFoodStore=ctx.sFoodStore;
			updateServerCamPosition(Time.deltaTime);
		}
		if (ctx.runMode >= 2f) {
			comGDataList=ctx.cGDataList;
			comFoodStore=ctx.cFoodStore;
			updateClientCamPosition(Time.deltaTime);
			if(mcd==null){
				return;
			}
		}

		if(comGDataList==null){
			return;
		}
		

		if (ctx.hud != null) {
			ctx.hud.initHud();	
		}
		
		// On a client, snakes and names are drawn only while the C_PLAYING bit of clientState is
		// set; the server view draws them whenever the list exists.
		if (ctx.runMode == 1f) {
		
			foreach (Msg1.GameData cd in comGDataList) {
				renderSnake (cd);
				showName (cd);
			}
		} else {
			if ((ctx.clientState & ctx.C_PLAYING) > 0) {
				foreach (Msg1.GameData cd in comGDataList) {
					renderSnake (cd);
					showName (cd);
				}
			}
		}
		zoomControl ();
		
		if (ctx.hud != null) {
			ctx.hud.apply ();
		}
		displayFood ();
		// The score table is refreshed only while showScoreTime1.intPassed() returns false.
		if (!showScoreTime1.intPassed ()) {
			displayScore (comGDataList);
		}
	}
	
	/// <summary>
	/// Builds the table lazily on the first call, cloning nsc text and number pairs under a
	/// ScoreTable object on the canvas and clearing the matching ctx.scTable strings. Every call
	/// then copies ctx.scTable into the labels, so the table shows whatever other code writes
	/// there.
	/// </summary>
	private void displayScore (List<Msg1.GameData> list)
	{
		if (canvas == null) {
			return;	
		}
		if (scText == null) {
			scTable=new GameObject();
			scTable.transform.SetParent(canvas.transform);
			scTable.name="ScoreTable";
			scText=new GameObject[nsc];
			scNum=new GameObject[nsc];
			for (int i=0; i<nsc; i++) {
				scText[i]=(GameObject)Instantiate (txtST, Vector3.zero, Quaternion.identity);
				scNum[i]=(GameObject)Instantiate (txtSN, Vector3.zero, Quaternion.identity);
				scText[i].transform.position=Vector3.zero;
				scNum[i].transform.position=Vector3.zero;
				scText[i].SetActive(true);
				scNum[i].SetActive(true);
				scText[i].name="ScoreText"+i;
				scNum[i].name="ScoreValue"+i;
				scText[i].transform.SetParent(scTable.transform);
				scNum[i].transform.SetParent(scTable.transform);
				ctx.scTable.scText[i]=string.Empty;
				ctx.scTable.scNum[i]=string.Empty;
			}
			// Each row is 12% of screen width by 3% of screen height, stacked down from the top;
			// at 1920x1080 that is 230.4 by 32.4, with row 0 at y 1069.2 and row 1 at 1031.8 (1080
			// minus 37.4 per row minus 10.8).
			for (int i=0; i<nsc; i++) {
				tfl=Screen.width*0.08f;	
				tfh=Screen.height*0.02f;
				tfl=tfl*1.5f;
				tfh=tfh*1.5f;
				scText[i].GetComponent<RectTransform>().sizeDelta=new Vector2(tfl,tfh);
				scNum[i].GetComponent<RectTransform>().sizeDelta=new Vector2(tfl,tfh);
				// The sample text and numbers are overwritten by the ctx.scTable copy loop below
				// before the frame ends.
				scText[i].GetComponent<Text>().text="123456789A123456789A";
				tfl1=(int)scText[i].GetComponent<Text>().preferredWidth;
				scNum[i].GetComponent<Text>().text=string.Empty+(i*i*i*10010);
				Vector3 pos=Vector3.zero;
				float sh=Screen.height*0.01f;
				float sw=Screen.height*0.01f;
				pos.x=tfl*0.5f;
				pos.y=Screen.height-(tfh+5f)*i-sh;
				
				scText[i].transform.position=pos;
				pos.x=tfl1/2+tfl/2+sw*3;
				pos.x=Screen.width*0.1f;
				scNum[i].transform.position=pos;
			}			
		}
		for(int i=0;i<nsc;i++){
			scText[i].GetComponent<Text>().text=ctx.scTable.scText[i];
			scNum[i].GetComponent<Text>().text=ctx.scTable.scNum[i];
		}
	}
	/// <summary>
	/// Keeps one name label per snake on the canvas, stored in gd.txt and destroyed whenever it
	/// should not be visible.
	/// </summary>
	private void showName (Msg1.GameData gd)
	{
		// showNameTime1 is shared by all snakes and polled once per snake per frame; each time it
		// reports intPassed, showFlag flips, with interval 10 set when labels turn off and 2 when
		// they turn back on.
		if(showNameTime1.intPassed()){
			if(showFlag){
				showNameTime1.setTimeInt(10f);
				showFlag=false;
			}
			else{
				showNameTime1.setTimeInt(2f);
				showFlag=true;
			}
		
		}
		if(!showFlag&&gd.txt!=null){
			Destroy(gd.txt);
			gd.txt=null;
			return;
		}
		if (canvas == null) {
			return;	
		}
		Vector3 pos = ctx.cam.WorldToScreenPoint (gd.gd1.sn.curPos);
		// A label lives only while the head projects inside the screen and the snake has a
		// rendered body. Its first frame only creates and names it; later frames place it right of
		// the head by the snake width plus half the label width, and 8% of screen height lower.
		if(pos.x>0&pos.x<Screen.width&&pos.y>0&pos.y<Screen.height&&gd.gd1.rs!=null){
			if (gd.txt == null) {
				gd.txt = (GameObject)Instantiate (txt1, Vector3.zero, Quaternion.identity);
				gd.txt.transform.SetParent (canvas.transform);
				gd.txt.name=gd.gd1.rs.gMain.name;
				Text txtC = gd.txt.GetComponent<Text> ();
				txtC.text=gd.gd1.rs.gMain.name;
			} else {
				pos.x=pos.x+gd.gd1.sn.width+gd.txt.GetComponent<RectTransform>().rect.width/2;
				pos.y=pos.y-(Screen.height*0.08f);
				gd.txt.transform.position=pos;
				float minD=0.2f;
				float maxD=2.0f;
				float zoomS=1.1f; //times
				// Between sizes 0.2 and 2.0, labels shrink linearly as the camera zooms out;
				// outside that range they keep scale 1.1.
				if(ctx.cam.orthographicSize>minD&&ctx.cam.orthographicSize<maxD){
					// With min 0.2 and max 2.0, a camera size of 1.1 gives 1 - 0.9/1.8 = 0.5.
					zoomS=1f-(ctx.cam.orthographicSize-minD)/(maxD-minD);
				}
				gd.txt.transform.localScale=new Vector3(zoomS,zoomS,zoomS);
			}
		}
		else{
			if(gd.txt!=null){
				Destroy(gd.txt);
				gd.txt=null;
			}
		}
		// Drops the label of a snake whose rendered body has been removed, such as after
		// renderSnake handles state 5.
		if(gd.gd1.rs==null){
			if(gd.txt!=null){
				Destroy(gd.txt);
				gd.txt=null;
			}
		}
	}
	
	/// <summary>
	/// State 0 is a live snake: its RenderSnake is created on first sight, redrawn every frame and
	/// marked on the minimap, in yellow for the player's own snake. State 5 destroys the body once
	/// and advances to 6, so later frames skip it.
	/// </summary>
	private void renderSnake (Msg1.GameData cd)
	{
			if(cd==null){
				return;
			}
			if(cd.gd1.sn==null){
				return;
			}
			if (cd.state == 0) {
				if (cd.gd1.rs == null) {
					cd.gd1.rs = RenderSnake.createGameObject (cd.gd1.sn);
					cd.gd1.rs.gMain.name = cd.gd1.name;
				}
				cd.gd1.rs.renderSlit (cd.gd1.sn);
			
				Color col = Color.white;
				if (mcd == cd) {
					col = Color.yellow;
				}
				if (ctx.hud != null) {
					// Minimap coordinates are world x and z divided by ctx.floorHSize, so a head
					// at x 50 on a half-size of 100 is passed as 0.5.
					ctx.hud.setAt (cd.gd1.sn.curPos.x / ctx.floorHSize, cd.gd1.sn.curPos.z / ctx.floorHSize, col);	
				}
			
				// On a client, snakes with the LHUM flag also get a second marker through setAt1.
				if (ctx.runMode != 1f) {
					if ((cd.flags & Msg1.LHUM) > 0) {
						if (ctx.hud != null) {
							ctx.hud.setAt1 (cd.gd1.sn.curPos.x / ctx.floorHSize, cd.gd1.sn.curPos.z / ctx.floorHSize, col);	
						}										
					}
				}
			}
			
			if (cd.state == 5) {
				if (cd.gd1.rs != null) {
					Destroy (cd.gd1.rs.gMain);
					cd.gd1.rs = null;
				}
				cd.state++;
			}
	}
	/// <summary>
	/// The snake set here is the one the client camera follows and the minimap shows in yellow;
	/// Update skips client drawing while it is null.
	/// </summary>
	public void setMCD(Msg1.GameData cd){
		mcd=cd;
	}
	/// <summary>
	/// Keeps the camera height and centres x and z on the head of mcd; staticCamera pins it over
	/// the origin instead.
	/// </summary>
	private void updateClientCamPosition(float dt){
		if(mcd==null){
			return;
		}
		curCamPos=ctx.cam.transform.position;
		curCamPos.x=mcd.gd1.sn.curPos.x;
		curCamPos.z=mcd.gd1.sn.curPos.z;
		if(ctx.staticCamera){
			curCamPos=Vector3.zero;
			curCamPos.y=ctx.cam.transform.position.y;
		}
		ctx.cam.transform.position=curCamPos;
	}
	Vector3 curCamPos=Vector3.zero;
	/// <summary>
	/// curCamPos is a field, so panning accumulates over frames. Holding the left button moves
	/// against the mouse at 4 units per axis unit per second; the right button recentres, and
	/// staticCamera forces the origin.
	/// </summary>
	private void updateServerCamPosition(float dt){
		curCamPos.y=ctx.cam.transform.position.y;
		if (Input.GetMouseButton (0)) {
			curCamPos.x=curCamPos.x-4f*Input.GetAxis ("Mouse X")*dt;
			curCamPos.z=curCamPos.z-4f*Input.GetAxis ("Mouse Y")*dt;
		}
		if (Input.GetMouseButton (1)) {
			curCamPos=Vector3.zero;
			curCamPos.y=ctx.cam.transform.position.y;
		}
		if(ctx.staticCamera){
			curCamPos=Vector3.zero;
			curCamPos.y=ctx.cam.transform.position.y;
		}
		ctx.cam.transform.position=curCamPos;
	}
	float zoomStep=0.01f;
	/// <summary>
	/// Holding left Shift skips the whole method, so zoom, light and visible bounds keep last
	/// frame's values. Each scroll frame changes size by 0.01; the clamps run in order, so
	/// orthographicSizeMax wins over the others.
	/// </summary>
	private void zoomControl ()
	{
		if (Input.GetKey (KeyCode.LeftShift)) {
			return;	
		}
		
		if (Input.GetAxis ("Mouse ScrollWheel") > 0) {
			ctx.cam.orthographicSize += zoomStep;
		} else if (Input.GetAxis ("Mouse ScrollWheel") < 0) {
			ctx.cam.orthographicSize -= zoomStep;
		}
		if (ctx.cam.orthographicSize < zoomStep) {
			ctx.cam.orthographicSize = zoomStep;	
		}
		if (ctx.cam.orthographicSize < ctx.orthographicSizeMin) {
			ctx.cam.orthographicSize = ctx.orthographicSizeMin;	
		}
		if (ctx.cam.orthographicSize > ctx.orthographicSizeMax) {
			ctx.cam.orthographicSize = ctx.orthographicSizeMax;	
		}

		// The light is looked up on the first call and adjusted from the next; its cookie size
		// runs from 0.7 at the minimum zoom to 5.7 at the maximum.
		if(light==null){
			light=ctx.cam.transform.FindChild("Directional light").gameObject;
		}
		else{
			light.GetComponent<Light>().cookieSize=0.7f+5f*(ctx.cam.orthographicSize-ctx.orthographicSizeMin)/(ctx.orthographicSizeMax-ctx.orthographicSizeMin);
		}
		// Half extents of the visible area around the camera; at size 1 on a 1920x1080 screen,
		// xMax is about 1.78 and yMax is 1.
		yMax = ctx.cam.orthographicSize;
		yMin = -yMax;
		xMin = -ctx.cam.orthographicSize * Screen.width / Screen.height;
		xMax = -xMin;
	}
	public void removeUIFor(Msg1.GameData cd){
		if(cd==null){
			return;
		}
		if(cd.gd1.rs!=null){
			Destroy(cd.gd1.rs.gMain);
		}
	}
	
	private void displayFoodTest(){
		if(comFoodStore==null){
			return;
		}
		List<FoodStore.Food> foods=comFoodStore.getAllFood();
		foreach(FoodStore.Food fd in foods){
			if(fd.state==0){
				if(fd.obj==null){
					fd.obj=Object.Instantiate(foodT1);
					fd.obj.name="Food"+fd.id;
					fd.obj.transform.position=new Vector3(fd.pos.x,-5f,fd.pos.y);
					FoodMover fm=fd.obj.AddComponent<FoodMover>();
					fm.fd=fd;
				}
			}
			if(fd.state==2){
				if(fd.obj!=null){
					Destroy(fd.obj);
				}
				fd.state=3;
			}
		}
	}
	List<FoodStore.Food> oli=new List<FoodStore.Food>();
	/// <summary>
	/// Queries food within 1.4 times the larger half extent of the view, about 2.49 at size 1 on a
	/// 16:9 screen. Objects for food returned last call but not this one are destroyed first. New
	/// food in state 0 gets an object at y -5 with a FoodMover, and food in state 2 is destroyed
	/// and set to 3.
	/// </summary>
	private void displayFood(){
		if(comFoodStore==null){
			return;
		}
		Vector2 pos=new Vector2();
		pos.x=ctx.cam.transform.position.x;
		pos.y=ctx.cam.transform.position.z;
		float radius=Mathf.Max(xMax,yMax)*1.4f;
		List<FoodStore.Food> foods=comFoodStore.getFoodAround(pos, radius);
		foreach(FoodStore.Food fd in oli){
			float found=0f;
			foreach(FoodStore.Food f1 in foods){
				if(fd.id==f1.id){
					found=1f;
					break;
				}
			}
			if(found==0){
				Destroy(fd.obj);
			}
		}
		
		foreach(FoodStore.Food fd in foods){
			if(fd.state==0){
				if(fd.obj==null){
					fd.obj=Object.Instantiate(foodT1);
					fd.obj.name="Food"+fd.id;
					fd.obj.transform.position=new Vector3(fd.pos.x,-5f,fd.pos.y);
					FoodMover fm=fd.obj.AddComponent<FoodMover>();
					fm.fd=fd;
				}
			}
			if(fd.state==2){
				if(fd.obj!=null){
					Destroy(fd.obj);
				}
				fd.state=3;
			}
		}
		// This frame's result becomes the list that the next call compares against.
		oli=foods;
	}
}
