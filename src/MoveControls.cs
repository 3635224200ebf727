/*
 * Holds a player's movement parameters in vp and builds the byte messages sent to the server. Each
 * generator writes one Msg1.MCode11 code byte followed by the payload through a NetworkWriter and
 * returns the bytes. genSnakeChangedMsgs is the one that reads vp: it checks vp against the snake,
 * copies vp into the snake when something changed, and builds a moveSnake message from the snake's
 * updated fields.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

public class MoveControls
{
    private Vector3 lastMousePos = new Vector3(0, 0, 0);
    private Vector3 curMousePos = new Vector3(0, 0, 0);

    private float aiCont;

    public bool mouseExit;

    /*
     * Player vital parameters
     */
    public Msg1.VitalParams vp = new Msg1.VitalParams();

    /*
     * Test for crashes
     */
    private bool crashTest = true;

    /*
     * Change target render distance smoothly
     */
    private float smoothRender = 1;
    /// <summary>
    /// Radians in one degree: 2π/360 ≈ 0.01745.
    /// </summary>
    private float oneDeg = (1 / 360.0f) * (2 * Mathf.PI);
    private float PI = Mathf.PI;
    public float onMouseExit = 1;
    public float autoTurn = 1;

    private int k1;

    public MoveControls()
    {
        autoTurn = 0;
    }

    /*
     * If snake param have been changed, generate message
     */
    public byte[] genSnakeChangedMsgs(Msg1.GameData gd, NetworkWriter nr)
    {
        // Null is returned both for missing data and when nothing changed, so a caller sends
        // nothing in either case.
        if (gd == null || vp == null)
        {
            return (null);
        }

        if (gd.gd1.sn == null)
        {
            return (null);
        }

        /*
         * If changed, then change snake in network too
         * and generate messages to send to server
         */
        if (vp.isChanged(gd) == 0)
        {
            return(null);
        }

        // vp is copied into the snake before the message is built, so the message carries the new
        // values and the local snake matches what is sent.
        vp.copyValuesTo(gd.gd1.sn);

        Msg1.MoveSnake ms = new Msg1.MoveSnake();
        ms.objectId = gd.gd1.objectId;
        ms.curPos = gd.gd1.sn.curPos;
        ms.curAng = gd.gd1.sn.curAng;
        ms.tgtAng = gd.gd1.sn.tgtAng;
        ms.speed = gd.gd1.sn.speed;
        ms.rotSpeed = gd.gd1.sn.rotSpeed;
        ms.curLen = gd.gd1.sn.getLength();

        // When the caller supplies a writer, the returned array also holds whatever that writer
        // already contained.
        if (nr == null)
        {
            nr = new NetworkWriter();
        }

        nr.Write((byte)Msg1.MCode11.moveSnake);
        nr.Write(ms);
        return nr.ToArray();
    }

    public byte[] genClientStat(Msg1.ClientStat cs)
    {
        NetworkWriter nr = new NetworkWriter();
        nr.Write((byte)Msg1.MCode11.clientStat);
        nr.Write(cs);
        return nr.ToArray();
    }

    /*
     * Generate dead snake message
     */
    public byte[] genDeadSnake(Msg1.GameData gd)
    {
        NetworkWriter nr = new NetworkWriter();
        nr.Write((byte)Msg1.MCode11.deadSnake);
        Msg1.DeadSnake b = new Msg1.DeadSnake();
        b.objectId = gd.gd1.objectId;
        nr.Write(b);
        return nr.ToArray();
    }

    /// <summary>
    /// Layout: the newCD code, the gd1 record, then the snake's own serialized form; writeNewSnake
    /// writes the same sequence into an existing writer.
    /// </summary>
    public byte[] genNewSnake(Msg1.GameData gd)
    {
        NetworkWriter nr = new NetworkWriter();
        nr.Write((byte)Msg1.MCode11.newCD);
        nr.Write(gd.gd1);
        gd.gd1.sn.write(nr);
        return nr.ToArray();
    }

    private void applySnakeChanges(Msg1.GameData gd, byte[] b)
    {
    }

    private void writeNewSnake(Msg1.GameData cd, NetworkWriter nr)
    {
        nr.Write((byte)Msg1.MCode11.newCD);
        nr.Write(cd.gd1);
        cd.gd1.sn.write(nr);
    }
}
