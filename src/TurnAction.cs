/*
 * Timed turn that adds turnSpeed * dt to tgtAng each Update, ending when the turned amount exceeds
 * turnDeg or turnTime passes; it returns 0 while turning and 1 once idle.
 */
using UnityEngine;

public class TurnAction
{
	bool actionFlag = false;
	float turnSpeed = 300;
	float turnTime = 0;
	float turnDeg = 0;

	float turnDeg1=0;
	float turnTime1=0;

	BotObject bo;
	
	public TurnAction(BotObject bo)
	{
		this.bo = bo;
	}

	public void Start(float turnSpeed, float turnTime, float turnDeg)
	{
		actionFlag = true;
		this.turnSpeed = turnSpeed;
		this.turnTime = turnTime;
		this.turnDeg = turnDeg;
		this.turnDeg1 = 0;
		
		turnTime1 = 0;

	}

	public void Stop()
	{
		actionFlag = false;
	}

	public float Update(float dt)
	{
		if (!actionFlag)
		{
			return 1;
		}

		if (turnTime1 < turnTime)
		{
			bo.gd.mcont.vp.tgtAng += turnSpeed * dt;
			bo.gd.mcont.vp.tgtAng=CUtil.clampAng(bo.gd.mcont.vp.tgtAng);

			turnDeg1 += turnSpeed*dt;
			// turnDeg is a magnitude for either sign of speed; at 100 deg/s, dt 0.1 and turnDeg 45
			// the fifth frame reaches 50 and ends the turn.
			if (turnSpeed < 0)
			{
				if (-turnDeg1 > turnDeg)
					actionFlag = false;
			}
			else
			{
				if (turnDeg1 > turnDeg)
					actionFlag = false;
			}

			turnTime1 += dt;
			return 0;
		}
		
		actionFlag = false;
		return 1;
	}

	public bool isActive()
	{
		return actionFlag;
	}
}
