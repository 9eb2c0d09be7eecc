// Stand-in for Photon PUN and its servers (not PUN): in-process, this program is the only client
// and the master client of its room, as in PUN's offline mode. Network events arrive after a
// short latency, run by the frames; RPCs reach this client's own objects at once.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using UnityEngine;
using Photon.Realtime;

namespace Photon.Realtime
{
    public class Player { }
}

namespace Photon.Pun
{
    public class AppSettings
    {
        public string AppIdChat;
    }

    public class ServerSettings
    {
        public AppSettings AppSettings;
    }

    public enum RpcTarget { All, MasterClient, AllViaServer, AllBufferedViaServer }

    public class PunRPC : Attribute { }

    public struct PhotonMessageInfo { }

    public interface IPunObservable
    {
        void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info);
    }

    public class PhotonStream
    {
        readonly Queue<object> data;
        public bool IsWriting { get; }

        /// <summary>A stream to write, or to read the given values from.</summary>
        public PhotonStream(bool write, object[] incomingData)
        {
            IsWriting = write;
            data = new Queue<object>(incomingData ?? new object[0]);
        }

        public void SendNext(object obj) => data.Enqueue(obj);
        public object ReceiveNext() => data.Dequeue();
        public object[] ToArray() => data.ToArray();
    }

    public static class PhotonNetwork
    {
        const float Latency = 0.3f;
        internal static readonly List<MonoBehaviourPunCallbacks> callbackTargets = new List<MonoBehaviourPunCallbacks>();
        static bool inRoom;

        /// <summary>Read from PhotonServerSettings.json beside the program.</summary>
        public static readonly ServerSettings PhotonServerSettings = new ServerSettings
        {
            AppSettings = JsonSerializer.Deserialize<AppSettings>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "PhotonServerSettings.json")), new JsonSerializerOptions { IncludeFields = true })
        };

        public static readonly Player LocalPlayer = new Player();
        public static bool IsConnected { get; private set; }
        public static bool IsMasterClient => inRoom;

        public static bool ConnectUsingSettings()
        {
            Engine.After(Latency, null, () => { IsConnected = true; Callback(c => c.OnConnectedToMaster()); });
            return true;
        }

        public static bool JoinRandomOrCreateRoom()
        {
            Engine.After(Latency, null, () => { inRoom = true; Callback(c => c.OnJoinedRoom()); });
            return true;
        }

        public static void Disconnect() => IsConnected = inRoom = false;

        /// <summary>Instantiates the prefab that Resources holds under that name, owned by this player.</summary>
        public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group = 0)
        {
            GameObject go = UnityEngine.Object.Instantiate(Resources.Load<GameObject>(prefabName), position, rotation);
            go.GetComponent<PhotonView>().Owner = LocalPlayer;
            return go;
        }

        static void Callback(Action<MonoBehaviourPunCallbacks> call)
        {
            foreach (MonoBehaviourPunCallbacks c in callbackTargets.ToList()) call(c);
        }
    }

    public class PhotonView : MonoBehaviour
    {
        /// <summary>The owning player; null for a scene object, which the master client owns.</summary>
        public Player Owner;
        public bool IsMine => Owner == null ? PhotonNetwork.IsMasterClient : Owner == PhotonNetwork.LocalPlayer;
        public void TransferOwnership(Player newOwner) => Owner = newOwner;

        /// <summary>Every target is this client: it is the whole room and its master. Calls the
        /// [PunRPC] method of that name whose parameters fit the arguments.</summary>
        public void RPC(string methodName, RpcTarget target, params object[] parameters)
        {
            foreach (MonoBehaviour script in gameObject.components.OfType<MonoBehaviour>())
                foreach (MethodInfo m in script.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    if (m.Name == methodName && m.IsDefined(typeof(PunRPC)) && Fits(m.GetParameters(), parameters))
                    {
                        m.Invoke(script, BindingFlags.DoNotWrapExceptions, null, parameters, null);
                        return;
                    }
            throw new MissingMethodException(methodName);
        }

        static bool Fits(ParameterInfo[] p, object[] args) =>
            p.Length == args.Length && p.Select((x, i) => args[i] == null ? !x.ParameterType.IsValueType : x.ParameterType.IsInstanceOfType(args[i])).All(b => b);
    }

    public class MonoBehaviourPunCallbacks : MonoBehaviour
    {
        public virtual void OnEnable() => PhotonNetwork.callbackTargets.Add(this);
        public virtual void OnDisable() => PhotonNetwork.callbackTargets.Remove(this);
        public virtual void OnConnectedToMaster() { }
        public virtual void OnJoinedRoom() { }
        public virtual void OnMasterClientSwitched(Player newMasterClient) { }
    }
}
