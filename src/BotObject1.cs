/*
 * Drives one snake bot by mixing reusable steering actions according to a numeric bot type fixed
 * at construction. The constructor builds every action and runs the matching init, which starts
 * the long-running actions; updateBot then calls the matching per-frame routine, and types outside
 * 0 to 3 get neither. Each routine first pulls the bot back when it strays past a home radius. It
 * then lets actions run in priority order, where each action's Update returns a progress value
 * that decides whether later actions act.
 */
using UnityEngine;
using System;

public class BotObject1:BotObject
{
	private BotControl bc_;
	private Msg1.GameData gd_;
	private bool movingHome;
	private TurnAction turn;
	public SpeedAction speed;
	private TurnToAction turnTo;
	private float turProg=1;
	private float speedProg=1;
	private float turnToProg=1;
	private float evadeProg=1;
	private float followProg=1;

	private EvadeAction evade;
	private FollowAction follow;
	public AttackAction attack;
	private AttractAction attract;
	private FoodAction food;
	private float attackProg=1;
	private float attractProg=1;
	private float foodProg=1;

	private FoodAction foodFar;
	private float foodFarProg=1;
	private float botType;
	private int k;
	private float homeSize=1f;
	private CUtil ut=new CUtil();
	private System.Random rn=new System.Random();
	private TimeCounter tc1=new TimeCounter(1);
	private TimeCounter tc2=new TimeCounter(1);
	private TimeCounter tc3=new TimeCounter(2f);
	private int mode;
	private float c1,c2=1;
	public BotObject1(BotControl bc,Msg1.GameData gd,float botType)
	{
		this.bc=bc;
		this.gd=gd;
		this.botType=botType;
		turnTo=new TurnToAction(this);
		evade=new EvadeAction(this);
		follow=new FollowAction(this);
		speed=new SpeedAction(this);
		attract=new AttractAction(this);
		attack=new AttackAction(this);
		food=new FoodAction(this);
		foodFar=new FoodAction(this);
		if(botType==0){initBot0();}
		if(botType==1){initBot1();}
		if(botType==2){initBot2();}
		if(botType==3){initBot3();}

	}
	public BotControl bc{get{return bc_;}set{bc_=value;}}
	public Msg1.GameData gd{get{return gd_;}set{gd_=value;}}
	public void updateBot(float dt)
	{
		if(botType==0){updateBot0(dt);}
		if(botType==1){updateBot1(dt);}
		if(botType==2){updateBot2(dt);}
		if(botType==3){updateBot3(dt);}
	}
	private void initBot1()
	{
		evade.Start(30000,180,3f,2f,0.1f);
		follow.Start(30000,120f,0.1f,4f,10f);
		food.Start(30000,230,0.0f,0.1f,0.1f);
		foodFar.Start(30000,360,0.0f,0.5f,1);

	}
	public void updateBot1(float dt)
	{
		ut.getBotSpeeds(gd);
		homeSize=bc.ctx.floorHSize*0.9f;
		// Past 90% of the floor half-size, a turn toward a random point inside 80% of that radius
		// is started once and then updated on later frames until it finishes.
		if(gd.gd1.sn.curPos.magnitude>homeSize)
		{
			if(!turnTo.isActive())
			{
				turnTo.Start(ut.getRandomPoint(homeSize*0.8f),380,2f);
			}
			else
			{
				turnTo.Update(dt);
			}	
		}
		evadeProg=evade.Update(dt);
		followProg=follow.Update(dt);
		attackProg=attack.Update(dt);
		// Priority order: evasion wins and cancels following; otherwise, at a length between 0.3
		// and 0.6, the bot hunts, and outside that range it eats.
		if(evadeProg>0)
		{
			evade.apply(dt);  
			if(follow.isActive()){follow.Stop();}
		}
		else if(gd.gd1.sn.getLength()>0.3f&&gd.gd1.sn.getLength()<0.6f)
		{
			ut.drawCircle(gd.gd1.sn.curPos,gd.gd1.sn.width*1.1f);

			if(!follow.isActive()){follow.Start(30000,120f,0.1f,4f,10f);}
			// A locked follow hands over to an attack with actionTime 4, aimed at the side the
			// follow reports in pSide.
			if(follow.isActive()&&follow.isLocked())
			{
				follow.Stop();
				if(!attack.isActive()){attack.Start(4,follow.pSide,180f,120);}
			}
			if(attack.isActive()){follow.Stop();}
			else{follow.Restart();}
		}
		else
		{
			if(follow.isActive()){follow.Stop();}
			foodProg=food.Update(dt);
			if(evadeProg==0)
			{
				if(foodProg>0)
				{food.apply(dt);}
			}
			foodFarProg=foodFar.Update(dt);
			// The far food search steers only when the near one found nothing to do, that is, when
			// it returned 0.
			if(evadeProg==0&&foodProg==0)
			{
				if(foodFarProg>0)
				{foodFar.applyDirect(dt);}
			}
		}
		
		
	}
	/// <summary>
	/// Clamps f to [x1,x2] and maps it linearly onto [fx1,fx2]: getVal(5,0,10,1,3) lands halfway,
	/// giving 2.
	/// </summary>
	private float getVal(float f,float x1,float x2,float fx1,float fx2)
	{
		if(f>=x2){f=x2;}
		if(f<=x1){f=x1;}
		f=(f-x1)/(x2-x1);
		return fx1+(fx2-fx1)*f;	
	
	}
	private void initBot2()
	{
		evade.Start(30000,180,2f,2f,0.1f);
		food.Start(30000,230,0.0f,0.1f,0.1f);
		foodFar.Start(30000,360,0.0f,0.5f,1f);
		Debug.Log("Bot type 2 init ==========");
	
	}
	public void updateBot2(float dt)
	{
		ut.getBotSpeeds(gd);
		homeSize=bc.ctx.floorHSize*0.95f;
		if(gd.gd1.sn.curPos.magnitude>homeSize)
		{
			if(!turnTo.isActive())
			{
				turnTo.Start(ut.getRandomPoint(homeSize*0.8f),120,2f);
			}
			else
			{
				turnTo.Update(dt);
			}
			
		}
		// Uses the same scheme as type 1 without following or attacking, with a wider 95% home
		// radius and a slower turn back.
		evadeProg=evade.Update(dt);
		if(evadeProg>0)
		{
			evade.apply(dt);  
		}
		foodProg=food.Update(dt);
		if(evadeProg==0)
		{
			if(foodProg>0)
			{food.apply(dt);}
		}
		foodFarProg=foodFar.Update(dt);
		if(evadeProg==0&&foodProg==0)
		{
			if(foodFarProg>0)
			{foodFar.applyDirect(dt);}

		}
		
	}
	private void initBot3()
	{
		food.Start(10000,360,0.1f,5.1f,0.01f);

	}
	public void updateBot3(float dt)
	{
		homeSize=bc.ctx.floorHSize*1f;
		ut.getBotSpeeds(gd);
		movingHome=ut.getSquareMove(gd,bc.ctx,homeSize);
		movingHome=true;
		// Food is updated only on frames where isHome reports the bot inside homeSize.
		if(ut.isHome(gd.gd1.sn.curPos,homeSize))
		{movingHome=false;}
		if(!movingHome)
		{
			foodProg=food.Update(dt);
		}
	}

	private void initBot0()
	{}
	public void updateBot0(float dt)
	{
		homeSize=bc.ctx.floorHSize*1f;
		ut.getBotSpeeds(gd);
		movingHome=ut.getSquareMove(gd,bc.ctx,homeSize);
		movingHome=true;

		if(ut.isHome(gd.gd1.sn.curPos,homeSize))
		{movingHome=false;}
		// Whenever tc2 fires, a new interval s between 5 and 20 is drawn and the bot toggles mode.
		// Each toggle restarts evasion to last s, along with food, using that mode's settings;
		// when leaving mode 1, a 30% roll picks a different evasion setting.
		if(tc2.intPassed())
		{
			float s=rnd(5,20);
			tc2.setTimeInt(s);

			if(mode==0)
			{
				follow.Stop();
				evade.Start(s,360,0.0f,0.1f,0.1f);
				food.Start(10000,360,0.01f,2.3f,0.01f);
				mode=1;
			}

			else if(mode==1)
			{
				if(rnd(0,1)<0.3f)
				{
					attract.Stop();
					evade.Start(s,360,0.0f,0.1f,0.01f);
					food.Start(10000,360,0.01f,2.01f,0.01f);
				}
				else
				{
					follow.Stop();
					attract.Stop();
					evade.Start(s,360,0.0f,1.5f,0.1f);
					food.Start(10000,360,0.01f,2.3f,0.01f);
				}
				mode=0;
			}
		}

		if(!movingHome)
		{
			if(Context.getContext().eatFood)
			{
				foodProg=food.Update(dt);
			}
			attractProg=attract.Update(dt);
			// Scaling dt by other actions' progress pauses an action for the tick whenever either
			// factor is 0. Evade runs on last frame's attack and follow values, while follow runs
			// on this frame's attack and evade values.
			evadeProg=evade.Update(dt*attackProg*followProg);
			attackProg=attack.Update(dt);
			followProg=follow.Update(dt*attackProg*evadeProg);
			if(follow.isActive()&&follow.isLocked()&&!attack.isActive())
			{
				attack.Start(4,follow.pSide,180f,120);
			}
		}
	}
	public float rnd(float f1, float f2)
	{
		// Maps rnd()'s [-1,1) onto [f1,f2): rnd(5,20) with rnd()=0 gives 12.5.
		return f1+(rnd()+1f)*0.5f*(f2-f1);
	}
	public float rnd()
	{
		// NextDouble lies in [0,1), so the result lies in [-1,1).
		return 2*((float)rn.NextDouble()-0.5f);
	}
}
