/*
 * Keeps the inventory weight panel at a fixed horizontal position. A postfix on InventoryGui.Awake
 * adds a small component to the weight text's object. While that component is enabled, it sets the
 * parent panel's anchored x to 40 before each canvas render and keeps the current y.
 */
using HarmonyLib;
using TMPro;
using UnityEngine;

namespace QuanoDex
{
    /// <summary>
    /// Place horizontalement le panneau du poids de l'inventaire à une position fixe,
    /// juste avant chaque rendu des canvas.
    /// </summary>
    internal static class WeightPanelFix
    {
        const float WeightPanelX = 40f;

        [HarmonyPatch]
        static class InventoryGui_Awake_Patch
        {
            static System.Reflection.MethodBase TargetMethod()
            {
                // Awake is looked up by name through AccessTools rather than by nameof.
                return AccessTools.Method(typeof(InventoryGui), "Awake");
            }

            static void Postfix(InventoryGui __instance)
            {
                if (__instance?.m_weight == null)
                    return;

                // The component is added only if it is not already there, so a repeated Awake does
                // not stack subscriptions.
                if (__instance.m_weight.GetComponent<ZaltevoWeightPanelOffset>() == null)
                    __instance.m_weight.gameObject.AddComponent<ZaltevoWeightPanelOffset>();
            }
        }

        sealed class ZaltevoWeightPanelOffset : MonoBehaviour
        {
            TMP_Text _text;

            void Awake()
            {
                _text = GetComponent<TMP_Text>();
            }

            void OnEnable()
            {
                // Subscribing only while enabled means the position is reapplied on every render
                // only while the weight text is active.
                Canvas.willRenderCanvases += Apply;
            }

            void OnDisable()
            {
                Canvas.willRenderCanvases -= Apply;
            }

            void OnDestroy()
            {
                // Unsubscribing in OnDestroy as well as OnDisable is harmless, since removing a
                // handler that is not registered has no effect.
                Canvas.willRenderCanvases -= Apply;
            }

            void Apply()
            {
                if (_text == null)
                    return;

                // The component moves the weight text's parent panel, not the text itself.
                Transform panel = _text.transform.parent;
                if (panel == null)
                    return;

                RectTransform rect = panel.GetComponent<RectTransform>();
                if (rect == null)
                    return;

                // Only x is overwritten; y is read back so vertical placement stays as the game
                // set it.
                rect.anchoredPosition =
                    new Vector2(WeightPanelX, rect.anchoredPosition.y);
            }
        }
    }
}
