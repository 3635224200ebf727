/*
 * Builds and animates the GameObjects that draw one Snake. createGameObject makes a root object
 * holding this component, takes the head from the skin manager, finds the eye children and adds
 * one segment per recorded tail position. Each renderSlit call first matches the segment count to
 * the position count. It then places every segment from tail to head, advancing each by the head's
 * lead past its newest recorded point. It rotates each segment along the path and turns the eyes
 * toward the snake's target angle. The phases mod2 and wave persist between calls and advance with
 * frame time.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class RenderSnake : MonoBehaviour
{
	Context ctx;
	public GameObject gMain;
	GameObject headPart;
	GameObject bodyPart;
	GameObject REye;
	GameObject LEye;
	/// <summary>
	/// One segment per recorded position: index 0 is the head, and index i follows sn.getTPos()[i].
	/// </summary>
	public List<GameObject> bPart;
	Snake sn;
	CUtil ut= new CUtil();
	/// <summary>
	/// Phases that advance with Time.deltaTime on each renderSlit call; mod2 drives the tail
	/// wiggle.
	/// </summary>
	private float mod2 = 0;
	private float wave = 0;
	float PI=Mathf.PI;
	float deg;

	// Use this for initialization
	void Start ()
	{
		ctx=Context.getContext ();
	}

	// Update is called once per frame
	void Update ()
	{
	}
	public Snake getPos() {
		return sn;
	}

	/// <summary>
	/// Replaces every segment with a new one in the snake's current style; each replacement keeps
	/// its index-based name and is placed by the next renderSlit.
	/// </summary>
	public void refreshUI() {
		for(int i=0;i<=sn.getTPos().Count-1;i++){
			Destroy (bPart [i]);
			bPart [i] = Context.getContext ().skinManager.getSegment (sn.style,i);
			bPart [i].transform.SetParent(gMain.transform);
			bPart [i].name = "Sect-"+i;
		}
	}

	//
	// move object from t to p;
	// 

	public void renderSlit(Snake sn){
		Vector3 pos;
		Vector3 nextv;
		float segLen;


		// Destroys surplus segments from the tail end so that bPart never outnumbers the recorded
		// positions.
		while (sn.getTPos ().Count < bPart.Count) {
			GameObject tmp = bPart [bPart.Count - 1];
			bPart.RemoveAt (bPart.Count - 1);
			Destroy (tmp);
		}
		// New segments continue the numbering from the current count, so 5 existing parts give
		// Sect-5, Sect-6 and so on.
		int pp = bPart.Count;


		while (sn.getTPos().Count>bPart.Count) {

			GameObject ng=Context.getContext().skinManager.getSegment(sn.style,pp);

			ng.transform.localScale = new Vector3(sn.width, sn.width, sn.width);
			ng.name = "Sect-" + pp;
			pp++;
			ng.transform.parent = gMain.transform;
			bPart.Add (ng);
		}
		// Counts under 3 are logged, because the loop below expects head, body and tail and reads
		// position 1 for the head's direction.
		if (sn.getTPos().Count<3 || bPart.Count<3) {
			Debug.Log(" pos count="+sn.getTPos().Count+" "+ bPart.Count);
		}

		sn.offset = sn.width*sn.offsetCoef;
		// nextv is how far the live head has moved past the newest recorded point; with a 0.3
		// lead, each body part sits 0.3 from its own recorded point toward the next one headward,
		// so the body glides between samples.
		nextv = (sn.curPos - sn.getTPos ()[0]);
		segLen = nextv.magnitude;
		// mod2 grows by 10 per second, so the sine terms below repeat about every 0.63 s.
		mod2=mod2 + 10*Time.deltaTime;
		// The loop runs tail to head, so when segment i is rotated, i+1 already has this frame's
		// position while i-1 still has last frame's.
		for (int i = sn.getTPos().Count - 1; i >= 0; i--) {
			segLen=nextv.magnitude;
			// The last three segments get sine-driven length changes with amplitudes 0.05, 0.1 and
			// 0.15 of offset; the last one also takes up the change from lastOffset to offset.
			if (i==(sn.getTPos().Count-3)) {
				segLen-=(float)Math.Sin(mod2)*sn.offset*0.05f;
			}
			if (i==(sn.getTPos().Count-2)) {
				segLen-=(float)Math.Sin(mod2)*sn.offset*0.1f;
			}
			if (i==(sn.getTPos().Count-1)) {
				segLen+=((sn.offset-sn.lastOffset)-(float)Math.Sin(mod2)*sn.offset*0.15f);
			}
			if (i>0) {
				pos=sn.getTPos()[i]+(sn.getTPos()[i-1]-sn.getTPos()[i]).normalized*segLen;
			}else{
				pos=sn.getTPos()[i]+nextv;
			}
			// Each segment sits 0.01 below the one ahead of it (segment 10 at y=-0.1), which keeps
			// the head on top where parts overlap.
			pos.y = -i*0.01f;
			bPart [i].transform.position = pos;
			if (i > 0) {
				Vector3 wrk;
				if (i<(sn.getTPos().Count-1)) {
					wrk=bPart[i-1].transform.position-bPart[i+1].transform.position;
					wrk.y=0;
					// Near-zero directions are skipped because LookRotation cannot aim along a
					// zero vector; the segment keeps its previous rotation.
					if (wrk.magnitude>0.001f) {
						bPart [i].transform.rotation = Quaternion.LookRotation (wrk);
					}
				}else{
					wrk=bPart [i-1].transform.position-bPart [i].transform.position;
					wrk.y=0;
					if (wrk.magnitude>0.001f) {
						bPart [i].transform.rotation = Quaternion.LookRotation (wrk);
					}
				}
			}else{
				bPart [i].transform.rotation = Quaternion.LookRotation (sn.getTPos () [0] - sn.getTPos () [1]);				
			}
			// The head faces its live movement direction and otherwise keeps the direction between
			// the first two recorded positions.
			if ((nextv).magnitude > 0.001f&i==0) {
				bPart [i].transform.rotation = Quaternion.LookRotation (nextv);
			}
			float ss=0;
			int fSurfaceAreaPart=5;
			float  aniSpeedOld=0.2f;
			float  aniSpeed=0.8f;
			float  strengthOld=0.05f;
			float  strength=0.1f;
			float aa=0;
			float st=0;

			if (!sn.isSpeeding ()) {
				aa=aniSpeedOld;
				st=strengthOld;
				if (sn.isEating()==0) {
					st*=0.5f;
				}
			} else {
				aa=aniSpeed;
				st=strength;
			}

			wave=wave-Time.deltaTime*aa;
			ss=(float)Math.Cos (wave+i*(PI/fSurfaceAreaPart))*sn.width*st;
			ss=0;
			bPart [i].transform.localScale = new Vector3 (sn.width+ss, sn.width,sn.width+ss);
		}
		// The eyes take an absolute yaw of tgtAng minus 90 degrees, independent of the head's
		// rotation; tgtAng 90 gives yaw 0.
		deg = sn.tgtAng - 90;

		if (REye != null) {
			Vector3 ro = new Vector3 (0, deg, 0);
			REye.transform.rotation = Quaternion.Euler (ro);
		}
		if (LEye != null) {
			Vector3 ro = new Vector3 (0, deg, 0);
			LEye.transform.rotation = Quaternion.Euler (ro);
		}
	}

	// 
	// INSTANCIATOR
	// Create object, attach this script, populate it
	//

	static public RenderSnake createGameObject(Snake sn){
		// The new root object holds this component, and every segment is parented to it.
		GameObject go= new GameObject ();
		RenderSnake rs = go.AddComponent<RenderSnake> ();
		rs.gMain = go;
		// The head is fetched first so that its eye children can be located.
		GameObject gg = Context.getContext ().skinManager.getSegment (sn.style,0);
		rs.sn = sn;
		if (gg == null) {
			Debug.Log ("skin manager returns null");
		}
		// Eye children are optional; when a head lacks them the fields stay null and renderSlit
		// skips the eyes.
		Transform ee = gg.transform.Find ("Head/REye");
		if (ee != null) {
			rs.REye = ee.gameObject;
		}
		ee = gg.transform.Find ("Head/LEye");
		if (ee != null) {
			rs.LEye = ee.gameObject;
		}

		rs.bPart = new List<GameObject> ();

		for(int i=0;i<=sn.getTPos().Count-1;i++){
			if (i == 0) {
				rs.bPart.Add (gg);
			} else {
				rs.bPart.Add (Context.getContext ().skinManager.getSegment (sn.style, i));
			}
			rs.bPart [i].transform.localScale = new Vector3 (sn.width, sn.width, sn.width);
			rs.bPart [i].name = "Sect-" + i;
			rs.bPart [i].transform.parent = rs.gMain.transform;
			if (i > 0) {
				// Initial rotations use the same rules as renderSlit, so the first frame already
				// faces along the path.
				if ((sn.getTPos () [i - 1] - sn.getTPos () [i]).magnitude > 0.001f) {
					rs.bPart [i].transform.rotation = Quaternion.LookRotation (sn.getTPos () [i - 1] - sn.getTPos () [i]);
				}
			} else {
				if ((sn.getTPos () [0] - sn.getTPos () [1]).magnitude > 0.001f) {
					rs.bPart [i].transform.rotation = Quaternion.LookRotation (sn.getTPos () [0] - sn.getTPos () [1]);
				}
			}
			if ((sn.curPos - sn.getTPos () [0]).magnitude > 0.001f&i==0) {
				rs.bPart [i].transform.rotation = Quaternion.LookRotation (sn.curPos - sn.getTPos () [0]);
			}
			rs.bPart [i].transform.localScale = new Vector3 (sn.width, sn.width, sn.width);
		}
		return rs;
	}
}
