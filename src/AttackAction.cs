/*
 * Runs a timed two-phase attack manoeuvre for one bot: a speed burst first, then a turn away from
 * the given side once the burst ends. Start builds fresh speed and turn sub-actions, and Update
 * must then be called each frame. Update advances both, reports 1 while either is still running,
 * and shuts both down once actionTime has elapsed.
 */
using UnityEngine;

public class AttackAction
{
	private bool actionFlag;
	private float actionTime;
	private float rotSpeed=180f;
	private float turnDeg=120f;
	private float actionTime1;
	private BotObject bo;
	private TurnAction turn;
	private SpeedAction speed;
	private float dir;
	/// <summary>
	/// 1 while the speed burst runs and 2 once the turn has been started, so the turn is launched
	/// only once per Start.
	/// </summary>
	private float state;
	private int startCount;
	private float f1,f2;
	public AttackAction(BotObject bo)
	{
		this.bo=bo;
	}
	public void Start(float actionTime, float dir, float rotSpeed, float turnDeg)
	{
		actionFlag=true;
		this.actionTime=actionTime;
		this.rotSpeed=rotSpeed;
		this.turnDeg=turnDeg;
		this.actionTime1=0;
		this.dir=dir;
		speed=new SpeedAction(bo);
		turn=new TurnAction(bo);
		speed.Start(0.9f);
		state=1;
		++startCount;
	}
	public void Stop()
	{
		actionFlag=false;
	}
	private void OnStop()
	{
		speed.Stop();
		turn.Stop();
	}
	public float Update(float dt)
	{
		// Before the first Start the sub-actions are null, and this early return keeps Update from
		// touching them.
		if(!actionFlag){return 0f;}
		if(actionTime1<actionTime)
		{
			f1=speed.Update(dt);
			f2=turn.Update(dt);
			actionTime1+=dt;
			if(state==1&&!speed.isActive())
			{
				turn.Start(-dir*rotSpeed,3000f,turnDeg);
				state=2;
			}
			if(turn.isActive())
			{
				return 1f;
			}
			else if(speed.isActive())
			{
				return 1f;
				
			}
			else
			{
				return 0f;
			}
		}
		else 
		{
			actionFlag=false;
			OnStop();
			return 0;
		}
		
	}
	public bool isActive()
	{
		return actionFlag;
	}
}
