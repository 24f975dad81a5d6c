/*
 * Extends the TextMesh Pro dropdown to raise OnExpandedStateChange whenever its list opens or
 * closes, and to scroll the open list to the selected item for gamepad users. Update polls
 * IsExpanded each frame against the cached _isExpanded. On the opening transition it caches the
 * list's Scrollbar and DropdownItem children, which exist only while the list is open, and then
 * makes one forced UpdateScroll call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GUIFramework
{
    public class GuiDropdown : TMP_Dropdown {
        public event Action<bool> OnExpandedStateChange;

        private bool _isExpanded;

        protected override void Awake() {
            base.Awake();

            _isExpanded = IsExpanded;
        }

        private List<DropdownItem> _items;
        private Scrollbar m_scroll;

        /// <summary>
        /// Awake seeds _isExpanded, so a dropdown that starts open raises no event on its first
        /// frame; the event carries the new state.
        /// </summary>
        public void Update() {
            if (_isExpanded != IsExpanded) {
                _isExpanded = IsExpanded;
                OnExpandedStateChange?.Invoke(_isExpanded);

                if (_isExpanded) {
                    m_scroll = GetComponentInChildren<Scrollbar>();
                    _items = GetComponentsInChildren<DropdownItem>().ToList();

                    UpdateScroll(true);
                }
            }

            if (_isExpanded) {
                UpdateScroll();
            }
        }

        /// <summary>
        /// Per-frame calls pass no force, so the body below runs only on the expand transition, and
        /// only while a gamepad is active and a movement key is held. Without a scrollbar it
        /// returns at once.
        /// </summary>
        private void UpdateScroll(bool force = false) {
            if (m_scroll == null) {
                return;
            }

            if (force && ZInput.IsGamepadActive() &&
                  (ZInput.GetKey(KeyCode.W) || ZInput.GetKey(KeyCode.A) || ZInput.GetKey(KeyCode.S) || ZInput.GetKey(KeyCode.D) ||
                  ZInput.GetKey(KeyCode.UpArrow) || ZInput.GetKey(KeyCode.DownArrow) || ZInput.GetKey(KeyCode.LeftArrow) || ZInput.GetKey(KeyCode.RightArrow)))
            {
                // Matches the EventSystem's current selection against the cached items; if the
                // selection is not one of them, the scroll position is left alone.
                var selectedItem = _items.Find(item => item.gameObject == UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject);
                if (selectedItem == null) {
                    return;
                }

                // Maps the index onto the scrollbar, top to bottom: with 5 items, index 0 gives 1
                // and index 4 gives 0. A single item stays at the top.
                m_scroll.value = _items.Count > 1 ? 1f - (float)_items.IndexOf(selectedItem) / (_items.Count - 1) : 1f;
            }
        }
    }
}
