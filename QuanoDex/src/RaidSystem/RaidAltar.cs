/*
 * A Unity component for altar pieces: a plain interaction by the local player opens the raid trial
 * window through RaidUI, and destroying the object tells RaidUI the altar is gone. Awake caches
 * the ZNetView, and the id lookup and interaction both check that cached view before using it. The
 * hover name and text come from a "$piece_" localization key built from the prefab name.
 */
using UnityEngine;

namespace QuanoDex.RaidSystem
{
    public class RaidAltar : MonoBehaviour, Hoverable, Interactable
    {
        private ZNetView _zNetView;

        private void Awake()
        {
            _zNetView = GetComponent<ZNetView>();
        }

        /// <summary>
        /// Returns ZDOID.None instead of reading m_uid when the view is missing, invalid or has no
        /// ZDO, so callers get a value they can compare against.
        /// </summary>
        public ZDOID GetAltarId()
        {
            if (_zNetView == null || !_zNetView.IsValid() || _zNetView.GetZDO() == null)
                return ZDOID.None;

            return _zNetView.GetZDO().m_uid;
        }

        public string GetHoverText()
        {
            return Localization.instance.Localize(GetPieceLocalizationKey() + "\n[<color=yellow><b>$KEY_Use</b></color>] Ouvrir les épreuves");
        }

        public string GetHoverName()
        {
            return Localization.instance.Localize(GetPieceLocalizationKey());
        }

        public bool Interact(Humanoid user, bool hold, bool alt)
        {
            // Holding the key, a null user or any user other than Player.m_localPlayer returns
            // false without opening the window.
            if (hold || user == null || user != Player.m_localPlayer)
                return false;

            if (_zNetView == null || !_zNetView.IsValid())
                return false;

            // Passes this altar to RaidUI, which can later read its id, view and prefab name.
            RaidUI.Show(this);
            return true;
        }

        /// <summary>
        /// Runs on destruction so RaidUI can react to this altar no longer being usable.
        /// </summary>
        private void OnDestroy()
        {
            RaidUI.NotifyAltarUnavailable(this);
        }

        /// <summary>
        /// Items used on the altar are always refused.
        /// </summary>
        public bool UseItem(Humanoid user, ItemDrop.ItemData item)
        {
            return false;
        }

        public ZNetView GetZNetView()
        {
            return _zNetView;
        }

        public string GetPrefabName()
        {
            return Utils.GetPrefabName(gameObject);
        }

        private string GetPieceLocalizationKey()
        {
            // The prefab name is also the altar key in the YAML file. Example:
            // "zaltevo_raids_dragon_altar" gives "$piece_zaltevo_raids_dragon_altar".
            string prefabName = GetPrefabName();

            // A blank prefab name falls back to the raven altar's key.
            if (string.IsNullOrWhiteSpace(prefabName))
                return "$piece_" + ZaltevoRaids.RavenAltarPrefabName;

            return "$piece_" + prefabName;
        }
    }
}
