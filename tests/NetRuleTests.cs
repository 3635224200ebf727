/*
 * Drives ClientPart and ServerPart in the test process with hand-built buffers: message writes a
 * code byte and then a body, and join puts several messages into one buffer. The tests check where
 * reading stops and which state changes are kept. The last two tests start a real server scene
 * with startServer and connect to it through NetworkTransport, running Engine.Frame while they
 * poll for events.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

// Rule tests of what online play rests on: the client's and the server's message checks, the
// version check and the server's connection limit.
public class NetRuleTests
{
	/// <summary>
	/// Shared by all tests, each of which resets it before use.
	/// </summary>
	static Context ctx = Context.getContext();

	static byte[] message(Msg1.MCode11 code, Action<NetworkWriter> body)
	{
		NetworkWriter w = new NetworkWriter();
		w.Write((byte)code);
		body(w);
		return w.ToArray();
	}
	static byte[] join(params byte[][] parts)
	{
		List<byte> all = new List<byte>();
		foreach (byte[] p in parts) all.AddRange(p);
		return all.ToArray();
	}
	static byte[] text(string s)
	{
		Msg1.TextMsg t = new Msg1.TextMsg();
		t.text = s;
		return message(Msg1.MCode11.textMsg, w => w.Write(t));
	}
	static byte[] startPos(int version)
	{
		Msg1.StartPos sp = new Msg1.StartPos();
		sp.objectId = 4000;
		sp.version = version;
		return message(Msg1.MCode11.cleanStartPos, w => w.Write(sp));
	}

	static ClientPart client()
	{
		ctx.setDefault();
		ctx.runMode = 2;
		// An empty serverText shows whether a later text message was applied.
		ctx.serverText = string.Empty;
		return new ClientPart(-1, 0, 1);
	}

	[Fact]
	public void ClientStopsReadingABufferAtABadCountOrAnUnknownCode()
	{
		ClientPart cp = client();
		// A start position with the matching version puts the client into the playing state.
		cp.processServerData(startPos(ctx.version));
		Assert.True((ctx.clientState & ctx.C_PLAYING) > 0);
		int food = ctx.cFoodStore.getFoodAmount();
		// The food count says 1000 but no entries follow. In the next two buffers the client list
		// count is -1 and the code 99 is unknown.
		cp.processServerData(join(message(Msg1.MCode11.foodData, w => { w.Write(1f); w.Write(0f); w.Write(0f); w.Write(1000); }), text("after food")));
		cp.processServerData(join(message(Msg1.MCode11.clientList, w => w.Write(-1)), text("after list")));
		cp.processServerData(join(new byte[] { 99 }, text("after unknown")));
		// None of the three trailing texts is applied, so reading stops at the bad message of each
		// buffer.
		Assert.Equal(string.Empty, ctx.serverText);
		// One well-formed food entry, made of two floats and a byte, lets reading go on to the
		// text.
		cp.processServerData(join(message(Msg1.MCode11.foodData, w => { w.Write(1f); w.Write(0f); w.Write(0f); w.Write(1); w.Write(0.1f); w.Write(0.2f); w.Write((byte)3); }), text("read on")));
		Assert.Equal("read on", ctx.serverText);
		Assert.Equal(food + 1, ctx.cFoodStore.getFoodAmount());
	}

	[Fact]
	public void ClientRefusesAnotherVersionAndThenIgnoresTheServer()
	{
		ClientPart cp = client();
		// A version one higher sets the version error state.
		cp.processServerData(startPos(ctx.version + 1));
		Assert.True((ctx.clientState & ctx.C_VERSIONERROR) > 0);
		// Once the version is refused, later server data is ignored.
		cp.processServerData(text("ignored"));
		Assert.Equal(string.Empty, ctx.serverText);
		Assert.Empty(ctx.cGDataList);
		ClientPart cut = client();
		// A start position cut to two bytes also sets the version error.
		cut.processServerData(new byte[] { (byte)Msg1.MCode11.cleanStartPos, 1, 2 });
		Assert.True((ctx.clientState & ctx.C_VERSIONERROR) > 0);
	}

	[Fact]
	public void ServerTakesChangesOnlyFromTheSnakesOwner()
	{
		ctx.setDefault();
		ctx.serverBotNum = 0;
		ServerPart sp = new ServerPart(1, 3);
		NetHandle owner = new NetHandle();
		owner.connectionId = 1;
		NetHandle other = new NetHandle();
		other.connectionId = 2;
		Msg1.GameData gd = CUtil.makeBot(1, 0, Vector3.zero, Vector3.forward, null);
		gd.gd1.objectId = 4000;
		gd.gd1.clientSnake = 1;
		gd.flags = gd.gd1.flags = Msg1.LHUM;
		sp.processClientData(owner, gd.mcont.genNewSnake(gd));
		Msg1.GameData onServer = sp.clientList.Find(c => c.gd1.objectId == 4000);
		// The snake is sent with LHUM flags and the server stores RHUM.
		Assert.Equal(Msg1.RHUM, onServer.flags);
		Msg1.SnakeName name = new Msg1.SnakeName();
		name.objectId = 4000;
		name.name = "Thief";
		sp.processClientData(other, join(message(Msg1.MCode11.snakeName, w => w.Write(name)), gd.mcont.genDeadSnake(gd)));
		// Neither the name nor the death sent by another connection is applied.
		Assert.Equal(new object[] { (byte)0, "" }, new object[] { onServer.state, onServer.gd1.name });
		name.name = "Owner";
		sp.processClientData(owner, join(new byte[] { 99 }, gd.mcont.genDeadSnake(gd)));
		// The unknown code 99 stops the reading before the owner's death message.
		Assert.Equal(0, onServer.state);
		sp.processClientData(owner, join(message(Msg1.MCode11.snakeName, w => w.Write(name)), gd.mcont.genDeadSnake(gd)));
		// Only a well-formed buffer from the owner sets both the name and state 1.
		Assert.Equal(new object[] { (byte)1, "Owner" }, new object[] { onServer.state, onServer.gd1.name });
	}

	[Fact]
	public void ServerRefusesConnectionsPastItsLimit()
	{
		startServer(0, 1);
		try {
			int host = NetworkTransport.AddHost(new HostTopology(new ConnectionConfig(), 2), 0);
			byte err;
			int first = NetworkTransport.Connect(host, "127.0.0.1", ctx.portNum, 0, out err);
			// With a limit of one connection, the first connection gets data.
			Assert.StartsWith("ConnectEvent DataEvent", events(host, first, "DataEvent"));
			int second = NetworkTransport.Connect(host, "127.0.0.1", ctx.portNum, 0, out err);
			// The second connection is dropped straight after connecting.
			Assert.Equal("ConnectEvent DisconnectEvent ", events(host, second, "DisconnectEvent"));
		} finally {
			ctx.netPart.quitServer();
			// Restores the connection limit to 50.
			ctx.maxConnections = 50;
		}
	}

	[Fact]
	public void ServerSendsEachSnakesMovesInAPacketOfItsOwn()
	{
		startServer(3, 50);
		try {
			int host = NetworkTransport.AddHost(new HostTopology(new ConnectionConfig(), 2), 0);
			byte err;
			int con = NetworkTransport.Connect(host, "127.0.0.1", ctx.portNum, 0, out err);
			byte[] buf = new byte[6000];
			int c, channel, size;
			// Waits up to 200 frames for the first data, the start position.
			for (int i = 0; i < 200 && NetworkTransport.ReceiveFromHost(host, out c, out channel, buf, buf.Length, out size, out err) != NetworkEventType.DataEvent; i++) {
				Engine.Frame(0.02f);
				Thread.Sleep(10);
			}
			NetworkReader start = new NetworkReader(buf);
			Assert.Equal((byte)Msg1.MCode11.cleanStartPos, start.ReadByte());
			Msg1.GameData gd = CUtil.makeBot(1, 0, Vector3.zero, Vector3.forward, null);
			// Uses the object id that the server assigned for the snake this test announces.
			gd.gd1.objectId = start.ReadMessage<Msg1.StartPos>().objectId;
			gd.gd1.clientSnake = 1;
			gd.flags = gd.gd1.flags = Msg1.LHUM;
			Msg1.ClientStat stat = new Msg1.ClientStat();
			stat.viewDist = 10f;
			byte[] hello = join(gd.mcont.genNewSnake(gd), message(Msg1.MCode11.clientStat, w => w.Write(stat)));
			NetworkTransport.Send(host, con, 0, hello, hello.Length, out err);
			int moves = 0;
			// Runs up to 300 frames or until 40 moves have been read.
			for (int i = 0; i < 300 && moves < 40; i++) {
				Engine.Frame(0.02f);
				Thread.Sleep(10);
				while (NetworkTransport.ReceiveFromHost(host, out c, out channel, buf, buf.Length, out size, out err) == NetworkEventType.DataEvent) {
					NetworkReader nr = new NetworkReader(buf);
					HashSet<int> snakes = new HashSet<int>();
					// Reads move messages until the packet ends or another code appears.
					while (nr.Position < size && nr.ReadByte() == (byte)Msg1.MCode11.moveSnake) {
						snakes.Add(nr.ReadMessage<Msg1.MoveSnake>().objectId);
						moves++;
					}
					// No packet may carry moves of more than one snake.
					Assert.True(snakes.Count <= 1, "moves of " + snakes.Count + " snakes in one packet");
				}
			}
			Assert.True(moves > 0);
		} finally {
			ctx.netPart.quitServer();
		}
	}

	// Starts the game scene as a server with that many bots and connections.
	static void startServer(int bots, int connections)
	{
		ctx.setDefault();
		ctx.maxConnections = connections;
		ctx.serverBotNum = bots;
		ctx.runModeRequest = 1;
		Engine.sceneBuilder = Scenes.Build;
		Engine.LoadLevel(1);
		Engine.Frame(0.02f);
	}

	// Runs the server's frames and gathers one connection's events until the last one wanted.
	static string events(int host, int connection, string last)
	{
		string seen = string.Empty;
		byte[] buf = new byte[6000];
		for (int i = 0; i < 200 && !seen.Contains(last); i++) {
			Engine.Frame(0.02f);
			Thread.Sleep(10);
			int con, channel, size;
			byte err;
			NetworkEventType ev;
			while ((ev = NetworkTransport.ReceiveFromHost(host, out con, out channel, buf, buf.Length, out size, out err)) != NetworkEventType.Nothing) {
				if (con == connection) seen += ev + " ";
			}
		}
		return seen;
	}
}
