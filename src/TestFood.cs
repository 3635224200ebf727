/*
 * Checks `FoodStore`'s two storage and lookup paths against each other and times them, using a
 * fixed random seed so runs repeat. `testFood2` inserts the same foods through `addFood` and
 * `addFood1`, queries one point both ways, and logs any food found by only one path.
 * `TestFoodTime` measures 1000 random radius queries on each path with a `TimeCounter`.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TestFood : MonoBehaviour {

    // Use this for initialization
    void Start() {
        testFood2(2);
    }

    // Update is called once per frame
    void Update() {

    }
    private void testFood2(int k1)
    {
        float floorHSz = 5;
        int foodHSc = 50;
        // The grid size argument is the half floor size times `k1`, so `k1` 2 gives 10.
        foodHSc = (int)(floorHSz * k1);
        Vector2 p = new Vector2(5, 5);
        float dist = 1.5f;
        FoodStore fs = new FoodStore(floorHSz, foodHSc);
        Debug.Log("k=" + k1 + " food store hsz=" + floorHSz + " hsc=" + foodHSc + " dist=" + dist);
        System.Random r = new System.Random(1);
        int testFoodCnt = 10000;
        // Raised above the test count so the store can hold all inserted foods.
        Context.getContext().maxFoodAmount = testFoodCnt + 100;
        FoodStore.Food[] test1 = new FoodStore.Food[testFoodCnt];
        for (int i = 0; i < testFoodCnt; ++i)
        {
            float x = 2 * ((float)r.NextDouble() - 0.5f) * floorHSz;
            float y = 2 * ((float)r.NextDouble() - 0.5f) * floorHSz;
            test1[i] = new FoodStore.Food(x, y);
        }
        for (int i = 0; i < testFoodCnt; ++i)
        {
            fs.addFood(test1[i]);
            fs.addFood1(test1[i]);
        }

        List<FoodStore.Food> fd1 = fs.getFoodAround(p, dist);
        List<FoodStore.Food> fd2 = fs.getFoodAround1(p, dist);
        Debug.Log("======== fd1 len=" + fd1.Count + " fd2 len=" + fd2.Count + " p=" + p + " dist="+dist + " total food="+fs.getFoodAmount());
        // Checks both directions, so extra results and missing results in either lookup are both
        // reported.
        foreach (FoodStore.Food f in fd1)
        {
            if (!CUtil.isIn(f, fd2))
            {
                Debug.Log("test Error: f in fd1 but not in fd2 " + f.pos);
            }
        }
        foreach (FoodStore.Food f in fd2)
        {
            if (!CUtil.isIn(f, fd1))
            {
                Debug.Log("test Error: f in fd2 but not in fd1 " + f.pos);
            }
        }
        Debug.Log("===========end");
    }
    private void TestFoodTime(int k1) {
		float floorHSz = 5;
		int foodHSc = 50;
		float foodDist = 0.02f * floorHSz;
		foodHSc = (int)(floorHSz * k1);
		FoodStore fs = new FoodStore (floorHSz, foodHSc);
		System.Random r = new System.Random (1);
		int testFoodCnt = 200;
		FoodStore.Food[] test1 = new FoodStore.Food[testFoodCnt];
		TimeCounter tc = new TimeCounter();
		tc.init();
		for (int i = 0; i < testFoodCnt; ++i) {
			float x = 2 * ((float)r.NextDouble () - 0.5f) * floorHSz;
			float y = 2 * ((float)r.NextDouble () - 0.5f) * floorHSz;
			test1 [i] = new FoodStore.Food (x, y);
		}
		for (int i = 0; i < testFoodCnt; ++i) {
			fs.addFood (test1 [i]);
		}
		for (int i = 0; i < 1000; ++i) {
			float x = 2 * ((float)r.NextDouble () - 0.5f) * floorHSz;
			float y = 2 * ((float)r.NextDouble () - 0.5f) * floorHSz;
			Vector2 p = new Vector2 (x, y);
			// Query radius falls in [foodDist, 2*foodDist), which is [0.1, 0.2) here.
			float foodDist1 = (float)r.NextDouble() * foodDist + foodDist;
			List<FoodStore.Food> fd = fs.getFoodAround (p, foodDist1);
		}
		Debug.Log ("" + k1 + " ===Get Food "+tc.getIntAndReset());
		// Resets the clock so the second timing covers only the `addFood1` inserts and
		// `getFoodAround1` queries.
		tc.init();
		for (int i = 0; i < testFoodCnt; ++i) {
			fs.addFood1 (test1 [i]);
		}
		for (int i = 0; i < 1000; ++i) {
			float x = 2 * ((float)r.NextDouble () - 0.5f) * floorHSz;
			float y = 2 * ((float)r.NextDouble () - 0.5f) * floorHSz;
			Vector2 p = new Vector2 (x, y);
			float foodDist1 = (float)r.NextDouble() * foodDist + foodDist;
			List<FoodStore.Food> fd = fs.getFoodAround1 (p, foodDist1);
		}
		Debug.Log ("" + k1 + "    Get Food1 "+tc.getIntAndReset());
	}
}
