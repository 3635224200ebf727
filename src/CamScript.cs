using UnityEngine;

public class CamScript : MonoBehaviour {
    Context ctx;

    // Use this for initialization
    void Awake () {
        ctx = Context.getContext();
        ctx.cam = gameObject.GetComponent<Camera>();
	}
	
	// Update is called once per frame
	void Update () {
	}
    void Start()
    {
    }
}
