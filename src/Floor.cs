using UnityEngine;

public class Floor : MonoBehaviour {
	private Context ctx;
	private GameObject floor;
	// Use this for initialization
	void Start () {
		ctx=Context.getContext();
		floor=gameObject;
		float s=ctx.floorHSize;
		if(ctx.demoMode==1){
			s=2f;
		}
		floor.transform.localScale=Vector3.one*s*1f;
		Vector2 offT1=Vector2.one;
		offT1=offT1*s*4f;
		// Expects the first child to carry the textured renderer.
		GameObject text1=floor.transform.GetChild(0).gameObject;
		text1.GetComponent<Renderer>().material.mainTextureScale=offT1;
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
