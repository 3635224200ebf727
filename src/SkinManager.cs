/*
 * Loads three head/body prefab pairs from Resources and hands out coloured copies of them. load
 * must run before getSegment, or the templates are null. getSegment clamps the style, picks a
 * template pair, colour, gloss and metallic value, and passes them on. createObjects1 instantiates
 * the head template for segment 0 and the body template otherwise. It then colours the material of
 * the copy's Head child.
 */
using UnityEngine;

public class SkinManager
{
	/// <summary>
	/// Head and body templates for prefab sets 1 to 3.
	/// </summary>
	GameObject ght1;
	GameObject gbt1;
	GameObject ght2;
	GameObject gbt2;
	GameObject ght3;
	GameObject gbt3;

	/// <summary>
	/// Most recently created head and body instances; each call overwrites them.
	/// </summary>
	GameObject gh1;
	GameObject gb1;

	public int curStyle=1;
	/// <summary>
	/// Styles 1..9 each have a branch in getSegment, so clamping to maxInd keeps every request
	/// inside the handled range.
	/// </summary>
	public int maxInd=9;
	Material mat;

	public void load() {
		ght1=(GameObject)Resources.Load ("Parts/AnimHead1/AnimHead1");
		gbt1=(GameObject)Resources.Load ("Parts/AnimHead1/AnimBody1");
		if (ght1==null) {
			Debug.Log ("cant load Parts/AnimHead1/AnimHead1");
		}
		if (gbt1==null) {
			Debug.Log ("cant load Parts/AnimHead1/AnimBody1");
		}
		ght2=(GameObject)Resources.Load ("Parts/AnimHead2/AnimHead1");
		gbt2=(GameObject)Resources.Load ("Parts/AnimHead2/AnimBody1");
		if (ght2==null) {
			Debug.Log ("cant load Parts/AnimHead2/AnimHead1");
		}
		if (gbt2==null) {
			Debug.Log ("cant load Parts/AnimHead2/AnimBody1");
		}
		ght3=(GameObject)Resources.Load ("Parts/AnimHead3/AnimHead1");
		gbt3=(GameObject)Resources.Load ("Parts/AnimHead3/AnimBody1");
		if (ght3==null) {
			Debug.Log ("cant load Parts/AnimHead3/AnimHead1");
		}
		if (gbt3==null) {
			Debug.Log ("cant load Parts/AnimHead3/AnimBody1");
		}

		Debug.Log ("all skins loaded");

	}

	//
	// style : 1..n
	// segInd : 0 head,1...n
	//
	public GameObject getSegment(int style,int segInd){
		// Out-of-range styles are clamped, so style 0 becomes 1 and style 12 becomes 9.
		if (style<1) {
			style=1;
		}
		if (style>maxInd) {
			style=maxInd;
		}
		if (style==1) {
			// Styles 1–4 use prefab set 1, 5–8 use set 2 and 9 uses set 3; the arguments are base
			// colour, gloss 0.5 and metallic value.
			return createObjects1 (ght1, gbt1, new Color (1.0f,0.0f,0.0f,1.0f),0.5f,0.4f, segInd);
		}
		if (style==2) {
			return createObjects1 (ght1, gbt1, new Color (0.0f,1.0f,0.0f,1.0f),0.5f,0.4f, segInd);
		}
		if (style==3) {
			return createObjects1 (ght1, gbt1, new Color (0.7f,0.7f,1f,1.0f),0.5f,0.0f, segInd);
		}
		if (style==4) {
			return createObjects1 (ght1, gbt1, new Color (1.0f,1.0f,0.0f,1.0f),0.5f,0.1f, segInd);
		}
		if (style==5) {
			return createObjects1 (ght2, gbt2, new Color (1.0f,0.0f,0.0f,1.0f),0.5f,0.4f, segInd);
		}
		if (style==6) {
			return createObjects1 (ght2, gbt2, new Color (1.0f,1.0f,1.0f,1.0f),0.5f,0.1f, segInd);
		}
		if (style==7) {
			return createObjects1 (ght2, gbt2, new Color (0.7f,0.7f,1f,1.0f),0.5f,0.0f, segInd);
		}
		if (style==8) {
			return createObjects1 (ght2, gbt2, new Color (1.0f,1.0f,0.0f,1.0f),0.5f,0.1f, segInd);
		}
		if (style==9) {
			return createObjects1 (ght3, gbt3, new Color (1.0f,1.0f,0.0f,1.0f),0.5f,0.1f, segInd);
		}
		return null;
	}

	/// <summary>
	/// New copies appear at x=1000 until a renderer positions them; the template must have a Head
	/// child with a Renderer.
	/// </summary>
	GameObject createObjects1(GameObject headTemplate,GameObject bodyTemplate,Color c,Color e,float gloss,float metal, int segInd) {
		if (segInd == 0) {
			gh1=(GameObject)MonoBehaviour.Instantiate (headTemplate
				, new Vector3(1000f, 0f, 0f)
				, Quaternion.identity);
			// Reading Renderer.material gives this instance its own material copy, so recolouring
			// one segment leaves the template and other segments unchanged.
			mat = getMat (gh1);
			setMatColor (mat, c, e, gloss, metal);
			// Both eyelids share the head's material so they match the skin colour; head templates
			// need Head/REye/RLid and Head/LEye/LLid.
			gh1.transform.Find ("Head/REye/RLid").gameObject.GetComponent<Renderer> ().material = mat;
			gh1.transform.Find ("Head/LEye/LLid").gameObject.GetComponent<Renderer> ().material = mat;
			return gh1;
		}
		gb1=(GameObject)MonoBehaviour.Instantiate (bodyTemplate
			, new Vector3(1000f, 0f, 0f)
			, Quaternion.identity);
		mat = getMat (gb1);
		setMatColor (mat, c, e, gloss, metal);
		return gb1;
	}

	/// <summary>
	/// Convenience overload that uses black emission.
	/// </summary>
	GameObject createObjects1(GameObject headTemplate,GameObject bodyTemplate,Color c,float gloss,float metal, int segInd) {
		return createObjects1 (headTemplate, bodyTemplate, c, new Color(0f,0f,0f),gloss, metal, segInd);
	}

	Material getMat(GameObject g) {
		Transform t = g.transform.FindChild ("Head");
		if (t == null) {
			return null;
		}
		return t.gameObject.GetComponent<Renderer>().material;
	}

	void setMatColor(Material mat,Color c,Color e,float gloss,float metal) {
		// The property names are those of Unity's Standard shader: albedo colour, emission,
		// smoothness and metallic.
		mat.SetColor ("_Color", c);
		mat.SetColor ("_EmissionColor", e);
		mat.SetFloat("_Glossiness",gloss);
		mat.SetFloat("_Metallic",metal);
	}

	void setTransparent(Material mat){
		mat.SetFloat("_Mode",3);
		mat.SetOverrideTag("RenderType","Transparent");
		mat.SetInt("_SrcBlend",(int)UnityEngine.Rendering.BlendMode.One);
		mat.SetInt("_DstBlend",(int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
		mat.SetInt("_ZWrite",0);
		mat.DisableKeyword("_ALPHATEST_ON");
		mat.DisableKeyword("_ALPHABLEND_ON");
		mat.EnableKeyword("_ALPHAPREMULTIPLY_ON");
		mat.renderQueue=3000;
	}
}
