// Stand-in for the game's menus and HUD: the main menu's version label, messages to the player,
// the HUD and inventory panels, the profile's spawn points and player data, and the game's start.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FejdStartup : MonoBehaviour
{
    /// <summary>The game's version as the label shows it; a stand-in setting.</summary>
    public static string GameVersion = "0.146.11";
    public static string Build = "1";
    public Text m_versionLabel;

    void Start()
    {
        SetupGui();
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void SetupGui()
    {
        if (m_versionLabel == null)
        {
            var label = new GameObject("Version", typeof(Text));
            label.transform.SetParent(transform, false);
            m_versionLabel = label.GetComponent<Text>();
        }
        m_versionLabel.text = "Version " + GameVersion + "@" + Build;
    }
}

public class MessageHud : MonoBehaviour
{
    public enum MessageType { TopLeft = 1, Center = 2 }
    public static MessageHud instance;
    /// <summary>Everything shown to the player, oldest first.</summary>
    public readonly List<string> m_messages = new List<string>();

    void Awake() { instance = this; }

    /// <summary>
    /// Only the localized text is kept in this stub, and type, amount and icon are ignored; the
    /// game shows the message on screen, placed by its type.
    /// </summary>
    public void ShowMessage(MessageType type, string text, int amount = 0, Sprite icon = null)
    {
        m_messages.Add(Localization.instance.Localize(text));
    }
}

public class Hud : MonoBehaviour
{
    public static Hud instance;
    public GameObject m_rootObject;

    void Awake()
    {
        instance = this;
        if (m_rootObject == null)
        {
            m_rootObject = new GameObject("hudroot", typeof(RectTransform));
            m_rootObject.transform.SetParent(transform, false);
        }
    }
}

public class InventoryGui : MonoBehaviour
{
    public static InventoryGui instance;
    public TMP_Text m_weight;

    void Awake()
    {
        instance = this;
        if (m_weight == null)
        {
            var panel = new GameObject("Weight", typeof(RectTransform));
            panel.transform.SetParent(transform, false);
            var text = new GameObject("weight_text", typeof(RectTransform), typeof(TextMeshProUGUI));
            text.transform.SetParent(panel.transform, false);
            m_weight = text.GetComponent<TMP_Text>();
        }
    }
}

public class TextInput : MonoBehaviour
{
    public static TextInput instance;
    /// <summary>
    /// Fixed at false in this stub; the game reports whether its text input dialog is open.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool IsVisible() => false;
}

public class StoreGui : MonoBehaviour
{
    public static StoreGui instance;
    /// <summary>
    /// Fixed at false in this stub; the game reports whether its store panel is shown.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool IsVisible() => false;
}

public class PlayerProfile
{
    Vector3? m_customSpawnPoint;
    Vector3 m_homePoint;
    Dictionary<string, string> m_playerData;

    /// <summary>Keeps the player's data (its custom data) for the next spawn.</summary>
    public void SavePlayerData(Player player) => m_playerData = new Dictionary<string, string>(player.m_customData);
    public void LoadPlayerData(Player player)
    {
        if (m_playerData != null) player.m_customData = new Dictionary<string, string>(m_playerData);
    }

    public bool HaveCustomSpawnPoint() => m_customSpawnPoint.HasValue;
    public Vector3 GetCustomSpawnPoint() => m_customSpawnPoint ?? Vector3.zero;
    public void SetCustomSpawnPoint(Vector3 point) => m_customSpawnPoint = point;
    public void ClearCustomSpawnPoint() => m_customSpawnPoint = null;
    public Vector3 GetHomePoint() => m_homePoint;
    public void SetHomePoint(Vector3 point) => m_homePoint = point;
}

public class Game : MonoBehaviour
{
    public static Game instance;
    /// <summary>The character chosen at the main menu; it outlives each world.</summary>
    static readonly PlayerProfile s_playerProfile = new PlayerProfile();

    void Awake() { instance = this; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start() { }

    public PlayerProfile GetPlayerProfile() => s_playerProfile;

    /// <summary>Brings the local player into the world.</summary>
    public Player SpawnPlayer(Vector3 spawnPoint)
    {
        var player = Instantiate(ZNetScene.instance.GetPrefab("Player"), spawnPoint, Quaternion.identity).GetComponent<Player>();
        Player.m_localPlayer = player;
        s_playerProfile.LoadPlayerData(player);
        player.OnSpawned();
        return player;
    }
}
