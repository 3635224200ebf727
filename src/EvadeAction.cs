/*
 * Bot evasion that probes a point ahead of the head and turns away from the nearest other snake.
 * Start sets probe distance, radius and reflex interval; Update, until actionTime passes, reruns
 * the distance check only when the reflex timer fires and keeps active, dir and tang from the last
 * check in between. apply turns tgtAng gradually by turnSpeed in dir, while applyDirect snaps it
 * opposite the obstacle heading and clears active; both rely on Update having run.
 */
using UnityEngine;

public class EvadeAction
{
	CUtil ut = new CUtil ();
	bool evadeFlag = false;
	float turnSpeed = 300;
	float actionTime=0;
	float turnTime1 = 0;
	BotObject bo;
	
	float dist = 1000;
				
	TimeCounter reflex;
	float evadeDistCoef;
	float evadeRadiusCoef;
	
	int curInd;
	Vector3 curClosePos;
	
	public bool debug=true;
	
	public EvadeAction(BotObject bo)
	{
		this.bo = bo;
		if (Context.getContext ().noServerUI)
			debug = false;

	}
	
	public void Start(float actionTime, float turnSpeed, float evadeDistCoef, float evadeRadiusCoef, float reflexTime)
	{
		evadeFlag=true;
		this.evadeDistCoef = evadeDistCoef;
		this.evadeRadiusCoef = evadeRadiusCoef;

		this.turnSpeed = turnSpeed;
		this.actionTime = actionTime;
		
		turnTime1 = 0;
		reflex = new TimeCounter (reflexTime);
	}

	public void Stop()
	{
		evadeFlag = false;
	}

	float active = 0;
	float dir = 1;
	float tang;

	public float Update(float dt)
	{
		if (turnTime1 < actionTime)
		{
			turnTime1 += dt;
			if (bo.gd == null)
				return 0;

			Vector3 frontPos=bo.gd.gd1.sn.curPos+(bo.gd.gd1.sn.curPos-bo.gd.gd1.sn.getTPos()[0]).normalized * bo.gd.gd1.sn.width*evadeDistCoef;
			frontPos.y=0;

			if (debug)
			{
				Debug.DrawLine(bo.gd.gd1.sn.curPos,frontPos);
				ut.drawCircle(frontPos, bo.gd.gd1.sn.width*evadeRadiusCoef*0.5f);
			}

			if (reflex.intPassed ())
			{
				dist = ut.getDist(bo.gd,bo.bc.clientList, evadeDistCoef,evadeRadiusCoef,out curInd, out curClosePos);
				// Danger means the probe gap is under half of width times evadeRadiusCoef, the
				// same radius drawn in debug.
				if (dist < bo.gd.gd1.sn.width*evadeRadiusCoef*0.5f)
				{
					active = 1;
					
					tang = CUtil.getDirAngle(frontPos,curClosePos);
					// Negated so the turn goes away from the closest body point, not toward it.
					dir = -ut.getDirToAngle(bo.gd.gd1.sn.curAng,tang);		//so avoid close to
				}
				else
					active = 0;
			}
			if (active == 1 && debug)
			{
				ut.drawCircle(frontPos, bo.gd.gd1.sn.width*evadeRadiusCoef*0.4f);
			}
		}
		else
		{
			evadeFlag=false;
			active = 0;
		}
		
		return active;
	}
	
	public void apply(float dt)
	{
		if (active>0)
		{
			bo.gd.mcont.vp.tgtAng += turnSpeed * dir * dt;
			bo.gd.mcont.vp.tgtAng=CUtil.clampAng(bo.gd.mcont.vp.tgtAng);
		}
	}
	

	public void applyDirect(float dt)
	{
		if (active>0)
		{
			bo.gd.mcont.vp.tgtAng = ut.getOppositeAngle(tang);
			bo.gd.mcont.vp.tgtAng=CUtil.clampAng(bo.gd.mcont.vp.tgtAng);
			active = 0;
		}
	}
	

	
	bool isActive()
	{
		return evadeFlag;
	}


}
