/*
 * Bot chase that steers toward a side point beside the nearest other snake and varies speed with
 * distance. Start builds fresh SpeedAction and TurnToAction helpers and calls Update(0) so a
 * target is chosen at once. Each reflex tick, or every frame while hot, the target is picked
 * again; between ticks turnTo keeps steering at the stored side. Once actionTime passes it clears
 * its flag and stops turnTo.
 */
using UnityEngine;
using System;

public class FollowAction
{
	CUtil ut = new CUtil ();
	bool actionFlag = false;
	float turnSpeed = 300;
	float actionTime=0;
	float actionTime1 = 0;

	float closeCoef=0.1f;						//close distance coerff - relative to width half - center or side

	BotObject bo;

	Msg1.GameData tgt;

	TurnToAction turnTo;
	TimeCounter reactTime = new TimeCounter(1);
	
	public FollowAction(BotObject bo)
	{
		this.bo = bo;
	}

	public int pSide;
	int i;
	Vector3 tp;
	
	Vector3 lpt;
	Vector3 rpt; 

	float reflexTime;
	float fastDist;
	bool lockedUp=false;
	SpeedAction speed;
	float ret;
	bool hot;

	public void Start(float actionTime, float turnSpeed, float reflexTime, float closeCoef, float fastDist)
	{
		actionFlag = true;
		this.turnSpeed = turnSpeed;
		this.actionTime = actionTime;
		this.closeCoef = closeCoef;

		this.fastDist = fastDist;
		this.reflexTime = reflexTime;

		speed = new SpeedAction (bo);

		// Distances are never negative, so a fastDist of zero or less means no snake is ever
		// followed.
		if (this.fastDist<=0)
			this.fastDist=0;

		reactTime = new TimeCounter (this.reflexTime);

		actionTime1 = 0;

		turnTo = new TurnToAction (bo);
		turnTo.Start (new Vector3(),turnSpeed, actionTime);


		lockedUp=false;
		Update(0);
	}
	
	public void Stop()
	{
		actionFlag = false;
	}

	public void Restart()
	{
		actionFlag = true;
	}
	
	private void OnStop()
	{
		turnTo.Stop ();
	}

	public bool isLocked()
	{
		return lockedUp;
	}	

	public float Update(float dt)
	{
		if (!actionFlag)
		return 0;

		if (actionTime1 < actionTime)
		{
			actionTime1 += dt;
			
			if (reactTime.intPassed () || hot)
			{

				ret = 0;
				hot=false;
				lockedUp=false;
				float cClosestRelat=ut.getClosestTP (bo.gd,bo.bc.clientList,closeCoef,out i,out tp,out pSide);	//find t arget point for closest snake

				if (cClosestRelat < fastDist)
				{
					tgt = bo.bc.clientList [i];
					ret = 1;
					// Tiers in own widths: beyond 30 normal speed, beyond 10 a one-second boost
					// unless one is running, beyond 1 a near-instant boost, and closer, boosting
					// stops and the heading copies the target's once within 15 degrees. Width 1 at
					// distance 20 falls in the middle tier.
					if (cClosestRelat > bo.gd.gd1.sn.width * 30)			//normal speed
					{
					}
					else
						if (cClosestRelat > bo.gd.gd1.sn.width * 10)		//mid speed
					{
						if (!speed.isActive ())
							speed.Start (1);
						
						// hot forces a fresh search next frame instead of waiting for the timer.
						hot=true;
					}
					else
						if (cClosestRelat > bo.gd.gd1.sn.width * 1)		//max speed
					{
						speed.Start (0.001f);
						hot=true;
					}
					else
					{
						speed.Stop ();
						hot=true;
																	//only direction
						if (System.Math.Abs(ut.closeToAngle (bo.gd.gd1.sn.curAng, bo.bc.clientList [i].gd1.sn.curAng))<15)
						{
							if (!lockedUp)
								bo.gd.gd1.sn.tgtAng=bo.bc.clientList [i].gd1.sn.curAng;

							lockedUp=true;
						}
					}
				}
				else
				{
					tgt=null;
					return 0;
				}
			}
			
			
			speed.Update (dt);
			
			if (tgt == null)
				return 0;
			
			if (turnTo == null)
				return 0;
			
			if (lockedUp)
				return 0;

				
			ut.getTargetPoints (tgt.gd1.sn, closeCoef, out lpt, out rpt);

			// pSide from getClosestTP chooses between the lpt and rpt sides.
			if (pSide == 1)
			{
				turnTo.Update (dt, lpt);
			}
			else
			{
				turnTo.Update (dt, rpt);
			}

			return 1;
		}
		else
		{
			actionFlag = false;
			OnStop();
		}
		
		return 0;
	}
	
	public void apply(float dt)
	{
		
	}


	public bool isActive()
	{
		return actionFlag;
	}
}
