/*
 * Exercises the game's rules on small hand-built lists of snakes and, for two tests, on a whole
 * level loaded through Engine with Scenes.Build as its scene builder. All tests share one static
 * Context, so the scene tests call setDefault first, and any test that changes a held key, the
 * error stream or the ad provider restores it in a finally block. The snake helper builds each
 * list entry from CUtil.makeBot, and frames advances the engine in fixed steps of 1/60 s.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

// Rule tests of what the single-player jobs rest on; the game scene runs in process through the
// player's scenes and the engine stand-in.
public class GameRuleTests
{
	/// <summary>
	/// It is static and shared by every test here, so values a test sets on it, such as
	/// clientBotNum or playCount, are still there for the next test.
	/// </summary>
	static Context ctx = Context.getContext();

	static void load(int level)
	{
		// The builder is set before LoadLevel so that the level is built by Scenes.Build, and the
		// two frames run before any test reads the scene.
		Engine.sceneBuilder = Scenes.Build;
		Engine.LoadLevel(level);
		frames(2);
	}
	static void frames(int n)
	{
		for (int i = 0; i < n; i++) Engine.Frame(1f / 60f);
	}
	static Msg1.GameData snake(float length, string name, int flags = 0)
	{
		Msg1.GameData gd = CUtil.makeBot(1, 0, Vector3.zero, Vector3.forward, null);
		gd.gd1.sn.setLength(length);
		gd.gd1.name = name;
		gd.flags = flags;
		return gd;
	}

	[Fact]
	public void TopTenHoldsLiveSnakesByScoreAndBlanksTheRest()
	{
		List<Msg1.GameData> list = new List<Msg1.GameData> { snake(0.1f, "small"), snake(0.5f, "big"), snake(0.9f, "dead"), snake(0.3f, "mid") };
		// With state 5, 'dead' is left out of the table even though its length of 0.9 is the
		// largest.
		list[2].state = 5;
		ScoreTable st = new ScoreTable();
		st.calcTopTen(list);
		// The rows are ranked by length 0.5, 0.3 and 0.1, and the other seven of the ten rows stay
		// empty strings, in scNum too, as row four shows.
		Assert.Equal(new[] { "  1: big", "  2: mid", "  3: small", "", "", "", "", "", "", "" }, st.scText);
		Assert.Equal(((int)list[1].gd1.sn.getScore()).ToString(), st.scNum[0]);
		Assert.Equal("", st.scNum[3]);
	}

	[Fact]
	public void BotControlCountsItsOwnLiveBotsUpToTheLimit()
	{
		List<Msg1.GameData> list = new List<Msg1.GameData> { snake(0.1f, "me", Msg1.LHUM), snake(0.1f, "bot", Msg1.LBOT), snake(0.1f, "gone", Msg1.LBOT) };
		list[2].state = 5;
		BotControl client = new BotControl(BotControl.GEN_CLIENT_BOTS1, list, new FoodStore(1f, 2), ctx);
		client.setMaxNum(2);
		// 'gone' has state 5, so the client counts one live LBOT snake, which is under its limit
		// of 2, and gets a non-null result; once bot2 is added it reaches 2 and gets null.
		Assert.NotNull(client.update(0f));
		list.Add(snake(0.1f, "bot2", Msg1.LBOT));
		Assert.Null(client.update(0f));
		BotControl server = new BotControl(BotControl.GEN_SERVER_BOTS1, list, new FoodStore(1f, 2), ctx);
		server.setMaxNum(3);
		// A server controller gets null from the same list, even though its two live LBOT snakes
		// are under its limit of 3.
		Assert.Null(server.update(0f));
	}

	[Fact]
	public void SkinStylesAreClampedToOneToNine()
	{
		SkinManager sm = ctx.skinManager;
		// Style -3 and style 12 are expected to give the head colours of styles 1 and 9.
		Color low = sm.getSegment(-3, 0).transform.Find("Head").GetComponent<Renderer>().material.colors["_Color"];
		Color high = sm.getSegment(12, 1).transform.Find("Head").GetComponent<Renderer>().material.colors["_Color"];
		Assert.Equal("FF0000", CUtil.colorToHex(low));
		Assert.Equal("FFFF00", CUtil.colorToHex(high));
	}

	[Fact]
	public void HexColoursAreReadAsBytes()
	{
		Assert.Equal("FF8000", CUtil.colorToHex(CUtil.hexToColor("#FF8000")));
	}

	[Fact]
	public void SnakeTurnsBySmallStepsInBothDirections()
	{
		Snake sn = Snake.createInstance(0.015f, 0.045f, 0.3f, Vector3.forward);
		sn.curAng = 10;
		sn.tgtAng = 20;
		// Turning from 10 toward 20, one call moves curAng to 10.5; turning toward 0, the next
		// call brings it back to 10, a step of 0.5 each way.
		sn.moveSlit(0.5f);
		Assert.Equal(10.5f, sn.curAng, 3);
		sn.tgtAng = 0;
		sn.moveSlit(0.5f);
		Assert.Equal(10f, sn.curAng, 3);
	}

	[Fact]
	public void BotActionsEndWhenTheirTimeRunsOutOrTheyAreStopped()
	{
		Msg1.GameData me = snake(0.1f, "me", Msg1.LBOT);
		Msg1.GameData other = snake(0.1f, "other", Msg1.LBOT);
		BotControl bc = new BotControl(BotControl.GEN_CLIENT_BOTS1, new List<Msg1.GameData> { me, other }, new FoodStore(1f, 2), ctx);
		BotObject1 bot = new BotObject1(bc, me, 99f);
		// The other snake lies on the head, so evading goes on until its time runs out.
		EvadeAction evade = new EvadeAction(bot);
		evade.Start(0.5f, 180, 2f, 2f, 0.001f);
		System.Threading.Thread.Sleep(20);
		// Two updates of 0.3 return 1, and the third returns 0 once the evasion has ended.
		Assert.Equal(new float[] { 1, 1, 0 }, new float[] { evade.Update(0.3f), evade.Update(0.3f), evade.Update(0.3f) });
		bot.speed.Start(10f);
		bot.speed.Update(0.1f);
		Assert.Equal(Context.fastSpeed, me.mcont.vp.speed);
		// Stop puts normal speed back at once, without another Update.
		bot.speed.Stop();
		Assert.Equal(Context.normalSpeed, me.mcont.vp.speed);
	}

	[Fact]
	public void BoostNeedsMoreThanOnePointTwoTimesTheStartLength()
	{
		CUtil ut = new CUtil();
		Msg1.GameData gd = snake(ctx.startSnakeLen, "me");
		// Space is released in finally so that a failing assert cannot leave it held for later
		// tests. At the start length, boost is refused; at 1.3 times that length, which is above
		// 1.2, the speed turns fast.
		Engine.HoldKey(KeyCode.Space);
		try {
			ut.getSpeeds(gd);
			Assert.Equal(Context.normalSpeed, gd.mcont.vp.speed);
			gd.gd1.sn.setLength(ctx.startSnakeLen * 1.3f);
			ut.getSpeeds(gd);
			Assert.Equal(Context.fastSpeed, gd.mcont.vp.speed);
		} finally {
			Engine.ReleaseKey(KeyCode.Space);
		}
	}

	[Fact]
	public void LeavingTheBoardKillsTheSnakeOnceAndTheViewDropsIt()
	{
		// setDefault first undoes whatever earlier tests left in the shared Context.
		ctx.setDefault();
		ctx.clientBotNum = 0;
		ctx.runModeRequest = 3;
		int played = ctx.playCount;
		load(1);
		Msg1.GameData me = ctx.cGDataList.Find(g => (g.flags & Msg1.LHUM) > 0);
		Assert.NotNull(me.gd1.rs);
		GameObject drawn = me.gd1.rs.gMain;
		// x = 1.5 lies off the board, and the five frames give the game time to kill the snake and
		// drop its view.
		me.gd1.sn.setPosition(new Vector3(1.5f, 0f, 0f));
		frames(5);
		Assert.True((ctx.clientState & ctx.C_DEAD) > 0);
		// Object's == makes the destroyed view equal null, while Assert.Null would compare the raw
		// reference and fail.
		Assert.True(drawn == null);
		Assert.DoesNotContain(me, ctx.cGDataList);
		// The death counts as exactly one play.
		Assert.Equal(played + 1, ctx.playCount);
		Assert.Equal("Your snake is dead.", GameObject.Find("msgText").GetComponent<UnityEngine.UI.Text>().text);
		Assert.NotNull(GameObject.Find("playButton"));
	}

	[Fact]
	public void ChartboostShowsItsAdBeforeTheGameStarts()
	{
		StringWriter log = new StringWriter();
		TextWriter err = Console.Error;
		Console.SetError(log);
		try {
			ctx.setDefault();
			ctx.runModeRequest = 3;
			ctx.addProvider = ctx.CHARTBOOST;
			// With playCount at addFreq, an ad is due when the level starts.
			ctx.playCount = ctx.addFreq;
			load(1);
		} finally {
			Console.SetError(err);
			// The error stream and the ADMOB provider are put back even if loading throws, so
			// later tests see neither change.
			ctx.addProvider = ctx.ADMOB;
		}
		string text = log.ToString();
		int ad = text.IndexOf("Chartboost stand-in: interstitial shown");
		Assert.True(ad >= 0 && text.IndexOf("ClientPart() constructor") > ad);
		// After the ad, playCount and displayAddFlag are back to 0, and runMode has taken the
		// requested 3.
		Assert.Equal(new object[] { 0, 0, 3f }, new object[] { ctx.playCount, ctx.displayAddFlag, ctx.runMode });
	}
}
