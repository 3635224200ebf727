/*
 * Contract for bots: control and game-data references plus an update taking a float time step.
 */
using UnityEngine;

public interface BotObject{

	BotControl bc {
		get;
		set;
	}
	Msg1.GameData gd {
		get;
		set;
	}

	void updateBot(float dt);

}
