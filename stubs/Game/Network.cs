// Stand-in for the game's network: a server whose only player is this process. Routed calls are
// serialized into packages and delivered to this process's handlers on the next frame; objects get
// ZDOs that keep their state.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public struct ZDOID : IEquatable<ZDOID>
{
    public static readonly ZDOID None = new ZDOID(0L, 0u);
    public long UserID { get; }
    public uint ID { get; }
    public ZDOID(long userID, uint id) { UserID = userID; ID = id; }
    public bool Equals(ZDOID other) => UserID == other.UserID && ID == other.ID;
    public override bool Equals(object obj) => obj is ZDOID other && Equals(other);
    public override int GetHashCode() => HashCode.Combine(UserID, ID);
    public static bool operator ==(ZDOID a, ZDOID b) => a.Equals(b);
    public static bool operator !=(ZDOID a, ZDOID b) => !a.Equals(b);
    public override string ToString() => UserID + ":" + ID;
}

public class ZPackage
{
    readonly MemoryStream m_stream;
    readonly BinaryWriter m_writer;
    readonly BinaryReader m_reader;

    public ZPackage() : this(new byte[0]) { }
    public ZPackage(byte[] data)
    {
        m_stream = new MemoryStream();
        m_stream.Write(data, 0, data.Length);
        m_stream.Position = 0;
        m_writer = new BinaryWriter(m_stream);
        m_reader = new BinaryReader(m_stream);
    }

    public byte[] GetArray() => m_stream.ToArray();
    public int Size() => (int)m_stream.Length;
    public void SetPos(int pos) => m_stream.Position = pos;

    public void Write(int data) => m_writer.Write(data);
    public void Write(long data) => m_writer.Write(data);
    public void Write(float data) => m_writer.Write(data);
    public void Write(bool data) => m_writer.Write(data);
    public void Write(string data) => m_writer.Write(data ?? "");
    public void Write(byte[] data) { m_writer.Write(data.Length); m_writer.Write(data); }
    public void Write(ZPackage pkg) => Write(pkg.GetArray());
    public void Write(ZDOID id) { m_writer.Write(id.UserID); m_writer.Write(id.ID); }

    public int ReadInt() => m_reader.ReadInt32();
    public long ReadLong() => m_reader.ReadInt64();
    public float ReadSingle() => m_reader.ReadSingle();
    public bool ReadBool() => m_reader.ReadBoolean();
    public string ReadString() => m_reader.ReadString();
    public byte[] ReadByteArray() => m_reader.ReadBytes(m_reader.ReadInt32());
    public ZPackage ReadPackage() => new ZPackage(ReadByteArray());
    public ZDOID ReadZDOID() => new ZDOID(m_reader.ReadInt64(), m_reader.ReadUInt32());

    internal void WriteObject(object value)
    {
        switch (value)
        {
            case int i: Write(i); break;
            case long l: Write(l); break;
            case float f: Write(f); break;
            case bool b: Write(b); break;
            case string s: Write(s); break;
            case ZPackage p: Write(p); break;
            case ZDOID id: Write(id); break;
            default: throw new ArgumentException("Can't send a " + value?.GetType().Name);
        }
    }

    internal object ReadObject(Type type) =>
        type == typeof(int) ? ReadInt() : type == typeof(long) ? ReadLong() :
        type == typeof(float) ? ReadSingle() : type == typeof(bool) ? ReadBool() : type == typeof(string) ? ReadString() :
        type == typeof(ZPackage) ? ReadPackage() : type == typeof(ZDOID) ? (object)ReadZDOID() :
        throw new ArgumentException("Can't read a " + type.Name);
}

/// <summary>Handlers by name; arguments travel as a package and are read back by the handler's types.</summary>
public class RpcHandlers
{
    readonly Dictionary<int, (Delegate method, Type[] types)> m_handlers = new Dictionary<int, (Delegate, Type[])>();

    internal void Add(string name, Delegate method) =>
        m_handlers[name.GetStableHashCode()] = (method, method.GetType().GetGenericArguments().Skip(1).ToArray());

    internal static ZPackage Pack(object[] parameters)
    {
        var pkg = new ZPackage();
        foreach (var p in parameters) pkg.WriteObject(p);
        return pkg;
    }

    internal bool Invoke(long sender, int nameHash, ZPackage args)
    {
        if (!m_handlers.TryGetValue(nameHash, out var handler)) return false;
        args.SetPos(0);
        var values = new object[handler.types.Length + 1];
        values[0] = sender;
        for (int i = 0; i < handler.types.Length; i++) values[i + 1] = args.ReadObject(handler.types[i]);
        handler.method.DynamicInvoke(values);
        return true;
    }
}

public class ZNetPeer
{
    public long m_uid;
    public Vector3 m_refPos;
    public ZDOID m_characterID = ZDOID.None;
    /// <summary>
    /// Fixed at true in this stub; the game's peer reports whether its connection has finished
    /// setting up.
    /// </summary>
    public bool IsReady() => true;
}

public class ZRoutedRpc
{
    public static ZRoutedRpc instance;
    public const long Everybody = 0L;
    readonly RpcHandlers m_handlers = new RpcHandlers();
    readonly Queue<(long sender, long target, int hash, ZPackage args)> m_pending = new Queue<(long, long, int, ZPackage)>();

    public ZRoutedRpc() { instance = this; }

    public void Register(string name, Action<long> f) => m_handlers.Add(name, f);
    public void Register<T>(string name, Action<long, T> f) => m_handlers.Add(name, f);
    public void Register<T, U>(string name, Action<long, T, U> f) => m_handlers.Add(name, f);
    public void Register<T, U, V>(string name, Action<long, T, U, V> f) => m_handlers.Add(name, f);

    public void InvokeRoutedRPC(string methodName, params object[] parameters) => InvokeRoutedRPC(Everybody, methodName, parameters);

    /// <summary>Sends to a peer (0 and Everybody reach this process, the server); delivered at the next frame.</summary>
    public void InvokeRoutedRPC(long targetPeerID, string methodName, params object[] parameters) =>
        m_pending.Enqueue((ZNet.GetUID(), targetPeerID, methodName.GetStableHashCode(), RpcHandlers.Pack(parameters)));

    internal void Deliver()
    {
        var count = m_pending.Count;
        for (int i = 0; i < count && m_pending.Count > 0; i++)
        {
            var (sender, target, hash, args) = m_pending.Dequeue();
            if (target == Everybody || target == ZNet.GetUID()) m_handlers.Invoke(sender, hash, args);
        }
    }
}

public class ZNet : MonoBehaviour
{
    public static ZNet instance;
    static readonly long s_uid = 0x2A0000007L;
    readonly List<ZNetPeer> m_peers = new List<ZNetPeer>();

    void Awake()
    {
        instance = this;
        new ZRoutedRpc();
        if (ZDOMan.instance == null) new ZDOMan();
    }

    void Update() => ZRoutedRpc.instance?.Deliver();

    public static long GetUID() => s_uid;
    /// <summary>
    /// Fixed at true in this stub; the game's ZNet answers by whether this process hosts the
    /// session.
    /// </summary>
    public bool IsServer() => true;
    public ZNetPeer GetServerPeer() => null;
    public List<ZNetPeer> GetConnectedPeers() => m_peers;

    /// <summary>
    /// In this stub this only clears the instances and destroys the object; the game's ZNet also
    /// ends the network session.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Shutdown()
    {
        ZRoutedRpc.instance = null;
        instance = null;
        Destroy(gameObject);
    }
}

public class ZDO
{
    public ZDOID m_uid;
    readonly Dictionary<string, object> m_values = new Dictionary<string, object>();
    Vector3 m_position;
    int m_prefab;
    long m_owner;
    internal bool m_valid = true;

    T Get<T>(string name, T defaultValue) => m_values.TryGetValue(name, out var v) && v is T t ? t : defaultValue;
    public bool GetBool(string name, bool defaultValue = false) => Get(name, defaultValue);
    public int GetInt(string name, int defaultValue = 0) => Get(name, defaultValue);
    public string GetString(string name, string defaultValue = "") => Get(name, defaultValue);
    public void Set(string name, bool value) => m_values[name] = value;
    public void Set(string name, int value) => m_values[name] = value;
    public void Set(string name, string value) => m_values[name] = value;

    public Vector3 GetPosition() => m_position;
    public void SetPosition(Vector3 position) => m_position = position;
    public int GetPrefab() => m_prefab;
    public void SetPrefab(int prefab) => m_prefab = prefab;
    public void SetOwner(long owner) => m_owner = owner;
    public bool IsOwner() => m_owner == ZNet.GetUID();
    public bool IsValid() => m_valid;
}

public class ZDOMan
{
    public static ZDOMan instance;
    readonly Dictionary<ZDOID, ZDO> m_objects = new Dictionary<ZDOID, ZDO>();
    uint m_nextId;

    public ZDOMan() { instance = this; }

    public ZDO CreateNewZDO(Vector3 position, int prefabHash)
    {
        var zdo = new ZDO { m_uid = new ZDOID(ZNet.GetUID(), ++m_nextId) };
        zdo.SetPosition(position);
        zdo.SetPrefab(prefabHash);
        zdo.SetOwner(ZNet.GetUID());
        m_objects[zdo.m_uid] = zdo;
        return zdo;
    }

    public ZDO GetZDO(ZDOID id) => m_objects.TryGetValue(id, out var zdo) ? zdo : null;

    /// <summary>Removes the ZDO; its object, if any, goes with it.</summary>
    public void DestroyZDO(ZDO zdo)
    {
        if (!m_objects.Remove(zdo.m_uid)) return;
        zdo.m_valid = false;
        var instance = ZNetScene.instance?.FindInstance(zdo.m_uid);
        if (instance) UnityEngine.Object.Destroy(instance);
    }
}

public class ZNetView : MonoBehaviour
{
    ZDO m_zdo;
    readonly RpcHandlers m_handlers = new RpcHandlers();
    internal bool m_destroyZdo;

    void Awake()
    {
        if (ZDOMan.instance == null) return;
        m_zdo = ZDOMan.instance.CreateNewZDO(transform.position, Utils.GetPrefabName(gameObject).GetStableHashCode());
        ZNetScene.instance?.AddInstance(m_zdo, this);
    }

    void Update()
    {
        if (IsValid() && m_zdo.IsOwner()) m_zdo.SetPosition(transform.position);
    }

    void OnDestroy()
    {
        if (m_zdo == null) return;
        ZNetScene.instance?.RemoveInstance(m_zdo);
        if (m_destroyZdo) ZDOMan.instance?.DestroyZDO(m_zdo);
    }

    public ZDO GetZDO() => m_zdo;
    public bool IsValid() => m_zdo != null && m_zdo.IsValid();
    public bool IsOwner() => IsValid() && m_zdo.IsOwner();
    public void Register(string name, Action<long> f) => m_handlers.Add(name, f);
    public void Register<T, U, V>(string name, Action<long, T, U, V> f) => m_handlers.Add(name, f);
}

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;
    public List<GameObject> m_prefabs = new List<GameObject>();
    readonly Dictionary<ZDOID, ZNetView> m_instances = new Dictionary<ZDOID, ZNetView>();

    void Awake() { instance = this; }

    public GameObject GetPrefab(string name) => m_prefabs.Find(p => p && p.name == name);
    public GameObject GetPrefab(int hash) => m_prefabs.Find(p => p && p.name.GetStableHashCode() == hash);
    internal void AddInstance(ZDO zdo, ZNetView view) => m_instances[zdo.m_uid] = view;
    internal void RemoveInstance(ZDO zdo) => m_instances.Remove(zdo.m_uid);
    public GameObject FindInstance(ZDOID id) => m_instances.TryGetValue(id, out var view) && view ? view.gameObject : null;

    /// <summary>Destroys every networked object now, keeping their ZDOs.</summary>
    internal void DestroyInstances()
    {
        foreach (var view in m_instances.Values.ToList()) UnityEngine.Object.DestroyImmediate(view ? view.gameObject : null);
    }

    /// <summary>Destroys a networked object and its ZDO at the end of the frame.</summary>
    public void Destroy(GameObject go)
    {
        var view = go.GetComponent<ZNetView>();
        if (view != null) view.m_destroyZdo = true;
        UnityEngine.Object.Destroy(go);
    }
}

public class ZoneSystem
{
    public static ZoneSystem instance;
    public ZoneSystem() { instance = this; }
    /// <summary>The world is flat at sea level.</summary>
    public float GetGroundHeight(Vector3 p) => 0f;
}
