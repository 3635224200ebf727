/*
 * Represents one snake as a chain of points spaced `offset` apart, with a free-moving head at
 * `curPos` and a turn angle that eases toward a target. Each `Update` turns and moves the head,
 * then shifts the chain forward whole steps so the body follows. `addLength` grows or shrinks the
 * tail, then recomputes the length, the width (a piecewise curve over length) and the bounding
 * circle. The fixed fields travel through `Serialize`/`Deserialize`. The points travel separately
 * through the `write`/`read` pair (first point, then one angle per segment) or the
 * `write1`/`read1` pair (raw points).
 */
using System;
using System.Collections.Generic;
using UnityEngine.Networking;
using UnityEngine;

public class Snake : MessageBase {
	public float offsetCoef = 1;
	public float width;
	public float offset;
	public float lastOffset;
	public int segCount;
	public byte style = 1;

	public Vector3 curPos;
	public float curAng;
	public float tgtAng;
	public float speed = 0.1f;
	public float rotSpeed = 1;
	public float curLength;

	private List<Vector3> pos;
	private System.Random rn = new System.Random();
	private float unitCoef = 100;
	private float widthRatioCoef = 0.2f;
	private Vector3 curDir = new Vector3 (0, 0, 1); 
	private float oneDeg = Mathf.PI / 180;
	private float PI = Mathf.PI;
	private float PI2 = Mathf.PI * 2;
	private Context ctx;
	private float score;
	private float volume;
	private float flam;
	private Vector3 moveTo;
	private int maxSectorSent = 100;
	private bool isSpeeding_;
	private float curSpeedTime;
	private float oldSpeed = Context.normalSpeed;
	private float isEatingTime;
	// bounds
	private float bRad;
	private Vector3 bCenter = Vector3.zero;
	public Snake () {

	}
	private static float initLen = 0;//test code
	/// <summary>
	/// Each body point drops `(int)(score / pointCount)` pieces, plus one for about half the
	/// points, capped at one piece per point. Each piece is jittered up to half a width in x and z
	/// (body z becomes food y). Pieces at or beyond 0.85 of `floorHSize` from the origin are
	/// skipped.
	/// </summary>
	public void genFoodRemains(FoodStore fs){
		float perFoodValue = getScore () / pos.Count;
		for (int i = 0; i < pos.Count; ++i) {
			int foodCnt = (int)(perFoodValue);
			if (rnd () < 0) {
				foodCnt++;
			}
			if (foodCnt > 1) {
				foodCnt = 1;
			}
			for (int j = 0; j < foodCnt; ++j) {
				FoodStore.Food newFood = new FoodStore.Food (0f, 0f);
				newFood.pos.x = pos [i].x + rnd() * width * 0.5f;
				newFood.pos.y = pos [i].z + rnd() * width * 0.5f;
				if (newFood.pos.x * newFood.pos.x + 
					newFood.pos.y * newFood.pos.y>=
					Context.getContext().floorHSize * 0.85f * Context.getContext().floorHSize * 0.85f) {
					continue;
				}
				newFood.value = 5;
			
				fs.addFood (newFood);
			}
		}
	}
	public float getSpeedTime(){
		return curSpeedTime;
	}
	public void setSpeedTime(float f){
		curSpeedTime = f;
	}
	/// <summary>
	/// Exact float equality with `Context.fastSpeed`, so the speed must be set to that very value.
	/// </summary>
	public bool isSpeeding(){
		if (speed == Context.fastSpeed) {
			isSpeeding_ = true;
		} else {
			isSpeeding_ = false;
		}
		return isSpeeding_;
	}
	public void setSpeed(float f){
		speed = f;
	}
	public void setRotSpeed(float f){
		rotSpeed = f;
	}
	public List<Vector3> getTPos(){
		return pos;
	}
	/// <summary>
	/// Layout: the point cap, then the fixed fields via `Serialize`, then the first point as a
	/// Vector3 and one angle per later segment. Points past `maxSectorSent` are not written. `read`
	/// must consume them in this same order.
	/// </summary>
	public void write(NetworkWriter nw) {
		float angle = 0;
		segCount = pos.Count;
		nw.Write (maxSectorSent);
		nw.Write (this);
		for (int i = 0; i < segCount; ++i) {
			if (i < maxSectorSent) {
				if (i == 0) {
					nw.Write (pos[i]);
				} else {
					angle = CUtil.getDirAngle (pos [i - 1], pos [i]);
					angle = angle * oneDeg;
					nw.Write (angle);
				}
			}
		}
	}
	/// <summary>
	/// Rebuilds each point by stepping `offset` from the previous one along (sin a, 0, cos a).
	/// Indices past the received cap repeat the last received point, so the list still has
	/// `segCount` entries.
	/// </summary>
	public static Snake read(NetworkReader nr) {
		float angle = 0;
		Vector3 p;
		Vector3 p0 = Vector3.zero, p1 = Vector3.up;
		int maxSectorRead = nr.ReadInt32 ();
		Snake ss = nr.ReadMessage<Snake>();
		ss.pos = new List<Vector3> ();
		for(int i = 0; i < ss.segCount; i++) {
			if (i < maxSectorRead) {
				if (i == 0) {
					p0 = nr.ReadVector3 ();
					ss.pos.Add (p0);
				} else {
					angle = nr.ReadSingle ();
					p.x = (float)Math.Sin (angle);
					p.y = 0;
					p.z = (float)Math.Cos (angle);
					p.Normalize ();
					p1 = p0 + p * ss.offset;
					ss.pos.Add (p1);
					p0 = p1;
				}
			} else {
				ss.pos.Add (ss.pos [maxSectorRead - 1]);
			}
		}
		return ss;
	}
	/// <summary>
	/// Same header as `write`, but points go as raw Vector3 values; pair only with `read1`.
	/// </summary>
	public void write1(NetworkWriter nw) {
		segCount = pos.Count;
		nw.Write (maxSectorSent);
		nw.Write (this);
		for (int i = 0; i < segCount; ++i) {
			if (i < maxSectorSent) {
				nw.Write (pos[i]);
			}
		}

	}
	public static Snake read1(NetworkReader nr) {
		int maxSectorRead = nr.ReadInt32 ();
		Snake ss = nr.ReadMessage<Snake>();
		ss.pos = new List<Vector3> ();
		for(int i = 0; i < ss.segCount; i++) {
			if (i < maxSectorRead) {
				ss.pos.Add (nr.ReadVector3());
			} else{
				ss.pos.Add (ss.pos[maxSectorRead - 1]);
			}
		}
		return ss;
	}
	/// <summary>
	/// Turning and moving the head must precede `updateSlit`, which drags the body after the new
	/// head. Speed time restarts at 0 whenever the speed differs from the previous frame's. Eating
	/// time counts down to 0.
	/// </summary>
	public void Update (float dt) {
		moveSlit (dt);
		updateSlit ();
		curSpeedTime += dt;
		if(oldSpeed != speed){
			curSpeedTime = 0;
			oldSpeed = speed;
		}
		isEatingTime -= dt;
		if (isEatingTime < 0)
			isEatingTime = 0;
	}
	/// <summary>
	/// Translates head and every body point by the same delta, so the shape is kept.
	/// </summary>
	public void setPosition (Vector3 v) {
		v -= curPos;
		for (int i = 0; i < pos.Count; i++) {
			pos [i] += v;		
		}
		curPos += v;
	}
	private void printPos(string s){
		for (int i = 0; i < pos.Count; ++i) {
			if (i < 5) {
				Debug.Log (s+" pos[" + i + "]=" + pos [i].x + " " + pos [i].z);
			}
		}
	}
	public float getLength () {
		return curLength;
	}
	public float getInitLength () {
		return initLen;
	}
	public void setLength (float sLen) {
		addLength (sLen - curLength);
	}

	/**
	 * Returns the remaining eating time: 1 right after a food is eaten, falling to 0 as time passes.
	**/
	public float isEating () {
		return isEatingTime;
	}

	/// <summary>
	/// Growth adds to the partial tail segment, and each whole `offset` gained appends a copy of
	/// the tail point. Example: offset 0.01, lastOffset 0.005, dLen 0.012 gives 0.017, then 0.007
	/// with one point added. Shrinking removes tail points but never drops below 3 while the loop
	/// runs. Length is then lastOffset + width + offset*(count-2).
	/// </summary>
	public void addLength (float dLen) {
		if (dLen > 0)
			isEatingTime = 1;
		else
			isEatingTime = 0;
		if (dLen >= 0) {
			lastOffset += dLen;
			while (lastOffset > offset) {
				lastOffset -= offset;
				if (lastOffset < 0) {
					lastOffset = 0;
				}
				pos.Add (pos [pos.Count - 1]);
				flam = lastOffset / offset;
			}
		} else if (pos.Count > 3) {
			dLen = -dLen;
			lastOffset -= dLen;
			while (lastOffset < 0) {
				lastOffset += offset;
				pos.RemoveAt (pos.Count - 1);
				if (pos.Count <= 3) {
					lastOffset = 0;
				}
			}
			flam = lastOffset / offset;
		}
		curLength = lastOffset + width + offset * (pos.Count - 2);
		ctx = Context.getContext ();
		// Width grows with length along linear pieces. Example: length 1.5 falls in the 1-to-2
		// piece, giving 0.020 + 0.010*0.5 = 0.025. Past 10 it stays 0.12.
		if (curLength < 0.5f) {
			width = getVal (curLength, ctx.startSnakeLen, 0.5f, ctx.startSnakeWidth, 0.017f);
		} else if (curLength < 1f) {
			width = getVal (curLength, 0.5f, 1, 0.017f, 0.020f);
		} else if (curLength < 2f) {
			width = getVal (curLength, 1, 2, 0.020f, 0.030f);
		} else if (curLength < 3f) {
			width = getVal (curLength, 2, 3, 0.030f, 0.040f);
		} else {
			width = getVal(curLength, 3, 10, 0.04f, 0.12f);
		}

		genBounds ();
	}
	/// <summary>
	/// Clamps `f` into [x1, x2] and maps it linearly onto [fx1, fx2].
	/// </summary>
	private float getVal(float f, float x1, float x2, float fx1, float fx2){
		if (f > x2) {
			f = x2;
		}
		if (f < x1) {
			f = x1;
		}
		f = (f - x1) / (x2 - x1);
		f = fx1 + (fx2 - fx1) * f;
		return f;
	}
	public float getScore () {
		return width * unitCoef * (getLength () * unitCoef);
	}

	public float getVolume () {		
		volume = width * unitCoef * (getLength() * unitCoef);
		return volume;
	}

	/**
	* return some length , indicating when eat food , how long will snake grow up.
	* @param f food volume , it will add to snake ;
	* @return caculble length;
	*/
	public float getGrowLength (float f) {
		// The returned value shrinks as width times length grows, so bigger snakes gain less per
		// call.
		this.score += f;
		float score = width * unitCoef * (getLength() * unitCoef);
		return 0.1f / score;
	}
	/// <summary>
	/// Example: width 0.02, length 0.1, coef 0.5 gives offset 0.01, count ceil(0.08/0.01) = 8,
	/// lastOffset 0.01. Nine points go from the origin backward along `direction`. Length is raised
	/// to at least twice the width, and the coefficient is clamped to [0.001, 1].
	/// </summary>
	public static Snake createInstance (float width, float length, float offsetCoef, Vector3 direction) {
		initLen = length;//test code
		int count = 0;
		Snake rt = new Snake ();
		if (length < 2 * width) {
			length = 2 * width;
		}
		if (offsetCoef < 0.001f) {
			offsetCoef = 0.001f;
		}
		if (offsetCoef > 1f) {
			offsetCoef = 1f;
		}
		rt.width = width;
		rt.curLength = length;
		rt.offsetCoef = offsetCoef;
		rt.offset = rt.width * offsetCoef;
		count = (int)Math.Ceiling ((rt.curLength - rt.width) / rt.offset);
		rt.lastOffset = rt.curLength - rt.width - rt.offset * (count - 1);
		rt.flam = rt.lastOffset / rt.offset;
		if (count < 1) {
			return null;
		}
		rt.pos = new List<Vector3> ();
		Vector3 curPos = new Vector3 (0, 0, 0);
		for (int i = 0; i <= count; i++) {
			rt.pos.Add (curPos);
			curPos = curPos - direction.normalized * rt.offset;
		}
		rt.curPos = rt.pos [0];
		rt.genBounds ();
		rt.ctx = Context.getContext ();
		return rt;
	}
	public float getRadius () {
		return bRad;
	}
	public Vector3 getCenter () {
		return bCenter;
	}
	/// <summary>
	/// The centre averages all points plus the head, so that is count+1 terms. The radius is the
	/// farthest point's distance plus half the width. The y of the centre is zeroed only after the
	/// radius is measured.
	/// </summary>
	public void genBounds () {
		bCenter = Vector3.zero;
		for (int i = 0; i < pos.Count; ++i) {
			bCenter += pos [i];
		}
		bCenter += curPos;
		bCenter = bCenter * (1f / (pos.Count + 1));
		bRad = 0;
		float len = 0;
		for (int i = 0; i < pos.Count; ++i) {
			len = (bCenter - pos [i]).magnitude + width / 2; 
			if (len > bRad) {
				bRad = len;
			}            
		}
		bCenter.y = 0;
	}
	public void moveSlit (Vector3 p) {
		curDir = p - curPos;
		curPos = p;
	}

	/// <summary>
	/// Turns by `rotSpeed*dt` degrees the shorter way round. Example: current 170 and target -170
	/// make it increase past 180, which wraps to -180. Angle 0 heads along +z. The head then
	/// advances `speed*dt`.
	/// </summary>
	public void moveSlit (float dt) {
		float rs = rotSpeed * dt;
		if (tgtAng < 0) {
			if (curAng > tgtAng && curAng < tgtAng + 180) {
				curAng -= rs;
			} else {
				curAng+= rs;
			}
		} else {
			if (curAng < tgtAng && curAng > tgtAng - 180) {
				curAng += rs;
			} else {
				curAng -= rs;
			}
		}
		if (tgtAng > 180) {
			tgtAng -= 360;
		}
		if (tgtAng < -180) {
			tgtAng += 360;
		}
		if (curAng > 180) {
			curAng -= 360;
		}
		if (curAng < -180) {
			curAng += 360;
		}
		curDir = new Vector3 ((float)Math.Sin (curAng * oneDeg), 0, 
			(float)Math.Cos (curAng * oneDeg));
		curDir = curDir.normalized * dt * speed;
		curPos = curPos + curDir;
	}
	/// <summary>
	/// Each whole `offset` the head has moved ahead of pos[0] shifts every point back one slot.
	/// pos[0] then steps exactly `offset` toward the head, so it stays less than one offset behind.
	/// </summary>
	public void updateSlit() {	

		float len = 0;
		moveTo = curPos - pos[0];
		len = moveTo.magnitude;
		bool moved = false;
		while (len >= offset) {
			moved = true;
			for (int i = pos.Count - 1; i > 0; i--) {
				pos [i] = pos [i - 1];
			}
			pos [0] = pos [0] + moveTo.normalized * offset;
			moveTo = moveTo - moveTo.normalized * offset;
			len = moveTo.magnitude;
		}
		if (moved) {
			genBounds ();
		}
	}

	public float rnd (float f1, float f2) { // [f1 , f2] 
		return f1 + (rnd () + 1) * 0.5f * (f2 - f1) ;
	}
	public float rnd () { // [-1.0 , 1.0]
		return 2f * ((float)rn.NextDouble ()-0.5f);
	}

	/// <summary>
	/// Field order must match `Deserialize` exactly; `segCount` and `style` use packed encoding.
	/// </summary>
	public override void Serialize (NetworkWriter writer) {
		writer.Write (width);
		writer.Write (offset);
		writer.Write (lastOffset);
		writer.Write (offsetCoef);
		writer.WritePackedUInt32 ((uint)segCount);
		writer.WritePackedUInt32 (style);
		writer.Write (curPos);
		writer.Write (curAng);
		writer.Write (tgtAng);
		writer.Write (speed);
		writer.Write (rotSpeed);
		writer.Write (curLength);
	}
		
	public override void Deserialize (NetworkReader reader) {
		width = reader.ReadSingle();
		offset = reader.ReadSingle();
		lastOffset = reader.ReadSingle();
		offsetCoef = reader.ReadSingle ();
		segCount = (int)reader.ReadPackedUInt32 ();
		style = (byte)reader.ReadPackedUInt32 ();
		curPos = reader.ReadVector3 ();
		curAng = reader.ReadSingle ();
		tgtAng = reader.ReadSingle ();
		speed = reader.ReadSingle();
		rotSpeed = reader.ReadSingle();
		curLength = reader.ReadSingle ();
	}
}
