using UnityEngine;

//toggle btw vars: speed - rotspeed
public class SpeedAction
{
	bool actionFlag = false;
	float actionTime=0;
	float actionTime1 = 0;
	BotObject bo;
	public SpeedAction(BotObject bo)
	{
		this.bo = bo;
	}

	public void Start(float actionTime)
	{
		actionFlag = true;
		this.actionTime = actionTime;
		
		actionTime1 = 0;

	}

	/// <summary>
	/// Clears the flag; a boost still running is ended at once with normal speeds.
	/// </summary>
	public void Stop()
	{
		if (actionFlag)
		{
			OnStop ();
		}
		actionFlag = false;
	}
	
	private void OnStop()
	{
		bo.gd.mcont.vp.speed = Context.normalSpeed;
		bo.gd.mcont.vp.rotSpeed = Context.normalRotSpeed;
	}

	public float Update(float dt)
	{
		// A zero step returns without setting fast speed or counting time.
		if (dt == 0)
		{
			return 1;
		}

		if (!actionFlag)
		{
			return 1;
		}

		if (actionTime1 < actionTime)
		{
			// Fast speeds are reapplied every frame; returns 0 while boosting and 1 otherwise.
			bo.gd.mcont.vp.speed = Context.fastSpeed;
			bo.gd.mcont.vp.rotSpeed = Context.fastRotSpeed;

			actionTime1 += dt;
			return 0;
		}
		
		actionFlag = false;
		OnStop ();

		return 1;
	}

	public bool isActive()
	{
		return actionFlag;
	}
}
