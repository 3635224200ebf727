/*
 * Turns a bot snake toward a point by nudging its target angle a little each frame, for a limited
 * time. Start arms the action with the point, the turn rate and the time budget. Update(dt) then
 * steers toward the stored point and stops once aligned to within 1. Update(dt, to) follows a
 * moving point and stops only when the time runs out.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

/*
 * Поворачивает змею по направлению к заданной точке. Точка может быть движущейся, тогда ее надо добавлять в Update
 *  static - статическая точка
 *  dynamic - движущаяся точка
 */

public class TurnToAction
{

    private bool actionFlag;

    private float turnSpeed=300;
    private float turnTime;
    private float turnTime1;
    private UnityEngine.Vector3 to;

    private BotObject bo;

    private CUtil ut = new CUtil();
    private bool staticTarget;

    public TurnToAction(BotObject bo)
    {
        this.bo = bo;
    }

    public void Start(UnityEngine.Vector3 to, float turnSpeed, float turnTime)
    {
        actionFlag = true;
        this.turnSpeed = turnSpeed;
        this.turnTime = turnTime;
        turnTime1 = 0;
        this.to = to;
    }

    public void Stop()
    {
        actionFlag = false;
    }

    public void Restart()
    {
        actionFlag = true;
    }

    /*
     * Поворачиваться все время пока is static == true
     */
    public float Update(float dt)
    {
        staticTarget = true;
        return Update1(dt, to);
    }

    public float Update(float dt, UnityEngine.Vector3 to)
    {
        staticTarget = false;
        return Update1(dt, to);
    }

    public float Update1(float dt, UnityEngine.Vector3 to)
    {
        if (!actionFlag)
        {
            return 0;
        }
        /*
         * ang - final anlge to turn
         */
        float ang = CUtil.getDirAngle(bo.gd.gd1.sn.curPos, to);
        // Steering changes vp.tgtAng, the desired heading, not the snake's current angle, and the
        // alignment test compares against it.
        float curAng = bo.gd.mcont.vp.tgtAng;

        float t = ut.getDirToAngle(curAng, ang);

        if (staticTarget && System.Math.Abs(ang - curAng) < 1)
        {
            actionFlag = false;
            return 0;
        }

        if (turnTime1 < turnTime)
        {
            // The step is turnSpeed × t × dt, e.g. 300 × 1 × 0.02 = 6 per frame, then normalized
            // by CUtil.clampAng.
            bo.gd.mcont.vp.tgtAng += turnSpeed * t * dt;
            bo.gd.mcont.vp.tgtAng = CUtil.clampAng(bo.gd.mcont.vp.tgtAng);
            turnTime1 += dt;
            return 1;
        }
        else
        {
            // turnTime1 is reset only by Start, so a Restart after the time budget has run out
            // ends on the next call.
            actionFlag = false;
            return 0;
        }
    }

    public bool isActive()
    {
        return actionFlag;
    }
}
