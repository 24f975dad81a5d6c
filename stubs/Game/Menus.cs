// Stand-in for the game's main menu: its version label.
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
