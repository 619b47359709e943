// Stand-in for Unity's UNet, plain and in one process (own code): server and local client share
// the same objects, [Command] methods simply run and [SyncVar] fields are plain.
using System;
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    [AttributeUsage(AttributeTargets.Method)]
    public class CommandAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class SyncVarAttribute : Attribute { }

    public class NetworkConnection
    {
        static int nextId;
        public int connectionId = ++nextId;
        internal bool isLocal;   // the connection of this process's own client
    }

    public class NetworkIdentity : MonoBehaviour
    {
        public NetworkInstanceId netId;
        public bool isLocalPlayer;
        public NetworkConnection clientAuthorityOwner;
        public bool hasAuthority { get { return clientAuthorityOwner != null && clientAuthorityOwner.isLocal; } }
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        NetworkIdentity identity { get { return GetComponent<NetworkIdentity>(); } }
        public NetworkInstanceId netId { get { return identity.netId; } }
        public bool isServer { get { return NetworkServer.active && !netId.IsEmpty(); } }
        public bool isLocalPlayer { get { return identity.isLocalPlayer; } }
        public bool hasAuthority { get { return identity.hasAuthority; } }
    }

    public static class NetworkServer
    {
        public static bool active;
        internal static int listenPort;
        internal static List<GameObject> spawned = new List<GameObject>();
        static List<GameObject> sceneObjects = new List<GameObject>();
        static List<NetworkClient> clients = new List<NetworkClient>();
        static Dictionary<short, NetworkMessageDelegate> handlers = new Dictionary<short, NetworkMessageDelegate>();
        static uint nextId;

        // Starts listening and spawns the scene's inactive network objects anew, as a loaded scene would.
        public static bool Listen(int port)
        {
            active = true;
            listenPort = port;
            foreach (GameObject go in Host.objects.ToArray())
                if (!go.activeSelf && go.GetComponent<NetworkIdentity>() != null && !sceneObjects.Contains(go))
                {
                    sceneObjects.Add(go);
                    foreach (MonoBehaviour mb in go.GetComponentsInChildren<MonoBehaviour>()) mb.started = false;
                    Spawn(go);
                    go.SetActive(true);
                }
            return true;
        }

        // Stopping disconnects the clients, destroys every spawned object and deactivates the scene objects.
        public static void Shutdown()
        {
            foreach (NetworkClient c in clients.ToArray())
            {
                c.Disconnect();
                c.manager.OnClientDisconnect(c.connection);
            }
            foreach (GameObject go in spawned.ToArray())
                if (!sceneObjects.Contains(go)) Object.Destroy(go);
            foreach (GameObject go in sceneObjects)
            {
                go.SetActive(false);
                go.GetComponent<NetworkIdentity>().netId = NetworkInstanceId.Zero;
            }
            sceneObjects.Clear();
            spawned.Clear();
            handlers.Clear();
            active = false;
        }

        internal static void Reset()
        {
            spawned.Clear();
            sceneObjects.Clear();
            clients.Clear();
            handlers.Clear();
            active = false;
        }

        internal static void Connect(NetworkClient client) { clients.Add(client); }
        internal static void Disconnect(NetworkClient client) { clients.Remove(client); }

        public static void RegisterHandler(short msgType, NetworkMessageDelegate handler) { handlers[msgType] = handler; }

        internal static void Receive(short msgType, NetworkConnection conn, byte[] bytes)
        {
            if (handlers.TryGetValue(msgType, out NetworkMessageDelegate handler))
                handler(new NetworkMessage { msgType = msgType, conn = conn, reader = new NetworkReader(bytes) });
        }

        public static void Spawn(GameObject obj)
        {
            NetworkIdentity id = obj.GetComponent<NetworkIdentity>();
            if (id.netId.IsEmpty()) id.netId = new NetworkInstanceId(++nextId);
            if (!spawned.Contains(obj)) spawned.Add(obj);
        }

        public static bool SpawnWithClientAuthority(GameObject obj, GameObject player)
        {
            obj.GetComponent<NetworkIdentity>().clientAuthorityOwner = player.GetComponent<NetworkIdentity>().clientAuthorityOwner;
            Spawn(obj);
            return true;
        }

        public static bool AddPlayerForConnection(NetworkConnection conn, GameObject player, short playerControllerId)
        {
            NetworkIdentity id = player.GetComponent<NetworkIdentity>();
            id.clientAuthorityOwner = conn;
            id.isLocalPlayer = conn.isLocal;
            Spawn(player);
            return true;
        }

        public static void Destroy(GameObject obj) { Object.Destroy(obj); }

        // A client that goes takes its player and the objects it has authority over with it.
        internal static void DestroyOwned(NetworkConnection conn)
        {
            foreach (GameObject go in spawned.ToArray())
                if (go.GetComponent<NetworkIdentity>().clientAuthorityOwner == conn) Object.Destroy(go);
        }
    }

    public class NetworkClient
    {
        public bool isConnected;
        public NetworkConnection connection = new NetworkConnection { isLocal = true };
        internal NetworkManager manager;

        // Connects only to a server of this process on that port at this machine's address.
        public void Connect(string serverIp, int serverPort)
        {
            // Connects at once, and only to this process's own server on the same port at
            // localhost or 127.0.0.1. UNet's NetworkClient connects over the network and reports
            // success later through its connect message.
            isConnected = NetworkServer.active && NetworkServer.listenPort == serverPort && (serverIp == "localhost" || serverIp == "127.0.0.1");
            if (isConnected) NetworkServer.Connect(this);
        }

        public void Disconnect()
        {
            isConnected = false;
            NetworkServer.Disconnect(this);
        }

        public bool Send(short msgType, MessageBase msg)
        {
            if (!isConnected) return false;
            var writer = new NetworkWriter();
            msg.Serialize(writer);
            NetworkServer.Receive(msgType, connection, writer.ToArray());
            return true;
        }
    }

    public class NetworkManager : MonoBehaviour
    {
        public int networkPort = 7777;
        public string networkAddress = "localhost";
        public GameObject playerPrefab;
        public NetworkClient client;

        public NetworkClient StartHost()
        {
            NetworkServer.Listen(networkPort);
            return Join("localhost");
        }

        public bool StartServer() { return NetworkServer.Listen(networkPort); }

        public NetworkClient StartClient() { return Join(networkAddress); }

        NetworkClient Join(string address)
        {
            client = new NetworkClient { manager = this };
            client.Connect(address, networkPort);
            if (client.isConnected) OnClientConnect(client.connection);
            return client;
        }

        public void StopHost()
        {
            StopClient();
            StopServer();
        }

        public void StopServer()
        {
            if (NetworkServer.active) NetworkServer.Shutdown();
        }

        public void StopClient()
        {
            if (client == null) return;
            client.Disconnect();
            NetworkServer.DestroyOwned(client.connection);
            client = null;
        }

        // Adds the local player: playerPrefab spawned as this client's player.
        public virtual void OnClientConnect(NetworkConnection conn)
        {
            NetworkServer.AddPlayerForConnection(conn, Instantiate(playerPrefab), 0);
        }

        public virtual void OnClientDisconnect(NetworkConnection conn)
        {
            StopClient();
        }
    }
}
