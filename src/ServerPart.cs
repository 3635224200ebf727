/*
 * Runs the server side of a networked snake game on Unity's NetworkTransport. It keeps one
 * GameData entry per snake (remote humans, remote bots and server bots) and applies client
 * messages to those entries. It advances movement, collisions, food and deaths, and sends state
 * back to clients. processClientData decodes incoming buffers and queues move messages in each
 * entry's uMessages. updateServerPhysics runs timed refreshes of close lists, food and scores,
 * moves entries through the state codes 0, 1, 2, 5 and 6, and removes finished ones. updateClients
 * flushes the queued messages to each connected entry for the snakes in its close list, then
 * clears every queue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

public class ServerPart {
    /// <summary>
    /// Channel ids passed to the constructor: the two-argument sendData uses relChannel, while move
    /// batches and food packets are sent on unrelChannel.
    /// </summary>
    private int relChannel;
    private int unrelChannel;
    /// <summary>
    /// One entry per snake. The same list is published in Context as sGDataList and handed to
    /// BotControl, so both see every addition and removal made here. Only entries with connectionId
    /// &gt;= 0 are sent data; finished humans are set to -1 before removal.
    /// </summary>
    public List<Msg1.GameData> clientList = new List<Msg1.GameData>();
    private List<byte[]> sendQ = new List<byte[]>();
    private Context ctx;
    private CUtil ut = new CUtil();
    private System.Random rn = new System.Random();
    private BotControl bc;
    /// <summary>
    /// Counts messages that arrived on a connection with no matching main entry; it is shown in the
    /// debug text.
    /// </summary>
    int unkMsgRcvd = 0;
    /// <summary>
    /// Advanced by 1000 on each allocation, so ids run 1000, 2000, 3000 and so on.
    /// </summary>
    int globalObjectId = 0;
    NetworkPart nPart;
    /// <summary>
    /// Interval timers polled from updateServerPhysics through intPassed: once-per-interval
    /// refreshes, the netDebug report and food cleanup.
    /// </summary>
    private TimeCounter oneSecTimer = new TimeCounter(1.0f);
    private TimeCounter twoSecTimer = new TimeCounter(1.7f);
    private TimeCounter foodCleanupTimer = new TimeCounter(1.0f);

    /// <summary>
    /// The food store is built and filled before BotControl is created, because BotControl receives
    /// it. Bots are capped at ctx.serverBotNum.
    /// </summary>
    public ServerPart(byte rel, byte unrel) {
        relChannel = rel;
        unrelChannel = unrel;
        ctx = Context.getContext ();
        ctx.sGDataList = clientList;
        ctx.sFoodStore = new FoodStore (ctx.floorHSize, (int) (ctx.floorHSize*2)); 
        ctx.sFoodStore.makeFood (ctx.foodAmount);
        bc = new BotControl(BotControl.GEN_SERVER_BOTS1, clientList, ctx.sFoodStore, ctx);
        bc.setMaxNum(ctx.serverBotNum);
        Debug.Log ("111Server started");
    }

    /// <summary>
    /// Supplies object ids for new client main snakes and server bots. Ids for client-made bots
    /// come from the client's own newCD message.
    /// </summary>
    int getGlobalObjectId() {
        globalObjectId += 1000;
        return globalObjectId;
    }

    /// <summary>
    /// Sends the new connection its start data: a start position that getSafeStartPos computes
    /// against the current list, the version, a fresh object id and the handle's ids. No GameData
    /// entry is created here; one appears when the client answers with newCD. A send error is only
    /// logged.
    /// </summary>
    public void clientConnected (NetHandle nh, Msg1.NetDetails ndet) {
        Msg1.StartPos sp = new Msg1.StartPos ();
        sp.spos = ut.getSafeStartPos (clientList, ctx.floorHSize);
        sp.version = ctx.version;
        sp.objectId = getGlobalObjectId();
        // Each connection overwrites this field, so it holds the handle's np from the latest
        // connect.
        nPart = nh.np;
        sp.conIdServer = nh.conId;
        sp.hostIdServer = nh.hostId;
        sp.connectionIdServer = nh.connectionId;

        NetworkWriter nw = new NetworkWriter ();
        nw.Write((byte)Msg1.MCode11.cleanStartPos);
        nw.Write(sp);

        byte [] b = nw.ToArray ();
        byte err;
        NetworkTransport.Send (nh.hostId, nh.conId, relChannel, b, b.Length, out err);
        if (err > 0) {
            Debug.Log ("clientConnected: Send errror "+err+" host="+nh.hostId + " conId=" + nh.conId +" connectionId="+nh.connectionId);
        }
    }

    /// <summary>
    /// The lookup uses the entry's own connectionId, which only a main snake carries. The kill loop
    /// matches on nh.connectionId, so it also reaches the client's bots on that connection. Nothing
    /// happens if the main snake is already past state 0.
    /// </summary>
    public void clientDisconnected (NetHandle nh) {
        Debug.Log ("clientDisconnected: host="+nh.hostId + " conId=" + nh.conId +" connectionId="+nh.connectionId);

        Msg1.GameData gd = clientList.FirstOrDefault (item => item.connectionId == nh.connectionId);
        if (gd != null) {
            if (gd.state == 0) {
                foreach (Msg1.GameData cd in clientList) {
                    if (cd.nh.connectionId == nh.connectionId) {
                        cd.state = 1;
                    }
                }
                gd.state = 1;
                Debug.Log("Client disconnected - set state of his snake to 1 - dead");
                netDisconnect(gd.nh);
            }
        } else {
            Debug.Log ("Client disconnected that we didn't know about!?");
        }
    }


    /// <summary>
    /// conNotActive makes this idempotent: only the first call reaches NetworkTransport.Disconnect.
    /// After that, sendData drops every send to this handle.
    /// </summary>
    public void netDisconnect(NetHandle nh) {
        byte err = 0;
        if (nh.conNotActive == 0) {
            Debug.Log("NetworkTransport.Disconnect disconnected hostId="+nh.hostId+" conid="+nh.conId);
            NetworkTransport.Disconnect(nh.hostId, nh.conId, out err); 
        }
        nh.conNotActive = 1;
    }

    /// <summary>
    /// A buffer can hold several messages back to back, each starting with a code byte. Because an
    /// unknown code gives no way to find the next message, it stops the loop.
    /// </summary>
    public void processClientData(NetHandle nh, byte [] buffer) { 
        // gd is the sender's main snake. It carries the counters and receives the relayed moves of
        // every snake on this connection.
        Msg1.GameData gd = getGDBySessionId (nh.connectionId);
        if (gd != null) {
            gd.packRcvd++;
        }
        bool runL = true;

        NetworkReader nr = new NetworkReader (buffer);
        while (nr.Position < buffer.Length && runL) {
            if (gd != null) {
                gd.msgRcvd++;
            } else {
                unkMsgRcvd++;
            }

            Msg1.GameData cd;
            Msg1.MCode11 msgCode = (Msg1.MCode11) nr.ReadByte();
            switch (msgCode) {
            case Msg1.MCode11.newCD:
                Msg1.InitSnake si = nr.ReadMessage<Msg1.InitSnake> ();
                si.sn = Snake.read (nr);
                // A second newCD for an objectId already in the list is logged and ignored.
                cd = getGDByObjectId (si.objectId);

                if (cd == null) {
                    cd = new Msg1.GameData ();
                    cd.nh = nh;
                    // SBOT and NO_COLIDE are never taken from a client. Local flags are turned
                    // into remote ones: for example, a client sending LHUM is stored as RHUM.
                    cd.flags = si.flags & ~(Msg1.SBOT | Msg1.NO_COLIDE);
                    if ((cd.flags & Msg1.LBOT) > 0) {               
                        cd.flags = cd.flags & ~Msg1.LBOT;
                        cd.flags = cd.flags | Msg1.RBOT;
                    }
                    if ((cd.flags & Msg1.LHUM) > 0) {               
                        cd.flags = cd.flags & ~Msg1.LHUM;
                        cd.flags = cd.flags | Msg1.RHUM;
                    }
                    cd.gd1 = si;

                    // Only the client's own main snake is bound to this connectionId, which is how
                    // getGDBySessionId finds it later. Bot entries keep whatever connectionId a
                    // new GameData starts with.
                    if (cd.gd1.clientSnake == 1) {
                        cd.connectionId = nh.connectionId; 
                        cd.gd1.clientSnake = 0;
                        Debug.Log ("Server : New CLIENT MAIN connectionId=" + cd.connectionId + " objId=" + si.objectId + " flags=" + cd.flags.ToString ("X4") +" conId="+cd.nh.conId+" hostId="+cd.nh.hostId);
                    } else {
                        Debug.Log ("Server : New CLIENT BOT connectionId=" + cd.connectionId + " objId=" + si.objectId + " flags=" + cd.flags.ToString ("X4") +" conId="+cd.nh.conId+" hostId="+cd.nh.hostId);
                    }
                    cd.mcont.vp.curLen = cd.gd1.sn.getLength ();
                    clientList.Add (cd);
                } else {
                    Debug.Log ("222Server : Duplicate CLIENT objId=" + si.objectId + " cd.nh.conId=" + cd.nh.conId + " cd1.nh.conId=" + nh.conId + " flags=" + cd.flags.ToString ("X4"));
                }
                break;
            case Msg1.MCode11.moveSnake:
                Msg1.MoveSnake ms = nr.ReadMessage<Msg1.MoveSnake> ();
                cd = getGDByObjectId (ms.objectId);
                // A move is applied only to a snake registered from the same connection.
                if (cd == null || !isOwnedBy (cd, nh)) {
                    break;
                }

                // Only remote-controlled entries take position, speed, angles and length from the
                // client.
                if ((cd.flags & Msg1.RHUM) > 0 || (cd.flags & Msg1.RBOT) > 0) {
                    cd.gd1.sn.curPos = ms.curPos;
                    cd.gd1.sn.speed = ms.speed; 
                    cd.gd1.sn.rotSpeed = ms.rotSpeed; 
                    cd.gd1.sn.tgtAng = ms.tgtAng; 
                    cd.gd1.sn.curAng = ms.curAng; 
                    cd.gd1.sn.setLength (ms.curLen);
                }
                // The move is re-serialized and queued on the sender's main entry, not on the
                // moved snake. If the connection has no main entry, the move is not relayed.
                if (gd != null) {
                    NetworkWriter nw = new NetworkWriter ();
                    nw.Write((byte)Msg1.MCode11.moveSnake);
                    nw.Write(ms);
                    gd.uMessages.Add(nw.ToArray ());
                }
                break;
            case Msg1.MCode11.deadSnake:
                Msg1.DeadSnake ds = nr.ReadMessage<Msg1.DeadSnake> ();
                cd = getGDByObjectId (ds.objectId);
                if (cd != null && isOwnedBy (cd, nh)) {
                    // This only flips an alive snake to 1; the death work itself happens later in
                    // updateServerPhysics.
                    if (cd.state == 0) {
                        cd.state = 1;
                    }
                }
                break;
            case Msg1.MCode11.snakeName:
                Msg1.SnakeName sname = nr.ReadMessage<Msg1.SnakeName>();
                cd = getGDByObjectId(sname.objectId);
                if (cd != null && isOwnedBy(cd, nh)) {
                    cd.gd1.name = sname.name;
                    // rs is touched only when it exists, and the UI is refreshed only when the
                    // style actually changes.
                    if(cd.gd1.rs != null)
                        cd.gd1.rs.gMain.name = cd.gd1.name;
                    if(cd.gd1.sn.style != sname.style) {
                        cd.gd1.sn.style = sname.style;
                        if(cd.gd1.rs != null)
                            cd.gd1.rs.refreshUI();
                    }
                    Debug.Log ("=======GOT NAME MSG =================cd.flags=" + cd.flags.ToString("X4") + " sname.flags=" + sname.flags.ToString("X4") + " name=" + sname.name);
                    // Flags are re-derived with the same filtering and local-to-remote mapping as
                    // newCD.
                    cd.flags = sname.flags & ~(Msg1.SBOT | Msg1.NO_COLIDE);
                    if ((cd.flags & Msg1.LBOT) > 0) {               
                        cd.flags = cd.flags & ~Msg1.LBOT;
                        cd.flags = cd.flags | Msg1.RBOT;
                    }
                    if ((cd.flags & Msg1.LHUM) > 0) {               
                        cd.flags = cd.flags & ~Msg1.LHUM;
                        cd.flags = cd.flags | Msg1.RHUM;
                    }
                }
                break;
            case Msg1.MCode11.clientStat:
                Msg1.ClientStat clientStat = nr.ReadMessage<Msg1.ClientStat>();
                cd = getGDBySessionId(nh.connectionId);
                if (cd != null) {
                    cd.viewDist = clientStat.viewDist;
                    // For humans this runs the same close-list refresh as the timed one in
                    // updateServerPhysics. The list sent is the one from the previous refresh.
                    // closeListOld must be assigned last, because updateSnakesInView compares
                    // against it.
                    if ((cd.flags & Msg1.RHUM) > 0) {
                        sendCloseListMessage(cd);
                        cd.closeList = ut.getAtDistance(cd, clientList); 
                        updateSnakesInView(cd);
                        cd.closeListOld = cd.closeList;
                    }
                }
                break;
            default:
                Debug.Log ("Server : unexpected code  " + (byte)msgCode);
                // Ends the loop; the rest of the buffer is discarded.
                runL = false;
                break;
            }
        }
    }


    /// <summary>
    /// Sends reliably to every entry with connectionId &gt;= 0; id only tags log lines.
    /// </summary>
    private void sendToAll(string id, byte [] b) {
        foreach (Msg1.GameData cd in clientList) {
            if (cd.connectionId >= 0) {
                sendData(id + ": SendToAll: ", cd, b); 
            }
        }
    }

    /// <summary>
    /// Server bots generate their change messages into their own queues first, so those messages go
    /// out in the same flush.
    /// </summary>
    public void updateClients() {
        foreach (Msg1.GameData cd in clientList) {
            if ((cd.flags & Msg1.SBOT) > 0) {              // bots are on the server
                byte [] b = cd.mcont.genSnakeChangedMsgs(cd, null);
                if(b != null) {
                    cd.uMessages.Add(b);
                }
            }
        }

        int num1 = 0;
        foreach (Msg1.GameData cd in clientList) {
            num1 += cd.uMessages.Count;
        }
        // When no queue holds anything, the method returns before the final loop, so neither the
        // state changes nor the queue clears happen on that call.
        if (num1 == 0) {
            return;
        }
        // Each connected viewer walks its closeList. Each close snake with queued messages gets
        // its own unreliable packet made of at most its first 10 messages. For example, 12 queued
        // messages of 30 bytes send the first 10 (300 bytes), and the other 2 are cleared unsent.
        // If those 10 messages total 1000 bytes or more, nothing is sent for that snake.
        foreach (Msg1.GameData cd in clientList) {
            if (cd.connectionId >= 0) {
                float lim1 = 1000;
                float lim2 = 0;

                NetworkWriter nw1 = new NetworkWriter ();
                foreach (Msg1.GameData cd1 in cd.closeList)  {
                    if (cd1.uMessages.Count > 0) {
                        int bl = 0;
                        lim2 = 0;
                        int bln = cd1.uMessages.Count;
                        if (bln > 10) {
                            bln = 10;
                        }
                        cd.nMoveSnake += bln;
                        for (int m2 = 0; m2 < bln; m2++) {
                            bl += cd1.uMessages [m2].Length;
                        }
                        if (lim2 + bl < lim1) {
                            for (int m2 = 0; m2 < bln; m2++) {
                                for (int m1 = 0; m1 < cd1.uMessages [m2].Length; m1++) {
                                    nw1.Write (cd1.uMessages [m2] [m1]);
                                }
                            }
                            // State 2 means the death has been processed; reaching a viewer moves
                            // it to 5.
                            if (cd1.state == 2) {
                                cd1.state = 5;
                            }
                            lim2 += bl;
                            if (lim2 > 0) {
                                byte [] nw2 = nw1.ToArray (); 
                                if (cd.connectionId >= 0) {
                                    cd.nMoveSnakePack += 1;
                                    sendData ("updateClients", cd, nw2, unrelChannel); 
                                }
                                lim2 = 0;
                                nw1 = new NetworkWriter ();
                            }
                        }
                    }
                }
            }
        }
        // Queues are cleared after every viewer has read them, because one snake's messages are
        // shared by all its viewers.
        foreach (Msg1.GameData cd in clientList) {
            if (cd.uMessages != null) {
                cd.uMessages.Clear ();
            }
            if (cd.state == 2) {
                cd.state = 5;
            }
            // Entries reach 6, the state removed by updateServerPhysics, only in runMode 1 with
            // noServerUI set.
            if (ctx.runMode == 1 && ctx.noServerUI && cd.state == 5) {
                cd.state = 6;
            }
        }
    }

    /// <summary>
    /// Sends a newCD record for each snake in gd.closeList whose objectId was not in closeListOld,
    /// so clients learn about snakes only as they come into view.
    /// </summary>
    private void updateSnakesInView(Msg1.GameData gd) {
        foreach (Msg1.GameData cd in gd.closeList) {
            gd.gd1.flags = gd.flags;
            if (!gd.closeListOld.Exists(it => it.gd1.objectId == cd.gd1.objectId)) {
                NetworkWriter nw = new NetworkWriter();
                writeNewSnake (cd, nw);
                byte[] b = nw.ToArray();
                sendData("updateSnakesInView", gd, b);
            }
        }
    }

    /// <summary>
    /// For each human, the x and z of the head serve as a 2D point to gather food within viewDist.
    /// Only items that getNewFoodItems reports against the previous set are sent, and the new set
    /// becomes the baseline.
    /// </summary>
    private void updateFoodItems() {
        foreach (Msg1.GameData cd in clientList) {
            if((cd.flags & Msg1.RHUM) > 0) {
                Vector2 v;
                v.x = cd.gd1.sn.curPos.x;
                v.y = cd.gd1.sn.curPos.z;
                cd.food = ctx.sFoodStore.getFoodAround(v, cd.viewDist);
                List<FoodStore.Food> toSend = ctx.sFoodStore.getNewFoodItems(cd.foodOld, cd.food);
                SendAllFood (cd, toSend);
                cd.foodOld = cd.food;
            }
        }
    }
    int printCount = 0;
    /// <summary>
    /// Debug dump of every entry. printCount grows once per printed line.
    /// </summary>
    private void printFlags() {
        Debug.Log ("===Flags: List countt=" + clientList.Count + " " + printCount);
        printCount++;
        foreach (Msg1.GameData cd in clientList) {
            Debug.Log ("oId=" + cd.gd1.objectId + " cId=" + cd.connectionId + " state=" + cd.state + " s=" + cd.msgSent + " r=" + 
                " flags=" + cd.flags.ToString ("X4") + " .flags=" + cd.gd1.flags.ToString ("X4") + " " + printCount);
            printCount++;
        }
        Debug.Log ("===Flags print ends " + printCount+" keepMyAlive="+ctx.keepMyAlive);
        printCount++;
    }

    /// <summary>
    /// Called each frame with the frame time. Timed refreshes come first; movement, deaths,
    /// removal, bot spawning and food upkeep run only once humansFlag is positive.
    /// </summary>
    public void updateServerPhysics(float dt) {
        if (oneSecTimer.intPassed()) {
            foreach (Msg1.GameData cd in clientList) {
                if ((cd.flags & Msg1.RHUM) > 0) {
                    // Setting humansFlag to 3 whenever a remote human exists is what enables the
                    // physics below.
                    ctx.humansFlag = 3;
                    sendCloseListMessage(cd);
                    cd.closeList = ut.getAtDistance(cd, clientList); 
                    updateSnakesInView(cd);
					cd.closeListOld = cd.closeList;
                }
                // Per-interval send counters are reset here, so they cover one timer period.
                if (cd.connectionId >= 0) {
                    cd.nMoveSnake = 0;
                    cd.nMoveSnakePack = 0;
                    cd.msgSent = 0;
                    cd.msgSentLen = 0;
                }
            }
            updateFoodItems();
            ctx.scTable.calcTopTen(clientList);
            sendToAll("physcis scoretable", ctx.scTable.genScoreMessage());
        } 
        // With netDebug on, builds a status text with transport statistics for each connected
        // entry and a summary line. It is sent to every connected entry as a textMsg.
        if (ctx.netDebug && twoSecTimer.intPassed()) {
            byte err = 0;
            int a0 = NetworkTransport.GetCurrentIncomingMessageAmount();
            int a1 = NetworkTransport.GetCurrentOutgoingMessageAmount();
            int a2 = NetworkTransport.GetNetIOTimeuS();
            int rt = 0;
            int ln = 0;
            int rtUnr = 0;
            int a3, a4;
            ctx.netText = string.Empty;
            ctx.num1 = 0;
            foreach (Msg1.GameData cd in clientList) {
                if (cd.connectionId >= 0) {
                    ctx.num1++;
                    rt = NetworkTransport.GetCurrentRtt (cd.nh.hostId, cd.connectionId, out err);
                    ln = NetworkTransport.GetNetworkLostPacketNum (cd.nh.hostId, cd.connectionId, out err);
                    a3 = NetworkTransport.GetPacketReceivedRate (cd.nh.hostId, cd.connectionId, out err);
                    a4 = NetworkTransport.GetPacketSentRate (cd.nh.hostId, cd.connectionId, out err);
                    string dstr = "no=" + cd.gd1.objectId + " c=" + cd.connectionId + " st=" + cd.state + 
                        " flg=" + cd.flags.ToString ("X4") + " .flg=" + cd.gd1.flags.ToString ("X4") +
                        " snd="+cd.msgSent+
                        " rcv="+cd.msgRcvd+" pcks="+cd.packRcvd + 
                        " lst=" + ln + " msErr="+cd.msgSentErrors+" ec="+cd.msgSentECode;
                    ctx.netText += "\n" + dstr;
                } else {
                    ctx.netText += "\no=" + cd.gd1.objectId + " c=" + cd.connectionId + " st=" + cd.state + 
                        " flg=" + cd.flags.ToString ("X4") + " .flg=" + cd.gd1.flags.ToString ("X4");
                }
            }
            ctx.netText = "Total=" + clientList.Count + " connections=" + ctx.num1 + " unKnwn=" + unkMsgRcvd + " out=" + a1 + " in=" + a0 + "\n" + ctx.netText;
            Msg1.TextMsg tmsg = new Msg1.TextMsg ();
            tmsg.text = ctx.netText;
            NetworkWriter nw2 = new NetworkWriter ();
            nw2.Write ((byte)Msg1.MCode11.textMsg);
            nw2.Write (tmsg);
            byte[] b = nw2.ToArray ();
            foreach (Msg1.GameData cd in clientList) {
                if (cd.connectionId >= 0) {
                    sendData ("sendNetText" , cd, b);
                }
            }
        }
        // Until a human has been seen, snakes neither move nor die.
        if (ctx.humansFlag <= 0) {
            return;
        }        

        if (ctx.crashTest) {
            collisionTestAll();
        }
        foreach (Msg1.GameData cd in clientList) {
            // A snake whose position magnitude exceeds floorHSize leaves the arena and dies.
            if (cd.gd1.sn.curPos.magnitude > ctx.floorHSize && cd.state == 0) {
                cd.state = 1;
            }
            // Death work: stop the snake, leave food remains, queue a dead message for viewers
            // and, for remote snakes, send one reliably to the mother entry. The state then moves
            // to 2.
            if (cd.state == 1) { 
                cd.gd1.sn.speed = 0;
                cd.gd1.sn.genFoodRemains(ctx.sFoodStore);
                cd.uMessages.Add(cd.mcont.genDeadSnake(cd));
                if ((cd.flags & Msg1.RHUM) > 0 || (cd.flags & Msg1.RBOT) > 0) {
                    Msg1.GameData mother = cd.getMotherGameData(clientList);
                    if(mother != null) {
                        sendData("aaa" , mother, cd.mcont.genDeadSnake(cd));
                    }
                }
                cd.state = 2;
                // A dying main snake takes down every alive snake on its connection. Those entries
                // are handled later in this loop if they come after it in the list, otherwise on
                // the next call.
                if (cd.connectionId >= 0) {
                    foreach (Msg1.GameData cd1 in clientList) {
                        if (cd1.nh.connectionId == cd.connectionId && cd1.state == 0) {
                            cd1.state = 1;
                        }
                    }
                }
            }
            if (cd.gd1.sn != null) {
                cd.gd1.sn.Update(dt);
            }

            // Only alive snakes eat, but every snake may drop food.
            if (cd.state == 0) {
                ctx.sFoodStore.eatFood(cd, true);
            }

            dropFood(cd, dt);
        }
        if (clientList != null) {
            // Finished non-humans are removed at once. Finished humans are first disconnected and
            // marked -1, then removed by the second RemoveAll.
            clientList.RemoveAll(r => r.state == 6 && (r.flags & Msg1.RHUM) == 0);
            foreach (Msg1.GameData cd in clientList) {
                if (cd.state == 6 && (cd.flags & Msg1.RHUM) > 0) {
                    if (cd.connectionId != -1) {
                        netDisconnect(cd.nh);
                        cd.connectionId = -1;
                    }
                }
            }
            clientList.RemoveAll(r => r.state == 6 && (r.flags & Msg1.RHUM) > 0 && r.connectionId == -1);
        }
        // Pressing Q kills the first alive remote bot in list order.
        if (Input.GetKeyDown (KeyCode.Q)) {
            foreach (Msg1.GameData cd in clientList) {
                if ((cd.flags & Msg1.RBOT) > 0 && cd.state == 0) {
                    cd.state = 1;
                    break;
                }
            }
        }
        // bc.update returns a new bot or null. A new bot gets a server id, a name from
        // ctx.getHumanName and flags SBOT|BOTCTL, mirrored into gd1.flags.
        Msg1.GameData b1 = bc.update (Time.deltaTime);
        if (b1 != null) {
            b1.gd1.objectId = getGlobalObjectId ();
            b1.gd1.name = ctx.getHumanName (clientList);
            b1.flags = Msg1.SBOT | Msg1.BOTCTL;
            b1.gd1.flags = b1.flags;
            NetworkWriter nr = new NetworkWriter ();
            writeNewSnake (b1, nr);
            byte[] b = nr.ToArray ();
            clientList.Add (b1);
        }
        if (foodCleanupTimer.intPassed ()) {
            ctx.sFoodStore.cleanupFood ();
            ctx.sFoodStore.manageFood ();
        }
    }

    /// <summary>
    /// A snake no longer than 1.2 times its initial length never drops food. Otherwise it drops one
    /// value-1 item at its last tail point, shrinks by getGrowLength(-1) and resets its speed
    /// timer. This happens after more than 1 second of speeding, or after more than 3 without
    /// speeding if it is over 3 times its initial length. Example: initial length 10 and length 35,
    /// not speeding for 3.1, drops one item.
    /// </summary>
    private void dropFood(Msg1.GameData gd, float dt) {
        Snake s = gd.gd1.sn;

        if(s.getLength() <= s.getInitLength() * 1.2f) {
            return;
        }
        if (s.isSpeeding() && s.getSpeedTime() > 1.0f) {
            s.setSpeedTime(0);
            FoodStore.Food t = new FoodStore.Food(0, 0);
            int lp = s.getTPos().Count-1;
            if(lp < 0) {
                lp = 0;
            }
            t.pos.x = s.getTPos()[lp].x;
            t.pos.y = s.getTPos()[lp].z;
            t.value = 1;
            ctx.sFoodStore.addFood (t);
            gd.mcont.vp.curLen += gd.gd1.sn.getGrowLength(-1);
        }
        if (!s.isSpeeding() && s.getSpeedTime() > 3 && s.getLength() > s.getInitLength() * 3) {
            s.setSpeedTime(0);
            FoodStore.Food t = new FoodStore.Food(0, 0);
            int lp = s.getTPos().Count-1;
            if(lp < 0) {
                lp = 0;
            }
            t.pos.x = s.getTPos()[lp].x;
            t.pos.y = s.getTPos()[lp].z;
            t.value = 1;
            ctx.sFoodStore.addFood (t);
            gd.mcont.vp.curLen += gd.gd1.sn.getGrowLength(-1);
        }
    }

    /// <summary>
    /// Wire layout: code byte, count, then an objectId and flags pair for each close snake, sent
    /// reliably.
    /// </summary>
    private void sendCloseListMessage(Msg1.GameData cd) {
        NetworkWriter nw = new NetworkWriter();
        nw.Write((byte)Msg1.MCode11.clientList);
        int nump = cd.closeList.Count;
        nw.Write(nump);
        for(int j = 0; j < nump; j++) {
            nw.Write(cd.closeList[j].gd1.objectId);
            nw.Write(cd.closeList[j].flags);
        }
        byte [] b = nw.ToArray();
        sendData("sendCloseListMessage" , cd, b);
    }

    /// <summary>
    /// Each alive snake j dies when its head hits any other alive snake k.
    /// </summary>
    void collisionTestAllOld() {
        Msg1.GameData [] cla = clientList.ToArray ();
        for (int j = 0; j < cla.Length; j++) {
            for (int k = 0; k < cla.Length; k++) {
                if (j == k) {
                    continue;
                }
                if (cla [j].state == 0 && cla [k].state == 0) {            
                    if (hitCheck(cla [j].gd1.sn, cla [k].gd1.sn) > 0 && cla [j].state == 0) {
                        cla [j].state = 1;
                    }
                }
            }
        }
    }
    /// <summary>
    /// Tests every ordered pair of distinct alive entries without NO_COLIDE; j dies when its head
    /// hits k's body, unless j has NO_CRASH. States change during the scan, so a snake killed
    /// earlier no longer counts as an obstacle for later ones. Scanning an array copy keeps the
    /// loops on a fixed snapshot of the list.
    /// </summary>
    void collisionTestAll() {
        Msg1.GameData [] cla = clientList.ToArray ();
        for (int j = 0; j < cla.Length; j++) {
            if((cla [j].flags & Msg1.NO_COLIDE) > 0) {
                continue;
            }
            if(cla [j].state != 0) {
                continue;
            }            
            for (int k = 0; k < cla.Length; k++) {
                if (j == k) {
                    continue;
                }
                if((cla [k].flags & Msg1.NO_COLIDE) > 0) {
                    continue;
                }
                if(cla [k].state != 0) {
                    continue;
                }                
                if (hitCheck(cla [j].gd1.sn, cla [k].gd1.sn) > 0 && cla [j].state == 0 && 
                    (cla [j].flags & Msg1.NO_CRASH) == 0) {
                    cla [j].state = 1;
                }
            }
        }
    }


    /// <summary>
    /// Returns 1 when s1's head touches s2's body. Heights are flattened to y=0. A quick radius
    /// test against s2's center rejects distant snakes. Each tail point is then hit when it lies
    /// closer than the mean of the two widths: with widths 1 and 1, that means closer than 1.
    /// </summary>
    int hitCheck(Snake s1, Snake s2) {
        Vector3 a = s1.curPos;
        a.y = 0;
        if (((a) - s2.getCenter ()).magnitude - s1.width / 2 > s2.getRadius ()) {
            return 0;
        }
        Vector3[] sa = s2.getTPos().ToArray();
        for (int j = 0; j < sa.Length; j++) {
            sa [j].y = 0;
            if (((a) - sa[j]).magnitude < (s1.width + s2.width) / 2) {
                return 1;
            }
        }
        return 0;
    }
    void sendData(string callId, Msg1.GameData cd, byte [] b) {
        sendData (callId, cd, b, relChannel);
    }
    /// <summary>
    /// Sends nothing to an inactive handle. A packet over 1000 bytes is only warned about and still
    /// sent. An error updates the error count and last error code; a success adds to the send and
    /// byte counters.
    /// </summary>
    void sendData(string callId, Msg1.GameData cd, byte [] b, int channel) {
        if (cd.nh.conNotActive > 0) {
            Debug.Log("sendData: callId:"+callId+" bad connection Id="+cd.nh.conId+" objectId="+cd.gd1.objectId+" bytes to send len="+b.Length);
            return;
        }
        if (b.Length > 1000) {
            Debug.Log("sendData: Length Warni9ng: "+callId+" len="+b.Length+" conId="+cd.connectionId);
        }
        byte err;
        NetworkTransport.Send(cd.nh.hostId, cd.nh.conId, channel, b, b.Length, out err);
        if(err > 0) {
            cd.msgSentErrors++;
            cd.msgSentECode = err;
            Debug.Log("sendData: "+callId+" len="+b.Length +" error="+err +" conId="+cd.nh.conId);
        } else {
            cd.msgSent++;
            cd.msgSentLen += b.Length;
        }
    }

    /// <summary>
    /// Echoes an entry's own snake record back to it reliably, then clears its clientSnake mark.
    /// </summary>
    void SendClientSnake(Msg1.GameData cd) {
        Debug.Log("=========>SendClientSnake conId="+cd.connectionId);
        NetworkWriter nw = new NetworkWriter ();
        nw.Write((byte)Msg1.MCode11.newCD);
        nw.Write(cd.gd1);
        cd.gd1.sn.write(nw);
        byte [] m = nw.ToArray ();
        sendData("SendClientSnake" , cd, m);
        if(cd.gd1.clientSnake == 1) {
            cd.gd1.clientSnake = 0;
        }
    }

    /// <summary>
    /// Only food with state 0 is sent, in chunks of at most 100: 250 items go out as 100, 100 and
    /// 50. Each packet holds the code, viewDist, the head's x and z and a count, then x, y and
    /// value for each item. An empty delta sends nothing.
    /// </summary>
    void SendAllFood(Msg1.GameData cd, List<FoodStore.Food> foodDelta) {
        NetworkWriter nw = new NetworkWriter ();
        List<FoodStore.Food> result = new List<FoodStore.Food>();
        foreach(FoodStore.Food oneFood in foodDelta) {
            if (oneFood.state == 0) {
                result.Add(oneFood);
            }
        }
        FoodStore.Food [] foodDelta1 = result.ToArray();
        int lim = 100;
        int num = 0;
        int num2 = 0;
        int sentFood = 0;
        if (foodDelta1 != null) {
            num = foodDelta1.Length;
            while (num > 0) {
                num2 = 0;
                if (num > lim) { 
                    num2 = lim;
                    num -= lim;
                } else {
                    num2 = num;
                    num = 0;
                }
                nw = new NetworkWriter ();
                nw.Write((byte)Msg1.MCode11.foodData);
                nw.Write(cd.viewDist);
                nw.Write(cd.gd1.sn.curPos.x);
                nw.Write(cd.gd1.sn.curPos.z);
                nw.Write(num2);
                for (int j = 0; j < num2; j++) {
                    nw.Write (foodDelta1 [sentFood].pos.x);
                    nw.Write (foodDelta1 [sentFood].pos.y);
                    nw.Write (foodDelta1 [sentFood].value);
                    sentFood++;
                }
                sendData ("SendAllFood", cd, nw.ToArray (), unrelChannel);
                nw = new NetworkWriter ();
            }
        }
    }

    /// <summary>
    /// Sends every snake record to every entry, starting a new reliable packet whenever adding the
    /// next record would reach 1000 bytes. conId appears only in the log.
    /// </summary>
    void SendClientInformation(int conId) {
        Debug.Log("=========>SendClientInformation ccount="+clientList.Count);
        foreach (Msg1.GameData cd in clientList) {
            int lim1 = 1000;
            int num = 0;
            NetworkWriter nw = new NetworkWriter ();
            foreach (Msg1.GameData cd1 in clientList) {
                if (num + getWriteBytes(cd1) < lim1) { 
                    writeNewSnake(cd1, nw);
                    cd1.gd1.clientSnake = 0;
                    num = nw.Position;
                } else {
                    byte [] b = nw.ToArray ();
                    sendData ("SendClientInformation-1", cd, b);
                    nw = new NetworkWriter ();
                    writeNewSnake (cd1, nw);
                    cd1.gd1.clientSnake = 0;
                }
            }
            if (nw.Position > 0) {
                byte [] b = nw.ToArray ();
                sendData ("SendClientInformation-2", cd, b);
            } else {
                Debug.Log ("nr.position is 0 - conId=" + conId);
            }
        }
    }

    /// <summary>
    /// Writes the same layout processClientData reads for newCD: code byte, gd1, then the snake
    /// body.
    /// </summary>
    void writeNewSnake(Msg1.GameData cd, NetworkWriter nr) {
        nr.Write((byte)Msg1.MCode11.newCD);
        nr.Write(cd.gd1);
        cd.gd1.sn.write(nr);
    }

    /// <summary>
    /// Serializes a record into a throwaway writer only to measure its size.
    /// </summary>
    int getWriteBytes(Msg1.GameData cd) {
        NetworkWriter nr = new NetworkWriter ();
        nr.Write((byte)Msg1.MCode11.newCD);
        nr.Write(cd.gd1);
        cd.gd1.sn.write(nr);
        return nr.Position;
    }

    /// <summary>
    /// Returns the first entry bound to this connectionId, or null; client bots are never found
    /// this way.
    /// </summary>
    Msg1.GameData getGDBySessionId(int i) {
        Msg1.GameData cd = clientList.FirstOrDefault (item => item.connectionId == i);
        if (cd != null) {
            if (cd.connectionId != i) {
                return null;
            } else {
                return cd;
            }
        } else {
            return null;
        }
    }
    /// <summary>
    /// False when either handle is null.
    /// </summary>
    private bool isOwnedBy(Msg1.GameData gd, NetHandle nh) {
        return gd.nh != null && nh != null && gd.nh.connectionId == nh.connectionId;
    }

    /// <summary>
    /// Returns the first entry with this objectId, or null.
    /// </summary>
    Msg1.GameData getGDByObjectId(int i) {
        Msg1.GameData cd = clientList.FirstOrDefault (item => item.gd1.objectId == i);
        if (cd != null) {
            if (cd.gd1.objectId != i) {
                return null;
            } else {
                return cd;
            }
        } else {
            return null;
        }
    }
}
