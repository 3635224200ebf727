/*
 * Starts a server player and client players as separate processes that connect over this machine.
 * server waits until the server reports its start, client chooses the 00FF00 skin and settings and
 * asks to play online, and joined steers and retries until the client's snake survives.
 * ClientOfAnotherVersionIsToldToUpdate instead runs the server inside the test process, driving it
 * with Engine.Frame while a player process connects.
 */
using System;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

// The online jobs, run through a server player and client players on this machine.
public class NetJobTests
{
	static PlayerProcess server(string bots)
	{
		PlayerProcess p = new PlayerProcess();
		p.Send("type name 4", "type serverF " + bots, "click runServer");
		// Waits up to 15 seconds for the server's start line in the output or the log.
		Assert.True(p.WaitFor("serverStart: After", 15));
		return p;
	}
	// A client that sees the whole board and whose snake only the board's edge kills.
	static PlayerProcess client(string name)
	{
		PlayerProcess p = new PlayerProcess();
		p.Send("click selectSkin", "click next", "click select", "type name 4", "type commandF 0 1 1 1 200 1 2", "type serverIPF 1", "click mainMenu", "type name " + name, "click playAgainstHumans");
		return p;
	}
	// Waits until the client's snake is in play and, steered toward the middle of the board, still is a
	// second later, joining again if it spawned at the edge and died.
	static string joined(PlayerProcess c, string name)
	{
		string view = c.Show("wait 1");
		// Allows up to four tries before failing with the client's output and log.
		for (int i = 0; i < 4; i++) {
			if (view.Contains("snake " + name + " ")) {
				float[] head = LocalJobTests.Head(view, name);
				// Points the mouse from the view's middle against the head's offset. For example,
				// head (0.5, -0.2) gives mouse 490 420.
				view = c.Show("mouse " + (640 - 300 * head[0]) + " " + (360 - 300 * head[1]), "wait 1");
				if (view.Contains("snake " + name + " ")) return view;
			}
			// Reached when the snake is missing, so the test joins again through playAgainMenu.
			view = c.Show("click playAgainMenu", "wait 1");
		}
		Assert.Fail(c.Output + c.Log);
		return view;
	}
	static bool listening(int port)
	{
		try {
			// A completed TCP connect counts as listening, and the socket is closed straight away.
			using (TcpClient c = new TcpClient("127.0.0.1", port)) return true;
		} catch (SocketException) {
			return false;
		}
	}
	static string[] names(string shown)
	{
		// Drops empty names, which the regex allows.
		return LocalJobTests.Snakes(shown).Select(m => m.Groups[1].Value).Where(n => n.Length > 0).ToArray();
	}

	[Fact]
	public void ServerListensRunsItsBotsAndKeepsScore()
	{
		// Reads the private hNames list of the test process's own Context; every server snake name
		// must come from it.
		string[] known = (string[])typeof(Context).GetField("hNames", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Context.getContext());
		using (PlayerProcess p = server("5")) {
			string shown = p.Show("wait 3");
			Assert.InRange(LocalJobTests.Snakes(shown).Length, 1, 5);
			Assert.All(names(shown), n => Assert.Contains(n, known));
			Assert.Matches(@"food [1-9]", shown);
			Assert.Matches(@"text ScoreText0:   1: ", shown);
			// Both ports must accept connections while the server runs.
			Assert.True(listening(8888) && listening(8889));
			Assert.Contains("scene 0", p.Show("click selectMenu", "wait 0.5"));
			// Going back to the menu stops the server listening on 8888.
			Assert.False(listening(8888));
			// Typing 3 as the name starts the server again and it listens once more.
			Assert.Contains("snake ", p.Show("type name 3", "wait 2"));
			Assert.True(listening(8888));
		}
	}

	[Fact]
	public void ClientJoinsPlaysDiesAndJoinsAgain()
	{
		using (PlayerProcess s = server("5"))
		using (PlayerProcess c = client("Net")) {
			joined(c, "Net");
			string view = c.Show("wait 2");
			// Other snakes reach this view at the server's once-a-second close-list tick.
			for (int i = 0; i < 3 && !names(view).Any(n => n != "Net"); i++) view = c.Show("wait 1");
			Assert.Contains("snake Net colour 00FF00", view);
			Assert.Contains(names(view), n => n != "Net");
			Assert.Matches(@"food [1-9]", view);
			Assert.Matches(@"text ScoreText\d: +\d+: Net", view);
			Assert.Contains("snake Net colour 00FF00", s.Show());
			float[] head = LocalJobTests.Head(view, "Net");
			// Points the mouse past the head, away from the middle, so the snake heads for the
			// edge.
			c.Send("mouse " + (640 + 300 * head[0]) + " " + (360 + 300 * head[1]), "hold LeftShift");

			c.Send(Enumerable.Repeat("scroll 1", 8).ToArray());
			c.Send("release LeftShift", "hold Space");
			string dead = c.Show("wait 1");
			// Allows up to ten more seconds to die.
			for (int i = 0; i < 10 && !dead.Contains("Your snake is dead."); i++) dead = c.Show("wait 1");
			Assert.Contains("text msgText: Your snake is dead.", dead);
			// The dead snake must also be gone from the server.
			Assert.DoesNotContain("snake Net ", s.Show("wait 1"));
			c.Send("release Space", "click playAgainMenu");
			joined(c, "Net");
			Assert.Contains("snake Net ", s.Show());
		}
	}

	[Fact]
	public void ClientSaysWhenThereIsNoServerOrItGoes()
	{
		using (PlayerProcess c = client("Cid")) {
			string refused = c.Show("wait 2");
			// With no server yet, the client shows the refusal text.
			Assert.Contains("text msgText: Server overloaded, try latter...", refused);
			Assert.Contains("button playAgainMenu: Go Back", refused);
			using (PlayerProcess s = server("3")) {
				c.Send("click playAgainMenu", "wait 0.5", "click playAgainstHumans");
				joined(c, "Cid");
				// Quitting the server must end its process; the client then has to report the
				// disconnect.
				s.Send("quit");
				Assert.True(System.Threading.SpinWait.SpinUntil(() => s.Exited, 10000));
			}
			string gone = c.Show("wait 0.5");
			Assert.Contains("text msgText: Server Disconnected", gone);
			Assert.Contains("button playAgainMenu: Go Back", gone);
		}
	}

	[Fact]
	public void ClientOfAnotherVersionIsToldToUpdate()
	{
		Context ctx = Context.getContext();
		// The server runs in the test process with two bots and a version one higher, so the
		// player process's version no longer matches it.
		ctx.setDefault();
		ctx.serverBotNum = 2;
		ctx.runModeRequest = 1;
		ctx.version++;
		Engine.sceneBuilder = Scenes.Build;
		Engine.LoadLevel(1);
		try {
			using (PlayerProcess c = new PlayerProcess()) {
				c.Send("type name 1", "wait 2", "show");
				// Runs up to 600 server frames until the client's show dump has arrived.
				for (int i = 0; i < 600 && !c.Output.Contains("\nfood"); i++) {
					Engine.Frame(0.02f);
					System.Threading.Thread.Sleep(10);
				}
				Assert.Contains("text msgText: You need new version of this app.", c.Output);
				Assert.Contains("button playAgainMenu: Go Back", c.Output);
			}
		} finally {
			// Restores the version and stops the server, so later tests find the defaults.
			ctx.version--;
			ctx.netPart.quitServer();
		}
	}

	[Fact]
	public void DebugTextAndKillKeysOnline()
	{
		using (PlayerProcess s = server("8"))
		using (PlayerProcess a = client("Ann"))
		using (PlayerProcess b = client("Bob")) {
			joined(a, "Ann");
			joined(b, "Bob");
			s.Send("key Z");
			Assert.Contains("text debugTest: Total=", s.Show("wait 2"));
			string before = a.Show("key Z", "key X", "wait 2.5");
			Assert.Matches(@"text debugTest: Total=\d+ connections=", before);
			Assert.Contains("snake Bob ", before);
			// Keys E and R remove Bob from Ann's view, though the server still has Bob, and at
			// least one other snake is removed the same way.
			string after = a.Show("key E", "key R", "wait 0.5");
			Assert.DoesNotContain("snake Bob ", after);
			string onServer = s.Show();
			Assert.Contains("snake Bob ", onServer);
			Assert.Contains(names(before), n => n != "Ann" && !after.Contains("snake " + n + " ") && onServer.Contains("snake " + n + " "));
		}
	}
}
