/*
 * Holds the game's shared settings and state as a process-wide singleton reached through
 * getContext, which creates it on first use, loads skins and applies setDefault. Other code reads
 * and writes its public fields directly: scene and client-state constants, network settings, floor
 * and camera sizes, bot counts and food amounts. parceCmd overrides some defaults from a
 * space-separated argument string, getHumanName picks a display name for a bot, and TestFoodWorks
 * checks that two FoodStore lookups agree.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using System.Linq;
using System.Security.Cryptography;


public class Context
{
	private static Context ctx;
	public float runMode;
	public float runModeRequest;
	public ServerPart sPart;
	public ClientPart cPart;
	public NetworkPart netPart;
	public int GAME_SCENE=1;
	public int SETTINGS_SCENE=2;
	public int SELECTSNAKE_SCENE=3;
	public int START_SCENE;
	/// <summary>
	/// Client states are distinct powers of two, so several can be combined in clientState as bit
	/// flags.
	/// </summary>
	public int C_PLAYING=1;
	public int C_CONNECTING=2;
	public int C_CONNECTED=4;
	public int C_DEAD=8;
	public int C_CONREFUSED=16;
	public int C_DISCONNECTED=32;
	public int C_CONCLOSED=64;
	public int C_VERSIONERROR=128;
	public int clientState;
	public float floorHSize=1f;
	public Camera cam;
	public CommonUI cUI;
	public int netBufferSize=6000;
	public System.Random rn=new System.Random();
	public string myName=string.Empty;
	public bool eatFood=true;
	public Hud hud;
	public float humansFlag=3;
	public string netText=string.Empty;
	public string serverText=string.Empty;
	public string clientInfoText=string.Empty;
	public string licenseKey="YOUR_LICENSE_PUBLIC_KEY";
	public List<Msg1.GameData> cGDataList;
	public List<Msg1.GameData> sGDataList;
	public ScoreTable scTable=new ScoreTable();
	public float skinId;
	public float skinIdMax=1f;
	public SkinManager skinManager=new SkinManager();
	public int addFreq=1;
	public int addProvider=2;
	public int CHARTBOOST=1;
	public int ADMOB=2;
	public float orthographicSize=0.3f;
	public float orthographicSizeMin=0.3f;
	public float orthographicSizeMax=0.3f;
	public float startSnakeOffset=0.3f;
	public float startSnakeLen=0.045f;
	public float startSnakeWidth=0.015f;
	public float selectSnakeLen=0.351f;
	public float selectSnakeWidth=0.027f;
	public FoodStore sFoodStore;
	public FoodStore cFoodStore;
	public string serverIP="game-server.example";
	public int maxConnections=50;
	public int portNum=8888;
	public bool useWebGL=true;
	public bool crashTest;
	public bool keepMyAlive=false;
	public bool myIsBot;
	public bool staticCamera;
	public bool noServerUI=false;
	public GameObject slitHead;
	private float reqAngle;
	private float deltaLen;
	private Snake[] sn;
	private RenderSnake[] sl;
	private int num;
	public int serverBotNum;
	public int clientBotNum;
	public bool netDebug=false;
	public bool serverDebug=false;
	public int foodAmount=20;
	public int maxFoodAmount=400;
	public int version=2;
	private string[] hNames=new string[]{"sss","War","Look at me","Hungry snake","noname","dfg","qwerty","Perry","ahmed","stan",
			"O Ho Ho","ddd","Snake Hunter","Slith","Porky","1234","Zoomer","My snake","Glenn","tobby",
			"hello","Hi","dragon12","Sharky","Ziziziii","Follow me","Super Snake","Follow me","Run fast","Doris",
			"Asparagus","Slitherin"};
	public int num1 = 0;
	private string cmd=string.Empty;
	public static bool freezeBots = false;
	public float demoMode=0;
	private float oneDeg=Mathf.Deg2Rad;
	private float PI=Mathf.PI;
	private float PI2=2f*Mathf.PI;
	CUtil ut=new CUtil();
	private Vector3 lastMousePos=new Vector3(1f,0f,0f);
	private Vector3 curMousePos=new Vector3(1f,0f,0f);
	private float speed=1f;
	private float rotSpeed=1f;
	public float clientRestart;
	public int playState;
	public int displayAddFlag;
	public int playCount;
	public int pInd;
	public static float normalSpeed=0.1f;
	public static float fastSpeed=0.2f;
	public static float normalRotSpeed=200f;
	public static float fastRotSpeed=250f;
	public static float eatFoodDist=0.05f;
	private void init()
	{
		ctx=this;
		skinManager.load();
		setDefault();
	}
	/// <summary>
	/// These values replace the field initializers, so they are what the game starts with. For
	/// example, floorHSize becomes 1, and orthographicSize becomes 0.15 with a range of 0.15 to 2.
	/// </summary>
	public void setDefault()
	{
		floorHSize=1f;
		crashTest=true;
		keepMyAlive=false;
		staticCamera=false;
		orthographicSize=0.15f;
		orthographicSizeMin=0.15f;
		orthographicSizeMax=2f;
		serverBotNum=16;
		clientBotNum=14;
		myIsBot=false;
		foodAmount=200;
		maxFoodAmount=220;
		eatFood=true;
		addFreq=5;
	}
	public string getOldCmd()
	{
		return cmd;
	}
	/// <summary>
	/// Arguments are positional integers: myIsBot, keepMyAlive, crashTest, eatFood (any nonzero
	/// means true), foodAmount, floorHSize, then orthographicSize as an invariant-culture float;
	/// missing trailing ones keep their values. For example, "1 0 1 1 300 9 0.5" sets myIsBot,
	/// crashTest and eatFood, 300 food, orthographicSize 0.5 and floorHSize 9, which the last line
	/// caps at 5. A non-numeric token, including the single empty token that an empty string
	/// yields, makes int.Parse throw.
	/// </summary>
	public void parceCmd(string cmd)
	{
		this.cmd=cmd;
		string[] s=cmd.Split(' ');
		if(s==null) return;
		if(s.Length>0){myIsBot=Convert.ToBoolean(int.Parse(s[0]));}
		if(s.Length>1){keepMyAlive=Convert.ToBoolean(int.Parse(s[1]));}
		if(s.Length>2){crashTest=Convert.ToBoolean(int.Parse(s[2]));}
		if(s.Length>3){eatFood=Convert.ToBoolean(int.Parse(s[3]));}
		if(s.Length>4){foodAmount=int.Parse(s[4]);}
		if(s.Length>5){floorHSize=int.Parse(s[5]);}
		if(s.Length>6){orthographicSize=float.Parse(s[6],System.Globalization.CultureInfo.InvariantCulture);}
		if(floorHSize>5f){floorHSize=5f;}
	}

	public static Context getContext()
	{
		// The instance is made lazily on the first call, and init also stores it in ctx.
		if(ctx==null)
		{
			ctx=new Context();
			ctx.init();
		}
		return ctx;
	}
	public string getHumanName(List<Msg1.GameData> clientList)
	{
		// The index is clamped to the last name in case rnd returns the upper bound. If any client
		// already uses the picked name, an empty string is returned instead, so an empty result
		// means the pick collided.
		int my_num=(int)ut.rnd(0f,hNames.Length);
		if (my_num>hNames.Length-1){my_num=(hNames.Length-1);}
		string my_name=hNames[my_num];
		Msg1.GameData gd=clientList.FirstOrDefault(item=>item.gd1.name==my_name);    
		if(gd!=null){my_name=string.Empty;}
		return my_name;
	}
	/// <summary>
	/// Fills a FoodStore with 10000 random foods on a board spanning -5 to 5 on each axis, adding
	/// each through both addFood and addFood1. It then runs 100 random queries with radius under
	/// 0.5 against getFoodAround and getFoodAround1. The first query where compareList returns
	/// nonzero is logged and ends the test.
	/// </summary>
	private void TestFoodWorks()
	{
		float BOARD_SIZE=5f;
		int FOODSIZE=50;
		float FOODDIST=0.1f;
		FoodStore fs=new FoodStore(BOARD_SIZE,FOODSIZE);
		System.Random rr=new System.Random();
		int food_amount=10000;
		FoodStore.Food[] fF=new FoodStore.Food[food_amount];
		for(int i=0;i<food_amount;++i)
		{
			float x=2f*((float)rr.NextDouble()-0.5f)*BOARD_SIZE;
			float z=2f*((float)rr.NextDouble()-0.5f)*BOARD_SIZE;
			fF[i]=new FoodStore.Food(x,z);
			fs.addFood(fF[i]);
			fs.addFood1(fF[i]);
		}
		for (int i=0;i<100;++i)
		{
			float x=2f*((float)rr.NextDouble()-0.5f)*BOARD_SIZE;
			float z=2f*((float)rr.NextDouble()-0.5f)*BOARD_SIZE;
			Vector2 v=new Vector2(x,z);
			float dist=0.5f*((float)rr.NextDouble());
			List <FoodStore.Food> ff=fs.getFoodAround(v,dist);
			List <FoodStore.Food> ff1=fs.getFoodAround1(v,dist);
			if(fs.compareList(ff,ff1)!=0)
			{
				Debug.Log("*************error for "+i+" v="+v+" dist="+dist);
				return;
			}
			Debug.Log("k="+i+" dist="+dist+" size="+ff.Count);
		}
		Debug.Log("Test passed!");

	}
	
}
