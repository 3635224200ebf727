/*
 * Keeps the bot population up: each frame it counts live entries, drives every bot it controls
 * and, if the count is below the limit set by setMaxNum, makes one new bot. In client mode only
 * entries flagged LBOT count toward the limit; in server mode every live entry does. The new entry
 * is returned rather than added to clientList here, so at most one appears per call, and null
 * means nothing was made.
 */
using UnityEngine;
using System.Collections.Generic;


public class BotControl
{
	private int bNum;
	private TimeCounter oneSecTimer=new TimeCounter();
	public List<Msg1.GameData> clientList;
	public FoodStore fs;
	public Context ctx;
	private CUtil ut=new CUtil();
	public static int GEN_CLIENT_BOTS1=1;
	public static int GEN_SERVER_BOTS1=2;
	private int bCount;
	private int genMode;
	public BotControl(int genMode,List<Msg1.GameData> clientList,FoodStore fs, Context ctx)
	{
		this.genMode=genMode;
		this.clientList=clientList;
		this.fs=fs;
		this.ctx=ctx;
	}
	public void setMaxNum(int i)
	{
		bNum=i;
	}
	public Msg1.GameData update(float dt)
	{
		bCount=0;
		Msg1.GameData gd=null;
		foreach(Msg1.GameData gd0 in clientList)
		{
			if(gd0.state==0)
			{
				if(genMode==GEN_CLIENT_BOTS1)
				{
					if((gd0.flags & Msg1.LBOT)>0)
					{
						bCount++;
					}
				}
				else
				{
					bCount++;
				}
				if(gd0.bot!=null&&(gd0.flags&Msg1.BOTCTL)>0)
				{
					gd0.bot.updateBot(dt);
				}
			}
		}

		if(bCount<bNum)
		{
			int style=(int)ut.rnd(0,Context.getContext().skinManager.maxInd+1);
			float type=0;
			if(genMode==GEN_CLIENT_BOTS1)
			{
				type=1;
				
			}
			else
			{
				type=1;
			}
			gd=createBot(genMode,type,style);
		}
		return gd;
		
	}
	public Msg1.GameData createBot(int gMode, float botType, int style)
	{
		Vector3 vdir=new Vector3();
		vdir.y=0;
		Vector3 pos=new Vector3();
		pos.y=0;
		if(gMode==GEN_CLIENT_BOTS1)
		{
			pos=genSafePos(ctx.floorHSize*0.99f);
			// Pointing from the spawn point back to the origin makes each new bot head toward the
			// middle of the floor; at floorHSize 1 it starts 0.99 out.
			vdir=-pos;
		}
		else
		{
			pos=genSafePos(ctx.floorHSize*0.99f);
			vdir=-pos;
		}
		vdir.Normalize();
	
		Msg1.GameData gd=CUtil.makeBot(style,0,pos,vdir,fs);
		gd.bot=new BotObject1(this,gd,botType);
		
		
		return gd;
	}
	private Vector3 genSafePos(float f)
	{
		// Rotating (f,0,0) about the Y axis by a random angle places the point on a circle of
		// radius f in the XZ plane.
		Vector3 v=new Vector3(f,0,0);
		v=Quaternion.Euler(0,ut.rnd(0,360f),0)*v;
		return v;	
	}
}
