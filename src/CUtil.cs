/*
 * Helper math and queries for snake steering on the XZ plane: random numbers, headings in degrees
 * within [-180, 180] where 0 faces +Z and 90 faces +X, player speed and mouse steering from input,
 * and gap measurements against other snakes' body points from getTPos. trackMouse stores the
 * pointer position that getMouseAngle later reads, so it must run first in a frame. Each instance
 * owns its own System.Random, and each bot action class builds a CUtil for the distance and
 * turn-direction helpers.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine.UI;

public class CUtil
{
	/// <summary>
	/// One generator per instance; rnd and every random helper below draw from it.
	/// </summary>
	private System.Random rn = new System.Random();

	private bool mobile = true;
	private float startVal = 9f;
	private float oldVal = 9f;

	public CUtil()
	{		
	}
	
	//插值 带上下限
	public float rnd(float f1,float f2)
	{
		// Maps rnd's [-1, 1) onto [f1, f2); for f1 = 2 and f2 = 6 a draw of 0 gives 2 + 0.5 * 4 =
		// 4.
		return f1+(rnd()+1)*0.5f*(f2-f1);
	}
	
	public float rnd()
	{
		// NextDouble lies in [0, 1), so the result covers [-1, 1) and never reaches 1 itself.
		return 2 * ((float)rn.NextDouble() - 0.5f);		//[-1;1]
	}

	public static Msg1.GameData makeBot(int style, int size, Vector3 vp, Vector3 vd, FoodStore fs)
	{
		Msg1.GameData ba = new Msg1.GameData();
		Context ctx = Context.getContext();
		// Size 1 takes the select width and length; any other size takes the start values.
		if (size == 1)
			ba.gd1.sn = Snake.createInstance(ctx.selectSnakeWidth, ctx.selectSnakeLen, ctx.startSnakeOffset, vd);
		else
			ba.gd1.sn = Snake.createInstance(ctx.startSnakeWidth, ctx.startSnakeLen, ctx.startSnakeOffset, vd);

		ba.gd1.sn.style = (byte)style; //0..3

		// getDirAngle uses to minus from, which here is vd itself, so the snake faces along vd;
		// current, target and controller angles start equal so it does not turn on spawn.
		float angInit = getDirAngle(-vd, Vector3.zero);

		ba.gd1.sn.curAng = angInit;
		ba.gd1.sn.tgtAng = angInit;
		ba.mcont.vp.tgtAng = angInit;

		ba.gd1.sn.setPosition(vp);

		// The controller's length target starts at the real length, so nothing grows or shrinks at
		// spawn.
		ba.mcont.vp.curLen = ba.gd1.sn.getLength();

		return ba;
	}

	public bool isHome(Vector3 pos, float n1)
	{
		// Inside test on the XZ square of half-size n1; points exactly on an edge count as inside,
		// and y is ignored.
		if (pos.x > n1) return false;
		if (pos.x < -n1) return false;

		if (pos.z > n1) return false;
		if (pos.z < -n1) return false;
		
		return true;
	}

	public void getBotSpeeds(Msg1.GameData gd)
	{
		gd.mcont.vp.speed=Context.normalSpeed;
		gd.mcont.vp.rotSpeed=Context.normalRotSpeed;
		return;
	}

	public void getSpeeds(Msg1.GameData gd)
	{
		// Normal speeds are the default on every call; a boost also needs the snake longer than
		// 1.2 times its initial length.
		gd.mcont.vp.speed = Context.normalSpeed;
		gd.mcont.vp.rotSpeed = Context.normalRotSpeed;

		bool bookUse = false;

		if (Input.touchSupported && !bookUse)
		{
			// On touch devices a double tap boosts, and the early return below means the Shift and
			// scroll length change only runs without touch support.
			if (Input.touchCount > 0)
			{
				Touch touch = Input.GetTouch(0);

				gd.mcont.vp.speed = Context.normalSpeed;
				gd.mcont.vp.rotSpeed = Context.normalRotSpeed;
				
				if (touch.tapCount==2 && gd.gd1.sn.getLength() > gd.gd1.sn.getInitLength() * 1.2f)
				{
					gd.mcont.vp.speed = Context.fastSpeed;
					gd.mcont.vp.rotSpeed = Context.fastRotSpeed;
				}
			}
			return;
		}
		else {

			// Mouse button 0 and Space each give the same boost.
			if (Input.GetMouseButton(0)  && gd.gd1.sn.getLength() > gd.gd1.sn.getInitLength() * 1.2f)
			{
				gd.mcont.vp.speed = Context.fastSpeed;
				gd.mcont.vp.rotSpeed = Context.fastRotSpeed;
			}

			if (Input.GetKey(KeyCode.Space) && gd.gd1.sn.getLength() > gd.gd1.sn.getInitLength() * 1.2f)
			{
				gd.mcont.vp.speed = Context.fastSpeed;
				gd.mcont.vp.rotSpeed = Context.fastRotSpeed;
			}
		}

		float tLen = 40f;

		// Shift plus scroll moves the target length by getGrowLength(40) per frame with scroll
		// input, floored at zero when shrinking.
		if (Input.GetKey (KeyCode.LeftShift)) {
			if (Input.GetAxis ("Mouse ScrollWheel") > 0f)
				gd.mcont.vp.curLen += gd.gd1.sn.getGrowLength (tLen);
			else if (Input.GetAxis ("Mouse ScrollWheel") < 0f) {
				gd.mcont.vp.curLen -= gd.gd1.sn.getGrowLength (tLen);
				if (gd.mcont.vp.curLen <= 0)
					gd.mcont.vp.curLen=0;

			}

		}


	}

	private Vector3 lastMousePos = new Vector3(0,0,0);			//экранные координаты мыши
	private Vector3 curMousePos = new Vector3(0, 0, 0);			//as above
	/// <summary>
	/// Set by trackMouse for trackpad-style motion or a move away from the zeroed start position;
	/// cleared at the start of each call.
	/// </summary>
	public bool mouseExit = false;

	public void trackMouse()
	{

		if (Input.touchSupported)
		{
			if (Input.touchCount > 0)
			{
				Touch touch = Input.GetTouch(0);
				curMousePos.x=touch.position.x;
				curMousePos.y=touch.position.y;
			}

		}
		else {
			curMousePos = Input.mousePosition;
		}
		
		mouseExit = false;

		if (curMousePos.Equals(lastMousePos))		//position not changed
		{
			// Same screen position while the Mouse X or Y axis reports motion means the movement
			// came through the axes rather than the pointer.
			if (System.Math.Abs(Input.GetAxis("Mouse X"))>0 || System.Math.Abs(Input.GetAxis("Mouse Y"))>0)		//change by trackPad
				mouseExit = true;
		}

		if (!curMousePos.Equals(lastMousePos))		//postion changed
		{
			mouseExit = false;
			// A move away from an all-zero last position, such as the initial value, also sets the
			// flag.
			if (lastMousePos.magnitude == 0)		//from (0,0)
			{
				mouseExit = true;
			}
		}

		// Kept for the next call's comparison.
		lastMousePos = curMousePos;

	}

	private float tvSpeed=0;
	//turn to vertical or horizontal
	public bool getSquareMove(Msg1.GameData gd,Context ctx,float n1)
	{
		bool straightFlag=false;

		if (gd.gd1 == null)
			return straightFlag;

		if (gd.gd1.sn == null)
			return straightFlag;

		float ang2 = 45;

		// Beyond a border the target heading points back inward with roughly ±45 degrees of jitter
		// truncated to whole degrees; x is tested before z, so corners turn along x.
		if (gd.gd1.sn.curPos.x > n1)
		{
			ang2 = 45;
			gd.mcont.vp.tgtAng = -90 + (int)(rnd() * ang2);
		}
		else if (gd.gd1.sn.curPos.x < -n1)
		{
			gd.mcont.vp.tgtAng = 90 + (int)(rnd() * ang2);
		}
		else if (gd.gd1.sn.curPos.z > n1)
		{
			gd.mcont.vp.tgtAng = 180 + (int)(rnd() * ang2);
		}
		else if (gd.gd1.sn.curPos.z < -n1)
		{
			gd.mcont.vp.tgtAng = 0 + (int)(rnd() * ang2);
		}
		else
			straightFlag = true;

		// For z > n1 a jitter of 30 gives 210, wrapped here to -150; true comes back only when the
		// head is inside the square and the heading was left alone.
		if (gd.mcont.vp.tgtAng > 180)
			gd.mcont.vp.tgtAng -= 360;
		if (gd.mcont.vp.tgtAng < -180)
			gd.mcont.vp.tgtAng += 360;

		return straightFlag;
	}

	private bool fixedDir=false;

	public void getMouseAngle(Msg1.GameData gd,Context ctx,float dt)
	{
		if (gd == null) {
			Debug.Log ("000");
		}
		if (gd.gd1 == null)
			Debug.Log ("111");
		if (gd.gd1.sn == null) {
			Debug.Log ("222");
			return;
		}
			
		//первичная реагировка на поворот мыши

		if (Input.GetKeyDown (KeyCode.W)) {
			if (fixedDir) {
				fixedDir = false;
			} else {
				fixedDir=true;
			}

		}

		if (fixedDir) {
			return;
		}

		Vector3 headScreenPos = ctx.cam.WorldToScreenPoint(gd.gd1.sn.curPos);
		
		// getDirAngle reads x and z, so screen y is copied into z on both points; curMousePos must
		// already hold this frame's pointer from trackMouse.
		headScreenPos.z=headScreenPos.y;
		curMousePos.z=curMousePos.y;
		
		float tAng = getDirAngle (headScreenPos,curMousePos);
		gd.mcont.vp.tgtAng = tAng;
	}

	private static float oneDeg=Mathf.Deg2Rad;		//angle to rad
	private static float PI=Mathf.PI;

	public static float getDirAngle(Vector3 from, Vector3 to)		//[-180;180]
	{
		Vector2 tVec;
			
		// Heading from from to to on the XZ plane, computed as atan(dx / dz) in degrees.
		tVec.x = to.x - from.x;
		tVec.y = to.z - from.z;
			
		float tAng = 0;
		
		// A zero z difference is nudged by 0.00001 with the sign of dx so the ratio becomes huge
		// and atan gives ±90; to minus from = (1, 0) yields 90.
		if (tVec.y == 0)			//y==0 -> x/0 -> atan(inf)
			tVec.y = Math.Sign(tVec.x)*0.00001f; 	
			
		tAng = (float)Math.Atan(tVec.x / tVec.y);
		// atan only covers (-90, 90), so a negative dz is moved by ±180 into the back half; for
		// (0, -1) dx is not positive, giving -180 + 0 = -180.
		if (tVec.y < 0)
		{
			if (tVec.x > 0)
				tAng = PI+tAng;
			else
				tAng = -PI+tAng;
		}
		
		tAng /= oneDeg;
		return tAng;
	}

	public static float clampAng(float f)
	{
		// Wraps by 360 only once, so inputs within [-540, 540] land in [-180, 180].
		if (f > 180)
			f -= 360;
		if (f < -180)
			f += 360;
		return f;
	}

	//
	// random point inside radius
	//

	public Vector3 getRandomPoint(float r)
	{
		float x=0;
		float z=0;
		// Shrinks to 97% of the radius, then takes up to 50 uniform draws in the square and
		// returns the first inside the circle.
		r *=0.97f;
		
		for (int i=0;i<50;i++)
		{
			x = (rnd()*r);					//[-r;r]
			z = (rnd()*r);					//[-r;r]

			if (x * x + z * z < r*r)		//circle
				return new Vector3(x, 0, z);
		}
		
		// Fallback lies in a square of half-side 0.7r whose corners sit about 0.99r from the
		// centre, still inside the shrunk circle.
		return new Vector3(rnd()*r*0.7f, 0, rnd()*r*0.7f);
	}

	//
	//left and right target points beside the head of a snake
	//

	public void getTargetPoints(Snake snt, float widthCoef, out Vector3 lpt, out Vector3 rpt)
	{
		// Forward is the head minus the first tracked point, flattened and normalized; Cross with
		// up gives the sideways unit vector, which for forward +Z is -X.
		Vector3 v1 = snt.curPos - snt.getTPos()[0];		//0 is head pos
		v1.y=0;
		v1.Normalize ();

		Vector3 v2 = Vector3.Cross (v1, Vector3.up);
		v2.y=0;
		
		// rpt lies widthCoef widths along that sideways vector and lpt the same distance opposite.
		rpt = snt.curPos + v2 * widthCoef * snt.width;
		lpt = snt.curPos - v2 * widthCoef * snt.width;
	}

	//получить точку target для ближайшей стороны ближайшей змейки для указанного
	
	public float getClosestTP(Msg1.GameData gd, List<Msg1.GameData> clientList, float sideDistCoef,out int ind,out Vector3 tp, out int pSide)		//sideDist cooef applied only here
	{
		// If no side point is closer than 1000, ind is -1, tp is zero, pSide is 0 and 1000 is
		// returned.
		float dMin = 1000;
		float d = 0;
		int tind = -1;

		pSide = 0;
		
		tp = new Vector3 ();
		
		//1-left,-1 right
		
		Vector3 _tpl;
		Vector3 _tpr;

		for (int i = 0; i < clientList.Count; i++)
		{
			bool tFlag = false;
			// Snakes whose length is strictly between 0.3 and 0.6 are skipped, along with gd
			// itself.
			if (clientList[i].gd1.sn.getLength () > 0.3f && clientList[i].gd1.sn.getLength () < 0.6f)
				tFlag = true;

			if (gd != clientList[i] && !tFlag)		//do not interact with myself and short-length(dead) snakes
			{				
				getTargetPoints (clientList[i].gd1.sn, sideDistCoef, out _tpl, out _tpr);
				// lpt is checked first and a replacement needs a strictly smaller distance, so on
				// a tie lpt wins; pSide 1 marks lpt, -1 marks rpt.
				d = (gd.gd1.sn.curPos - _tpl).magnitude;
				if (d < dMin)
				{
					dMin = d;
					tind = i;
					tp = _tpl;
					pSide = 1;
				}

				d = (gd.gd1.sn.curPos - _tpr).magnitude;
				if (d < dMin)
				{
					dMin = d;
					tind = i;
					tp = _tpr;
					pSide = -1;
				}
			}
		}
		
		ind = tind;
		return dMin;
	}

	public float closeToAngle(float ang, float tang)		//for clamped: [-180; 180]
	{
		// For positive tang: tang - ang when ang is within the half-circle below it, ang - tang
		// when ang is above it, else tang - (ang + 360), so tang 90 and ang -120 give -150. For
		// non-positive tang every branch returns tang - ang.
		float dAng=0;
		
		if (tang > 0)
		{
			if (ang < tang && ang > tang - 180)
				dAng = tang - ang;
			else if (ang > tang)
				dAng = ang - tang;
			else dAng = tang - (ang+360);
		}
		else 
		{		
			if (ang > tang && ang < tang + 180)
				dAng = tang - ang;
			else if (ang > tang + 180)
				dAng = tang - ang;
			else  dAng = tang - ang;
		}
		
		return dAng;
	}


	public float getOppositeAngle(float ang)
	{
		// Moves by 180 across zero: 30 gives -150, -30 gives 150, 0 gives 180.
		if (ang > 0)
				return -180 + ang;

		return 180 + ang;

	}

	public float getDirToAngle(float ang, float tang)		//[-1;1]
	{
		// +1 means raise the angle and -1 lower it, taking the shorter way round: for tang 90, ang
		// 0 gives 1, ang 170 gives -1, ang -100 gives -1 across the ±180 seam. Equality and the
		// exact half-turn point give 0.
		float dAng=0;
		
		if (tang > 0)
		{
			if (ang < tang && ang > tang - 180)
				dAng = 1;
			else if (ang > tang)
				dAng = -1;
			else if (ang < tang - 180)
				dAng = -1;
		}
		else 
		{
			
			if (ang > tang && ang < tang + 180)
				dAng = -1;
			else if (ang > tang + 180)
				dAng = 1;
			else if (ang < tang)
				dAng = 1;
				
		}
		return dAng;
	}


	//other snakes body - points calculation not inxed by bones
	
	public float getDistTo(Vector3 myPos,Msg1.GameData myGD,List<Msg1.GameData> clientList, out int ind, out Vector3 closePos)
	{
		// Gap is centre distance minus both widths, over every flattened body point of every other
		// snake; with no other snakes ind is -1 and 9999 is returned.
		float dMin=9999;
		float d=0;
		int tInd=-1;
		closePos = Vector3.zero;	
				myPos.y=0;
	
				
		for (int i=0;i<clientList.Count;i++)
		{
			if (myGD != clientList[i])
			{
				Snake t= clientList[i].gd1.sn;
				Vector3[] points=t.getTPos ().ToArray ();
				
				//body cooords
				for (int k=0;k<points.Length;k++)
				{
					points[k].y=0;
					d = (myPos-points[k]).magnitude-(t.width+myGD.gd1.sn.width);
					if (d < dMin)
					{
						dMin=d;
						tInd=i;
						closePos=points[k];
					}
				}
				
			}
		}

		ind = tInd;
		return dMin;
	}



	//other snakes body - points calculation not inxed by bones

	// fwdCoef - координата точки относительно сердечника в ширинах этого сердечника
	// radiusCoef - радиус этой точки - для нас в ширинах рельефа для проверки вхождения
	public float getDist(Msg1.GameData gd,List<Msg1.GameData> clientList, float fwdCoef, float radiusCoef, out int ind, out Vector3 closePos)
	{
		// A distCheck result of 1000 or more, such as 9999 for a snake with no points, is never
		// chosen, leaving ind at -1.
		float dMin=1000;
		float d=0;
		int tInd=-1;
		closePos = Vector3.zero;
		Vector3 tpx=Vector3.zero;
		
		for (int i=0;i<clientList.Count;i++)
		{
			if (gd != clientList[i])		//do not interact with myself
			{
				d = distCheck(gd.gd1.sn, fwdCoef, radiusCoef, clientList[i].gd1.sn, out tpx);
				if (d < dMin)
				{
					dMin=d;
					tInd=i;
					closePos=tpx;
				}
			}
		}
		
		ind = tInd;
		return dMin;
	}

	private float distCheck(Snake s1, float fwdCoef,float radiusCoef,Snake s2,out Vector3 closeV)
	{
		Vector3[] points=s2.getTPos ().ToArray ();

		// The probe sits fwdCoef widths ahead of the head along its forward direction; fwdCoef 0
		// puts it on the head.
		Vector3 tpx=s1.curPos+(s1.curPos-s1.getTPos()[0]).normalized * s1.width * fwdCoef;		//front detection: no radius here
		tpx.y=0;

		float minDist=9999;
		float d;

		int tInd=-1;
		closeV = Vector3.zero;


		for (int i=0;i<points.Length;i++)
		{
			points[i].y=0;
			// Subtracts half of own width times radiusCoef and half of the other width; widths 2
			// and 2, radiusCoef 1 and centres 5 apart give 5 - (1 + 1) = 3.
			d = (tpx-points[i]).magnitude- (0.5f*s1.width*radiusCoef +0.5f*s2.width);
			if (d < minDist)
			{
				minDist=d;
				tInd=i;
				closeV=points[i];
			}
		}
	

		return minDist;
	}


	public void drawCircle(Vector3 ct,float rad)
	{
		Vector3 p1 = Vector3.right * rad;
		Vector3 p2;
		Vector3 p3;
		// Twelve 30-degree segments around ct on the XZ plane, drawn with Debug.DrawLine.
		for (int i = 0; i < 360; i+=30)
		{
			p2 = Quaternion.Euler(0, i, 0) * p1+ct;
			p3 = Quaternion.Euler(0, i+30, 0) * p1+ct;
			Debug.DrawLine(p2, p3);
		}
	}

	private float getDistToSnake(Vector3 pt, Snake s1)
	{
		Vector3[] points=s1.getTPos ().ToArray ();
		
		Vector3 tpx=pt;
		tpx.y=0;
		
		float minDist=9999;
		float d;
		
		for (int i=0;i<points.Length;i++)
		{
			points[i].y=0;
			// Unlike distCheck, the full width of s1 is subtracted here.
			d = (tpx-points[i]).magnitude-s1.width;
			if (d < minDist)
				minDist=d;
		}
		
		return minDist;
	}

	// clientList -  killed are draw as short snakes and are in list
	
	public List<Msg1.GameData> getAtDistance(Msg1.GameData gd,List<Msg1.GameData> clientList)
	{
		Vector3 pt=gd.gd1.sn.curPos;
		float dist=gd.viewDist;
		
		List<Msg1.GameData> plist=new List<Msg1.GameData> ();
		
		// A snake is kept when its closest body gap from gd's head is below gd.viewDist.
		for (int i=0;i<clientList.Count;i++)
			if (clientList[i] != gd)
				if (getDistToSnake(pt,clientList[i].gd1.sn)<dist)
					plist.Add(clientList[i]);

		return plist;
	}
	
	public static string colorToHex(Color32 color)
	{
		// Uppercase RRGGBB with two digits per channel; alpha is dropped.
		string hex = color.r.ToString("X2") + color.g.ToString("X2") + color.b.ToString("X2");
		
		return hex;
	}
	
	public static Color hexToColor(string hex)
	{
		hex = hex.Replace ("0x", "");//in case the string is formatted 0xFFFFFF
		hex = hex.Replace ("#", "");//in case the string is formatted #FFFFFF
		// After stripping, at least six hex digits are needed or Substring throws; alpha is read
		// only at a length of exactly 8, otherwise the color is opaque.
		byte a = 255;//assume fully visible unless specified in hex
		byte r = byte.Parse(hex.Substring(0,2), System.Globalization.NumberStyles.HexNumber);
		byte g = byte.Parse(hex.Substring(2,2), System.Globalization.NumberStyles.HexNumber);
		byte b = byte.Parse(hex.Substring(4,2), System.Globalization.NumberStyles.HexNumber);
		//Only use alpha if the string has enough characters
		if(hex.Length == 8){
			a = byte.Parse(hex.Substring(6,2), System.Globalization.NumberStyles.HexNumber);
		}
		return new Color(r / 255f, g / 255f, b / 255f, a / 255f);
	}

	public static bool isIn(FoodStore.Food food, List<FoodStore.Food> list)
	{
		// Matches by id, so a different Food object with the same id counts as present.
		return list.Exists(f => f.id == food.id);
	}

	public Vector3 getSafeStartPos(List<Msg1.GameData> clientList, float floorHSize)
	{						//floorSizeHalf
		Vector3 resp=new Vector3();
		// Up to 100 random points; if all collide, the last one drawn is still returned after the
		// log line.
		for (int i=100;i>0;i--)
		{
			resp = getRandomPoint(floorHSize);
			if (collisionTest1(resp, clientList)==0)
				return resp;
		}

		Debug.Log("good start pos NOT found ");

		return resp;
	}

	private int collisionTest1(Vector3 pos1, List<Msg1.GameData> clientList)
	{
		//this snake to other snakes
		Msg1.GameData[] points=clientList.ToArray();
		
		bool touchCol=false;

		for (int i = 0; i < points.Length; i++)		//no food
		{
			// Only snakes with state 0 are tested, and the first hit ends the scan.
			if (points[i].state == 0)		//not dead
				if (hitCheck1(pos1,points[i].gd1.sn) > 0)
				{
					touchCol=true;
					Debug.Log("snake collision==============  "+points[i].gd1.sn.curPos);
				break;
				}
		}

		if (touchCol)
			return 1;				
		
		return 0;
	}
	
	private int hitCheck1(Vector3 pos1, Snake s2)
	{
		//body+head colccheck
		Vector3[] points=s2.getTPos ().ToArray ();
		pos1.y=0;
		
		for (int i=0;i<points.Length;i++)
		{
			points[i].y=0;
			// A point hits when it lies within the snake's full width of any flattened body point,
			// head included.
			if ((pos1-points[i]).magnitude < s2.width)
				return 1;
		}
		
		return 0;
	}
	
	
}
