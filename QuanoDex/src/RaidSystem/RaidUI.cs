/*
 * Runs the altar's trial selection window. Show builds the panel from the asset bundle on first
 * use, then starts a coroutine that asks the server for the altar's trials, retrying up to three
 * times. ApplyServerTrials accepts only the reply whose request id and altar match the pending
 * request, then fills the list with one row per trial. Clicking a row selects the trial and shows
 * its rewards; Start passes the selection to RaidManager. A request id and a generation counter
 * are shared static state: a reply or retry loop becomes stale as soon as the window is hidden,
 * reopened or reset.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;
using QuanoDex;
using QuanoDex.RaidSystem;
using UnityEngine.UI;
using HarmonyLib;
using TMPro;

namespace QuanoDex.RaidSystem;

public static class RaidUI
{
    private const string PanelPath = "assets/raids/zaltevo_raids_panel.prefab";
    private const string RowPath = "assets/raids/zaltevo_trial_row.prefab";
    /// <summary>
    /// Three attempts of two unscaled seconds each: the timeout message appears about six seconds
    /// after opening.
    /// </summary>
    private const int UiRequestAttempts = 3;
    private const float UiRequestTimeout = 2f;

    static GameObject _panel;
    static GameObject _rowPrefab;

    static Transform _trialListRoot;
    static Transform _rewardListRoot;

    static TMP_Text _titleText;
    static TMP_Text _descriptionText;

    static Button _closeButton;
    static Button _startButton;

    static RaidAltar _currentAltar;
    static string _selectedTrialId;
    static RaidTrialConfig _selectedTrial;
    private static Coroutine _requestCoroutine;
    /// <summary>
    /// Grows by one per request and skips 0, because a pending id of 0 means no request is
    /// outstanding.
    /// </summary>
    private static int _requestSequence;
    private static int _pendingRequestId;
    /// <summary>
    /// Bumped on every new request and every cancel. A running retry coroutine compares it with its
    /// own copy and stops once they differ.
    /// </summary>
    private static int _requestGeneration;

    public static void Show(RaidAltar altar)
    {
        try
        {
            // Cancelling first ensures that no retry loop or late reply from an earlier opening
            // can write into the window being opened now.
            CancelPendingRequest();
            _currentAltar = altar;
            if (_panel == null) CreatePanel();

            // If the bundle assets were missing, CreatePanel leaves the panel null and the window
            // simply does not open.
            if (_panel == null) return;

            _panel.SetActive(true);
            ClearList(_trialListRoot);

            _selectedTrialId = null;
            _selectedTrial = null;
            _titleText.text = "Corbeau des Épreuves";
            _descriptionText.text = "Chargement des épreuves depuis le serveur...";
            _startButton.interactable = false;
            ClearRewards();

            BeginUiRequest(altar);

            // Input state is reset on opening and on hiding.
            if (ZInput.instance != null)
                ZInput.instance.Reset();
        }
        catch (Exception e)
        {
            // Any failure while opening closes the window, which also clears the pending request.
            Debug.LogError("[ZaltevoRaids] Erreur ouverture UI : " + e);
            Hide();
        }
    }

    public static void ApplyServerTrials(int requestId, ZDOID altarId, bool raidActive,
        string altarDisplayName, List<KeyValuePair<string, RaidTrialConfig>> trials)
    {
        if (!IsVisible() || _currentAltar == null) return;
        // After a reply is applied the pending id drops to 0, so a second reply to the same
        // request from a later retry is ignored here.
        if (requestId != _pendingRequestId)
        {
            Debug.LogWarning($"[ZaltevoRaids] Réponse UI ignorée : requête={requestId}, attendue={_pendingRequestId}.");
            return;
        }
        ZNetView netView = _currentAltar.GetZNetView();
        if (netView == null || !netView.IsValid()) return;
        // The id check guards against a reply for a different altar being shown under this altar's
        // window.
        if (!_currentAltar.GetAltarId().Equals(altarId))
        {
            Debug.LogWarning("[ZaltevoRaids] Réponse UI ignorée : elle concerne un autre autel.");
            return;
        }

        // Completing stops the retry coroutine before the list is rebuilt, so the timeout message
        // can no longer overwrite the result.
        CompletePendingRequest();
        ClearList(_trialListRoot);
        _selectedTrialId = null;
        _selectedTrial = null;
        _startButton.interactable = false;
        _titleText.text = string.IsNullOrWhiteSpace(altarDisplayName)
            ? "Ouvrir les épreuves"
            : altarDisplayName;
        _descriptionText.text = "Faites votre choix.";
        ClearRewards();

        // While a raid is running on the altar, only the message is shown: no rows are created and
        // Start stays disabled.
        if (raidActive)
        {
            _descriptionText.text = "Une épreuve est déjà lancée sur cet autel.";
            return;
        }

        // A null trial list is treated as empty, which shows the "no trial" message.
        FillTrials(trials ?? new List<KeyValuePair<string, RaidTrialConfig>>());
    }

    public static void Hide()
    {
        CancelPendingRequest();
        if (_panel != null)
            _panel.SetActive(false);

        _currentAltar = null;
        _selectedTrialId = null;
        _selectedTrial = null;

        if (ZInput.instance != null)
            ZInput.instance.Reset();
    }

    /// <summary>
    /// Tears down the whole panel so the next Show rebuilds it from the bundle. The generation is
    /// not reset; cancelling has already advanced it, which invalidates any running coroutine.
    /// </summary>
    public static void ResetSession()
    {
        CancelPendingRequest();
        if (_panel != null) UnityEngine.Object.Destroy(_panel);
        _panel = null; _rowPrefab = null; _trialListRoot = null; _rewardListRoot = null;
        _titleText = null; _descriptionText = null; _closeButton = null; _startButton = null;
        _currentAltar = null; _selectedTrialId = null; _selectedTrial = null;
        _requestSequence = 0; _pendingRequestId = 0;
    }

    public static void NotifyAltarUnavailable(RaidAltar altar)
    {
        // Closes the window only when it belongs to the given altar; windows for other altars are
        // left open.
        if (_currentAltar == altar) Hide();
    }

    public static bool IsVisible()
    {
        return _panel != null && _panel.activeSelf;
    }

    /// <summary>
    /// While the raid panel is open, TextInput.IsVisible reports true. Game code that checks it
    /// acts as if a text input were open.
    /// </summary>
    [HarmonyPatch(typeof(TextInput), nameof(TextInput.IsVisible))]
    static class RaidUI_TextInput_IsVisible_Patch
    {
        static void Postfix(ref bool __result)
        {
            if (RaidUI.IsVisible()) __result = true;
        }
    }

    /// <summary>
    /// The same applies to StoreGui.IsVisible: the game treats the raid panel as an open store
    /// window.
    /// </summary>
    [HarmonyPatch(typeof(StoreGui), nameof(StoreGui.IsVisible))]
    static class RaidUI_StoreGui_IsVisible_Patch
    {
        static void Postfix(ref bool __result)
        {
            if (RaidUI.IsVisible()) __result = true;
        }
    }

    /// <summary>
    /// Depth-first search that returns the first descendant with the exact name, in child order, or
    /// null.
    /// </summary>
    static Transform FindDeepChild(Transform parent, string name)
    {
        foreach (Transform child in parent)
        {
            if (child.name == name)
                return child;

            Transform found = FindDeepChild(child, name);
            if (found != null)
                return found;
        }

        return null;
    }


    static void CreatePanel()
    {
        GameObject panelPrefab = ZaltevoRaids.Bundle.LoadAsset<GameObject>(PanelPath);
        // The row prefab is loaded before the panel check, so it may be set even when the panel is
        // missing.
        _rowPrefab = ZaltevoRaids.Bundle.LoadAsset<GameObject>(RowPath);

        if (panelPrefab == null)
        {
            Debug.LogError("[ZaltevoRaids] UI panel introuvable : " + PanelPath);
            return;
        }

        if (_rowPrefab == null)
        {
            Debug.LogError("[ZaltevoRaids] UI row introuvable : " + RowPath);
            return;
        }

        _panel = UnityEngine.Object.Instantiate(panelPrefab);
        _panel.name = "ZaltevoRaidUI";

        _panel.transform.position = Vector3.zero;
        _panel.transform.localScale = Vector3.one;

        Debug.Log("[ZaltevoRaids] UI instanciée : " + _panel.name);
        Debug.Log("[ZaltevoRaids] UI activeSelf : " + _panel.activeSelf);
        Debug.Log("[ZaltevoRaids] UI parent : " + (_panel.transform.parent != null ? _panel.transform.parent.name : "none"));

        var canvas = _panel.GetComponent<Canvas>();
        if (canvas != null)
        {
            // Screen-space overlay with sorting order 1000 draws the panel above canvases that use
            // lower sorting orders.
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.sortingOrder = 1000;
        }
        else
        {
            Debug.LogError("[ZaltevoRaids] Aucun Canvas sur zaltevo_raids_panel");
        }

        // Find logs and returns null for a missing element, so a prefab without these paths leaves
        // the fields null.
        _titleText = Find<TMP_Text>("Panel/TitleText");
        _descriptionText = Find<TMP_Text>("Panel/DescriptionText");
        _trialListRoot = _panel.transform.Find("Panel/Scroll View/Viewport/TrialListRoot");
        _rewardListRoot = _panel.transform.Find("Panel/RewardListRoot");

        _closeButton = Find<Button>("Panel/CloseButton");
        _startButton = Find<Button>("Panel/StartButton");

        // Existing listeners are removed before adding new ones, so each button ends up with
        // exactly one handler.
        _closeButton.onClick.RemoveAllListeners();
        _closeButton.onClick.AddListener(Hide);

        _startButton.onClick.RemoveAllListeners();
        _startButton.onClick.AddListener(() =>
        {
            if (_currentAltar == null || string.IsNullOrWhiteSpace(_selectedTrialId))
                return;

            Debug.Log("[ZaltevoRaids] Lancement épreuve : " + _selectedTrialId);

            RaidManager.TryStartRaid(
                _currentAltar,
                _selectedTrialId,
                _selectedTrial
            );

            // The window closes after the start request only if the altar, trial id and trial are
            // all still set once TryStartRaid returns.
            if (_currentAltar != null
                && !string.IsNullOrWhiteSpace(_selectedTrialId)
                && _selectedTrial != null)
            {
                Hide();
            }
        });

        // The panel is created hidden; Show is what activates it.
        _panel.SetActive(false);
    }

    private static void BeginUiRequest(RaidAltar altar)
    {
        // Without a plugin instance there is nothing to run the coroutine on, so only an error
        // text is shown. The pending id stays 0, so any later reply is ignored.
        if (ZaltevoRaids.Instance == null)
        {
            _descriptionText.text = "Le service des épreuves n'est pas disponible.";
            return;
        }

        _requestGeneration++;
        _requestSequence++;
        // Skipping 0 on overflow keeps 0 reserved for "nothing pending".
        if (_requestSequence == 0) _requestSequence = 1;
        _pendingRequestId = _requestSequence;
        int generation = _requestGeneration;
        int requestId = _pendingRequestId;
        _requestCoroutine = ZaltevoRaids.Instance.StartCoroutine(
            RequestUiWithRetry(altar, requestId, generation));
    }

    private static IEnumerator RequestUiWithRetry(RaidAltar altar, int requestId, int generation)
    {
        // Each attempt sends the same request id, so whichever reply arrives first is accepted.
        for (int attempt = 1; attempt <= UiRequestAttempts; attempt++)
        {
            if (!IsRequestCurrent(altar, requestId, generation)) yield break;

            RaidManager.RequestRaidUi(altar, requestId, attempt);
            float elapsed = 0f;
            while (elapsed < UiRequestTimeout)
            {
                if (!IsRequestCurrent(altar, requestId, generation)) yield break;
                // Unscaled time keeps the timeout counting even when the game's time scale is
                // changed.
                elapsed += Time.unscaledDeltaTime;
                yield return null;
            }
        }

        // The failure text appears only if the request is still current after every attempt has
        // run out.
        if (IsRequestCurrent(altar, requestId, generation))
        {
            _descriptionText.text = "Aucune réponse du serveur. Reconnectez-vous si le problème persiste.";
            _requestCoroutine = null;
            Debug.LogWarning($"[ZaltevoRaids] Configuration UI expirée : requête={requestId}.");
        }
    }

    private static bool IsRequestCurrent(RaidAltar altar, int requestId, int generation)
    {
        // The request counts as current only if no cancel or newer request happened, the window
        // still belongs to this altar and is visible, and the altar's network view is still valid.
        if (generation != _requestGeneration || requestId != _pendingRequestId || _currentAltar != altar || !IsVisible())
            return false;
        ZNetView netView = altar != null ? altar.GetZNetView() : null;
        return netView != null && netView.IsValid();
    }

    /// <summary>
    /// Stops the retry loop and clears the pending id without touching the generation.
    /// </summary>
    private static void CompletePendingRequest()
    {
        if (_requestCoroutine != null && ZaltevoRaids.Instance != null)
            ZaltevoRaids.Instance.StopCoroutine(_requestCoroutine);
        _requestCoroutine = null;
        _pendingRequestId = 0;
    }

    /// <summary>
    /// Cancelling also advances the generation, so a coroutine that was not stopped still ends at
    /// its next check.
    /// </summary>
    private static void CancelPendingRequest()
    {
        _requestGeneration++;
        CompletePendingRequest();
    }

    /// <summary>
    /// Paths are resolved from the panel root, so the panel must exist before this is called.
    /// </summary>
    static T Find<T>(string path) where T : Component
    {
        Transform t = _panel.transform.Find(path);

        if (t == null)
        {
            Debug.LogError("[ZaltevoRaids] UI élément introuvable : " + path);
            return null;
        }

        T comp = t.GetComponent<T>();

        if (comp == null)
            Debug.LogError("[ZaltevoRaids] UI composant manquant : " + typeof(T).Name + " sur " + path);

        return comp;
    }

    static void FillTrials(List<KeyValuePair<string, RaidTrialConfig>> trials)
    {
        foreach (var pair in trials)
        {
            string trialId = pair.Key;
            RaidTrialConfig trial = pair.Value;

            // Passing false keeps the row's local layout values when it is parented under the
            // list.
            GameObject row = UnityEngine.Object.Instantiate(
                _rowPrefab,
                _trialListRoot,
                false
            );

            row.name = "Trial_" + trialId;

            SetText(row.transform, "TrialName", trial.displayName);
            SetText(row.transform, "TrialDescription", trial.description);
            // Example: an amount of 3 shows "Offrande : 3x " followed by the name returned by
            // RaidManager.GetItemDisplayName.
            SetText(row.transform, "OfferingText", $"Offrande : {trial.requiredAmount}x " + RaidManager.GetItemDisplayName(trial.requiredItem));
            SetText(row.transform, "PlayerLimitText", $"{trial.maxPlayers} joueurs max");

            Button button = row.GetComponent<Button>();

            // A row without a Button is still shown with its texts, but it cannot be selected.
            if (button == null)
            {
                continue;
            }

            button.onClick.RemoveAllListeners();

            // The foreach variables are fresh in each iteration, so each row's handler selects its
            // own trial.
            button.onClick.AddListener(() =>
            {
                SelectTrial(trialId, trial);
            });
        }

        if (trials.Count == 0)
        {
            _descriptionText.text = "Aucune épreuve disponible pour cet autel.";
            _startButton.interactable = false;
        }
    }

    static void ClearRewards()
    {
        if (_rewardListRoot == null)
            return;

        var rewardText = _rewardListRoot.Find("RewardText")?.GetComponent<TMP_Text>();

        if (rewardText != null)
            rewardText.text = "Récompense : sélectionnez une épreuve";
    }

    /// <summary>
    /// Selecting a trial is the only step that enables Start.
    /// </summary>
    static void SelectTrial(string trialId, RaidTrialConfig trial)
    {
        _selectedTrialId = trialId;
        _selectedTrial = trial;

        _titleText.text = trial.displayName;
        _descriptionText.text = trial.description;
        _startButton.interactable = true;

        FillRewards(trial);
    }

    static void FillRewards(RaidTrialConfig trial)
    {
        if (_rewardListRoot == null)
            return;

        var rewardText = _rewardListRoot.Find("RewardText")?.GetComponent<TMP_Text>();

        if (rewardText == null)
        {
            Debug.LogWarning("[ZaltevoRaids] RewardText introuvable.");
            return;
        }

        if (trial.rewards == null || trial.rewards.Count == 0)
        {
            rewardText.text = "Récompense : aucune";
            return;
        }

        List<string> lines = new List<string>();

        // Example: two rewards with amounts 3 and 1 give "Récompense : 3x <prefab>, 1x <prefab>",
        // using the raw prefab names.
        foreach (var reward in trial.rewards)
        {
            lines.Add($"{reward.amount}x {reward.prefab}");
        }

        rewardText.text = "Récompense : " + string.Join(", ", lines);
    }

    static void SetText(Transform root, string childName, string value)
    {
        Transform child = FindDeepChild(root, childName);

        if (child == null)
        {
            Debug.LogWarning("[ZaltevoRaids] Texte introuvable dans row : " + childName);
            return;
        }

        TMP_Text text = child.GetComponent<TMP_Text>();

        if (text == null)
        {
            Debug.LogWarning("[ZaltevoRaids] TMP_Text manquant sur : " + childName);
            return;
        }

        text.text = value;
    }

    static void ClearList(Transform root)
    {
        if (root == null)
            return;

        // Unity's Destroy takes effect at the end of the frame, so the children are still counted
        // until then. New rows are added after them in the same frame.
        for (int i = root.childCount - 1; i >= 0; i--)
            UnityEngine.Object.Destroy(root.GetChild(i).gameObject);
    }
}
