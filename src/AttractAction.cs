/*
 * Steers a bot toward the nearest other entry in its controller's client list, for a limited time,
 * while that entry lies within a distance band. Update returns 0 on ticks where it changed the
 * heading and 1 otherwise, so callers can tell when it took control.
 */
using UnityEngine;

public class AttractAction
{
	private bool actionFlag;
	private float actionTime;
	private float turnSpeed=300f;
	private float turnTime1;
	private BotObject bo;
	private float dist=1000f;
	private CUtil ut=new CUtil();
	private TimeCounter reflex;
	private int curInd;
	private Vector3 curClosePos;
	private float attractDistLo=1;
	private float attractDistHi;
	public AttractAction(BotObject bo)
	{
		this.bo=bo;
	}
	public void Start(float actionTime,float turnSpeed,float attractDistLo,float attractDistHi,float reflexTime)
	{
		actionFlag=true;
		this.attractDistLo=attractDistLo;
		this.attractDistHi=attractDistHi;
		this.turnSpeed=turnSpeed;
		this.actionTime=actionTime;
		turnTime1=0;
		this.reflex=new TimeCounter(reflexTime);
	}
	public void Stop()
	{
		actionFlag=false;
	}
	public float Update(float dt)
	{
		float p=1f;
		if(!actionFlag){return p;}
		if(turnTime1<actionTime)
		{
			turnTime1+=dt;
			if(bo.gd==null){return 1;}
			// The nearest position and distance are refreshed only when the reflex interval
			// passes, and the cached values steer in between. Before the first refresh, dist holds
			// its initial 1000, which keeps the band check from passing unless attractDistHi
			// exceeds it.
			if(reflex.intPassed())
			{
				dist=ut.getDist(bo.gd,bo.bc.clientList,0,1,out curInd,out curClosePos);
			}
			float dir=CUtil.getDirAngle(bo.gd.gd1.sn.curPos,curClosePos);
			float angDif=ut.getDirToAngle(bo.gd.gd1.sn.tgtAng,dir);
			if(dist>attractDistLo&&dist < attractDistHi)
			{
				// The turn rate scales with the angular difference: turnSpeed 300, angDif 0.1 and
				// dt 0.02 add 0.6 before the angle is clamped.
				bo.gd.mcont.vp.tgtAng+=turnSpeed*angDif*dt;
				bo.gd.mcont.vp.tgtAng=CUtil.clampAng(bo.gd.mcont.vp.tgtAng);
				p=0;
			}
		}
		else 
		{
			actionFlag=false;
		}
		return p;
	}
	private bool isActive()
	{
		return actionFlag;
	}
}
