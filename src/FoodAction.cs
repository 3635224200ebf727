/*
 * Bot foraging that looks for food in a circle ahead of the head and turns toward the closest
 * uncollected item. Start sets sensor distance, radius and reflex interval; Update, until
 * actionTime passes, searches only when the reflex timer fires and otherwise returns the active
 * value from the last search. apply turns tgtAng gradually by turnSpeed in dir, and applyDirect
 * snaps it to the food heading and clears active.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class FoodAction
{
	CUtil ut = new CUtil ();
	bool actionFlag = false;
	float turnSpeed = 300;
	float actionTime=0;
	float turnTime1 = 0;
	BotObject bo;

	TimeCounter reflex;
	float sensorDist = 1;
	float sensorRadius;

	int curInd;
	Vector3 curClosePos;

	public bool debug=false;

	public FoodAction(BotObject bo)
	{
		this.bo = bo;
	}
	
	public void Start(float actionTime, float turnSpeed, float sensorDist, float sensorRadius, float reflexTime)
	{
		actionFlag = true;
		this.sensorDist = sensorDist;
		this.sensorRadius=sensorRadius;
		
		this.turnSpeed = turnSpeed;
		this.actionTime = actionTime;
		
		turnTime1 = 0;
		reflex = new TimeCounter (reflexTime);

	}

	FoodStore.Food foodT = null;

	public void Stop()
	{
		actionFlag = false;
	}

	float active = 0;
	float tang;
	float dist = 1000;
	float dir = 1;

	public float Update(float dt)
	{
		if (!actionFlag)
		{
			return active;
		}

		if (turnTime1 < actionTime)
		{
			turnTime1 += dt;
			
			if (bo.gd == null)
				return 1;
			// Reset every frame to the snake's own target angle; only a reflex tick that finds
			// food replaces it with the food heading.
			tang = bo.gd.gd1.sn.tgtAng;

			foodT = null;
			if (reflex.intPassed ())
			{
				//update dir
				Snake tsn = bo.gd.gd1.sn;
				Vector3 v1 = (tsn.curPos - tsn.getTPos () [0]).normalized;		//check: points in front:	0 is head pos
				v1.Normalize ();
				v1 = tsn.curPos + v1 * sensorDist;

				Vector2 tpv;
				tpv.x=v1.x;
				// FoodStore works in 2D, with world z held in y.
				tpv.y=v1.z;

				List<FoodStore.Food> foods = bo.bc.fs.getFoodAround (tpv, sensorRadius);
				if (debug)
				{
					ut.drawCircle(v1,sensorRadius);
				}
				
				if (foods == null)
				{
					active = 0;
					return active;
				}

				//closest food
				float tdist=1000;
				int ffc=0;
				foreach (FoodStore.Food fd in foods)
				{
					if (fd.state == 0)
					{
						ffc++;
						// Squared distance is enough to pick the minimum; food pos.y is compared
						// with world z.
						float td=(fd.pos.x - v1.x) * (fd.pos.x - v1.x) + (fd.pos.y - v1.z) * (fd.pos.y - v1.z);
						if (td < tdist)
						{
							foodT = fd;
							tdist=td;
						}
					}
				}

				//no food
				if (foodT == null)
				{
					active = 0;
					return active;
				}


				// Turn rate grows with the number of available items: 5 give 100, 29 give 580,
				// while 30 or more fall back to 10.
				turnSpeed = 10;

				if (ffc < 30)
					turnSpeed = ffc*20;


				int closeInd=0;
				float dist2=0;

				dist2 = ut.getDist (bo.gd,bo.bc.clientList, 0,1,out closeInd,out curClosePos);

				//ok, follow it
				v1.x=foodT.pos.x;
				v1.y=0;
				v1.z=foodT.pos.y;

				tang = CUtil.getDirAngle(tsn.curPos, v1);

				dir = ut.getDirToAngle (bo.gd.gd1.sn.curAng, tang);

				active = 1;
			}
		}
		else
		{
			actionFlag = false;
		}
		
		return active;
	}
	
	public void apply(float dt)
	{
		if (active > 0)
		{
			bo.gd.mcont.vp.tgtAng += turnSpeed * dir * dt;
			bo.gd.mcont.vp.tgtAng=CUtil.clampAng(bo.gd.mcont.vp.tgtAng);
		}
	}
	

	public void applyDirect(float dt)
	{
		if (active > 0)
		{
			bo.gd.mcont.vp.tgtAng = tang;
			bo.gd.mcont.vp.tgtAng=CUtil.clampAng(bo.gd.mcont.vp.tgtAng);
			active = 0;
		}
	}

	bool isActive()
	{
		return actionFlag;
	}
}
