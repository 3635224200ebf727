/*
 * Animates one food piece in the scene and runs its eaten sequence. Start reads the shared Context
 * and picks random pulse timing. By fd.value, it also sets the material colours, the metallic
 * value and the scale range. Each Update, while humans are present, the piece drifts inside a
 * small box around its start position and pulses its size between minScale and maxScale; for
 * values 1 and 2 it also cycles glossiness. Once FoodStore.eatFood calls isEaten, the gone field
 * switches Update to pulling the piece toward a point ahead of the snake's head. When tm2 passes
 * its limit, fd.state becomes 2 and gd.state1 returns to 0.
 */
using System;
using UnityEngine;

public class FoodMover : MonoBehaviour
{

    /// <summary>
    /// Snake renderer assigned by FoodStore.eatFood right before isEaten; eatFood treats a null
    /// value here as meaning this piece has not been handed to a snake yet.
    /// </summary>
    public RenderSnake rs;

    private System.Random rn;

    private Vector3 pos;

    private Context ctx;

    /// <summary>
    /// Store record behind this object; value selects the look in Start, and state is set to 2 when
    /// the eaten animation ends.
    /// </summary>
    public FoodStore.Food fd;

    private CUtil ut = new CUtil();

    private float dx=0.3f, dz=0.3f;

    private float speed=0.005f;

    /// <summary>
    /// Wander direction, redrawn and normalized on tm0 and reversed when a box edge is hit; the
    /// Vector3 initializer converts to Vector2, so z is dropped.
    /// </summary>
    private Vector2 v0=new Vector3(1, 0, 0);
    /// <summary>
    /// Slow drift term, redrawn about once per second from tm1; its x feeds world x and its y feeds
    /// world z.
    /// </summary>
    private Vector2 v1=new Vector3(1, 0, 0);

    private Msg1.GameData gd;

    private TimeCounter tm1=new TimeCounter();
    private TimeCounter tm2=new TimeCounter();
    private TimeCounter tm0 = new TimeCounter();

    private UnityEngine.Renderer rend;

    private Vector3 startPos;
    private Vector3 v2;
    /// <summary>
    /// Base pull rate toward the head during the eaten phase, multiplied each frame by the
    /// distance-based factor in Update.
    /// </summary>
    private float eatSpeed=5.01f;

    /// <summary>
    /// Seconds the size pulse waits before starting, drawn in Start from ut.rnd(0, 1), so pieces
    /// start at different phases.
    /// </summary>
    private float delay;

    private float savedScale=1;
    private float minScale=0.9f;
    private float maxScale=1;
    /// <summary>
    /// Floors that maxScale and minScale shrink down to for value 5 pieces; Start sets them to 1.7
    /// and 1.2 for that value.
    /// </summary>
    private float minScale1=0.9f;
    private float maxScale1=1;
    private float curScale=1;
    private float scaleSpeed=0.1f;
    private float scaleDir=1;

    /// <summary>
    /// Glossiness phase kept between 0 and 1, with its direction of travel (+1 or -1) in dd1; both
    /// are stepped by getGloss1.
    /// </summary>
    private float d1;
    private float dd1=1;


    // Use this for initialization
    void Start()
    {
        ctx = Context.getContext();
        rn = ctx.rn;

        pos = this.transform.position;
        startPos = this.transform.position;

        savedScale = transform.localScale.x;
        savedScale = 0.02f;

        delay = ut.rnd(0, 1);

        // NextDouble is in [0, 1), so each piece pulses at a rate from 0.1 up to just under 0.3
        // scale units per second.
        scaleSpeed += (float)rn.NextDouble()*0.2f;
        dx=0.1f+ut.rnd(0, 0.5f);
        dz=0.1f+ut.rnd(0, 0.5f);

        /*
         * Get the child, which is the display element
         */
        rend = transform.GetChild(0).GetComponent<Renderer>();
        // With the emission keyword enabled, the _EmissionColor set below takes effect on the
        // standard shader.
        rend.material.EnableKeyword("_EMISSION");

        float glossiness=0.5f;
        float metallic = 0.1f;

        Color specularColor=new Color(0.1f, 0.1f, 0.1f);
        Color emissionColor=new Color(0.5f, 0.5f, 0.5f);

        // Each value from 1 to 5 overrides the defaults; any other value keeps the grey defaults
        // and the 0.9 to 1 scale range.
        if (fd.value==1)
        {
            specularColor = new Color(0.7f, 0.7f, 1.0f);
            emissionColor = new Color(0.1f, 0.1f, 0.2f);
            glossiness = 1.0f;
            metallic = 0.2f;
            maxScale=0.7f+ut.rnd(0, 0.0f);
            minScale=0.7f-ut.rnd(0, 0.0f);
        }
        if (fd.value==2)
        {
            specularColor = new Color(1.0f, 0.6f, 0.6f);
            emissionColor = new Color(0.2f, 0f, 0f);
            glossiness = 1.0f;
            metallic = 1.0f;
            maxScale=0.8f+ut.rnd(0, 0.1f);
            minScale=0.8f-ut.rnd(0, 0.1f);
        }
        if (fd.value==3)
        {
            specularColor = new Color(0.6f, 0.6f, 0.2f);
            emissionColor = new Color(0.1f, 0.1f, 0f);
            glossiness = 1.0f;
            metallic = 1.0f;
            maxScale=0.7f+ut.rnd(0, 0.2f);
            minScale=0.7f-ut.rnd(0, 0.2f);
        }
        if (fd.value==4)
        {
            specularColor = new Color(0.8f, 0.8f, 0f);
            emissionColor = new Color(0.3f, 0.3f, 0.0f);
            glossiness = 1.0f;
            metallic = 1.0f;
            // Value 4 pieces pulse around twice the base size; the dx and dz set here are replaced
            // by the fixed 0.05 in Update.
            maxScale=2.0f+ut.rnd(0, 0.3f);
            minScale=2.0f-ut.rnd(0, 0.3f);
            dx=2+ut.rnd(0, 0.5f);
            dz=2+ut.rnd(0, 0.5f);
        }
        if (fd.value==5)
        {
            specularColor = new Color(0.9f, 0.9f, 0.9f);
            emissionColor = new Color(0.1f, 0.1f, 0.1f);
            glossiness = 0.5f;
            metallic = 0.5f;
            // Value 5 starts large (2.5 plus or minus up to 0.99), and Update later shrinks that
            // range toward 1.2 to 1.7.
            maxScale=2.5f+ut.rnd(0, 0.99f);
            minScale=2.5f-ut.rnd(0, 0.99f);
            maxScale1=1.7f;
            minScale1=1.2f;
        }
        rend.material.SetColor("_EmissionColor", specularColor);
        rend.material.SetColor("_Color", emissionColor);
        rend.material.SetFloat("_Metallic", metallic);
    }

    // Update is called once per frame
    void Update()
    {
        // Nothing moves, pulses or finishes being eaten while ctx.humansFlag is zero or negative.
        if (ctx.humansFlag <= 0)
        {
            return;
        }

        if (gone==1)
        {
            // After tm2 passes 0.05 the piece stays at its last position and is marked 2 for
            // cleanup. gd.state1 goes back to 0, so eatFood works for that snake again, and gone =
            // 2 freezes Update.
            if (tm2.getFloat() > 0.05)
            {
                /*
                 * state:
                 *  0 - living, normal
                 *  1 - being sucked in to head
                 *  2 - destroyed and must be cleanuped at server side
                 */
                fd.state = 2;
                gd.state1 = 0;
                gone = 2;
                return;
            }
            if (rs == null)
            {
                return;
            }
            // The target lies ahead of the head: the head position plus twice the vector from the
            // second body part to the head, flattened to y = 0.
            Vector3 v1 = rs.bPart[0].transform.position + (rs.bPart[0].transform.position-rs.bPart[1].transform.position)*2;
            v1.y = 0;
            Vector3 v2 = this.transform.position;
            v2.y = 0;
            Vector3 v=v1-v2;
            float minSpeed=0.1f;
            float minSpeed1=0.005f;
            float speed1=v.magnitude;
            if (speed1>minSpeed)
            {
                speed1=minSpeed;
            }
            if (speed1<minSpeed1)
            {
                speed1=minSpeed1;
            }
            // speed1 becomes a factor from 1 to 20 that grows as the piece nears the target. A
            // distance of 0.5 clamps to 0.1 and gives 1, 0.05 gives 2, and 0.001 clamps to 0.005
            // and gives 20. At distance 0.05 the piece therefore moves about 0.05 × 5.01 × 2 ≈ 0.5
            // units per second.
            speed1=minSpeed/speed1;

            v2 = this.transform.position;
            v2.x+=v.x*eatSpeed*speed1*Time.deltaTime;
            v2.z+=v.z*eatSpeed*speed1*Time.deltaTime;
            this.transform.position = v2;
            return;
        }

        if (gone==2)
        {
            return;
        }

        // When tm1 exceeds 1, v1 gets a new random drift and tm1 is restarted.
        if (tm1.getFloat()>1)
        {
            tm1.getFloatAndReset();
            v1.x=ut.rnd();        
            v1.y=ut.rnd();        
            tm1.init();
        }

        // The direction-change threshold is redrawn every frame and floored at 0.1, so v0 changes
        // after a random interval.
        float r0=ut.rnd(0, 1);
        if (r0 < 0.1)
        {
            r0 = 0.1f;
        }
        /*
         * Time before change move direction randomly
         */
        if (tm0.getFloat() > r0)
        {
            tm0.getFloatAndReset();
            v0.x = ut.rnd();
            v0.y = ut.rnd();
            v0.Normalize();
            tm0.init();
        }
        

        /*
         * Adjust speed
         */
        dx = 0.05f;
        dz = 0.05f;
        
        v2 = this.transform.position;
        v2.x = v2.x + (v1.x + v0.x) * speed * Time.deltaTime;
        v2.z = v2.z + (v1.y + v0.y) * speed * Time.deltaTime;
        // Because of the else-if chain, only the first out-of-range axis is clamped per frame.
        // Only v0 reverses; v1 keeps pushing the same way until it is redrawn.
        if (v2.x > startPos.x + dx)
        {
            v2.x = startPos.x + dx;
            v0 = -v0;
        }
        else if (v2.x < startPos.x - dx)
        {
            v2.x = startPos.x - dx;
            v0 = -v0;
        }
        else if (v2.z > startPos.z + dz)
        {
            v2.z = startPos.z + dz;
            v0 = -v0;
        }
        else if (v2.z < startPos.z - dz)
        {
            v2.z = startPos.z - dz;
            v0 = -v0;
        }
        this.transform.position = v2;

        delay-=Time.deltaTime;
        if (delay<0)
        {
            curScale += scaleSpeed * Time.deltaTime;
        }

        // curScale bounces between the limits, flipping the sign of scaleSpeed at each end.
        if (curScale > maxScale)
        {
            scaleSpeed = -scaleSpeed;
            curScale = maxScale;
        }
        if (curScale < minScale)
        {
            scaleSpeed = -scaleSpeed;
            curScale = minScale;
        }

        savedScale = 0.02f;
        /*
        * Food is changing in size
        */
        float v3= savedScale*curScale;
        transform.localScale = new Vector3(v3, v3, v3);

        /*
         * Food is changing in glossyness
         */
        if (rend != null)
        {
            rend.material.SetFloat("_Glossiness", getGloss());
        }

        /*
         * Food 5 is shrinking
         */
        if (fd.value == 5)
        {
            // Value 5 limits drop 1.1 per second until they reach maxScale1 and minScale1. Given
            // the starting ranges from Start, the piece settles into its smaller pulse within at
            // most about 1.6 seconds.
            maxScale-=Time.deltaTime*1.1f;
            minScale-=Time.deltaTime*1.1f;
            if (maxScale < maxScale1)
            {
                maxScale = maxScale1;
            }
            if (minScale < minScale1)
            {
                minScale = minScale1;
            }
        }
    }

    /*
     * Gloss for food 1 and 2
     */
    private float getGloss()
    {
        // Values 1 and 2 cycle glossiness between 0 and 0.5 at different rates; every other value
        // gets 0 each frame.
        if (fd.value == 1)
        {
            return getGloss1(0.5f, 0, 0.5f);
        }
        if (fd.value == 2)
        {
            return getGloss1(1.0f, 0, 0.5f);
        }
        return 0;
    }

    /// <summary>
    /// Steps the phase d1 by tcoef per second, bouncing at 0 and 1, and maps it linearly onto
    /// from..to. With tcoef 0.5 a full rise takes 2 seconds.
    /// </summary>
    private float getGloss1(float tcoef, float from, float to)
    {
        d1 += dd1 * Time.deltaTime*tcoef;
        if (d1>1)
        {
            dd1=-1;
            d1=1;
        }
        if (d1<0)
        {
            dd1=1;
            d1=0;
        }
        return (from + (to - from) * d1);
    }

    /// <summary>
    /// 0 while wandering, 1 while being pulled toward the head, 2 once finished; Update branches on
    /// it.
    /// </summary>
    private int gone=0;

    /*
     * Snake will suck in this food with head
     */
    public void isEaten(Msg1.GameData gd)
    {
        // Storing gd lets Update reset state1 later. Setting state1 to 1 makes FoodStore.eatFood
        // return early for this snake until that reset. tm2 is replaced with a fresh counter for
        // the pull phase.
        this.gd = gd;
        this.gd.state1 = 1;
        gone = 1;
        tm2 = new TimeCounter(1.0f);
    }

}
