/*
 * Drives the example player through PlayerProcess with scripted input lines and checks the text
 * dump that a trailing show prints: snake lines, texts, buttons, camera size and food. The static
 * helpers split snake lines with one regex into name, colour, segment count and head x and y.
 * NetJobTests reuses Snakes and Head. Each test starts its own player process and disposes it at
 * the end, so nothing typed in one test reaches another. Several tests first type name 4 to reach
 * the settings and set commandF there before starting a game.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

// The single-player jobs, each run through the example player as a user would.
public class LocalJobTests
{
	/// <summary>
	/// Groups are 1 name (may be empty), 2 colour, 3 segment count, 4 and 5 head x and y. For
	/// example, "snake Tester colour 00FF00 segments 12 head 0.31 -0.05" gives Tester, 00FF00, 12,
	/// 0.31 and -0.05.
	/// </summary>
	static readonly Regex snakeLine = new Regex(@"snake (\S*) colour (\w+) segments (\d+) head (\S+) (\S+)");

	/// <summary>
	/// Returns the matches in the order the snake lines appear in the dump.
	/// </summary>
	public static Match[] Snakes(string shown)
	{
		return snakeLine.Matches(shown).ToArray();
	}
	/// <summary>
	/// First throws when no snake has that name, so a missing snake fails the calling test here.
	/// Index 0 is x and index 1 is y.
	/// </summary>
	public static float[] Head(string shown, string name)
	{
		Match m = Snakes(shown).First(s => s.Groups[1].Value == name);
		return new float[] { float.Parse(m.Groups[4].Value), float.Parse(m.Groups[5].Value) };
	}
	/// <summary>
	/// Counts the snakes whose names start with RoboSnake, which these tests take as the bots.
	/// </summary>
	static int bots(string shown)
	{
		return Snakes(shown).Count(s => s.Groups[1].Value.StartsWith("RoboSnake"));
	}

	[Fact]
	public void NameIsKeptAndDigitFourOpensSettings()
	{
		using (PlayerProcess p = new PlayerProcess()) {
			// The three-second wait gives the game time to show the player's snake and the score
			// text.
			string game = p.Show("type name Tester", "click playAgainstAI", "wait 3");
			Assert.Contains("snake Tester ", game);
			Assert.Matches(@"text infoText: Your score: \d+", game);
			// An empty name is typed the second time, yet the snake is still Tester, so the
			// earlier name is kept.
			Assert.Contains("snake Tester ", p.Show("click selectMenu", "wait 0.5", "type name ", "click playAgainstAI", "wait 1"));
			// Typing 4 as the name in the main menu opens the settings screen, which is recognised
			// by its runServer button.
			Assert.Contains("button runServer", p.Show("click selectMenu", "wait 0.5", "type name 4", "wait 0.5"));
		}
	}

	[Fact]
	public void PlayAgainstAiSteersBoostsDiesAndPlaysAgain()
	{
		using (PlayerProcess p = new PlayerProcess()) {
			// keepMyAlive, so that only the board's edge kills the snake.
			string game = p.Show("type name 4", "type commandF 0 1 1 1 200 1 0.15", "click mainMenu", "type name Tester", "click playAgainstAI", "wait 3");
			// The bot count is not fixed, so only a range is checked.
			Assert.InRange(bots(game), 1, 14);
			Assert.Matches(@"food [1-9]", game);
			Assert.Matches(@"text ScoreText0:   1: \S+", game);
			// 640 360 is taken as the middle of the view (see joined in NetJobTests), so 1280 360
			// points the mouse due east at mid height.
			string a = p.Show("mouse 1280 360", "wait 1");
			string b = p.Show("wait 1");
			// This is the x distance covered in one second at normal speed; the boost check below
			// is measured against it.
			float normal = Head(b, "Tester")[0] - Head(a, "Tester")[0];
			Assert.InRange(normal, 0.06f, 0.14f);
			// A y drift of at most 0.03 shows that the snake has turned to head east.
			Assert.InRange(Math.Abs(Head(b, "Tester")[1] - Head(a, "Tester")[1]), 0f, 0.03f);
			// Shift plus scroll lengthens the snake (KeysOfALocalGame checks the segment count),
			// then Space is held down to boost.
			string c = p.Show("hold LeftShift", "scroll 1", "scroll 1", "scroll 1", "scroll 1", "scroll 1", "scroll 1", "scroll 1", "scroll 1", "release LeftShift", "hold Space");
			string d = p.Show("wait 1");
			// The failure message carries both dumps.
			Assert.True(Head(d, "Tester")[0] - Head(c, "Tester")[0] > 1.5f * normal, "boosted " + c + d);
			// Still boosting east, the snake reaches the board's edge within these five seconds.
			string dead = p.Show("wait 5");
			Assert.Contains("text msgText: Your snake is dead.", dead);
			Assert.Contains("button playAgainMenu: Play again", dead);
			// Space is released before Play again so that it is not still held in the next game.
			string again = p.Show("release Space", "click playAgainMenu", "wait 1");
			Assert.DoesNotContain("Your snake is dead.", again);
			// The new snake starts within 0.2 of x = 0.
			Assert.InRange(Math.Abs(Head(again, "Tester")[0]), 0f, 0.2f);
			Assert.Contains("button playAgainstAI", p.Show("click selectMenu", "wait 0.5"));
		}
	}

	[Fact]
	public void AfterFiveDeathsTheNextGameStartsBehindAnAd()
	{
		using (PlayerProcess p = new PlayerProcess()) {
			// Send is used instead of Show because no dump is needed yet.
			p.Send("type name 4", "type commandF 0 1 1 1 200 1 0.15", "click mainMenu", "type name Tester", "click playAgainstAI");
			for (int death = 0; death < 5; death++) {
				string shown = p.Show("wait 0.5", "mouse 1280 360", "hold LeftShift", "scroll 1", "scroll 1", "scroll 1", "scroll 1", "scroll 1", "scroll 1", "release LeftShift", "hold Space");
				// Each death gets up to five further two-second waits, ten seconds in all.
				for (int i = 0; i < 5 && !shown.Contains("Your snake is dead."); i++) shown = p.Show("wait 2");
				Assert.Contains("Your snake is dead.", shown);
				// No interstitial may appear in the log during the first five games.
				Assert.DoesNotContain("interstitial", p.Log);
				p.Send("release Space", "click playAgainMenu");
			}
			Assert.Contains("snake Tester ", p.Show("wait 1"));
			string log = p.Log;
			// The requirement ad > 0 makes a missing ad line (-1) fail the check.
			int ad = log.IndexOf("AdMob stand-in: interstitial");
			Assert.True(ad > 0 && log.IndexOf("HandleInterstitialOpened", ad) > ad);
			// LastIndexOf finds the latest game's constructor, which must come after the ad line.
			Assert.True(log.LastIndexOf("ClientPart() constructor") > ad, "the game starts after the ad");
		}
	}

	[Fact]
	public void SkinsCycleWithWrapAndTheNextGameWearsTheChoice()
	{
		using (PlayerProcess p = new PlayerProcess()) {
			// The skin screen opens on FF0000 with its own camera size of 0.25.
			string demo = p.Show("click selectSkin", "wait 0.5");
			Assert.Contains("colour FF0000", demo);
			Assert.Contains("camera size 0.25", demo);
			// Previous from the first skin wraps to FFFF00. Next then comes back to FF0000 and
			// goes on to 00FF00.
			Assert.Contains("colour FFFF00", p.Show("click previous", "wait 0.3"));
			Assert.Contains("colour FF0000", p.Show("click next", "wait 0.3"));
			Assert.Contains("colour 00FF00", p.Show("click next", "wait 0.3"));
			Assert.Contains("snake Skinner colour 00FF00", p.Show("click select", "type name Skinner", "click playAgainstAI", "wait 1"));
			// Escape on the skin screen goes back to the main menu.
			Assert.Contains("button playAgainstAI", p.Show("click selectMenu", "click selectSkin", "wait 0.5", "key Escape", "wait 0.3"));
			string game = p.Show("click playAgainstAI", "wait 2");
			// The game's camera size is 0.15, not the 0.25 of the skin screen.
			Assert.Contains("camera size 0.15", game);
			Assert.InRange(bots(game), 1, 14);
		}
	}

	[Fact]
	public void SettingsHoldInTheNextGame()
	{
		using (PlayerProcess p = new PlayerProcess()) {
			// An empty serverIPF, then localhost, then 1 are each shown as 127.0.0.1.
			Assert.Contains("field serverIPF: 127.0.0.1", p.Show("type name 4", "type clientF 3", "type commandF 0 1 1 1 50 2 0.3", "type serverIPF "));
			Assert.Contains("field serverIPF: 127.0.0.1", p.Show("type serverIPF localhost", "type serverIPF 1"));
			string game = p.Show("click mainMenu", "click playAgainstAI", "wait 3");
			// clientF 3 gives exactly three bots.
			Assert.Equal(3, bots(game));
			Assert.Contains("camera size 0.30", game);
			// At least one snake's head lies beyond 1.2 on an axis, which the board size set by
			// commandF allows.
			Assert.Contains(Snakes(game), s => Math.Abs(float.Parse(s.Groups[4].Value)) > 1.2f || Math.Abs(float.Parse(s.Groups[5].Value)) > 1.2f);
			// Key Z brings up a debug line whose exact text is checked.
			Assert.Contains("no=1 c=-1 st=0 flg=0221", p.Show("key Z", "wait 2"));
		}
	}

	[Fact]
	public void KeysOfALocalGame()
	{
		using (PlayerProcess p = new PlayerProcess()) {
			// Pressing P twice should write two screenshots into the process's working folder,
			// Dir.
			p.Show("type name 4", "type commandF 0 1 1 1 200 1 0.15", "click mainMenu", "type name Keys", "click playAgainstAI", "wait 1", "key P", "key P");
			foreach (string png in new[] { "Screenshot0.png", "Screenshot1.png" }) {
				// The first four bytes of each file must equal this fixed signature.
				Assert.Equal(new byte[] { 137, 80, 78, 71 }, File.ReadAllBytes(Path.Combine(p.Dir, png)).Take(4));
			}
			string frozen = p.Show("key Z", "wait 2");
			Assert.Contains("text debugTest: Total=", frozen);
			string later = p.Show("wait 0.5");
			string[] names = Snakes(frozen).Select(m => m.Groups[1].Value).Where(n => n.StartsWith("Robo")).ToArray();
			// After Z, no bot's head moves during the next half second.
			Assert.All(names, n => Assert.Equal(Head(frozen, n), Head(later, n)));
			// Key Q removes the first listed bot. names[0] throws if there were no bots.
			Assert.DoesNotContain("snake " + names[0] + " ", p.Show("key Q", "wait 0.3"));
			string east = p.Show("mouse 1280 360", "wait 1");
			// W keeps the current direction, so after the mouse moves to the west side the snake
			// still gains more than 0.05 in x.
			string fixedDir = p.Show("key W", "mouse 0 360", "wait 1");
			Assert.True(Head(fixedDir, "Keys")[0] - Head(east, "Keys")[0] > 0.05f, "W keeps the direction");
			// Show with no commands just prints a fresh dump.
			int before = int.Parse(Snakes(p.Show()).First(m => m.Groups[1].Value == "Keys").Groups[3].Value);
			string longer = p.Show("hold LeftShift", "scroll 1", "scroll 1", "scroll 1", "release LeftShift");
			Assert.Contains("camera size 0.15", longer);
			Assert.True(int.Parse(Snakes(longer).First(m => m.Groups[1].Value == "Keys").Groups[3].Value) > before);
			// After key A the debug line differs from the one after Z in
			// SettingsHoldInTheNextGame.
			Assert.Contains("no=1 c=-1 st=0 flg=0241", p.Show("key A", "wait 2"));
			Assert.Contains("camera size 0.16", p.Show("scroll 1"));
			// One scroll up raised the size from 0.15 to 0.16. Two scrolls down give 0.15, not
			// 0.14, so the size stops at 0.15.
			Assert.Contains("camera size 0.15", p.Show("scroll -1", "scroll -1"));
			p.Send("click selectMenu", "wait 0.5", "key Escape");
			// Escape from the main menu must end the process within ten seconds.
			Assert.True(System.Threading.SpinWait.SpinUntil(() => p.Exited, 10000), "Escape quits");
		}
	}

	[Fact]
	public void FoodStoreSelfCheck()
	{
		using (PlayerProcess p = new PlayerProcess()) {
			// add TestFood runs a food store self-check that prints a marker line when done; the
			// wait allows up to 20 seconds.
			p.Send("add TestFood");
			Assert.True(p.WaitFor("===========end", 20));
			Assert.Matches(@"fd1 len=\d+ fd2 len=\d+", p.Log);
			Assert.DoesNotContain("test Error", p.Log);
		}
	}
}
