// Stand-in for the Photon PUN 2 client (Photon.Pun, Photon.Realtime): talks to the stand-in relay (StandIn.Relay)
// over loopback TCP. Callbacks, instantiations and RPCs are handled on the main thread inside the frame loop.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Photon.Realtime;
using StandIn;
using UnityEngine;

namespace Photon.Realtime
{
    public class Player
    {
        internal Player(int actorNumber, bool isLocal) { ActorNumber = actorNumber; IsLocal = isLocal; }
        public int ActorNumber { get; }
        public bool IsLocal { get; }
    }

    public class RoomOptions
    {
        public int MaxPlayers { get; set; }
    }

    public class AppSettings
    {
        public string AppIdRealtime, AppIdVoice, FixedRegion;
        public string Server;
        public int Port;
    }
}

namespace Photon.Pun
{
    public enum RpcTarget { All, Others, MasterClient, AllBuffered, OthersBuffered }

    [AttributeUsage(AttributeTargets.Method)] public class PunRPC : Attribute { }

    public struct PhotonMessageInfo
    {
        public Player Sender;
        public PhotonView photonView;
    }

    public interface IPunInstantiateMagicCallback { void OnPhotonInstantiate(PhotonMessageInfo info); }

    public interface IPunPrefabPool
    {
        GameObject Instantiate(string prefabId, Vector3 position, Quaternion rotation);
        void Destroy(GameObject gameObject);
    }

    public class ServerSettings : ScriptableObject
    {
        public AppSettings AppSettings = new AppSettings();
    }

    public class MonoBehaviourPun : MonoBehaviour
    {
        PhotonView view;
        public PhotonView photonView => view ??= GetComponent<PhotonView>();
    }

    public class MonoBehaviourPunCallbacks : MonoBehaviourPun
    {
        public virtual void OnEnable() => PhotonNetwork.targets.Add(this);
        public virtual void OnDisable() => PhotonNetwork.targets.Remove(this);
        public virtual void OnConnectedToMaster() { }
        public virtual void OnJoinedLobby() { }
        public virtual void OnJoinRandomFailed(short returnCode, string message) { }
        public virtual void OnJoinedRoom() { }
        public virtual void OnPlayerEnteredRoom(Player newPlayer) { }
        public virtual void OnPlayerLeftRoom(Player otherPlayer) { }
        public virtual void OnMasterClientSwitched(Player newMasterClient) { }
    }

    public class PhotonView : MonoBehaviour
    {
        int id;

        // Scene views get their ViewID from the host; instantiated ones from PhotonNetwork.
        public int ViewID { get => id; set { id = value; PhotonNetwork.views[value] = this; } }
        public int OwnerActorNr { get; internal set; }
        public object[] InstantiationData { get; internal set; }
        public Player Owner => OwnerActorNr == 0 ? PhotonNetwork.MasterClient : PhotonNetwork.GetPlayer(OwnerActorNr);
        public bool IsMine => OwnerActorNr == 0 ? PhotonNetwork.IsMasterClient : OwnerActorNr == PhotonNetwork.LocalPlayer?.ActorNumber;

        public void RPC(string methodName, RpcTarget target, params object[] parameters)
        {
            var call = Call(methodName, parameters);
            switch (target)
            {
                case RpcTarget.MasterClient when !PhotonNetwork.IsMasterClient:
                    PhotonNetwork.Send(call, PhotonNetwork.MasterClient.ActorNumber); return;
                case RpcTarget.MasterClient:
                    PhotonNetwork.Execute(this, methodName, parameters); return;
                case RpcTarget.All:
                case RpcTarget.AllBuffered:
                    PhotonNetwork.Execute(this, methodName, parameters); break;
            }
            PhotonNetwork.Send(call, 0, target == RpcTarget.AllBuffered || target == RpcTarget.OthersBuffered);
        }

        public void RPC(string methodName, Player targetPlayer, params object[] parameters)
        {
            if (targetPlayer.IsLocal) PhotonNetwork.Execute(this, methodName, parameters);
            else PhotonNetwork.Send(Call(methodName, parameters), targetPlayer.ActorNumber);
        }

        object[] Call(string methodName, object[] parameters) => new object[] { PhotonNetwork.RpcEvent, ViewID, methodName, parameters };
    }

    public static class PhotonNetwork
    {
        internal const int InstantiateEvent = 1, RpcEvent = 2, VoiceEvent = 3;
        internal static readonly List<MonoBehaviourPunCallbacks> targets = new List<MonoBehaviourPunCallbacks>();
        internal static readonly Dictionary<int, PhotonView> views = new Dictionary<int, PhotonView>();
        static readonly Dictionary<int, Player> players = new Dictionary<int, Player>();
        static readonly ConcurrentQueue<byte[]> inbox = new ConcurrentQueue<byte[]>();
        static TcpClient tcp;
        static int masterActor, lastViewId;

        public static IPunPrefabPool PrefabPool { get; set; }
        public static Player LocalPlayer { get; private set; }
        public static Player MasterClient => GetPlayer(masterActor);
        public static bool IsMasterClient => LocalPlayer != null && LocalPlayer.ActorNumber == masterActor;

        internal static Player GetPlayer(int actor) => players.TryGetValue(actor, out var p) ? p : null;

        /// <summary>
        /// The TCP connection is made synchronously. A refused connection is logged and returns
        /// false, where PUN starts connecting in the background and reports failure later through
        /// OnDisconnected. On success a zero kind byte is queued so that OnConnectedToMaster runs
        /// in the next Dispatch.
        /// </summary>
        public static bool ConnectUsingSettings()
        {
            var settings = Resources.Load<ServerSettings>("PhotonServerSettings").AppSettings;
            try
            {
                tcp = new TcpClient(settings.Server, settings.Port);
            }
            catch (SocketException e)
            {
                Debug.LogError($"Connection to {settings.Server}:{settings.Port} failed: {e.Message}");
                return false;
            }
            var stream = tcp.GetStream();
            new Thread(() =>
            {
                try { while (true) inbox.Enqueue(Wire.Read(stream)); }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
            inbox.Enqueue(new byte[] { 0 });
            return true;
        }

        /// <summary>
        /// Only the socket is closed. No OnDisconnected callback is raised, and LocalPlayer,
        /// players and views keep their values, unlike PUN, which leaves the room and clears its
        /// state.
        /// </summary>
        public static void Disconnect() => tcp?.Close();

        public static bool JoinRandomRoom() => Post(Wire.Frame(Wire.JoinRandom));

        /// <summary>
        /// roomName is ignored, since the relay makes unnamed rooms, and success comes back only as
        /// OnJoinedRoom, with no OnCreatedRoom as in PUN.
        /// </summary>
        public static bool CreateRoom(string roomName, RoomOptions roomOptions) =>
            Post(Wire.Frame(Wire.Create, w => w.Write(roomOptions.MaxPlayers)));

        public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group = 0, object[] data = null) =>
            Instantiate(prefabName, position, LocalPlayer?.ActorNumber ?? 0, data, false);

        public static GameObject InstantiateRoomObject(string prefabName, Vector3 position, Quaternion rotation, byte group = 0, object[] data = null)
        {
            if (IsMasterClient) return Instantiate(prefabName, position, 0, data, true);
            Debug.LogError("InstantiateRoomObject is for the master client only.");
            return null;
        }

        static GameObject Instantiate(string prefabName, Vector3 position, int owner, object[] data, bool roomObject)
        {
            if (LocalPlayer == null)
            {
                Debug.LogError("Instantiate needs a room.");
                return null;
            }
            int viewId = LocalPlayer.ActorNumber * 1000 + ++lastViewId;
            Send(new object[] { InstantiateEvent, prefabName, viewId, owner, position, data }, 0, true, roomObject);
            return Spawn(prefabName, position, viewId, owner, data, LocalPlayer);
        }

        static GameObject Spawn(string prefabName, Vector3 position, int viewId, int owner, object[] data, Player sender)
        {
            // PrefabPool must be set before any spawn, because this stub has no default pool that
            // loads from Resources as PUN's DefaultPool does.
            var go = PrefabPool.Instantiate(prefabName, position, Quaternion.identity);
            var view = go.GetComponent<PhotonView>();
            view.ViewID = viewId;
            view.OwnerActorNr = owner;
            view.InstantiationData = data;
            go.SetActive(true);
            var info = new PhotonMessageInfo { Sender = sender, photonView = view };
            foreach (var c in go.components.OfType<IPunInstantiateMagicCallback>().ToList())
                Engine.Guard((Component)c, "OnPhotonInstantiate", () => c.OnPhotonInstantiate(info));
            return go;
        }

        // Calls every [PunRPC] method of that name on the view's object, whatever its access.
        internal static void Execute(PhotonView view, string method, object[] args)
        {
            bool found = false;
            foreach (var c in view.gameObject.components.OfType<MonoBehaviour>().ToList())
                for (var t = c.GetType(); t != null; t = t.BaseType)
                    foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(m => m.Name == method && m.IsDefined(typeof(PunRPC)) && m.GetParameters().Length == args.Length))
                    {
                        found = true;
                        Engine.Guard(c, method, () => m.Invoke(c, args));
                    }
            if (!found) Debug.LogError($"RPC method '{method}' not found on {view.name}");
        }

        internal static void SendVoice(PhotonView view, float level) => Send(new object[] { VoiceEvent, view.ViewID, level }, 0);

        // target 0: all others, else that actor alone.
        internal static void Send(object[] content, int target, bool buffered = false, bool global = false) =>
            Post(Wire.Frame(Wire.Event, w =>
            {
                w.Write(target != 0);
                w.Write(target);
                w.Write(buffered);
                w.Write(global);
                Wire.Write(w, content);
            }));

        static bool Post(byte[] frame)
        {
            try { tcp.GetStream().Write(frame); return true; }
            catch (Exception e) { Debug.LogError("Photon send failed: " + e.Message); return false; }
        }

        static void Callback(Action<MonoBehaviourPunCallbacks> call, string name)
        {
            foreach (var t in targets.ToList()) Engine.Guard(t, name, () => call(t));
        }

        // Runs once a frame on the main thread: what the relay sent since the last frame.
        internal static void Dispatch()
        {
            while (inbox.TryDequeue(out var data))
            {
                var r = new BinaryReader(new MemoryStream(data));
                switch (r.ReadByte())
                {
                    case 0:
                        Callback(t => t.OnConnectedToMaster(), "OnConnectedToMaster");
                        break;
                    case Wire.Joined:
                        LocalPlayer = new Player(r.ReadInt32(), true);
                        masterActor = r.ReadInt32();
                        foreach (int a in (int[])Wire.ReadValue(r)) players[a] = a == LocalPlayer.ActorNumber ? LocalPlayer : new Player(a, false);
                        Callback(t => t.OnJoinedRoom(), "OnJoinedRoom");
                        break;
                    case Wire.JoinFailed:
                        short code = r.ReadInt16();
                        string message = r.ReadString();
                        Callback(t => t.OnJoinRandomFailed(code, message), "OnJoinRandomFailed");
                        break;
                    case Wire.Entered:
                        int entered = r.ReadInt32();
                        var newPlayer = players[entered] = new Player(entered, false);
                        Callback(t => t.OnPlayerEnteredRoom(newPlayer), "OnPlayerEnteredRoom");
                        break;
                    case Wire.Left:
                        int left = r.ReadInt32(), oldMaster = masterActor;
                        masterActor = r.ReadInt32();
                        var leaver = GetPlayer(left);
                        players.Remove(left);
                        foreach (var v in views.Values.Where(v => v && v.OwnerActorNr == left).ToList()) PrefabPool.Destroy(v.gameObject);
                        Callback(t => t.OnPlayerLeftRoom(leaver), "OnPlayerLeftRoom");
                        if (masterActor != oldMaster) Callback(t => t.OnMasterClientSwitched(MasterClient), "OnMasterClientSwitched");
                        break;
                    case Wire.Delivered:
                        Deliver(GetPlayer(r.ReadInt32()), (object[])Wire.ReadValue(r));
                        break;
                }
            }
        }

        static void Deliver(Player sender, object[] e)
        {
            if ((int)e[0] == InstantiateEvent)
            {
                Spawn((string)e[1], (Vector3)e[4], (int)e[2], (int)e[3], (object[])e[5], sender);
                return;
            }
            if (!views.TryGetValue((int)e[1], out var view) || !view) return;
            if ((int)e[0] == RpcEvent) Execute(view, (string)e[2], (object[])e[3]);
            else if (view.GetComponent<Photon.Voice.Unity.Speaker>() is { } speaker) speaker.level = (float)e[2];
        }
    }
}
