/*
 * Calls the game's classes directly in the test process, with no player process: it round-trips
 * messages through NetworkWriter and NetworkReader, compares the two food lookups, and parses
 * commands. Context.getContext() returns one shared object, which the tests reset with setDefault.
 * The assembly-wide attribute stops tests from running in parallel, so no two of them use that
 * object or the engine at the same time.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Rule tests of the game's own message encoding, food store and command parsing.
public class MessageTests
{
	/// <summary>
	/// Writes the message and reads a new T back from the bytes written.
	/// </summary>
	static T roundTrip<T>(MessageBase msg) where T : MessageBase, new()
	{
		NetworkWriter w = new NetworkWriter();
		w.Write(msg);
		return new NetworkReader(w.ToArray()).ReadMessage<T>();
	}

	[Fact]
	public void SnakeWriteAndReadKeepFieldsAndSegments()
	{
		Snake sn = Snake.createInstance(0.015f, 0.045f, 0.3f, Vector3.forward);
		sn.style = 5;
		sn.tgtAng = 80;
		sn.setPosition(new Vector3(0.3f, 0f, -0.2f));
		// Advancing the snake half a second moves it from its starting state before it is written.
		sn.Update(0.5f);
		NetworkWriter w = new NetworkWriter();
		sn.write(w);
		Snake back = Snake.read(new NetworkReader(w.ToArray()));
		Assert.Equal(new object[] { sn.width, sn.offset, sn.lastOffset, sn.offsetCoef, sn.segCount, sn.style, sn.curAng, sn.tgtAng, sn.speed, sn.rotSpeed, sn.curLength },
			new object[] { back.width, back.offset, back.lastOffset, back.offsetCoef, back.segCount, back.style, back.curAng, back.tgtAng, back.speed, back.rotSpeed, back.curLength });
		Assert.Equal(sn.curPos, back.curPos);
		Assert.Equal(sn.getTPos().Count, back.getTPos().Count);
		for (int i = 0; i < sn.getTPos().Count; i++) {
			// Segment positions only have to agree within 1e-4, not exactly.
			Assert.True((sn.getTPos()[i] - back.getTPos()[i]).magnitude < 1e-4f, "segment " + i);
		}
	}

	[Fact]
	public void MoveSnakeDropsAngleFractionsAndRebuildsSpeedsFromState()
	{
		Msg1.MoveSnake ms = new Msg1.MoveSnake();
		ms.objectId = 7;
		ms.curPos = new Vector3(1.5f, 9f, -2.25f);
		ms.curAng = 123.7f;
		ms.tgtAng = -45.9f;
		ms.speed = 0.13f;
		ms.rotSpeed = 5f;
		ms.curLen = 0.5f;
		Msg1.MoveSnake fast = roundTrip<Msg1.MoveSnake>(ms);
		// Going by these values, y comes back as 0 and the angles lose their fractions toward zero
		// (123.7 to 123, -45.9 to -45). Speed 0.13 comes back as state 1 with fastSpeed and
		// fastRotSpeed, while rotSpeed 5 is not kept.
		Assert.Equal(new object[] { 7, 1.5f, 0f, -2.25f, 123f, -45f, (byte)1, Context.fastSpeed, Context.fastRotSpeed, 0.5f },
			new object[] { fast.objectId, fast.curPos.x, fast.curPos.y, fast.curPos.z, fast.curAng, fast.tgtAng, fast.state, fast.speed, fast.rotSpeed, fast.curLen });
		ms.speed = Context.normalSpeed;
		Msg1.MoveSnake normal = roundTrip<Msg1.MoveSnake>(ms);
		// With normalSpeed the state is 0 and both speeds are the normal ones.
		Assert.Equal(new object[] { (byte)0, Context.normalSpeed, Context.normalRotSpeed }, new object[] { normal.state, normal.speed, normal.rotSpeed });
	}

	[Fact]
	public void StartPosKeepsUnassignedIds()
	{
		Msg1.StartPos sp = new Msg1.StartPos();
		sp.spos = new Vector3(0.2f, 0f, -0.4f);
		sp.objectId = 3000;
		sp.version = 2;
		Msg1.StartPos back = roundTrip<Msg1.StartPos>(sp);
		// The three connection ids are not carried and come back as -1.
		Assert.Equal(new object[] { -1, -1, -1, 3000, 2, sp.spos }, new object[] { back.connectionIdServer, back.conIdServer, back.hostIdServer, back.objectId, back.version, back.spos });
	}

	[Fact]
	public void ScoreMessageReadsBackTheSameRows()
	{
		ScoreTable st = new ScoreTable();
		st.scText[0] = "  1: Bob";
		st.scNum[0] = "42";
		st.scText[9] = "10: Snake Hunter";
		st.scNum[9] = "7";
		NetworkReader r = new NetworkReader(st.genScoreMessage());
		// The score message starts with its code byte, and the table follows it.
		Assert.Equal((byte)Msg1.MCode11.scoreTable, r.ReadByte());
		ScoreTable back = r.ReadMessage<ScoreTable>();
		Assert.Equal(st.scText, back.scText);
		Assert.Equal(st.scNum, back.scNum);
	}

	[Theory]
	[InlineData(4.8f, -4.7f, 0.9f)]
	[InlineData(0.1f, -0.2f, 1.3f)]
	public void FoodLookupsAgreeAtTheEdgeAndInTheMiddle(float x, float y, float dist)
	{
		// Seed 3 makes the 3000 foods repeatable; they are spread over a 10 by 10 square around
		// the origin and added to both stores.
		FoodStore fs = new FoodStore(5f, 10);
		System.Random r = new System.Random(3);
		for (int i = 0; i < 3000; i++) {
			FoodStore.Food f = new FoodStore.Food(10f * ((float)r.NextDouble() - 0.5f), 10f * ((float)r.NextDouble() - 0.5f));
			fs.addFood(f);
			fs.addFood1(f);
		}
		List<FoodStore.Food> grid = fs.getFoodAround(new Vector2(x, y), dist);
		Assert.NotEmpty(grid);
		// compareList returning 0 is taken to mean the two lookups found the same food.
		Assert.Equal(0f, fs.compareList(grid, fs.getFoodAround1(new Vector2(x, y), dist)));
	}

	[Fact]
	public void ParceCmdAppliesFieldsInOrderAndStopsAtANonNumber()
	{
		Context ctx = Context.getContext();
		ctx.setDefault();
		ctx.parceCmd("1 1 0 0 77 9 0.5");
		// The seven fields map in order to these settings. The floor value 9 ends up as 5, and the
		// whole command is kept as the old command.
		Assert.Equal(new object[] { true, true, false, false, 77, 5f, 0.5f, "1 1 0 0 77 9 0.5" },
			new object[] { ctx.myIsBot, ctx.keepMyAlive, ctx.crashTest, ctx.eatFood, ctx.foodAmount, ctx.floorHSize, ctx.orthographicSize, ctx.getOldCmd() });
		ctx.setDefault();
		// The fourth field is x, so parsing throws. The first three fields are already applied,
		// while eatFood and foodAmount keep their defaults.
		Assert.Throws<FormatException>(() => ctx.parceCmd("1 0 0 x 5"));
		Assert.Equal(new object[] { true, false, false, true, 200 }, new object[] { ctx.myIsBot, ctx.keepMyAlive, ctx.crashTest, ctx.eatFood, ctx.foodAmount });
		// Resets the shared context so that later tests start from the defaults.
		ctx.setDefault();
	}
}
