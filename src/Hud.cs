/*
 * Draws a circular overlay with crosshairs into an 81×81 texture shown by the RawImage on this
 * object. Awake registers the component in the shared Context. Start creates the texture, paints
 * the background and uploads it. Other code then plots points with setAt or setAt1, which edit
 * only the pixel buffer, and calls apply to push the buffer to the texture.
 */
using UnityEngine;
using UnityEngine.UI;

public class Hud : MonoBehaviour
{
	Context ctx;
	private Texture2D tex2;
	private RawImage ri;
	/// <summary>
	/// Pixel buffer of ts*ts colours indexed row*ts+column; edits stay here until apply copies them
	/// to the texture.
	/// </summary>
	private Color32[] c1;
	private int ts = 81;
	void Awake() {
		ctx = Context.getContext();
		ctx.hud = this;
	}
	void Start ()
	{
		tex2=new Texture2D (ts, ts,TextureFormat.RGBA32,false);
		ri = gameObject.GetComponent<RawImage> ();
		ri.texture = tex2;
		c1 = new Color32[ts * ts];
		initHud ();
		apply ();
		Debug.Log ("start hud");
	}
	public void initHud() {
		float v=1.0f;
		float i = 0f;
		float j = 0f;
		for (int r = 0; r < (ts*ts); r++) {
			v = 0.3f;
			// Integer division gives the row and the remainder gives the column; both are then
			// mapped to -1..1, so r=0 lands at (-1,-1), outside the unit circle, and becomes
			// transparent.
			j = r / ts;
			i = r - (j*ts);
			j=2.0f*(j/ts-0.5f);
			i=2.0f*(i/ts-0.5f);
			if (i*i+j*j>1) {
				v=0.0f;
			}
			c1[r]=new Color (0.1f,0.1f,0.5f,v);
		}
		// The opaque middle row and middle column (index ts/2 = 40) draw crosshairs over the
		// 0.3-alpha disc.
		for (int r=0; r < ts; r++) {
			c1[ts*(ts/2)+r]=new Color (0.1f,0.1f,0.6f,1.0f);
		}
		for (int r=0; r < ts; r++) {
			c1[(ts/2)+r*ts]=new Color (0.1f,0.1f,0.6f,1.0f);
		}
	}
	void setPic(int x,int y,Color32 cl) {
		if (x>(ts-1)) {
			x=(ts-1);
		}
		if (y>(ts-1)) {
			y=(ts-1);
		}
		if (x<0) {
			x=0;
		}
		if (y<0) {
			y=0;
		}
		// After clamping to 0..ts-1, x selects the row and y the column.
		c1[x*ts+y]=cl;
	}

	public void setAt(float x,float y, Color32 cl) {
		if (x>1) {
			x=1f;
		}
		if (x<-1) {
			x=-1f;
		}
		if (y>1) {
			y=1f;
		}
		if (y<-1) {
			y=-1f;
		}
		// Points outside the unit circle get alpha 0; for x=0.5, y=-0.25 the pixel lands on row
		// 40-10=30, column 40+20=60.
		if (x*x+y*y>1) {
			cl.a=0;
		}
		setPic ((ts/2)+(int)(y*(ts/2)),(ts/2)+(int)(x*(ts/2)),cl);
	}
	public void setAt1(float x,float y, Color32 cl) {
		if (x>1) {
			x=1f;
		}
		if (x<-1) {
			x=-1f;
		}
		if (y>1) {
			y=1f;
		}
		if (y<-1) {
			y=-1f;
		}
		int yy = (ts / 2) + (int)(y * (ts / 2)) ;
		int xx = (ts / 2) + (int)(x * (ts / 2)) ;
		if (x*x+y*y>1) {
			cl.a=0;
		}
		// The four neighbours of the point form a plus sign; the centre pixel itself is left
		// unchanged.
		setPic (yy,xx+1,cl);
		setPic (yy,xx-1,cl);
		setPic (yy-1,xx,cl);
		setPic (yy+1,xx,cl);
	}

	public void apply() {
		tex2.SetPixels32 (c1);
		tex2.Apply ();
	}

	void Update ()
	{
		
	}
}
