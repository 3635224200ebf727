/*
 * Builds a top-ten leaderboard from player scores and carries it as two parallel string arrays,
 * one for rank-and-name text and one for score text. calcTopTen fills the arrays, and
 * genScoreMessage writes the scoreTable code byte followed by this object's serialized arrays.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class ScoreTable : MessageBase
{
    public ScoreTable()
    {
        scText = new string[nsc];
        scNum = new string[nsc];
        for (int i = 0; i < nsc; i++)
        {
            scText[i] = string.Empty;
            scNum[i] = string.Empty;
        }
    }
    public string[] scText;
    public string[] scNum;
    int[] score;
    string[] names;
    int nsc=10;

    /// <summary>
    /// Insertion into nsc slots, reset on every call, and only records with state 0 take part.
    /// Scanning upward from the last slot, f ends at the highest slot whose score the player beats
    /// and whose name differs. For example, with scores 50 and 30 a player with 40 gives f=1: 30
    /// moves to slot 2 and 40 goes into slot 1.
    /// </summary>
    public void calcTopTen(List<Msg1.GameData> list)
    {
        if (score == null)
        {
            score = new int[nsc];
            names = new string[nsc];
        }
        for (int i = 0; i < nsc; i++)
        {
            names[i] = string.Empty;
            score[i] = -1;
        }
        foreach (Msg1.GameData gd in list)
        {
            if (gd.state == 0)
            {
                int f = -1;
                for (int i = nsc - 1; i >= 0; i--)
                {
                    if (gd.gd1.sn.getScore() > score[i] && names[i] != gd.gd1.name)
                        f = i;
                }
                if (f >= 0)
                {
                    for (int i = nsc - 1; i > f; i--)
                    {
                        score[i] = score[i - 1];
                        names[i] = names[i - 1];
                    }
                    names[f] = gd.gd1.name;
                    score[f] = (int)gd.gd1.sn.getScore();
                }
            }
        }
        for (int i = 0; i < nsc; i++)
        {
            string s="  ";
            // Ranks 1 to 9 get two leading spaces and rank 10 none, so the two widths match.
            if(i==nsc-1)
                s=string.Empty;
            scText[i] = s+(i+1) + ": " + names[i];
            scNum[i] = string.Empty + score[i];
            // Unused slots (-1) and zero scores show as blank rows.
            if (score[i] == 0||score[i]==-1)
            {
                scText[i] = string.Empty;
                scNum[i] = string.Empty;
            }
        }
    }
    public byte[] genScoreMessage()
    {
        NetworkWriter writer_=new NetworkWriter();
        writer_.Write((byte)Msg1.MCode11.scoreTable);
        writer_.Write(this);
        return writer_.ToArray();
    }
    public override void Serialize(NetworkWriter writer)
    {
        writeStringArray(writer, scText);
        writeStringArray(writer, scNum);
    }
    public override void Deserialize(NetworkReader reader)
    {
        scText=readStringArray(reader);
        scNum=readStringArray(reader);
    }
    /// <summary>
    /// Writes a ushort count, then each string. A null array writes a count of 0, so it reads back
    /// as an empty array.
    /// </summary>
    static void writeStringArray(NetworkWriter writer, string[] arr)
    {
        if (arr == null)
        {
            writer.Write((ushort)0);
            return;
        }
        writer.Write((ushort)arr.Length);
        for (int i = 0; i < arr.Length; i++)
            writer.Write(arr[i]);
    }
    static string[] readStringArray(NetworkReader reader)
    {
        ushort n = reader.ReadUInt16();
        string[] arr = new string[n];
        for (int i = 0; i < n; i++)
            arr[i] = reader.ReadString();
        return arr;
    }
}
