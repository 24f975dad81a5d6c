/*
 * Runs the raid altar end to end inside a hosted game. Each test spawns the raven altar prefab and
 * opens its panel with Interact. It then clicks UI buttons found by their path in the hierarchy
 * and advances the engine with RunUntil or Host.Frames. Assertions check HUD messages, the altar
 * ZDO's active flag, live raid mobs and the host log. The constructor and Dispose give every test
 * the same French language, music file and empty inventory, and tests that change the shared trial
 * or altar config restore it in finally blocks.
 */
using System;
using System.IO;
using System.Linq;
using BepInEx;
using QuanoDex.RaidSystem;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RaidTests : IDisposable
{
    /// <summary>
    /// The host's player, moved to the origin; the reward-drop test expects coins at (0, 1, 1)
    /// because of that position.
    /// </summary>
    readonly Player m_player;

    public RaidTests()
    {
        Host.Start();
        m_player = Host.Player;
        m_player.transform.position = Vector3.zero;
        // Every expected message and label below is French, so the tests only pass with this
        // language set.
        Localization.instance.SetLanguage("French");
        // Creates raid_test.ogg in the config music folder, so a music request for that file name
        // finds a file on disk.
        var music = Path.Combine(Paths.ConfigPath, "ZaltevoRaids", "Music");
        Directory.CreateDirectory(music);
        File.WriteAllBytes(Path.Combine(music, "raid_test.ogg"), new byte[64]);
    }

    public void Dispose()
    {
        RaidUI.Hide();
        MessageHud.instance.m_messages.Clear();
        Localization.instance.SetLanguage("English");
        // ToList takes a snapshot, so removing items doesn't alter the collection being iterated.
        foreach (var item in m_player.GetInventory().GetAllItems().ToList()) m_player.GetInventory().RemoveItem(item);
    }

    /// <summary>
    /// The altar is placed at x = 10, ten units from the player at the origin.
    /// </summary>
    static RaidAltar Altar() =>
        UnityEngine.Object.Instantiate(ZNetScene.instance.GetPrefab("zaltevo_raids_raven_altar"), new Vector3(10f, 0f, 0f), Quaternion.identity).GetComponent<RaidAltar>();

    /// <summary>
    /// Null while the raid UI object doesn't exist; PanelText and the Find calls on it then throw.
    /// </summary>
    static Transform Panel => GameObject.Find("ZaltevoRaidUI")?.transform;
    static string PanelText(string path) => Panel.Find(path).GetComponent<TMP_Text>().text;
    /// <summary>
    /// A raid mob is a live character whose ZDO has the ZaltevoRaid flag set; the null check skips
    /// characters that have no ZDO.
    /// </summary>
    static Character[] Mobs() => UnityEngine.Object.FindObjectsOfType<Character>()
        .Where(c => !c.IsDead() && c.GetComponent<ZNetView>().GetZDO()?.GetBool("ZaltevoRaid") == true).ToArray();
    /// <summary>
    /// Last() throws if no message has been shown yet.
    /// </summary>
    static string LastMessage => MessageHud.instance.m_messages.Last();
    static bool Said(string message) => MessageHud.instance.m_messages.Contains(message);

    /// <summary>
    /// Steps the engine 0.1 s per frame until done() holds or the time is used up. For example, 2
    /// seconds gives at most 20 frames. The last assert fails the test on timeout.
    /// </summary>
    static void RunUntil(Func<bool> done, float seconds)
    {
        for (float t = 0; t < seconds && !done(); t += 0.1f) EngineLoop.Frame(0.1f);
        Assert.True(done(), "timed out");
    }

    static void KillAll()
    {
        foreach (var mob in Mobs())
        {
            var hit = new HitData();
            // 100000 damage is meant to kill any spawned mob in one hit.
            hit.m_damage.m_damage = 100000f;
            mob.Damage(hit);
        }
    }

    /// <summary>
    /// Waits for the test_trial row to load from the server and selects it. It adds one boar trophy
    /// just before pressing Start, so the offering is in the inventory when the start runs.
    /// </summary>
    void OpenAndStart(RaidAltar altar)
    {
        Assert.True(altar.Interact(m_player, false, false));
        RunUntil(() => Panel.Find("Panel/Scroll View/Viewport/TrialListRoot/Trial_test_trial") != null, 2f);
        Panel.Find("Panel/Scroll View/Viewport/TrialListRoot/Trial_test_trial").GetComponent<Button>().onClick.Invoke();
        m_player.GetInventory().AddItem("TrophyBoar", 1, 1, 0, 0L, "");
        Panel.Find("Panel/StartButton").GetComponent<Button>().onClick.Invoke();
    }

    [Fact]
    public void TrialRunsWaveByWaveAndRewardsTheParticipant()
    {
        var altar = Altar();
        Assert.Equal("Corbeau des Épreuves\n[<color=yellow><b>E</b></color>] Ouvrir les épreuves", altar.GetHoverText());
        Assert.True(altar.Interact(m_player, false, false));
        Assert.Equal("Chargement des épreuves depuis le serveur...", PanelText("Panel/DescriptionText"));
        // The list arrives asynchronously; until then the description shows the loading text
        // checked above.
        RunUntil(() => Panel.Find("Panel/Scroll View/Viewport/TrialListRoot").childCount == 1, 2f);
        var row = Panel.Find("Panel/Scroll View/Viewport/TrialListRoot/Trial_test_trial");
        Assert.Equal("Épreuve de test", row.Find("TrialName").GetComponent<TMP_Text>().text);
        Assert.Equal("Offrande : 1x Boar trophy", row.Find("OfferingText").GetComponent<TMP_Text>().text);
        Assert.Equal("5 joueurs max", row.Find("PlayerLimitText").GetComponent<TMP_Text>().text);
        // Start stays disabled until a trial row is selected.
        Assert.False(Panel.Find("Panel/StartButton").GetComponent<Button>().interactable);
        row.GetComponent<Button>().onClick.Invoke();
        Assert.Equal("Récompense : 50x Coins", PanelText("Panel/RewardListRoot/RewardText"));
        Assert.True(Panel.Find("Panel/StartButton").GetComponent<Button>().interactable);

        // Pressing Start without the trophy must show the missing-offering message and close the
        // panel.
        Panel.Find("Panel/StartButton").GetComponent<Button>().onClick.Invoke();
        Assert.Equal("Offrande manquante : 1x Boar trophy", LastMessage);
        Assert.False(RaidUI.IsVisible());
        OpenAndStart(altar);
        Assert.False(RaidUI.IsVisible());
        // A successful start consumes the trophy.
        Assert.Equal(0, m_player.GetInventory().CountItems("TrophyBoar"));
        // The altar's active flag and the start message only show up after a couple of frames.
        Host.Frames(2);
        Assert.True(altar.GetZNetView().GetZDO().GetBool("ZaltevoRaidActive"));
        Assert.Equal("L'épreuve commence.", MessageHud.instance.m_messages[^1]);
        Assert.True(GameObject.Find("ZaltevoRaidMusic").GetComponent<AudioSource>().isPlaying);

        // Waves run in order: 5 boars, then 5 necks, then 6 greydwarfs. Each wave must spawn at
        // least 8 units from the altar and announce its summary, and the necks must be level 2.
        // Killing them all moves the trial on to the next wave.
        foreach (var (count, summary) in new[] { (5, "5x Boar"), (5, "5x Neck"), (6, "6x Greydwarf") })
        {
            RunUntil(() => Mobs().Length == count, 20f);
            Assert.Contains(MessageHud.instance.m_messages, m => m.EndsWith(" : " + summary));
            Assert.All(Mobs(), m => Assert.True(Vector3.Distance(m.transform.position, altar.transform.position) >= 8f));
            if (summary.Contains("Neck")) Assert.All(Mobs(), m => Assert.Equal(2, m.GetLevel()));
            KillAll();
        }
        RunUntil(() => Said("Épreuve réussie."), 10f);
        // Rewards arrive a few frames after the success message.
        Host.Frames(3);
        Assert.Equal(50, m_player.GetInventory().CountItems("Coins"));
        Assert.Equal("Récompenses reçues.", LastMessage);
        Assert.False(altar.GetZNetView().GetZDO().GetBool("ZaltevoRaidActive"));
        Assert.Empty(Mobs());
        Assert.Null(GameObject.Find("ZaltevoRaidMusic"));
        Assert.True(Said("Vague 3 terminée."));
    }

    [Fact]
    public void WaveLeftToTimeOutFailsAndOtherWavesDeathsAreIgnored()
    {
        // waveTimeout is lowered to 12 s for this test and reset to 300 in finally, since the
        // config is shared with the other tests.
        var trial = ZaltevoRaids.Config.trials["test_trial"];
        trial.waveTimeout = 12f;
        try
        {
            var altar = Altar();
            OpenAndStart(altar);
            RunUntil(() => Mobs().Length == 5, 20f);
            var boar = Mobs()[0].GetComponent<ZNetView>().GetZDO().m_uid.ToString();
            // Sends a death RPC for wave 1 naming a mob that is still alive. The wave's alive
            // count must stay at 5, and nothing may be logged for that mob.
            ZRoutedRpc.instance.InvokeRoutedRPC(0L, "ZaltevoRaids_MobDeath", altar.GetAltarId().ToString(), 1, boar);
            Host.Frames(25);
            Assert.Contains(Host.Log, l => l.Contains("Wave 1 alive = 5"));
            Assert.DoesNotContain(Host.Log, l => l.Contains("mob=" + boar + "."));

            m_player.GetInventory().AddItem("TrophyBoar", 1, 1, 0, 0L, "");
            // A second start while the raid is active must report it is already running and leave
            // the trophy in the inventory (count stays 1).
            RaidManager.TryStartRaid(altar, "test_trial", trial);
            Host.Frames(2);
            Assert.Equal(new[] { "Une épreuve est déjà lancée.", "Récompenses reçues." }, MessageHud.instance.m_messages.TakeLast(2));
            Assert.Equal(1, m_player.GetInventory().CountItems("TrophyBoar"));

            // When the 12 s timeout runs out, the raid ends with no reward: mobs despawn, the
            // altar goes inactive and no coins are given.
            RunUntil(() => Said("Temps écoulé."), 20f);
            Host.Frames(2);
            Assert.Empty(Mobs());
            Assert.False(altar.GetZNetView().GetZDO().GetBool("ZaltevoRaidActive"));
            Assert.Equal(0, m_player.GetInventory().CountItems("Coins"));
        }
        finally
        {
            trial.waveTimeout = 300f;
        }
    }

    [Fact]
    public void WrongProtocolAndStaleRepliesAreIgnored()
    {
        var altar = Altar();
        var pkg = new ZPackage();
        // The logged refusal reads this first int as the client protocol (2) and expects 1.
        pkg.Write(2);
        pkg.Write(1);
        pkg.Write(altar.GetAltarId());
        ZRoutedRpc.instance.InvokeRoutedRPC(0L, "ZaltevoRaids_RequestUi", pkg);
        Host.Frames(1);
        Assert.Contains("[Warning] [ZaltevoRaids] Requête UI refusée : protocole 2, attendu 1.", Host.Log);

        altar.Interact(m_player, false, false);
        // A reply with a request id (-7) that doesn't match the open request is logged and
        // dropped, so the panel keeps its loading text.
        RaidUI.ApplyServerTrials(-7, altar.GetAltarId(), false, "Ancien", new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, RaidTrialConfig>>());
        Assert.Contains(Host.Log, l => l.StartsWith("[Warning] [ZaltevoRaids] Réponse UI ignorée : requête=-7"));
        Assert.Equal("Chargement des épreuves depuis le serveur...", PanelText("Panel/DescriptionText"));
    }

    [Fact]
    public void MusicNeedsAPlainFileNameOfAnExistingFile()
    {
        // A name with a directory part is refused, and a name with no matching file is reported.
        // Neither call creates a music object.
        RaidMusic.RPC_PlayMusic(ZNet.GetUID(), "sub/raid_test.ogg", true, 1f);
        RaidMusic.RPC_PlayMusic(ZNet.GetUID(), "absent.ogg", true, 1f);
        Host.Frames(1);
        Assert.Contains("[Warning] [ZaltevoRaids] Nom de musique invalide : sub/raid_test.ogg", Host.Log);
        Assert.Contains(Host.Log, l => l.StartsWith("[Warning] [ZaltevoRaids] Musique introuvable : ") && l.EndsWith("absent.ogg"));
        Assert.Null(GameObject.Find("ZaltevoRaidMusic"));
    }

    [Fact]
    public void EachTrialRowSelectsItsOwnTrial()
    {
        var trials = ZaltevoRaids.Config.altars["zaltevo_raids_raven_altar"].allowedTrials;
        // Registers a second trial and allows it on the raven altar; both are removed in finally.
        ZaltevoRaids.Config.trials["second_trial"] = new RaidTrialConfig { displayName = "Seconde épreuve", requiredItem = "Stone" };
        trials.Add("second_trial");
        try
        {
            Assert.True(Altar().Interact(m_player, false, false));
            RunUntil(() => Panel.Find("Panel/Scroll View/Viewport/TrialListRoot").childCount == 2, 2f);
            // Each row must select its own trial: the title follows the row that was clicked.
            Panel.Find("Panel/Scroll View/Viewport/TrialListRoot/Trial_test_trial").GetComponent<Button>().onClick.Invoke();
            Assert.Equal("Épreuve de test", PanelText("Panel/TitleText"));
            Panel.Find("Panel/Scroll View/Viewport/TrialListRoot/Trial_second_trial").GetComponent<Button>().onClick.Invoke();
            Assert.Equal("Seconde épreuve", PanelText("Panel/TitleText"));
        }
        finally
        {
            trials.Remove("second_trial");
            ZaltevoRaids.Config.trials.Remove("second_trial");
        }
    }

    [Fact]
    public void RewardsDropAtTheFeetWhenTheInventoryIsFull()
    {
        var trial = ZaltevoRaids.Config.trials["test_trial"];
        var waves = trial.waves;
        // Only the first wave is kept so the trial ends after one kill round.
        trial.waves = waves.Take(1).ToList();
        try
        {
            OpenAndStart(Altar());
            // 50 * 32 = 1600 stones are added so the inventory has no room left for the coins.
            m_player.GetInventory().AddItem("Stone", 50 * 32, 1, 0, 0L, "");
            RunUntil(() => Mobs().Length == 5, 20f);
            KillAll();
            RunUntil(() => Said("Épreuve réussie."), 10f);
            Host.Frames(3);
            var dropped = UnityEngine.Object.FindObjectsOfType<ItemDrop>().Single(i => i.name == "Coins(Clone)");
            Assert.Equal(50, dropped.m_itemData.m_stack);
            // The 50 coins drop as one stack at (0, 1, 1), relative to the player at the origin,
            // and none reach the inventory.
            Assert.Equal(new Vector3(0f, 1f, 1f), dropped.transform.position);
            Assert.Equal(0, m_player.GetInventory().CountItems("Coins"));
            // Destroyed so later tests don't find this drop.
            UnityEngine.Object.Destroy(dropped.gameObject);
        }
        finally
        {
            trial.waves = waves;
        }
    }

    [Fact]
    public void EditedYamlChangesTheNextPanel()
    {
        var path = RaidConfigLoader.ConfigPath;
        var original = File.ReadAllText(path);
        try
        {
            File.WriteAllText(path, original.Replace("Une première épreuve simple pour tester le système.", "Nouvelle description."));
            // Touching the file and running 30 frames lets the loader pick up the edit before the
            // altar is opened. finally repeats the same steps to restore the original text.
            Host.Touch(path);
            Host.Frames(30);
            Altar().Interact(m_player, false, false);
            RunUntil(() => Panel.Find("Panel/Scroll View/Viewport/TrialListRoot").childCount == 1, 2f);
            Assert.Equal("Nouvelle description.", Panel.Find("Panel/Scroll View/Viewport/TrialListRoot/Trial_test_trial/TrialDescription").GetComponent<TMP_Text>().text);
        }
        finally
        {
            File.WriteAllText(path, original);
            Host.Touch(path);
            Host.Frames(30);
        }
    }

    [Fact]
    public void NetworkShutdownEndsTheRaidAndResetsPanelAndMusic()
    {
        var altar = Altar();
        OpenAndStart(altar);
        RunUntil(() => Said("Vague 1 lancée !"), 20f);
        altar.Interact(m_player, false, false);
        Assert.True(RaidUI.IsVisible());

        // Shutting down the network must close the panel, stop the music, remove the mobs and
        // clear the altar's active flag in one frame.
        ZNet.instance.Shutdown();
        Host.Frames(1);
        Assert.False(RaidUI.IsVisible());
        Assert.Null(GameObject.Find("ZaltevoRaidMusic"));
        Assert.Empty(Mobs());
        Assert.False(altar.GetZNetView().GetZDO().GetBool("ZaltevoRaidActive"));

        // Recreates the network and game objects to simulate a reconnect. Messages then work
        // again, while the old raid must not resume or finish a wave during the next 120 frames.
        new GameObject("_ZNet", typeof(ZNet));
        new GameObject("_GameMain", typeof(Game));
        Host.Frames(1);
        RaidManager.SendRaidMessage("reconnecté");
        Host.Frames(1);
        Assert.Equal("reconnecté", LastMessage);
        Host.Frames(120);
        Assert.False(Said("Vague 1 terminée."));
        Assert.Empty(Mobs());
    }
}
