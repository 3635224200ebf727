/*
 * Runs the client side of the snake game, either as a local run (parameterless constructor,
 * nothing sent) or against a server (constructor with host and channels). clientList holds every
 * snake the client knows about and is shared through ctx.cGDataList. processServerData decodes
 * server buffers into that list, and updateClientPhysics advances it each frame: it detects
 * deaths, spawns local bots and sends changes through sendData. updateServer batches change
 * messages for the local snakes. In networked mode connect must arrive before connectTimer fires,
 * or the connection is marked refused and closed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.Networking;


public class ClientPart   {
	/// <summary>
	/// Set only by the parameterless constructor, before init runs. While true, sendData returns at
	/// once and init keeps the configured bot count.
	/// </summary>
	private bool localRun = false;
	private int hostId;
	/// <summary>
	/// -1 means not connected. updateClientPhysics skips the simulation while it is -1 unless
	/// runMode is 3, and closeConnection acts only when it is not -1.
	/// </summary>
	private int connectionId = -1;
	private int relChannel;
	private int unrelChannel;
	private Context ctx;
	private Msg1.ClientStat cs = new Msg1.ClientStat();
	private int [] serverObjectId;
	/// <summary>
	/// Remote snakes are advanced locally only while this equals 1.
	/// </summary>
	private float smoothRender = 1.0f;
	private BotControl bc;
	private float sendTreshHold = 100f;
	private TimeCounter netTimer = new TimeCounter();
	private float clientGoodCount;
	/// <summary>
	/// The same list instance goes into ctx.cGDataList and the BotControl constructor, so additions
	/// and removals here are seen through those references too.
	/// </summary>
	public List<Msg1.GameData> clientList = new List<Msg1.GameData> ();
	private CUtil ut = new CUtil();
	/// <summary>
	/// In networked mode, once this reports passed while C_CONNECTING is still set, the client is
	/// marked refused and the connection is closed.
	/// </summary>
	private TimeCounter connectTimer = new TimeCounter(1.0f);
	private TimeCounter oneSecTimer = new TimeCounter(1.0f);
	private TimeCounter twoSecTimer = new TimeCounter(1.7f);
	private TimeCounter foodCleanupTimer = new TimeCounter(1.0f);
	/// <summary>
	/// Started when the own snake dies or the server disconnects. After more than 3 seconds,
	/// updateClientPhysics ends the session; while it is set, score tables are ignored.
	/// </summary>
	private TimeCounter quitTimer = new TimeCounter();
	/// <summary>
	/// The snake this client steers, flagged LHUM. It is made in the local constructor or when
	/// cleanStartPos arrives.
	/// </summary>
	private Msg1.GameData mcd;
	private int msgRecvTot;
	private int msgReceived;
	private int pkgReceived;
	private int pkgRecvTot;
	private int msgLengtReceived;
	private int msgSent;
	private int msgSentTot;
	private int msgSentLength;
	private int unkMsgRcvd;
	/// <summary>
	/// Counter for ids of locally created snakes. In networked mode it is reset to the server-given
	/// id, so later bots get the ids that follow it.
	/// </summary>
	int globObjectId;
	System.Random rn = new System.Random ();

	/// <summary>
	/// Buffers sent in order on the reliable channel by sendQMessages, which then empties the
	/// queue.
	/// </summary>
	private List<byte[]> sendQ = new List<byte[]>();

	// network
 
	public ClientPart(){
		// localRun must be true before init so that the configured bot count is kept rather than
		// set to 0.
		localRun = true;
		init (-2, 0, 0); 
		Debug.Log ("1111ClientPart() constructor");
		// With demoMode 0 the snake starts at the origin facing forward. Otherwise it starts at
		// (-0.2,0,0) heading along +x, with every angle fixed at 90.
		if (ctx.demoMode == 0f) {
			mcd = CUtil.makeBot (ctx.skinManager.curStyle, 0, new Vector3 (0f, 0f, 0f), Vector3.forward, ctx.cFoodStore);

			if (ctx.myName.Length > 0) {
				mcd.gd1.name = ctx.myName;
			} else {
				mcd.gd1.name =  "Guest-"+ (int)ut.rnd(0f,100f);
			}
		} else {
			mcd = CUtil.makeBot (ctx.skinManager.curStyle, 1, new Vector3 (-0.2f, 0f, 0f), new Vector3 (1f, 0f, 0f), ctx.cFoodStore);
			mcd.mcont.vp.tgtAng = 90f;
			mcd.gd1.sn.tgtAng = 90f;
			mcd.gd1.sn.curAng = 90f;
		}
		mcd.flags = Msg1.LHUM;
		mcd.mcont.onMouseExit= 1f;
		clientList.Add (mcd);
		// Assigned after the Add; the first call returns 1 because the counter starts at 0.
		mcd.gd1.objectId = getGlobalObjectId ();
		if (ctx.cUI != null) {
			ctx.cUI.setMCD (mcd);
		}else {
			Debug.Log ("ctx.cUI is NULL");
		}
		clientGameStarted ();		
		ctx.cFoodStore.makeFood (ctx.foodAmount);
		setSpecialFlags ();
		// A plain assignment, so every other state bit set so far, including the one
		// clientGameStarted ORed in, is replaced by C_PLAYING alone.
		ctx.clientState = ctx.C_PLAYING;
	}
	public ClientPart(int hostId,  byte rel, byte unrel){   
		// No snake exists yet; mcd is created when cleanStartPos arrives. The assignment below
		// clears any earlier state bits, and connect later swaps C_CONNECTING for C_CONNECTED.
		init(hostId, rel, unrel);
		cs.viewDist = 0.25f;
		ctx.clientState = ctx.C_CONNECTING;
		Debug.Log ("====client: ClientPart  hostId="+hostId+" clienState="+ctx.clientState.ToString("X4") ); 
	}
	private void init(int hostId,  byte rel, byte unrel){
		this.hostId = hostId;
		relChannel = rel;
		unrelChannel = unrel;
		ctx = Context.getContext ();
		ctx.cGDataList = clientList;
		// Each construction makes a fresh client FoodStore from floorHSize and twice it truncated
		// to int; for example 50.5 gives 101.
		ctx.cFoodStore = new FoodStore (ctx.floorHSize, (int)(ctx.floorHSize*2f));
		bc = new BotControl (BotControl.GEN_CLIENT_BOTS1, clientList, ctx.cFoodStore, ctx);
		bc.setMaxNum (ctx.clientBotNum);
		if (!localRun) {
			bc.setMaxNum (0);
		}
	}
	/// <summary>
	/// Needs mcd already set. HUMCTL and BOTCTL are made exclusive according to ctx.myIsBot, but
	/// only inside the null check. NO_CRASH mirrors keepMyAlive and is what collisionTestAll tests
	/// before killing a snake.
	/// </summary>
	private void setSpecialFlags() {
		if (bc != null) {
			mcd.bot = new BotObject1 (bc,  mcd,  2f);
			if (ctx.myIsBot) {
				mcd.flags = mcd.flags & (~Msg1.HUMCTL);
				mcd.flags = mcd.flags | Msg1.BOTCTL;
			} else {
				mcd.flags = mcd.flags & (~Msg1.BOTCTL);
				mcd.flags = mcd.flags | Msg1.HUMCTL;
			}
		}
		Debug.Log ("setSpecialFlags ctx.keepMyAlive="+ctx.keepMyAlive);
		if (ctx.keepMyAlive) {
			mcd.flags = mcd.flags | Msg1.NO_CRASH;
		} else {
			mcd.flags = mcd.flags & (~Msg1.NO_CRASH);
		}
		Debug.Log ("setSpecialFlags flags="+mcd.flags.ToString("X4"));
	}
	private void clientGameStarted(){
		// ORed in, so connection bits such as C_CONNECTED stay set.
		ctx.clientState |= ctx.C_PLAYING;
		Debug.Log ("ClientGameStarted: clientState=" + ctx.clientState.ToString ("X4"));
	}
	private int getGlobalObjectId(){
		globObjectId++;
		return globObjectId;
	}
	private void SendClientSnake(Msg1.GameData gd ){
		sendData (gd.mcont.genNewSnake (gd));
	}
	/// <summary>
	/// Collects change messages of the local snakes (LBOT or LHUM) into one writer and sends them
	/// as a single unreliable buffer. If nothing was written, sendData counts the send but stops at
	/// the zero length.
	/// </summary>
	public void updateServer(){
		NetworkWriter nw = new NetworkWriter();
		foreach (Msg1.GameData cd in clientList) {
			if ((cd.flags&Msg1.LBOT)>0 || (cd.flags&Msg1.LHUM)>0)
				cd.mcont.genSnakeChangedMsgs (cd, nw);
		}
		byte[] bb = nw.ToArray ();
		sendData (bb, unrelChannel);		
	}
	private void sendQMessages(){ 
		if (sendQ.Count == 0)
			return;
		foreach (byte[] bb in sendQ) {
			sendData (bb);
			Debug.Log ("====sending Q msg " + bb.Length +" "+bb[0]+" "+bb[1]);
		}
		sendQ.Clear ();
		sendQ = new List<byte[]>();
	}
	/// <summary>
	/// One reliable message: the snakeName code byte, then a SnakeName carrying id, name, style and
	/// flags.
	/// </summary>
	private void sendSnakeName(Msg1.GameData mcd ){
		NetworkWriter nw = new NetworkWriter();
		nw.Write ((byte)Msg1.MCode11.snakeName);
		Msg1.SnakeName tmsg = new Msg1.SnakeName ();
		tmsg.objectId = mcd.gd1.objectId;
		tmsg.name = mcd.gd1.name;
		tmsg.style = mcd.gd1.sn.style;
		tmsg.flags = mcd.flags;
		nw.Write (tmsg);
		sendData (nw.ToArray ());
		Debug.Log ("send snake name "+mcd.gd1.name);
	}
	/// <summary>
	/// A buffer can hold several messages, each a code byte followed by its payload. An unknown
	/// code stops parsing, because the payload length cannot be known. Once C_VERSIONERROR is set,
	/// every later buffer is ignored.
	/// </summary>
	public void processServerData(byte[] buffer){
		if ((ctx.clientState & ctx.C_VERSIONERROR) >0 ) {
			return;
		}
		pkgReceived++;
		pkgRecvTot++;
		msgLengtReceived += buffer.Length;
		NetworkReader nr = new NetworkReader (buffer);
		bool proceed = true;
		while (nr.Position < buffer.Length && proceed) {
			msgReceived++;
			msgRecvTot++;
			Msg1.MCode11 code = (Msg1.MCode11)nr.ReadByte ();
			Msg1.GameData cdf = null;
			switch (code) {
			case Msg1.MCode11.cleanStartPos:
				Msg1.StartPos spo = null;
				// A StartPos that fails to read is treated the same as a version mismatch: the
				// error bit is set and the rest of the buffer is dropped.
				try{
					spo = nr.ReadMessage<Msg1.StartPos> ();
				}catch(System.Exception ex){
					Debug.Log (ex.Message);
					ctx.clientState |= ctx.C_VERSIONERROR;//wrong version
					return;
				}
				if (spo.version != ctx.version) {
					ctx.clientState |= ctx.C_VERSIONERROR;//wrong version
					return;
				}
				mcd = CUtil.makeBot (1, 0, spo.spos, Vector3.forward, ctx.sFoodStore);
				mcd.flags = Msg1.LHUM; //this is our snake
				setSpecialFlags ();
				mcd.gd1.flags = mcd.flags;
				mcd.mcont.onMouseExit= 1f;
				clientList.Add (mcd);
				// The server's id becomes both the snake id and the counter base, so local bots
				// created afterwards are numbered from it.
				mcd.gd1.objectId = spo.objectId;
				mcd.nh = new NetHandle ();
				mcd.nh.connectionId = spo.connectionIdServer;
				mcd.nh.conId = spo.conIdServer;
				mcd.nh.hostId = spo.hostIdServer;
				mcd.gd1.clientSnake = 1;
				globObjectId = spo.objectId;
				mcd.gd1.sn.style = (byte)ctx.skinManager.curStyle;
				if (ctx.myName.Length > 0) {
					mcd.gd1.name = ctx.myName;
				} else {
					mcd.gd1.name = "Guest-"+ (int)ut.rnd(0f,100f);
				}
				// The snake data goes out before its name message.
				SendClientSnake (mcd);
				sendSnakeName (mcd);
				if (ctx.cUI != null) {
					ctx.cUI.setMCD (mcd);
				}else {
					Debug.Log ("ctx.cUI is NULL");
				}

				Debug.Log ("====client: new clientdata arrived objectId=" + mcd.gd1.objectId+" flag="+mcd.flags);
				clientGameStarted ();		
				break;
			case Msg1.MCode11.newCD:
				// The whole payload is read before the lookup, so the reader stays aligned even
				// when the message is ignored.
				Msg1.InitSnake gdGot = nr.ReadMessage<Msg1.InitSnake> ();
				gdGot.sn = Snake.read (nr);
				cdf = getGDByObjectId (gdGot.objectId);
				if (cdf != null && (cdf.flags & Msg1.LBOT)>0 ) {
					Debug.Log("===newCD msg objectId="+gdGot.objectId+" the same as local bot: Msg1.LBOT flag on");
					break;
				}
				if (cdf != null) {
					Debug.Log ("========new snake for DUPLICATE snake !!! "+gdGot.objectId);
				}

				// New entries have their local flags turned into remote ones (LBOT to RBOT, LHUM
				// to RHUM), so a snake that is local elsewhere never counts as local here.
				if (cdf == null) {
					cdf = new Msg1.GameData ();
					cdf.gd1 = gdGot;
					cdf.flags = gdGot.flags;
					if ((cdf.flags & Msg1.LBOT)>0 ) {
						cdf.flags =cdf.flags &(~ Msg1.LBOT);
						cdf.flags =cdf.flags | Msg1.RBOT;
					}
					if ((cdf.flags & Msg1.LHUM)>0 ) {
						cdf.flags =cdf.flags &(~ Msg1.LHUM);
						cdf.flags =cdf.flags | Msg1.RHUM;
					}
					cdf.mcont.vp.curLen = cdf.gd1.sn.getLength ();
					clientList.Add (cdf);
				} else {
					Debug.Log ("client: add snake with objectId="+cdf.gd1.objectId+ " ignored because cd !=null");
				}

				break;
			case Msg1.MCode11.moveSnake:
				Msg1.MoveSnake ms = nr.ReadMessage<Msg1.MoveSnake> ();
				cdf = getGDByObjectId (ms.objectId);
				if (cdf == null)
					break;
				// Local snakes keep their own simulated motion; only remote ones take the server's
				// position, speeds, angles and length.
				if ((cdf.flags & Msg1.LBOT)>0 || (cdf.flags & Msg1.LHUM)>0)
					break;
				cdf.gd1.sn.curPos = ms.curPos;
				cdf.gd1.sn.speed = ms.speed;
				cdf.gd1.sn.rotSpeed = ms.rotSpeed;
				cdf.gd1.sn.tgtAng = ms.tgtAng;
				cdf.gd1.sn.curAng = ms.curAng;
				cdf.gd1.sn.setLength (ms.curLen);
				break;
			case Msg1.MCode11.delSnake:
				Msg1.DelSnake delMsg = nr.ReadMessage<Msg1.DelSnake> ();
				cdf = getGDByObjectId (delMsg.objectId);
				if (cdf == null) {
					Debug.Log ("=client: no snake found for delete snake msg "+delMsg.objectId);
				}
				// Only state 0 moves to 1, so the death handling in updateClientPhysics runs once
				// per snake.
				if (cdf != null && cdf.state == 0) {
					cdf.state = 1;
				}
				break;
			case Msg1.MCode11.foodData:
				// The payload is a view distance and an x,y centre for cleanupFarFood, then an int
				// count and count entries of float x, float y and byte value.
				if (mcd != null && ctx.runMode == 2f) {
					Vector2 ppos = Vector2.zero;
					float pdist = 0f;
					//clean up far food
					pdist = nr.ReadSingle ();
					ppos.x = nr.ReadSingle ();
					ppos.y = nr.ReadSingle ();
					ctx.cFoodStore.cleanupFarFood (ppos, pdist);
					//add food

					int num = nr.ReadInt32 ();
					// Each entry takes 9 bytes, so with 45 bytes left at most 5 are accepted. A
					// negative or larger count stops the loop through proceed; the break only
					// leaves the switch.
					if (num < 0 || num > (buffer.Length - nr.Position) / 9) {
						proceed = false;
						break;
					}
					float xp = 0f, yp = 0f;
					byte xn = 0;
					for (int i = 0; i < num; i++) {
						xp = nr.ReadSingle ();
						yp = nr.ReadSingle ();
						xn = nr.ReadByte ();
						FoodStore.Food fsrcv = new FoodStore.Food(0f,0f);
						fsrcv.pos.x = xp;
						fsrcv.pos.y = yp;
						fsrcv.value = xn;
						ctx.cFoodStore.addFood(fsrcv);
					}
				}
				break;
			case Msg1.MCode11.deadSnake:
				Msg1.DeadSnake dcs = nr.ReadMessage<Msg1.DeadSnake>();
				cdf = getGDByObjectId (dcs.objectId);
				if (cdf != null && cdf.state == 0) {
					cdf.state = 1;
				}
				break;
			case Msg1.MCode11.scoreTable:
				ScoreTable sct = nr.ReadMessage<ScoreTable>();
				// The table is always read, to advance the reader, but it is kept only while
				// playing and not quitting.
				if ((ctx.clientState&ctx.C_PLAYING) >0 && !quitTimer.isSet()) {
					ctx.scTable = sct;
				}
				break;
			case Msg1.MCode11.textMsg:
				Msg1.TextMsg txm = nr.ReadMessage<Msg1.TextMsg>();
				ctx.serverText = txm.text;
				break;
			case Msg1.MCode11.clientList:
				// The payload is an int count, then that many (objectId, flags) int pairs of 8
				// bytes each; for example, 40 bytes left allows 5 pairs.
				int l = nr.ReadInt32 ();
				if (l < 0 || l > (buffer.Length - nr.Position) / 8) {
					proceed = false;
					break;
				}
				serverObjectId = new int[l];
				int [] cf =  new int [l];
				for (int i = 0; i < l; i++) {
					serverObjectId[i] = nr.ReadInt32 ();
					cf [i] = nr.ReadInt32 ();
				}
				foreach (Msg1.GameData gd3 in clientList) {
					bool found = false;
					for (int i = 0; i < l; i++) {
						if (gd3.gd1.objectId == serverObjectId[i]) {
							// An entry with no flags takes the server's value; nonzero flags are
							// kept.
							if (gd3.flags == 0 ) {
								gd3.flags = cf [i];
							}
							found = true;
							break;
						}
					}// end for i 
					// Remote snakes (RHUM, RBOT, SBOT) missing from the server's list are set to
					// state 5. Local snakes are left alone.
					if (!found) {
						if ((gd3.flags&Msg1.RHUM)>0 || (gd3.flags&Msg1.RBOT)>0 || (gd3.flags&Msg1.SBOT)>0) {
							gd3.state = 5;
						}
					}
				}
				break;
			default:
				proceed = false;
				break;
			}//end switch
		}//end while
	}
	/// <summary>
	/// Logs each entry's ids, state and both flag words; printCount numbers the lines across calls.
	/// </summary>
	private void printFlags(){
		Debug.Log ("===Flags: List countt="+clientList.Count+" "+printCount);
		printCount++;
		foreach (Msg1.GameData gd3 in clientList) {
			Debug.Log ("oId="+gd3.gd1.objectId+" cId="+gd3.nh.connectionId+" state="+gd3.state+" flags="+gd3.flags.ToString("X4")+" .flags="+gd3.gd1.flags.ToString("X4")+" "+printCount);
			printCount++;
		}
		Debug.Log ("===Flags print ends "+printCount+" keepMyAlive="+ctx.keepMyAlive);
		printCount++;
	}
	int printCount = 0;
	/// <summary>
	/// Per-frame client step. It handles the connect timeout and quit timeout first and returns
	/// early if not playing. Then come once-a-second stats, the debug text, the death and movement
	/// loop, steering, removal of state-6 entries, bot spawning, debug keys and food cleanup.
	/// </summary>
	public void updateClientPhysics(float dt){
		if (!localRun && (ctx.clientState & ctx.C_CONNECTING) > 0  && connectTimer.intPassed ()) {
			ctx.clientState |= ctx.C_CONREFUSED;
			closeConnection ();
		}
		// Returns before any simulation, so nothing moves once the session is ending.
		if (quitTimer.isSet () && quitTimer.getFloat () > 3f) {
			if (!localRun)
				closeConnection ();
			ctx.clientState |= ctx.C_DEAD;
			return;
		}
		if ((ctx.clientState & ctx.C_PLAYING) == 0) {
			return;
		}
		if (oneSecTimer.intPassed ()) {

			if (ctx.runMode == 2f) {
				cs = new Msg1.ClientStat ();
				// viewDist is twice the camera's orthographic size; a size of 5 gives 10. The
				// per-second counters are reset right after being reported.
				cs.viewDist = ctx.cam.orthographicSize*2.0f;
				if (mcd != null)
					sendData (mcd.mcont.genClientStat (cs));
				msgReceived = 0;
				msgLengtReceived = 0;
				msgSent = 0;
				msgSentLength = 0;
				pkgReceived = 0;

			} 
			if (ctx.runMode == 3f && (ctx.clientState&ctx.C_PLAYING) >0 && !quitTimer.isSet() && !ctx.noServerUI) {
				ctx.scTable.calcTopTen (clientList);
			}
			if (ctx.runMode != 1f && mcd!=null) {
				ctx.clientInfoText = "Your score: "+(int)mcd.gd1.sn.getScore();
			}
		}
		if (ctx.netDebug && twoSecTimer.intPassed ()) {
			byte err=0;
			int t0 = 0, t1 = 0, t2 = 0, t3 = 0, t4 = 0, t5 = 0, t6 = 0;
			if (!localRun) {
				// Transport figures are queried only when networked; a local run shows zeros.
				t0 = NetworkTransport.GetCurrentIncomingMessageAmount ();
				t1 = NetworkTransport.GetCurrentOutgoingMessageAmount ();
				t2 = NetworkTransport.GetNetIOTimeuS ();
				t3 = NetworkTransport.GetCurrentRtt (hostId, connectionId, out err);
				t4 = NetworkTransport.GetNetworkLostPacketNum(hostId, connectionId, out err);
				t5 = NetworkTransport.GetPacketReceivedRate (hostId, connectionId, out err);
				t6 = NetworkTransport.GetPacketSentRate (hostId, connectionId, out err);
			}
			ctx.netText = "Total="+clientList.Count+" tR="+pkgRecvTot+" tS="+msgSentTot+" 1 sec in="+pkgReceived+" out="+msgSent+" msg read="+msgReceived;
			ctx.netText += "\nLost="+t4+" in="+t0+" out="+t1+"   sr="+t6+" rr="+t5+" rtt="+t3;
			foreach (Msg1.GameData gd2 in clientList) {
				if (connectionId >= 0) {
					string s = "no="+gd2.gd1.objectId+" c="+connectionId+" st="+gd2.state+" flg="+gd2.flags.ToString("X4")+" .flg="+gd2.gd1.flags.ToString("X4");
					Debug.Log (s);
					ctx.netText += "\n" + s;
				} else
					ctx.netText += "\nno="+gd2.gd1.objectId+" c="+connectionId+" st="+gd2.state+" flg="+gd2.flags.ToString("X4")+" .flg="+gd2.gd1.flags.ToString("X4");
			}
		}
		if (ctx.runMode != 3f && connectionId == -1)
			return;

		if (ctx.crashTest)
			collisionTestAll ();
		foreach (Msg1.GameData gd in clientList) {
			if (ctx.demoMode == 0f) {
				// Leaving the board kills a live snake: with floorHSize 50, a position of
				// (40,0,40) has magnitude about 56.6, which is more than 50.
				if (gd.gd1.sn.curPos.magnitude > ctx.floorHSize && gd.state == 0) //outside of board
					gd.state = 1;
			}
			if (gd.gd1.sn == null)
				continue;
			// Runs once per death, because state moves to 5 at the end. It stops the snake, leaves
			// food remains and reports the death.
			if (gd.state == 1) {
				gd.gd1.sn.speed = 0;
				gd.gd1.sn.genFoodRemains (ctx.cFoodStore);
				// If the own snake died: in networked mode every local bot is also set to state 5
				// and reported dead. Then the quit timer starts, C_DEAD is set and the bot count
				// is capped at 0.
				if ((gd.flags & Msg1.LHUM) > 0) {
					if (!localRun) {
						foreach (Msg1.GameData cd9 in clientList) {
							if ((cd9.flags & Msg1.LBOT) > 0) {
								cd9.state = 5;
								sendData(cd9.mcont.genDeadSnake(cd9));
							}
						}
					}
					quitTimer.init();
					quitTimer.set();
					ctx.clientState |= ctx.C_DEAD;
					if (bc != null){
						bc.setMaxNum(0);
					}
				}
				sendData (gd.mcont.genDeadSnake (gd));
				gd.state = 5;
			}
			// Own snakes always advance, local bots unless freezeBots is set, and remote snakes
			// only while smoothRender is 1.
			if ((gd.flags & Msg1.LHUM) > 0) {
				gd.gd1.sn.Update (dt);
			} 
			else if ((gd.flags & Msg1.LBOT) > 0) {
				if (!Context.freezeBots)
					gd.gd1.sn.Update (dt);
			} 
			else if (smoothRender == 1f) {
				gd.gd1.sn.Update (dt);
			}

			// Only live snakes eat, and only runMode 3 drops food while moving.
			if (gd.state == 0) 
				ctx.cFoodStore.eatFood (gd, false);
			if (ctx.runMode == 3f)
				dropFood (gd, dt);

		}//end foreach (Msg1.GameData gd in clientList) 

		// Mouse steering applies only while HUMCTL is set, so BOTCTL leaves mcd to its bot.
		if (mcd != null && (mcd.flags & Msg1.HUMCTL)>0) {
			ut.getSpeeds (mcd);
			ut.trackMouse ();
			ut.getMouseAngle (mcd, ctx, dt);
		}

		// Removal happens after the foreach, since changing the list inside the loop would throw.
		if (clientList != null)
			clientList.RemoveAll(r => r.state == 6);
		//for testing
		if (Input.GetKeyDown (KeyCode.A)) {
			if (ctx.myIsBot) {
				ctx.myIsBot = false;
			} else {
				ctx.myIsBot = true;
			}
			if (mcd != null) {
				if (ctx.myIsBot) {
					mcd.flags = mcd.flags & (~Msg1.HUMCTL);
					mcd.flags = mcd.flags | Msg1.BOTCTL;
				} else {
					mcd.flags = mcd.flags & (~Msg1.BOTCTL);
					mcd.flags = mcd.flags | Msg1.HUMCTL;
				}
			}
		}
		if (Input.GetKeyDown (KeyCode.Z)) {
			if (Context.freezeBots) {
				Context.freezeBots = false;
			} else {
				Context.freezeBots = true;
			}
			Debug.Log ("freezeBots=" + Context.freezeBots);
		}
		if (bc != null && clientList.Count > 0) {
			// A returned entry gets the next id, the LBOT|BOTCTL flags and a name built from its
			// id, and is announced to the server.
			Msg1.GameData gdn = bc.update (Time.deltaTime);
			if (gdn != null) {
				gdn.gd1.objectId = getGlobalObjectId ();
				gdn.flags = Msg1.LBOT | Msg1.BOTCTL;
				gdn.gd1.name = "RoboSnake" + gdn.gd1.objectId;
				gdn.gd1.flags = gdn.flags;
				clientList.Add (gdn);
				SendClientSnake (gdn);
			}
		}

		if (localRun) {
			// With no server, change messages are still generated for the local snakes, with a
			// null writer.
			foreach (Msg1.GameData gd in clientList) {
				if ((gd.flags&Msg1.LBOT)>0 || (gd.flags&Msg1.LHUM)>0)
					gd.mcont.genSnakeChangedMsgs (gd, null);
			}
		}

		// Q, W, E and R each kill the first live snake flagged LBOT, RBOT, RHUM or SBOT
		// respectively.
		if (Input.GetKeyDown (KeyCode.Q) && mcd != null) {
			foreach (Msg1.GameData entry in clientList ) {
				if ((entry.flags & Msg1.LBOT) > 0 && entry.state == 0) {
					entry.state = 1;
					break;
				}
			}
		}
		if (Input.GetKeyDown (KeyCode.W) && mcd != null) {

			foreach (Msg1.GameData entry in clientList ) {
				if ((entry.flags & Msg1.RBOT) > 0 && entry.state == 0) {
					entry.state = 1;
					break;
				}
			}
		}
		if (Input.GetKeyDown (KeyCode.E) && mcd != null) {
			foreach (Msg1.GameData entry in clientList ) {
				if ((entry.flags & Msg1.RHUM) > 0 && entry.state == 0) {
					entry.state = 1;
					break;
				}
			}
		}
		if (Input.GetKeyDown (KeyCode.R) && mcd != null) {
			foreach (Msg1.GameData entry in clientList ) {
				if ((entry.flags & Msg1.SBOT) > 0 && entry.state == 0) {
					entry.state = 1;
					break;
				}
			}
		}
		if (foodCleanupTimer.intPassed ()) {
			ctx.cFoodStore.cleanupFood ();
			if (ctx.runMode == 3f)
				ctx.cFoodStore.manageFood ();
		}
	}//end updateClientPhysics
	/// <summary>
	/// Only for runMode 3. Nothing drops while the length is at most 1.2 times the initial one; for
	/// an initial 10, that means up to 12. After speeding for more than 0.3 s, one value-1 food
	/// drops at the last tracked point (its x and z become the food's x,y), the timer resets and
	/// curLen changes by getGrowLength(-1). A snake over 5 times its initial length that has not
	/// sped for over 10 s drops one as well.
	/// </summary>
	private void dropFood(Msg1.GameData gd, float dt){
		Snake sn1 = gd.gd1.sn;
		if (sn1.getLength () <= sn1.getInitLength () * 1.2f)
			return;
		if (sn1.isSpeeding() && sn1.getSpeedTime() > 0.3f) {
			sn1.setSpeedTime(0f);
			FoodStore.Food fs2 = new FoodStore.Food(0f,0f);
			int ind = sn1.getTPos ().Count - 1;
			if (ind < 0) ind = 0;
			fs2.pos.x = sn1.getTPos () [ind].x;
			fs2.pos.y = sn1.getTPos () [ind].z;
			fs2.value = 1;
			ctx.cFoodStore.addFood(fs2);
			gd.mcont.vp.curLen += gd.gd1.sn.getGrowLength (-1f);
		}
		if (!sn1.isSpeeding() && sn1.getSpeedTime() > 10f && sn1.getLength () > sn1.getInitLength () * 5f) {
			sn1.setSpeedTime(0f);
			FoodStore.Food fs2 = new FoodStore.Food(0f,0f);
			int ind = sn1.getTPos ().Count - 1;
			if (ind < 0) ind = 0;
			fs2.pos.x = sn1.getTPos () [ind].x;
			fs2.pos.y = sn1.getTPos () [ind].z;
			fs2.value = 1;
			ctx.cFoodStore.addFood(fs2);
			gd.mcont.vp.curLen += gd.gd1.sn.getGrowLength (-1f);
		}
	}
	/// <summary>
	/// Works on an array copy. For each ordered pair i≠j it tests i's head against j's body, and
	/// only i is killed. NO_COLIDE removes a snake from both roles, while NO_CRASH protects it only
	/// as i. Both orders are tested, so two heads touching can kill both.
	/// </summary>
	private void collisionTestAll(){
		Msg1.GameData[] gdArr = clientList.ToArray();
		for (int i = 0; i < gdArr.Length; i++) {
			if ((gdArr [i].flags & Msg1.NO_COLIDE) == 0 && gdArr[i].state == 0) {
				for (int j = 0; j < gdArr.Length; j++) {
					if (i != j && (gdArr [j].flags & Msg1.NO_COLIDE) == 0 && gdArr[j].state == 0) {
						if ((hitCheck (gdArr [i].gd1.sn, gdArr [j].gd1.sn) > 0 && gdArr[i].state == 0 &&
							(gdArr [i].flags & Msg1.NO_CRASH) == 0)) {
							gdArr [i].state = 1;
						}
					}
				}
			}
		}

	}
	/// <summary>
	/// Writes the newCD code, the InitSnake and the snake data, the layout the newCD branch reads
	/// back.
	/// </summary>
	private void writeNewSnake(Msg1.GameData cd,  NetworkWriter nr){
		nr.Write((byte)Msg1.MCode11.newCD);
		nr.Write (cd.gd1);
		cd.gd1.sn.write (nr);
	}
	/// <summary>
	/// Heights are ignored. First a coarse test: with the head 10 from s2's centre and s1 width 1,
	/// 10-0.5=9.5 exceeds a radius of 8, so 0. Otherwise any body point of s2 closer than the mean
	/// width, (1+1)/2=1, is a hit.
	/// </summary>
	private int hitCheck(Snake s1, Snake s2){
		UnityEngine.Vector3 v1 = s1.curPos;
		v1.y = 0f;
		UnityEngine.Vector3 v2 = s2.getCenter();
		if ((v1 - v2).magnitude  - s1.width / 2f > s2.getRadius()) 
			return 0; 
		UnityEngine.Vector3 [] sp2 = s2.getTPos ().ToArray ();

		for (int j = 0; j < sp2.Length; j++) {
			sp2 [j].y = 0;
			if ((v1 - sp2 [j]).magnitude  < (s1.width+s2.width)/2f)
				return 1;
		}
		return 0;
	}
	/// <summary>
	/// The same point test without the coarse radius check; returns 0 if either snake is null.
	/// </summary>
	private int hitCheckOld(Snake s1, Snake s2){
		if (s1 == null)
			return 0;
		if (s2 == null)
			return 0 ;
		UnityEngine.Vector3 [] sp2 = s2.getTPos ().ToArray ();
		UnityEngine.Vector3 v1 = s1.curPos;
		v1.y = 0f;
		for (int j = 0; j < sp2.Length; j++) {
			sp2 [j].y = 0;
			if ((v1 - sp2 [j]).magnitude  < (s1.width + s2.width)/2f)
				return 1;
		}
		return 0;
	}

	#region network_interface
	/// <summary>
	/// Clearing C_CONNECTING here is what stops the refused check in updateClientPhysics.
	/// </summary>
	public void connect(int connectionId){
		this.connectionId = connectionId;
		ctx.clientState &= ~ctx.C_CONNECTING;
		ctx.clientState |= ctx.C_CONNECTED;
		Debug.Log ("===== Connected to server ======== clienState="+ctx.clientState.ToString ("X4"));
	}
	/// <summary>
	/// Starts the quit timer, so about 3 seconds later updateClientPhysics sets C_DEAD.
	/// </summary>
	public void disconnect(){
		ctx.clientState |= ctx.C_DISCONNECTED;
		Debug.Log ("===== Server disconnected ======== clienState="+ctx.clientState.ToString ("X4"));
		quitTimer.init();
		quitTimer.set();
	}
	private void sendData(byte [] b ){
		sendData (b, relChannel);
	}
	/// <summary>
	/// The counters rise before the zero-length check, so empty buffers are counted too. A local
	/// run counts nothing.
	/// </summary>
	private void sendData(byte [] b, int channel){
		if (localRun)
			return;
		msgSent++;
		msgSentTot++;
		msgSentLength += b.Length;
		if (b.Length == 0) {
			return;
		}
		byte err;
		NetworkTransport.Send(hostId, connectionId, channel, b, b.Length, out err);
		// A send error is only logged; the data is not resent.
		if (err > 0) {
			Debug.Log ("len sent ="+b.Length+ " send error="+err);
		}
	}

	private Msg1.GameData getGDByObjectId(int i){
		// Returns the first entry with the id, so a later duplicate is never found.
		Msg1.GameData gd = clientList.FirstOrDefault (item => item.gd1.objectId == i);
		if (gd != null) {
			if (gd.gd1.objectId != i)
				return null;
			else
				return gd;
		}
		return null;
	}
	public void closeConnection(){
		// Acts only once, because both ids are reset to -1 after telling ctx.netPart to quit.
		if (hostId != -1 && connectionId != -1) {
			ctx.clientState |= ctx.C_CONCLOSED;
			ctx.netPart.quitClient ();
			connectionId = -1;
			hostId = -1;
		}
	}
	#endregion network_interface

}
