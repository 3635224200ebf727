/*
 * Keeps food records for a square map in two forms: bucketed by grid cell for fast range lookups,
 * and in a flat list, lft, used by the calls marked for new server mode. The constructor fills
 * dFood with a list for each cell key from -halfSect to halfSect on both axes. addFood files food
 * by truncating its position by sectSize, and getFoodAround scans only the cells that cover a
 * search radius. eatFood grows the eating snake and marks food with states: 3 is swept by
 * cleanupFood and cleanupFarFood, while 1 and 2 hand a visible piece to FoodMover's eaten
 * animation. Helper methods compare food lists by id.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/*
 * Food items storage optimized for lookups
 */
public class FoodStore
{
    private float halfSize=5;
    private int halfSect = 5;
    /// <summary>
    /// World width of one cell, halfSize / halfSect; for example 5 / 5 = 1.
    /// </summary>
    private float sectSize;

    /// <summary>
    /// Keys are integer cell coordinates stored as Vector2; each key's list holds the food filed
    /// into that cell.
    /// </summary>
    private Dictionary<Vector2, List<Food>> dFood = new Dictionary<Vector2, List<Food>>();

    /*
     * Objects to create new food piece
     */
    private GameObject objTemplate;
    private System.Random rn = new System.Random();

    /// <summary>
    /// Offset subtracted from query positions; setCurPos is the only method here that changes it,
    /// so it stays at zero unless that runs.
    /// </summary>
    private Vector3 curPos = Vector3.zero;

    private CUtil ut = new CUtil();

    /// <summary>
    /// Set by cleanupFood and getFoodNumber to the total across all cells; manageFood reads it, so
    /// it reflects the last such call.
    /// </summary>
    public int totalFoodNum;


    public class Food
    {
        public int id;
        public Vector2 pos;
        public byte value;

        /*
         * state:
         *  0 - living, normal
         *  1 - being sucked in to head
         *  2 - destroyed and must be cleanuped at server side
         */
        public byte state;

        /*
         * used in client mode
         */
        public GameObject obj;

        /// <summary>
        /// Ids come from a static counter shared by all stores, so each Food built in the process
        /// gets the next integer, starting at 1.
        /// </summary>
        public Food(float x, float y)
        {
            pos.x = x;
            pos.y = y;
            /*
             * Create uniqueu human-visible food ids to compare food lists
             */
            foodId++;
            id = foodId;
        }
    }

    public FoodStore(float hsize, int hsect)
    {
        halfSize = hsize;
        halfSect = hsect;
        sectSize = hsize / hsect;

        // Keys cover -hsect..hsect on both axes, so hsect 5 gives 11 × 11 = 121 cells. The methods
        // that index dFood directly rely on every key in that range being present.
        for (int x = -halfSect; x <= halfSect; x++)
        {
            for (int y = -halfSect; y <= halfSect; y++)
            {
                List<Food> ls = new List<Food>();
                Vector2 k = new Vector2(x, y);
                dFood.Add(k, ls);
            }
        }

        /*
         * Create list of free food items
         */
        lft=new List<Food>();
    }

    /*
     * Create n new food items
     */
    private static int foodId = 0;
    public void makeFood(int n)
    {
        for (int i = n, j = 0; j < i; j++)
        {
            Food fd = new Food(0, 0);

            // The random point's x and z become the food's x and y, within 0.85 of halfSize.
            Vector3 v = ut.getRandomPoint(halfSize * 0.85f);
            fd.pos.x = v.x;
            fd.pos.y = v.z;
            fd.value = 2;

            /*
             * Make more high-scored food items
             */
            int fv = (int)ut.rnd(0, 5.1f);
            // The value 2 set above is replaced by the random float from ut.rnd(0, 5.1f),
            // truncated to an int and then to a byte.
            fd.value=(byte)fv;

            addFood(fd);
        }
    }

    /*
     * For new serer mode
     */
    public void manageFood()
    {
        // Above maxFoodAmount nothing is made; below foodAmount the store is topped up by the
        // difference, e.g. 80 existing with a target of 100 makes 20.
        if (totalFoodNum > Context.getContext().maxFoodAmount)
        {
            return;
        }

        if (totalFoodNum < Context.getContext().foodAmount)
        {
            makeFood(Context.getContext().foodAmount - totalFoodNum);
        }
    }


    /*
     * Eat food around GameData
     */
    public void eatFood(Msg1.GameData gd, bool serverFlag)
    {
        if (!Context.getContext().eatFood)
        {
            return;
        }
        List<Food> ls = new List<Food>();

        /*
         * Already sucked in
         */
        if (gd.state1 == 1)
        {
            return;
        }

        Vector2 v;

        v.x = gd.gd1.sn.curPos.x;
        v.y = gd.gd1.sn.curPos.z;

        // The position is the snake's curPos, with z used as the map's y axis; every item within
        // Context.eatFoodDist is checked.
        ls = getFoodAround(v, Context.eatFoodDist);

        foreach (Food fd in ls)
        {
            if (fd.state == 0)
            {
                // On the server only snakes carrying the Msg1.SBOT flag grow here; on a client
                // every eating snake grows by the food's value through getGrowLength.
                if (serverFlag)
                {
                    if ((gd.flags & Msg1.SBOT) > 0)
                    {
                        gd.mcont.vp.curLen += gd.gd1.sn.getGrowLength(fd.value);
                    }
                }
                else
                {
                    gd.mcont.vp.curLen += gd.gd1.sn.getGrowLength(fd.value);
                }

                // In runMode 1 without a server UI, the first living item is marked 3, state1 is
                // reset and the method returns, so at most one item is eaten per call.
                if (Context.getContext().runMode == 1 && Context.getContext().noServerUI)
                {
                    /*
                     * Just remove food in this mode
                     */
                    fd.state = 3;
                    gd.state1 = 0;

                    return;
                }

                // State 3 lets cleanupFood drop items that have no scene object. Visible items
                // become 2, or 1 if their FoodMover takes over the eaten animation.
                fd.state = 3;
                if (fd.obj != null)
                {
                    /*
                     * With graphics
                     */
                    fd.state = 2;

                    /*
                     * Also visual, so perform visual eating
                     */
                    FoodMover fm = fd.obj.GetComponent<FoodMover>();

                    /*
                     * Check if already being eaten
                     */
                    if (fm != null && fm.rs == null)
                    {
                        fd.state = 1;
                        fm.rs = gd.gd1.rs;
                        // isEaten sets gd.state1 to 1. The rest of this loop still processes the
                        // remaining items, but later calls return early until FoodMover resets the
                        // flag.
                        fm.isEaten(gd);
                    }
                }
            }
        }
    }

    public void addFood(Food f)
    {
        // The cell index truncates toward zero, so with sectSize 1 both x = 0.7 and x = -0.7 land
        // in column 0. Indices are clamped to -halfSect+1..halfSect-1, so food past the edge goes
        // into the next-to-outermost cell and the outermost keys receive nothing from here.
        int i = (int)(f.pos.x / sectSize);
        int j = (int)(f.pos.y / sectSize);

        if (i > halfSect - 1)
        {
            i = halfSect - 1;
        }
        if (i < -halfSect + 1)
        {
            i = -halfSect + 1;
        }
        if (j > halfSect - 1)
        {
            j = halfSect - 1;
        }
        if (j < -halfSect + 1)
        {
            j = -halfSect + 1;
        }

        Vector2 k = new Vector2(i, j);

        List<Food> ls = null;
        if (dFood.ContainsKey(k))
        {
            ls = dFood[k];
        }
        else
        {
            ls = new List<Food>();
        }
        ls.Add(f);
    }

    /*
     * curPos is for fast calculation of iterators on client-side
     */
    private void setCurPos(Vector3 v)
    {
        curPos = v;
    }

    /*
     * For new server mode
     */
    private List<Food> lft;
    /// <summary>
    /// lft is separate from dFood; no method here moves items between the two.
    /// </summary>
    public void addFood1(Food f)
    {
        lft.Add(f);
    }

    /*
     * For serialization purpose
     */
    public List<Food> getAllFood()
    {
        // Walks the cells with x in the outer loop and y in the inner loop, so the output is
        // grouped by cell, and each cell keeps its insertion order.
        List<Food> all = new List<Food>();
        for (int i = -halfSect; i <= halfSect; i++)
        {
            for (int j = -halfSect; j <= halfSect; j++)
            {
                List<Food> ls = dFood[new Vector2(i, j)];
                foreach (Food k in ls)
                {
                    all.Add(k);
                }
            }
        }
        return all;
    }

    public int getFoodAmount1()
    {
        return (lft.Count);
    }

    public int getFoodAmount()
    {
        // Counts every stored item regardless of state.
        int n = 0;
        for (int i = -halfSect; i <= halfSect; i++)
        {
            for (int j = -halfSect; j <= halfSect; j++)
            {
                List<Food> ls = dFood[new Vector2(i, j)];
                n += ls.Count;
            }
        }
        return n;
    }

    public void getFoodNumber()
    {
        int n0 = 0;
        int n1 = 0;
        int n2 = 0;
        int n3 = 0;
        int n4 = 0;

        int tt = 0;

        // Tallies items by state for the log, and stores the count of all items still in the
        // cells, in any state, in totalFoodNum.
        for (int i = -halfSect; i <= halfSect; i++)
        {
            for (int j = -halfSect; j <= halfSect; j++)
            {
                List<Food> ls = dFood[new Vector2(i, j)];

                foreach (Food k in ls)
                {
                    if (k.state == 0)
                    {
                        n0++;
                    }
                    if (k.state == 1)
                    {
                        n1++;
                    }
                    if (k.state == 2)
                    {
                        n2++;
                    }
                    if (k.state == 3)
                    {
                        n3++;
                    }
                    if (k.state == 4)
                    {
                        n4++;
                    }
                }
                tt += ls.Count;
            }
        }

        totalFoodNum = tt;
        Debug.Log("cleanupFood: totalFoodNum 0-4 " + n0 + " " + n1 + " " + n2 + " " + n3 + " ");
    }

    /*
     * Remove all which is marked to be removed
     */
    public void cleanupFood()
    {
        int tt = 0;

        for (int i = -halfSect; i <= halfSect; i++)
        {
            for (int j = -halfSect; j <= halfSect; j++)
            {
                List<Food> ls = dFood[new Vector2(i, j)];

                // Only state 3 is dropped; items in states 1 and 2 remain and are counted.
                ls.RemoveAll(f => f.state == 3);
                tt += ls.Count;
            }
        }

        totalFoodNum = tt;
    }

    /*
     * Remove all food items from lookuptable, which are more than farDist
     */
    public void cleanupFarFood(Vector2 pos, float farDist)
    {
        Vector2 p;
        p.x = pos.x;
        p.y = pos.y;
        // The query point is shifted by curPos (x and z) into the store's frame before distances
        // are measured.
        p.x -= curPos.x;
        p.y -= curPos.z;

        for (int i = -halfSect; i <= halfSect; i++)
        {
            for (int j = -halfSect; j <= halfSect; j++)
            {
                List<Food> ls = dFood[new Vector2(i, j)];

                foreach (Food k in ls)
                {
                    // Far items have their scene object destroyed and are marked 3. The RemoveAll
                    // after this cell's loop then drops them; removal has to wait because a List
                    // cannot change while it is being enumerated.
                    if ((k.pos - p).magnitude > farDist)
                    {
                        if (k.obj != null)
                        {
                            GameObject.Destroy(k.obj);
                        }
                        k.state = 3;
                    }
                }

                ls.RemoveAll(f => f.state == 3);
            }
        }
    }

    /*
     * For new server mode
     */
    public void cleanupFarFood1(Vector2 pos, float dist)
    {
        Vector2 p;
        p.x = pos.x;
        p.y = pos.y;
        p.x -= curPos.x;
        p.y -= curPos.z;

        // Removes items by distance alone, whatever their state.
        lft.RemoveAll(r => (p-r.pos).magnitude>dist);
    }

    /*
     * For new server mode
     */
    public List<Food> getFoodAround1(Vector2 p, float dist)
    {
        p.x -= curPos.x;
        p.y -= curPos.z;

        List<Food> ff = new List<Food>();

        // Linear scan over lft that keeps items in every state.
        ff = lft.FindAll(r =>
        {
            if ((p - r.pos).magnitude <= dist)
            {
                return (true);
            }
            else
            {
                return (false);
            }
        });
        return ff;
    }

    /*
     * For new server mode
     */
    public List<Food> getFoodFarFrom1(Vector2 p, float dist)
    {
        p.x -= curPos.x;
        p.y -= curPos.z;

        List<Food> ff = new List<Food>();

        foreach (Food f in lft)
        {
            // Only living (state 0) items farther than dist are returned.
            if ((f.pos - p).magnitude > dist)
            {
                if (f.state == 0)
                {
                    ff.Add(f);
                }
            }
        }
        return ff;
    }

    /*
     * p - is a position, relative to newly created virtual .0 of the map
     */
    public List<Food> getFoodAround(Vector2 p, float dist)
    {
        p.x -= curPos.x;
        p.y -= curPos.z;

        List<Food> ff = new List<Food>();

        // m is dist / sectSize rounded up; with sectSize 1, dist 2.5 gives 2, then 3 because 2 <
        // 2.5.
        int m = (int)(dist / sectSize);
        if (m * sectSize < dist)
        {
            m++;
        }

        // Example with sectSize 1, p = (1.7, -0.4) and m = 3: x = 1 and y = 0 by truncation, so
        // columns -2..4 and rows -3..3 are scanned before clamping.
        int x = (int)(p.x / sectSize);
        int y = (int)(p.y / sectSize);

        int i = x - m;
        int j = x + m;
        int k = y - m;
        int l = y + m;

        // Clamping keeps the range inside the keys the constructor created.
        if (i < -halfSect)
        {
            i = -halfSect;
        }
        if (j > halfSect)
        {
            j = halfSect;
        }
        if (k < -halfSect)
        {
            k = -halfSect;
        }
        if (l > halfSect)
        {
            l = halfSect;
        }

        List<Vector2> v = new List<Vector2>();

        for (int x1 = i; x1 <= j; x1++)
        {
            for (int y1 = k; y1 <= l; y1++)
            {
                v.Add(new Vector2(x1, y1));
            }
        }

        Vector2[] vv = v.ToArray();
        for (int i0 = 0; i0 < vv.Length; i0++)
        {
            // Every key in the clamped range exists, so indexing cannot miss; the exact distance
            // test then trims items in the corner cells.
            List<Food> ls = dFood[vv[i0]];
            foreach (Food f in ls)
            {
                if ((f.pos - p).magnitude <= dist)
                {
                    ff.Add(f);
                }
            }
        }

        return ff;
    }

    /*
     * Returns 0 - lists are similar
     * 2 - lists have equal amount of elements, but some items of list 2 are not in list 1
     * 1 - list 2 has less elements
     * -1 - list 2 has more elements
     * -2 - list 2 has equal amount of elements, but different food items
     */
    public float compareList(List<Food> ls, List<Food> ls1)
    {
        // A count mismatch is reported first: 1 when ls is larger, -1 when it is smaller. Only
        // equal counts go on to the nested id checks, which cost O(n²).
        if (ls.Count > ls1.Count)
        {
            return 1;
        }

        if (ls.Count < ls1.Count)
        {
            return -1;
        }

        float i = 0;

        foreach (Food f in ls)
        {
            foreach (Food f1 in ls1)
            {
                if (f.id == f1.id)
                {
                    /*
                     * Food items exists in ls and in ls1, so we can count it.
                     * Plus one, because of the check below
                     */
                    i++;
                    break;
                }
            }
        }

        // For example, ids {1,2} against {1,3} give i = 1, which differs from 2, so the result is
        // -2.
        if (i != ls.Count)
        {
            return -2;
        }

        i = 0;

        foreach (Food f in ls1)
        {
            foreach (Food f1 in ls)
            {
                if (f.id == f1.id)
                {
                    /*
                     * Food items exists in ls and in ls1, so we can count it.
                     * Plus one, because of the check below
                     */
                    i++;
                    break;
                }
            }
        }

        // Reaching 2 needs every ls id to be found in ls1 but not the reverse. With equal counts
        // that happens only when ls repeats an id, e.g. {1,1} against {1,2}.
        if (i != ls1.Count)
        {
            return 2;
        }

        return 0;
    }

    /*
     * Returns food items of newStore, which are not in oldStore
     */
    public List<Food> getNewFoodItems(List<Food> oldStore, List<Food> newStore)
    {
        // Matching is by id only and costs O(n×m); n is only ever tested for zero.
        List<Food> ns = new List<Food>();
        foreach (Food f in newStore)
        {
            float n = 0;

            foreach (Food f1 in oldStore)
            {
                if (f.id == f1.id)
                {
                    n++;
                    break;
                }
            }

            if (n == 0)
            {
                ns.Add(f);
            }
        }
        return ns;
    }

    public class foodCompPos : IComparer<Food>
    {
        public int Compare(Food f1, Food f2)
        {
            // Orders by x, then by y. Vector2 == uses Unity's approximate equality, so nearly
            // identical positions compare as 0.
            if (f1.pos == f2.pos)
            {
                return (0);
            }
            if (f1.pos.x < f2.pos.x)
            {
                return (-1);
            }
            if (f1.pos.x > f2.pos.x)
            {
                return (1);
            }
            if (f1.pos.y < f2.pos.y)
            {
                return (-1);
            }
            return (1);
        }
    }
}
