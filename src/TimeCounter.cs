/*
 * Measures wall-clock intervals in milliseconds (DateTime ticks divided by 10000) from a saved
 * mark. The "AndReset" getters and `record` move the mark to now, while `getInt`/`getFloat` only
 * read it. `intPassed` adds up elapsed seconds and reports when they exceed `timeInt`. `init` must
 * run before timing, since the default constructor leaves the mark at 0.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TimeCounter
{
    bool setFlag;
    private long saveTime1 = 0;
    float timeInt = 0;
    float timeInt1 = 0;
    private List<String> timeList=new List<String>();

    public TimeCounter()
    {
        
    }
    public TimeCounter(float timeInt)
    {
        init();
        this.timeInt = timeInt;
        this.timeInt1 = 0;
    }
    public void init()
    {
        timeList = new List<String>();
        saveTime1 = System.DateTime.Now.Ticks / 10000;
    }
    public void setTimeInt(float timeInt){            
        this.timeInt = timeInt;
        this.timeInt1 = 0;
    }
    /// <summary>
    /// Moves the saved mark on each call. Mixing this with other reset calls on the same instance
    /// drops the time they consumed from the total.
    /// </summary>
    public bool intPassed(){
        timeInt1 += getFloatAndReset ();
        if (timeInt1 > timeInt) {
            timeInt1 = 0;
            return true;
        }
        return false;
    }

    /**
     * @return passed timem after last invoke
     * int typs
     * */
    public int getIntAndReset()
    {
        long now = System.DateTime.Now.Ticks / 10000;
        long val = now - saveTime1;
        saveTime1 = now;
        return (int)val;
    }

    /**
     * @return passed timem after last invoke
     * float typs
     * */
    public float getFloatAndReset()
    {
        long now = System.DateTime.Now.Ticks / 10000;
        long val = now - saveTime1;
        saveTime1 = now;
        // Milliseconds divided by 1000, so the value is in seconds.
        return val/1000.0f;
    }

    /**
     * @return passed timem after last invoke, not reset
     * int typs
     * */
    public int getInt()
    {
        long now = System.DateTime.Now.Ticks / 10000;
        long val = now - saveTime1;
        return (int)val;
    }

    /**
     * @return passed timem after last invoke, not reset
     * float typs
     * */
    public float getFloat()
    {
        long now = System.DateTime.Now.Ticks / 10000;
        long val = now - saveTime1;
        return val / 1000.0f;
    }

    /// <summary>
    /// Stores the label with the milliseconds since the last mark, then re-marks; `printRecords`
    /// logs them in order.
    /// </summary>
    public void record(String s)
    {
        long now = System.DateTime.Now.Ticks / 10000;
        timeList.Add(s + " time="+(now - saveTime1));
        saveTime1 = now;
    }
    public void printRecords()
    {
        foreach (String t in timeList)
        {
            Debug.Log("--->" + t);
        }
    }

    public void set()
    {
        setFlag = true;
    }
    public bool isSet()
    {
        return setFlag;
    }
}
