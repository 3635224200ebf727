/*
 * Runs the in-game screen around an interstitial ad and the network session. Start either shows an
 * ad, once ctx.playCount has reached ctx.addFreq, or calls init at once; with an ad, the SDK
 * callbacks call init later. Those calls are guarded by ctx.displayAddFlag, so only the first
 * callback after an ad starts the session. Update turns ctx.clientState bits into message text and
 * the play button, counts deaths for the ad schedule, measures frame rate and toggles debug text.
 * selectMenu and playAgainMenu end the session and load a scene.
 */
using UnityEngine;
using UnityEngine.UI;


using GoogleMobileAds;
using GoogleMobileAds.Api;
public class GameUI : MonoBehaviour
{
	
	private Context ctx;
	public Text debugTest;
	public Text infoText;
	public Button playButton;
	public Text msgText;

	
	/// <summary>
	/// AdMob interstitial, created fresh by each RequestInterstitial call.
	/// </summary>
	private InterstitialAd interstitial;
	void Start(){
		ctx=Context.getContext();
		playButton.gameObject.SetActive(false);
		
		Debug.Log("===========Play Count="+ctx.playCount);
		// playCount rises once per death in Update; reaching addFreq resets it to 0. Setting
		// displayAddFlag to 1 marks an ad as pending, and Start returns without init, leaving the
		// start to the ad callbacks. If a flag is already set, Start only logs and falls through
		// to init.
		if(ctx.playCount>=ctx.addFreq){
		
			if(ctx.addProvider==ctx.CHARTBOOST){
				ctx.playCount=0;
				if(ctx.displayAddFlag==0){
					Debug.Log ("==============add ===========ctx.runMode="+ctx.runMode+" playCount="+ctx.playCount);
					Debug.Log ("==============show 111 ===========ctx.runMode="+ctx.runMode+" playCount="+ctx.playCount);	
					ctx.displayAddFlag=1;
					ChartboostSDK.Chartboost.showInterstitial(ChartboostSDK.CBLocation.LevelStart);			
					return;
				}
				else{
					Debug.Log ("==============showing add ");
				}
			 
			}
			if(ctx.addProvider==ctx.ADMOB){
				ctx.playCount=0;
				if(ctx.displayAddFlag==0){
					Debug.Log ("==============add ===========ctx.runMode="+ctx.runMode+" playCount="+ctx.playCount);
					Debug.Log ("==============show 111 ===========ctx.runMode="+ctx.runMode+" playCount="+ctx.playCount);			
					ctx.displayAddFlag=1;
					RequestInterstitial();
					return;
				}
				else{
					Debug.Log ("==============showing add ");
				}
				
			}

		}
		init();
	}
	/// <summary>
	/// Builds a request with no targeting options.
	/// </summary>
	private AdRequest CreateAdRequest() {
		return new AdRequest.Builder()
			.Build();
	}
	private void ShowInterstitial() {
		if (interstitial.IsLoaded()) {
			interstitial.Show();
		} else {
			Debug.Log("Interstitial is not ready yet");
		}
	}
	/// <summary>
	/// Handlers are attached before LoadAd, so the loaded event shows the ad; failure, opening,
	/// closing and leaving the app each call init.
	/// </summary>
	private void RequestInterstitial() {
		string adMobID="ca-app-pub-XXXXXXXXXXXXXXXX/NNNNNNNNNN";
		
		// Initialize an InterstitialAd.
		interstitial = new InterstitialAd(adMobID);

		// Register for ad events.
		interstitial.OnAdLoaded += HandleInterstitialLoaded;
		interstitial.OnAdFailedToLoad += HandleInterstitialFailedToLoad;
		interstitial.OnAdOpening += HandleInterstitialOpened;
		interstitial.OnAdClosed += HandleInterstitialClosed;
		interstitial.OnAdLeavingApplication += HandleInterstitialLeftApplication;

		// Load an interstitial ad.
		interstitial.LoadAd(CreateAdRequest());
	}
	public void HandleInterstitialLoaded(object sender, System.EventArgs args){
		print("HandleInterstitialLoaded event received");
		ShowInterstitial();
	}
	
	public void HandleInterstitialFailedToLoad(object sender, AdFailedToLoadEventArgs args){
		print("HandleInterstitialFailedToLoad event received with message: " + args.Message);
		if(ctx.displayAddFlag==1){
			init();		
		}
	}
	
	public void HandleInterstitialOpened(object sender, System.EventArgs args){
		print("HandleInterstitialOpened event received");
		if(ctx.displayAddFlag==1){
			init();		
		}
	}
	public void HandleInterstitialClosed(object sender, System.EventArgs args){
		print("HandleInterstitialClosed event received");
		if(ctx.displayAddFlag==1){
			init();		
		}
	}
	
	public void HandleInterstitialLeftApplication(object sender, System.EventArgs args){
		print("HandleInterstitialLeftApplication event received");
		if(ctx.displayAddFlag==1){
			init();		
		}
	}	
	/// <summary>
	/// Clears the pending-ad flag first, so any later ad callback skips init. It then applies the
	/// requested run mode, starts the network part and resets playState, so the next death counts
	/// toward the ad schedule again.
	/// </summary>
	private void init(){
		ctx.displayAddFlag=0;
		ctx.runMode=ctx.runModeRequest;
		ctx.netPart.init(); 
		ctx.playState=0;
		playButton.gameObject.SetActive(false);
	}
	private float time1;
	private int fps;
	void  Update(){
		if(Input.GetKeyDown(KeyCode.P)){
			// The P key saves a screenshot at three times screen resolution; the index rises so
			// earlier files are not overwritten.
			Application.CaptureScreenshot("Screenshot"+ctx.pInd+".png",3);
			ctx.pInd++;
		}
		time1+=Time.deltaTime;
		fps+=1;
		// Frames are counted until accumulated time passes one second; subtracting 1 keeps the
		// remainder, so 1.02 leaves 0.02 for the next second. The client info text refreshes at
		// this same rate.
		if(time1>1f){
			
			time1-=1f;
			frameRate="fps="+fps;
			fps=0;
			if(ctx.runMode!=serverMode){
				infoText.text=ctx.clientInfoText;
			}
		}
		if(ctx.runMode!=serverMode){
			// A version error takes precedence over every other state and returns, which also
			// skips the debug text and key toggles for that frame.
			if((ctx.clientState&ctx.C_VERSIONERROR)>0){
				msgText.text="You need new version of this app.";
				playButton.gameObject.SetActive(true);
				playButton.GetComponentInChildren<Text>().text="Go Back";
				return;
			}
			if((ctx.clientState&ctx.C_PLAYING)>0){
				msgText.text=string.Empty;
				if((ctx.clientState&ctx.C_DEAD)>0){
					// playState makes a death count once: init resets it to 0, and the first dead
					// frame sets it to 1.
					if(ctx.playState==0){
						ctx.playState=1;
						ctx.playCount++;
					}
					msgText.text="Your snake is dead.";
					if(!playButton.gameObject.activeInHierarchy){
						playButton.gameObject.SetActive(true);
					}
				}
				else if((ctx.clientState&ctx.C_DISCONNECTED)>0){
					Debug.Log("333GameUI ctx.clientState="+ctx.clientState.ToString("X4"));
					msgText.text="Server Disconnected";
					if(!playButton.gameObject.activeInHierarchy){
						playButton.gameObject.SetActive(true);
					}
					playButton.GetComponentInChildren<Text>().text="Go Back";
				}
				
			}
			else{
				// When not playing, these checks run in order and a later match overwrites the
				// message; a disconnect shows the same text as a refusal.
				if((ctx.clientState&ctx.C_CONNECTING)>0){
					msgText.text="Connecting...";
					playButton.gameObject.SetActive(false);
				}		
				if((ctx.clientState&ctx.C_CONREFUSED)>0){
					msgText.text="Server overloaded, try latter...";
					playButton.gameObject.SetActive(true);
					playButton.GetComponentInChildren<Text>().text="Go Back";
				}
				if((ctx.clientState&ctx.C_DISCONNECTED)>0){
					msgText.text="Server overloaded, try latter...";
					playButton.gameObject.SetActive(true);
					playButton.GetComponentInChildren<Text>().text="Go Back";
				}
				
			}
			
		}
		// Z toggles the debug text, and X chooses between the server text and the network text.
		if(ctx.netDebug==true){
			debugTest.enabled=true;
			if(ctx.serverDebug==true){
				debugTest.text=ctx.serverText;
			}
			else{
				debugTest.text=ctx.netText;
			}
		}
		else{
			debugTest.enabled=false;
		}
		
		if(Input.GetKeyDown(KeyCode.Z)){
			if(ctx.netDebug==true){
				ctx.netDebug=false;
			}
			else{
				ctx.netDebug=true;
			}
		}
		if(Input.GetKeyDown(KeyCode.X)){
			if(ctx.serverDebug==true){
				ctx.serverDebug=false;
			}
			else{
				ctx.serverDebug=true;
			}
		}
	}
	
	/// <summary>
	/// Compared against ctx.runMode to decide which network part to shut down.
	/// </summary>
	private float serverMode=1;
	private float clientMode=2;
	private float clientModeLocal=3;	
	
	public void selectMenu(){
		if(ctx.runMode==clientMode){
			ctx.netPart.quitClient();
		}
		if(ctx.runMode==serverMode){
			ctx.netPart.quitServer();
		}	
		Application.LoadLevel (ctx.START_SCENE);
	}
	/// <summary>
	/// A refused connection, a version error or a disconnect while still alive returns to the start
	/// scene. Otherwise networking is shut down and GAME_SCENE is loaded again.
	/// </summary>
	public void playAgainMenu(){
		if((ctx.clientState&ctx.C_CONREFUSED)>0){
			Application.LoadLevel(ctx.START_SCENE);
			return;
		}
		if((ctx.clientState&ctx.C_VERSIONERROR)>0){
			Application.LoadLevel(ctx.START_SCENE);
			return;			
		}
		if((ctx.clientState&ctx.C_DISCONNECTED)>0 && ((ctx.clientState&ctx.C_DEAD)==0)){
			Application.LoadLevel(ctx.START_SCENE);
			return;
		}
		if(ctx.runMode==clientMode){
			ctx.netPart.quitClient();
		}
		if(ctx.runMode==serverMode){
			ctx.netPart.quitServer();
		}
		
		Application.LoadLevel (ctx.GAME_SCENE);
	}

	private string frameRate=string.Empty;
	bool showInterstitial=true;


	void didFailToLoadInterstitial(ChartboostSDK.CBLocation location, ChartboostSDK.CBImpressionError error) {
		AddLog(string.Format("didFailToLoadInterstitial: {0} at location {1}", error, location));
		if(ctx.displayAddFlag==1){
			init();		
		}
	}
	void didDismissInterstitial(ChartboostSDK.CBLocation location) {
		AddLog("didDismissInterstitial: " + location);
		if(ctx.displayAddFlag==1){
			init();		
		}
	}
	void didCloseInterstitial(ChartboostSDK.CBLocation location) {
		AddLog("didCloseInterstitial: " + location);
		if(ctx.displayAddFlag==1){
			init();		
		}
	}
	void didClickInterstitial(ChartboostSDK.CBLocation location) {
		AddLog("didClickInterstitial: " + location);
		if(ctx.displayAddFlag==1){
			init();		
		}
	}
	void didCacheInterstitial(ChartboostSDK.CBLocation location) {
		AddLog("didCacheInterstitial: " + location);
		if(ctx.displayAddFlag==1){
			init();		
		}
	}
	/// <summary>
	/// Returning true lets Chartboost go on to display the interstitial.
	/// </summary>
	bool shouldDisplayInterstitial(ChartboostSDK.CBLocation location) {
		AddLog("shouldDisplayInterstitial @" + location + " : " + showInterstitial);
		return showInterstitial;
	}
	/// <summary>
	/// Each Chartboost callback that calls init uses the same displayAddFlag guard as the AdMob
	/// handlers.
	/// </summary>
	void didDisplayInterstitial(ChartboostSDK.CBLocation location) {
		AddLog("didDisplayInterstitial: " + location);
		if(ctx.displayAddFlag==1){
			init();					
		}
	}
	void AddLog(string s) {
		Debug.Log(s);
	}
	/// <summary>
	/// Subscribes to Chartboost's static events, so callbacks reach this component while it is
	/// enabled.
	/// </summary>
	void OnEnable() {
		// Listen to all impression-related events
		ChartboostSDK.Chartboost.didFailToLoadInterstitial += didFailToLoadInterstitial;
		ChartboostSDK.Chartboost.didDismissInterstitial += didDismissInterstitial;
		ChartboostSDK.Chartboost.didCloseInterstitial += didCloseInterstitial;
		ChartboostSDK.Chartboost.didClickInterstitial += didClickInterstitial;
		ChartboostSDK.Chartboost.didCacheInterstitial += didCacheInterstitial;
		ChartboostSDK.Chartboost.shouldDisplayInterstitial += shouldDisplayInterstitial;
		ChartboostSDK.Chartboost.didDisplayInterstitial += didDisplayInterstitial;
	}
	
	/// <summary>
	/// Detaches the same seven handlers added in OnEnable.
	/// </summary>
	void OnDisable1() {
		// Remove event handlers
		ChartboostSDK.Chartboost.didFailToLoadInterstitial -= didFailToLoadInterstitial;
		ChartboostSDK.Chartboost.didDismissInterstitial -= didDismissInterstitial;
		ChartboostSDK.Chartboost.didCloseInterstitial -= didCloseInterstitial;
		ChartboostSDK.Chartboost.didClickInterstitial -= didClickInterstitial;
		ChartboostSDK.Chartboost.didCacheInterstitial -= didCacheInterstitial;
		ChartboostSDK.Chartboost.shouldDisplayInterstitial -= shouldDisplayInterstitial;
		ChartboostSDK.Chartboost.didDisplayInterstitial -= didDisplayInterstitial;
	}

}
