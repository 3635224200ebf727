/*
 * Identifies one transport connection by its host and connection ids, and genUniqueId hands out
 * process-wide increasing ids starting at 1.
 */
using UnityEngine;

public class NetHandle
{
    public int conNotActive;
    public NetworkPart np;
    public int connectionId = -1;
    public int hostId = -1;
    public int conId = -1;

    static int id = 0;
    public static int genUniqueId()
    {
        id++;
        return id;
    }
}
