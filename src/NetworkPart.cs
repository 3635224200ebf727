/*
 * Runs the UNET low-level transport in one of three modes read from Context: server, client, or
 * local client with no network. Awake registers the component in Context, and init, called later,
 * opens the transport, creates the ServerPart or ClientPart and starts the send loop. Each Update
 * drains every pending transport event, forwards connects, disconnects and trimmed data buffers to
 * that part, and then advances its physics. Sending runs separately every sendTimeInt seconds. On
 * the server, conList maps each host-and-conId pair to a NetHandle carrying a process-unique
 * connectionId.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.Types;

//---------------------------------------------------------------------------------
// NetworkPart manages network communications
//---------------------------------------------------------------------------------
public class NetworkPart : MonoBehaviour
{
    /// <summary>
    /// Mode codes are compared with ==: 1 server, 2 client, 3 local client. Any other ctx.runMode
    /// leaves every branch in init and Update inactive.
    /// </summary>
    float runMode;
    private float serverMode = 1.0f;
    private float clientMode = 2.0f;
    private float clientModeLocal = 3.0f;
    private float frameRate = 60.0f;
    private float physicsRate = 60.0f;

    /// <summary>
    /// Selects the send driver: 0 FixedUpdate, 1 Update, 2 a WaitForSeconds coroutine. With
    /// sendTimeInt at 0.05, each driver gives about 20 sends per second.
    /// </summary>
    private float sendMethod = 2f;
    private float sendTreshHold = 100.0f;
    private float sendTimeInt = 0.05f;
    TimeCounter netTimer1 = new TimeCounter();
    TimeCounter netTimer = new TimeCounter();
    TimeCounter runTimer1 = new TimeCounter();


    /// <summary>
    /// Never assigned here, so it stays 0, and the receive gate in Update opens whenever netTimer2
    /// reports more than zero.
    /// </summary>
    float recvTimeInt;

    TimeCounter netTimer2 = new TimeCounter();
    float clientGoodCount;
    float serverGoodCount;

    //Local variables
    Context ctx;
    int m_hostId = -1;
    int ws_hostId = -1;
    ConnectionConfig config;
    int m_serverConnectionId = -1;

    /// <summary>
    /// Channel ids returned by config.AddChannel in commonStart, before any host is added.
    /// </summary>
    byte relClientChannel;
    byte unrelClientChannel;
    byte relServerChannel;
    byte unrelServerChannel;

    /// <summary>
    /// Server-side live connections. An entry is added on an accepted connect, removed on
    /// disconnect, and walked by quitServer.
    /// </summary>
    List<NetHandle> conList = new List<NetHandle>();
    int eventNum = 0;

    // Use this for initialization
    void Awake()
    {
        Debug.Log("AWAKE: version=001");
        ctx = Context.getContext();
        ctx.netPart = this;
    }
    void Start()
    {

    }
    /// <summary>
    /// Must run after Awake has set ctx. In the client and server branches, commonStart builds
    /// config before clientStart or serverStart hands it to HostTopology. Local client mode only
    /// creates a ClientPart and never touches the transport.
    /// </summary>
    public void init()
    {
        netTimer.init();
        netTimer1.init();
        runTimer1.init();

        Debug.Log("START: begin");
        Debug.Log("NetworkParts: Start: ctx.runMode=" + ctx.runMode);
        runMode = ctx.runMode;

        if (runMode == clientModeLocal)
            clientStartLocal();

        if (runMode == clientMode)
        {
            commonStart();
            clientStart();
            if (sendMethod == 2f)
                StartCoroutine(SendInputCoroutine());
        }

        if (runMode == serverMode)
        {
            commonStart();
            serverStart();
            if (sendMethod == 2f)
                StartCoroutine(SendPositionCoroutine());
        }
        // With sendMethod 0, the physics step equals the send interval, so FixedUpdate fires once
        // every 0.05 s. Otherwise the step is 1/60 s, about 0.0167 s.
        if (sendMethod == 0f)
            Time.fixedDeltaTime = sendTimeInt;
        else
            Time.fixedDeltaTime = 1.0f / physicsRate;
        // With noServerUI set, vSync and the target frame rate are left unchanged; otherwise vSync
        // is turned on.
        if (ctx.noServerUI)
            Debug.Log("11NetworkPart: QualitySettings.vSyncCount = 0");
        else
        {
            QualitySettings.vSyncCount = 1;
            Application.targetFrameRate = (int)frameRate;
        }
        Application.runInBackground = true;
        Debug.Log("START: end");
    }
    void Update()
    {
        // Runs only for sendMethod 1. The timer resets each time it fires, so sends stay about
        // sendTimeInt apart.
        if (sendMethod == 1f && netTimer1.getFloat() > sendTimeInt)
        {
            netTimer1.getFloatAndReset();
            if (runMode == clientMode)
                ctx.cPart.updateServer();
            if (runMode == serverMode)
                ctx.sPart.updateClients();
        }
        if (netTimer2.getFloat() > recvTimeInt)
        {
            netTimer2.getFloatAndReset();
            if (runMode == clientMode)
                clientUpdateReceive();
            if (runMode == serverMode)
                serverUpdateReceive();
        }
        // Physics advances every frame by the frame's delta, independent of the send and receive
        // timers.
        if (runMode == clientModeLocal)
        {
            ctx.cPart.updateClientPhysics(Time.deltaTime);
        }
        if (runMode == clientMode)
        {
            ctx.cPart.updateClientPhysics(Time.deltaTime);
        }
        if (runMode == serverMode)
        {
            ctx.sPart.updateServerPhysics(Time.deltaTime);
        }
    }
    void FixedUpdate()
    {
        if (sendMethod == 0f && netTimer1.getFloat() > sendTimeInt)
        {
            netTimer1.getFloatAndReset();
            if (runMode == clientMode)
                ctx.cPart.updateServer();
            if (runMode == serverMode)
                ctx.sPart.updateClients();
        }
    }
    /// <summary>
    /// Keeps reading until clientUpdateReceive1 returns 0, which happens on an empty queue or once
    /// m_hostId is -1. After a disconnect clears the host, the loop therefore ends.
    /// </summary>
    void clientUpdateReceive()
    {
        float f = 1;
        while (f > 0)
            f = clientUpdateReceive1();
    }
    /// <summary>
    /// Reads one event into a fresh buffer of ctx.netBufferSize bytes. Event types the switch does
    /// not handle leave t at 1, so the caller reads again.
    /// </summary>
    float clientUpdateReceive1()
    {
        float t = 1;
        if (m_hostId == -1)
            return 0;
        int channelId;
        byte[] data = new byte[ctx.netBufferSize];
        int connectionId; int dataSize; byte error;
        NetworkEventType recData = NetworkTransport.ReceiveFromHost(m_hostId, out connectionId, out channelId, data, data.Length, out dataSize, out error);
        switch (recData)
        {
            case UnityEngine.Networking.NetworkEventType.Nothing: t = 0; break;
            case NetworkEventType.ConnectEvent:
                Debug.Log("clientUpdateReceive NetworkEventType.ConnectEvent " + connectionId);
                // Remembers the server's connection id; data events from any other id are dropped
                // below.
                m_serverConnectionId = connectionId;
                ctx.cPart.connect(connectionId);
                break;
            case NetworkEventType.DisconnectEvent:
                Debug.Log("clientUpdateReceive NetworkEventType.DisconnectEvent");
                ctx.cPart.disconnect();
                // quitClient acts only while m_serverConnectionId is still set, so it runs before
                // the id is cleared.
                quitClient();
                m_serverConnectionId = -1;
                break;
            case NetworkEventType.DataEvent:
                if (connectionId != m_serverConnectionId)
                {
                    Debug.Log("Data not from server!?");
                    break;
                }
                // Trims the buffer to the bytes actually received. If 37 bytes arrived in a larger
                // buffer, processServerData gets an array exactly 37 long.
                System.Array.Resize<byte>(ref data, dataSize);
                ctx.cPart.processServerData(data);
                break;
        }
        return t;
    }

    /// <summary>
    /// Drains the UDP host, then the websocket host when WebGL is enabled. Each loop stops on 0
    /// from an empty queue or on -1 from an unset host.
    /// </summary>
    void serverUpdateReceive()
    {
        float t = 1;

        while (t > 0)
            t = serverUpdateReceive1(m_hostId);
        t = 1;
        if (ctx.useWebGL)
        while (t > 0)
            t = serverUpdateReceive1(ws_hostId);
    }
    float serverUpdateReceive1(int hostId)
    {
        if (hostId == -1)
            return -1;

        float t = 1;

        int conId;
        int channelId;
        byte[] data = new byte[ctx.netBufferSize];
        int dataSize; byte error;
        NetHandle nh = null;

        NetworkEventType recData = NetworkTransport.ReceiveFromHost(hostId, out conId, out channelId, data, data.Length, out dataSize, out error);

        switch (recData)
        {
            case UnityEngine.Networking.NetworkEventType.Nothing: t = 0; break;
            case NetworkEventType.ConnectEvent:
                Debug.Log("======111=====serverUpdateReceive: ConnectEvent m_hostId=" + hostId + " conId=" + conId +" i="+eventNum); eventNum++;
                string address;
                int port;
                NetworkID network;
                NodeID dstNode;
                NetworkTransport.GetConnectionInfo(hostId, conId, out address, out port, out network, out dstNode, out error);
                
                Msg1.NetDetails ndetail=new Msg1.NetDetails();
                ndetail.connectionId=conId;
                ndetail.address=address;
                ndetail.port=port;
                ndetail.network=network;
                ndetail.dstNode=dstNode;
                ndetail.error = error;

                // Three outcomes. A handle already registered for this host and conId is only
                // logged. Once conList holds ctx.maxConnections handles, the new connection is
                // dropped at once. Otherwise a NetHandle with a fresh unique connectionId is
                // registered and the ServerPart is told.
                nh = getNetHandle(hostId,conId);
                if(nh!=null)
                    Debug.Log("*****************&&&&&&&&&&&&&&&&**********serverUpdateReceive: ConnectEvent nh EXISTS!!!");
                else if (conList.Count >= ctx.maxConnections)
                {
                    byte error2;
                    NetworkTransport.Disconnect(hostId, conId, out error2);
                    Debug.Log("*****CON REFUSED ************&&&&&&&&&&&");
                }
                else
                {
                    nh = new NetHandle();
                    nh.np = this;
                    nh.conId = conId;
                    nh.hostId = hostId;
                    nh.connectionId = NetHandle.genUniqueId();
                    conList.Add(nh);
                  Debug.Log("======222=====serverUpdateReceive: ConnectEvent m_hostId=" + hostId + " conId=" + conId +" i="+eventNum); eventNum++;
                    ctx.sPart.clientConnected(nh,ndetail);
                }
                break;
            case NetworkEventType.DisconnectEvent:
                Debug.Log("=========111====serverUpdateReceive: DisconnectEvent m_hostId=" + hostId + " conId=" + conId + " i=" + eventNum); eventNum++;
                nh=getNetHandle(hostId, conId);
                if(nh!=null)
                {
                    // ServerPart is notified before the handle leaves conList. A disconnect for an
                    // unknown pair changes nothing.
                    ctx.sPart.clientDisconnected(nh);
                    conList.Remove(nh);
                }
                if(nh==null)
                    Debug.Log("serverUpdateReceive: DisconnectEvent nh is NULL---");
                break;
            case NetworkEventType.DataEvent:
                // Logs at most about once per sendTreshHold of netTimer, reporting in
                // serverGoodCount how many data events arrived since the previous log.
                if (netTimer.getFloat() > sendTreshHold)
                {
                    Debug.Log(string.Format("<----Server: Got data size {0}", dataSize+" time="+netTimer.getIntAndReset()+" serverCount="+serverGoodCount));
                    serverGoodCount=0;
                }
                else
                    serverGoodCount++;
                System.Array.Resize<byte>(ref data, dataSize);
                // nh is null when no handle matches, and it is passed on as is.
                nh = getNetHandle(hostId,conId);
                ctx.sPart.processClientData(nh, data);
                break;
        }
        return t;
    }
    /// <summary>
    /// Linear search that matches both ids, because the UDP and websocket hosts number their
    /// connections separately and a conId can repeat across them. Returns null when nothing
    /// matches.
    /// </summary>
    NetHandle getNetHandle(int hostId,int conId)
    {
        NetHandle nh=null;
        foreach (NetHandle nh1 in conList)
        {
            if (nh1.conId == conId && nh1.hostId==hostId)
            {
                nh = nh1;
                break;
            }
        }
        return nh;
    }
    /// <summary>
    /// Calls updateClients every sendTimeInt seconds until the object is destroyed or deactivated.
    /// SendInputCoroutine below does the same with updateServer on the client.
    /// </summary>
    IEnumerator SendPositionCoroutine()
    {
        while (true)
        {
            yield return new WaitForSeconds(sendTimeInt);
            ctx.sPart.updateClients();
        }
    }
    IEnumerator SendInputCoroutine()
    {
        while (true)
        {
            yield return new WaitForSeconds(sendTimeInt);
            ctx.cPart.updateServer();
        }
    }
    /// <summary>
    /// Resolves this machine's host name and returns its first IPv4 address as text, or an empty
    /// string if there is none.
    /// </summary>
    public string LocalIPAddress()
    {
        System.Net.IPHostEntry host;
        string localIP = string.Empty;
        host = System.Net.Dns.GetHostEntry(System.Net.Dns.GetHostName());
        foreach (System.Net.IPAddress ip in host.AddressList)
        {
            if (ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
            {
                localIP = ip.ToString();
                break;
            }
        }
        return localIP;
    }
    /// <summary>
    /// Must run before serverStart or clientStart, which build their HostTopology from config.
    /// Channel ids follow AddChannel order, so the four channels get ids 0 to 3. Both pairs are
    /// reliable, and the "unrel" pair is sequenced rather than fragmented. Timeouts and delays are
    /// in milliseconds.
    /// </summary>
    void commonStart()
    {
        Application.runInBackground = true;
        NetworkTransport.Init();

        config = new ConnectionConfig();
        relClientChannel = config.AddChannel(QosType.ReliableFragmented);
        relServerChannel = config.AddChannel(QosType.ReliableFragmented);
        unrelClientChannel = config.AddChannel(QosType.ReliableSequenced);
        unrelServerChannel = config.AddChannel(QosType.ReliableSequenced);
        config.AckDelay=33;
        config.AllCostTimeout=20;
        config.ConnectTimeout=10000;
        config.DisconnectTimeout=20000;
        config.FragmentSize=500;
        config.IsAcksLong=true;
        config.MaxCombinedReliableMessageCount=10;
        config.MaxCombinedReliableMessageSize=1000;
        config.MaxConnectionAttempt=32;
        config.MaxSentMessageQueueSize=2048;
        config.MinUpdateTimeout=20;
        config.NetworkDropThreshold=99;
        config.OverflowDropThreshold=99;
        config.PacketSize=1400;
        config.PingTimeout=500;
        config.ReducedPingTimeout=100;
        config.ResendTimeout=500;
    }
    void serverStart()
    {
        // The topology has two slots beyond maxConnections, so an over-limit connection still
        // reaches the refusal check in serverUpdateReceive1.
        HostTopology topology = new HostTopology(config, ctx.maxConnections + 2);
        if (ctx.useWebGL)
        {
            // In WebGL mode, the websocket host listens on portNum+1 next to the UDP host on
            // portNum; for example, port 7777 gives 7778.
            ws_hostId = NetworkTransport.AddWebsocketHost(topology, ctx.portNum + 1, null);
            m_hostId = NetworkTransport.AddHost(topology, ctx.portNum, null);
        }
        else
            m_hostId = NetworkTransport.AddHost(topology, ctx.portNum);
        Debug.Log("serverStart: After NetworkTransport AddWebHost port="+ctx.portNum+" hostId="+m_hostId);
        ctx.sPart = new ServerPart(relServerChannel, unrelServerChannel);
    }
    void clientStartLocal()
    {
        ctx.cPart = new ClientPart();
    }
    void clientStart()
    {
        // A one-connection host bound to port 0, which lets the system pick a free local port.
        HostTopology topology = new HostTopology(config,1);
        m_hostId = NetworkTransport.AddHost(topology, 0, null);
        byte error;

        string name=ctx.serverIP;
       // Resolves ctx.serverIP through DNS and connects to the first address returned.
       // m_serverConnectionId is set only later, when the ConnectEvent arrives.
       System.Net.IPHostEntry hostInfo = System.Net.Dns.GetHostEntry(name);
        string ipAddr = hostInfo.AddressList[0].ToString();
        NetworkTransport.Connect(m_hostId, ipAddr, ctx.portNum, 0, out error);
        Debug.Log("clientStart: name =" + name +" ip="+ipAddr+" port=" + ctx.portNum + " host_id=" + m_hostId + " error=" + error);
        ctx.cPart = new ClientPart(m_hostId,relClientChannel, unrelClientChannel);
    }
    void OnApplicationQuit()
    {
        Debug.Log("NetworkPart: OnApplication Quit");
        if (runMode == serverMode)
            quitServer();
        if (runMode == clientMode)
            quitClient();
    }
    public void quitClient()
    {
        Debug.Log("111 quit client "+m_serverConnectionId);
        // Does nothing unless both the host and the server connection exist. Afterwards both are
        // -1, which also ends the receive loop.
        if (m_hostId != -1 && m_serverConnectionId != -1)
        {
            byte error;
            NetworkTransport.Disconnect(m_hostId, m_serverConnectionId, out error);
            NetworkTransport.RemoveHost(m_hostId);
            m_hostId = -1;
            m_serverConnectionId = -1;
        }
        
    }
    public void quitServer()
    {
        byte error;
        // Disconnects every tracked connection, then shuts the whole transport down; conList
        // itself is not cleared.
        foreach (NetHandle np in conList)
        {
            NetworkTransport.Disconnect(np.hostId, np.conId, out error);
        }
        NetworkTransport.Shutdown();
    }
    /// <summary>
    /// Hex dump with a space after every 8 hex digits, that is every 4 bytes; for example, bytes 01
    /// AB CD EF 10 give "01ABCDEF 10". Null gives an empty string.
    /// </summary>
    public string bytesToHexDump(byte[] b)
    {
        if (b == null)
            return string.Empty;
        string shex = System.BitConverter.ToString(b).Replace("-", string.Empty);
        string s = string.Empty;
        for (int i = 0; i < shex.Length; i++)
        {
            if (i > 0 && i % 8 == 0)
                s += " ";
            s += shex.Substring(i, 1);
        }
        return s;
    }
    /// <summary>
    /// Diagnostic that logs each resolved address of server with its family and, for IPv6, its
    /// scope id. Raw address bytes go to System.Console instead of Debug.Log, and exceptions are
    /// logged, not thrown.
    /// </summary>
    static void IPAddresses(string server)
    {
        try
        {
            System.Net.IPHostEntry _hostEntry = System.Net.Dns.GetHostEntry(server);
            foreach (System.Net.IPAddress _entry in _hostEntry.AddressList)
            {
                Debug.Log("AddressFamily: " + _entry.AddressFamily.ToString());
                if (_entry.AddressFamily.ToString() == System.Net.Sockets.ProtocolFamily.InterNetworkV6.ToString())
                {
                    Debug.Log("Scope Id: " + _entry.ScopeId.ToString());
                }
                Debug.Log("Address: " + _entry.ToString());

                System.Console.Write("AddressBytes: ");
                byte[] buffer = _entry.GetAddressBytes();
                for (int i = 0; i < buffer.Length; i++)
                {
                    System.Console.Write(buffer[i]);
                }
                Debug.Log("\r\n");
            }
        }
        catch (System.Exception exc)
        {
            Debug.Log("[DoResolve] Exception: " + exc.ToString());
        }
    }
    /// <summary>
    /// Diagnostic that logs the platform's IPv4 and IPv6 support and the special IPv6 addresses;
    /// exceptions are logged.
    /// </summary>
    static void IPAddressAdditionalInfo()
    {
        try
        {
            Debug.Log("\r\nSupportsIPv4: " + System.Net.Sockets.Socket.SupportsIPv4);
            Debug.Log("SupportsIPv6: " + System.Net.Sockets.Socket.SupportsIPv6);
            if (System.Net.Sockets.Socket.SupportsIPv6)
            {
                Debug.Log("\r\nIPv6Any: " + System.Net.IPAddress.IPv6Any.ToString());
                Debug.Log("IPv6Loopback: " + System.Net.IPAddress.IPv6Loopback.ToString());
                Debug.Log("IPv6None: " + System.Net.IPAddress.IPv6None.ToString());
                Debug.Log("IsLoopback(IPv6Loopback): " + System.Net.IPAddress.IsLoopback(System.Net.IPAddress.IPv6Loopback));
            }
            Debug.Log("IsLoopback(Loopback): " + System.Net.IPAddress.IsLoopback(System.Net.IPAddress.Loopback));
        }
        catch (System.Exception exc)
        {
            Debug.Log("[IPAddresses] Exception: " + exc.ToString());
        }
    }
}
