/*
 * Defines the message payloads passed between client and server, each a UNET MessageBase whose
 * Serialize and Deserialize must handle fields in the same order, plus a byte message-code enum
 * and bit flag constants. MoveSnake shrinks a snake's motion to x/z position, whole-number angles
 * and a state byte, which the receiver expands back into speed pairs from Context. GameData holds
 * per-connection server state, including the InitSnake that carries the live Snake.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.Types;

public class Msg1
{
    /// <summary>
    /// Each constant is a distinct power of two, so several can be OR-ed into one int flags value
    /// and tested with a bitwise AND; for example 1|4 gives 5.
    /// </summary>
    public static int LHUM = 1;
    public static int RHUM = 2;
    public static int LBOT = 4;
    public static int RBOT = 8;
    public static int SBOT = 0x10;
    public static int HUMCTL = 32;
    public static int BOTCTL = 64;
    public static int MSGCTL = 128;
    public static int NO_COLIDE = 256;
    public static int NO_CRASH = 512;
    /// <summary>
    /// Byte-sized codes: newCD is 1 and each following name counts up by one to textMsg at 10,
    /// while foodData is set apart at 21. ScoreTable writes one of these as the leading byte of its
    /// message.
    /// </summary>
    public enum MCode11:byte
    {
        newCD=1,moveSnake,delSnake,deadSnake,clientList,clientStat,scoreTable,snakeName,cleanStartPos,textMsg,
        foodData = 21
    };
    //-------------------------------------------------------------
    // "Param messages"
    //-------------------------------------------------------------
    public class VitalParams
    {
        public Vector3 curPos;
        public float curAng;
        public float tgtAng;
        public float curLen;

        public float speed=0.1f;
        public float rotSpeed=1.0f;
        /// <summary>
        /// Returns a bitmask of the values that differ from the connection's live snake: 2 target
        /// angle, 4 speed, 8 rotation speed, 16 length. Position and current angle are not
        /// compared. For example, a new target angle and a new length give 2|16 = 18, and 0 means
        /// nothing changed.
        /// </summary>
        public int isChanged(GameData gd)
        {
            Snake sn=gd.gd1.sn;
            int ch=0;
            if (tgtAng != sn.tgtAng) ch |= 2;
            if (speed != sn.speed) ch |= 4;
            if (rotSpeed != sn.rotSpeed) ch |= 8;
            if (curLen != sn.getLength()) ch |= 16;
            return ch;
        }
        /// <summary>
        /// Pushes the same four values into the snake and calls each setter only when its value
        /// differs.
        /// </summary>
        public void copyValuesTo(Snake sn)
        {
            if (tgtAng != sn.tgtAng) sn.tgtAng = tgtAng;
            if (speed != sn.speed)  sn.setSpeed(speed);
            if (rotSpeed != sn.rotSpeed)  sn.setRotSpeed(rotSpeed);
            if (curLen != sn.getLength()) sn.setLength(curLen);
        }
    }
    //-------------------------------------------------------------
    // "MoveSnake" carries a snake's position, angles, state and length
    //-------------------------------------------------------------
    public class MoveSnake : MessageBase
    {
        public int objectId { get { return objectId_; } set { objectId_ = value; } }
        int objectId_;//data

        public Vector3 curPos { get { return curPos_; } set { curPos_ = value; } }
        Vector3 curPos_;
        public float curAng { get { return curAng_; } set { curAng_ = value; } }
        float curAng_;
        public float tgtAng
        {
            get { return tgtAng_; }
            set
            {
                tgtAng_ = value;
            }
        }
        float tgtAng_;
        public float speed { get { return speed_; } set { speed_ = value; } }
        float speed_=0.1f;
        public float rotSpeed { get { return rotSpeed_; } set { rotSpeed_ = value; } }
        float rotSpeed_=1.0f;

        public float curLen { get { return curLen_; } set { curLen_ = value; } }
        float curLen_;
        public byte state { get { return state_; } set { state_ = value; } }

        byte state_;
        /// <summary>
        /// Reads in exactly the order Serialize writes. Speeds are not on the wire: state 0
        /// restores the normal pair from Context, and any other value restores the fast pair.
        /// Position y is not sent, so it keeps whatever the instance already held.
        /// </summary>
        public override void Deserialize(NetworkReader reader)
        {
            objectId_ = reader.ReadInt32();
            curPos_.x = reader.ReadSingle();
            curPos_.z = reader.ReadSingle();
            curAng_ = reader.ReadInt16();
            tgtAng_ = reader.ReadInt16();
            state_ = reader.ReadByte();
            if (state_ == 0)
            {
                speed_ = Context.normalSpeed;
                rotSpeed_ = Context.normalRotSpeed;
            }
            else
            {
                speed_ = Context.fastSpeed;
                rotSpeed_ = Context.fastRotSpeed;
            }
            curLen_ = reader.ReadSingle();
        }
        /// <summary>
        /// Wire layout is int32 id, float x, float z, two Int16 angles, a state byte and a float
        /// length, 21 bytes in all. The casts drop each angle's fraction, so 45.7 is sent as 45.
        /// </summary>
        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(objectId);
            writer.Write(curPos.x);
            writer.Write(curPos.z);
            writer.Write((Int16)curAng);
            writer.Write((Int16)tgtAng);
            // Overwrites state from speed. Only a speed exactly equal to Context.normalSpeed gives
            // 0; any other speed is sent as 1 and arrives as the fast pair.
            if (speed == Context.normalSpeed)
                state = 0;
            else
                state = 1;
            writer.Write(state);
            writer.Write(curLen);
        }
    }
    public class SnakeName : MessageBase
    {
        public string name = string.Empty;
        public int objectId;
        public byte style;
        public int flags;
        /// <summary>
        /// Ids and flags are cast to UInt32 and packed, so small values take fewer bytes, and the
        /// cast back to int on read restores negative values as well.
        /// </summary>
        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(name);
            writer.WritePackedUInt32((UInt32)objectId);
            writer.WritePackedUInt32(style);
            writer.WritePackedUInt32((UInt32)flags);
        }
        public override void Deserialize(NetworkReader reader)
        {
            name=reader.ReadString();
            objectId = (int)reader.ReadPackedUInt32();
            style = (byte)reader.ReadPackedUInt32();
            flags = (int)reader.ReadPackedUInt32();
        }
    }
    public class ClientStat : MessageBase
    {
        public float viewDist = 0.5f;
        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(viewDist);
        }
        public override void Deserialize(NetworkReader reader)
        {
            viewDist=reader.ReadSingle();
        }
    }
    //-------------------------------------------------------------
    // "DelSnake" names a snake to be removed
    //-------------------------------------------------------------
    public class DelSnake : MessageBase
    {
        public int connectionId;
        public int objectId;//data
        public override void Serialize(NetworkWriter writer)
        {
            writer.WritePackedUInt32((UInt32)connectionId);
            writer.WritePackedUInt32((UInt32)objectId);
        }
        public override void Deserialize(NetworkReader reader)
        {
            connectionId = (int)reader.ReadPackedUInt32();
            objectId = (int)reader.ReadPackedUInt32();
        }
    }
    public class StartPos : MessageBase
    {
        public Vector3 spos;
        public int objectId;//data
        /// <summary>
        /// The -1 defaults survive the trip. Cast to UInt32 they become UInt32.MaxValue, which
        /// packs into more bytes than a small id, and cast back to int they read as -1 again.
        /// </summary>
        public int connectionIdServer=-1;
        public int conIdServer=-1;
        public int hostIdServer=-1;
        public int version;
        public override void Serialize(NetworkWriter writer)
        {
            // spos is written as a full Vector3, so unlike MoveSnake the y component is kept.
            writer.Write(spos);
            writer.WritePackedUInt32((UInt32)objectId);
            writer.WritePackedUInt32((UInt32)connectionIdServer);
            writer.WritePackedUInt32((UInt32)conIdServer);
            writer.WritePackedUInt32((UInt32)hostIdServer);
            writer.WritePackedUInt32((UInt32)version);
        }
        public override void Deserialize(NetworkReader reader)
        {
            spos = reader.ReadVector3();
            objectId = (int)reader.ReadPackedUInt32();
            connectionIdServer=(int)reader.ReadPackedUInt32();
            conIdServer=(int)reader.ReadPackedUInt32();
            hostIdServer=(int)reader.ReadPackedUInt32();
            version=(int)reader.ReadPackedUInt32();
        }
    }
    public class TextMsg : MessageBase
    {
        public string text = string.Empty;
        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(text);
        }
        public override void Deserialize(NetworkReader reader)
        {
            text = reader.ReadString();
        }
    }
    public class DeadSnake : MessageBase
    {
        public int connectionId;
        public int objectId;//data
        public override void Serialize(NetworkWriter writer)
        {
            writer.WritePackedUInt32((UInt32)connectionId);
            writer.WritePackedUInt32((UInt32)objectId);
        }
        public override void Deserialize(NetworkReader reader)
        {
            connectionId = (int)reader.ReadPackedUInt32();
            objectId = (int)reader.ReadPackedUInt32();
        }
    }
    /// <summary>
    /// Per-connection record holding the NetHandle, the InitSnake with its Snake and RenderSnake,
    /// queued byte messages, paired current/previous lists of nearby players and food, and float
    /// traffic counters.
    /// </summary>
    public class GameData
    {
        public int flags;
        public int connectionId = -1;
        public NetHandle nh=new NetHandle();
        public Msg1.InitSnake gd1=new Msg1.InitSnake();
        public string name;
        public byte state;
        public byte[] uMsg;
        public List<byte[]> uMessages = new List<byte[]>();
        public MoveControls mcont = new MoveControls();
        public List<Msg1.GameData> closeList=new List<Msg1.GameData>();
        public List<Msg1.GameData> closeListOld = new List<Msg1.GameData>();
        public List<FoodStore.Food> food = new List<FoodStore.Food>();
        public List<FoodStore.Food> foodOld = new List<FoodStore.Food>();
        public BotObject bot;

        public GameObject txt;

        public float viewDist = 0.5f;
        public float state1;
        public float nMoveSnake;
        public float nMoveSnakePack;
        public float msgSent;
        public float msgSentErrors;
        public float msgSentECode;
        public float msgSentLen;
        public float msgRcvd;
        public float packRcvd;
        public float msgRcvdLen;

        /// <summary>
        /// Returns this record when it has a connectionId of its own, that is, anything other than
        /// -1. Otherwise it scans clientList for the first entry whose connectionId equals this
        /// record's NetHandle connectionId, and returns null when the list is empty or nothing
        /// matches.
        /// </summary>
        public Msg1.GameData getMotherGameData(List<Msg1.GameData> clientList)
        {
            if (connectionId != -1)
                return this;
            foreach (Msg1.GameData gd in clientList)
            {
                if (gd.connectionId == nh.connectionId)
                {
                    return gd;
                }
            }
            return null;
        }
    }
    /// <summary>
    /// Only objectId, name, clientSnake, paramsChanged and flags are serialized, in that order. vt,
    /// sn and rs are local references that never travel.
    /// </summary>
    public class InitSnake : MessageBase
    {
        public int objectId;
        public string name = string.Empty;
        public byte clientSnake;
        VitalParams vt;
        public int flags;
        public bool paramsChanged;
        Snake sn_;
        RenderSnake rs_;
        public Snake sn {get{return sn_;}set{sn_=value;}}
        public RenderSnake rs {get{return rs_;}set{rs_=value;}}

        public override void Serialize(NetworkWriter writer)
        {
            writer.WritePackedUInt32((UInt32)objectId);
            writer.Write(name);
            writer.WritePackedUInt32(clientSnake);
            writer.Write(paramsChanged);
            writer.WritePackedUInt32((UInt32)flags);
        }
        public override void Deserialize(NetworkReader reader)
        {
            objectId=(int)reader.ReadPackedUInt32();
            name=reader.ReadString();
            clientSnake=(byte)reader.ReadPackedUInt32();
            paramsChanged=reader.ReadBoolean();
            flags=(int)reader.ReadPackedUInt32();
        }
    }

    /// <summary>
    /// Plain holder that NetworkPart fills from NetworkTransport.GetConnectionInfo when a server
    /// connection arrives and hands over with it. error is that call's error byte.
    /// </summary>
    public class NetDetails
    {
        public int connectionId;
        public string address;
        public int port;
        public NetworkID network;
        public NodeID dstNode;
        public byte error;
    }
}
