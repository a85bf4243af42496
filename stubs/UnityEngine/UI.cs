// Stand-in for Unity's UnityEngine.UI (uGUI), not Unity's code: Graphic, Image, Selectable/Button with onClick and
// colors, and CanvasGroup and Canvas (namespace UnityEngine, as in Unity), as the project's scripts use them. Nothing is
// drawn; the components keep their state in serialized fields (so prefab clones carry it) and describe themselves to the
// host's `look`.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>Base of everything drawn on a canvas: a tint colour.</summary>
    public abstract class Graphic : MonoBehaviour
    {
        [SerializeField] private Color _color = Color.white;

        public virtual Color color { get => _color; set => _color = value; }

        /// <summary>Shown when active and enabled and no CanvasGroup above fades it out entirely.</summary>
        internal bool IsShown => isActiveAndEnabled && CanvasGroup.EffectiveAlpha(transform) > 0f;
    }

    public class Image : Graphic, IHostView
    {
        [SerializeField] private Sprite _sprite;

        public Sprite sprite { get => _sprite; set => _sprite = value; }

        /// <summary>Only a tinted image is worth a line (e.g. a hover colour); plain white images stay silent.</summary>
        string IHostView.HostView() => IsShown && color != Color.white ? $"(image color {color})" : null;
    }

    [Serializable]
    public struct ColorBlock
    {
        public Color normalColor;
    }

    /// <summary>Base of the interactive controls: interactable (subject to parent CanvasGroups) and colours.</summary>
    public class Selectable : MonoBehaviour
    {
        [SerializeField] private ColorBlock _colors = new ColorBlock { normalColor = Color.white };

        public ColorBlock colors { get => _colors; set => _colors = value; }

        /// <summary>Interactable when no CanvasGroup above forbids interaction.</summary>
        public virtual bool IsInteractable() => CanvasGroup.AllowsInteraction(transform);
    }

    public class Button : Selectable, IPointerClickHandler, IHostView
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] private ButtonClickedEvent _onClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick { get => _onClick; }

        /// <summary>A left click on an active, enabled, interactable button invokes onClick.</summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData != null && eventData.button != PointerEventData.InputButton.Left) return;
            if (!isActiveAndEnabled || !IsInteractable()) return;
            _onClick.Invoke();
        }

        string IHostView.HostView()
        {
            if (!isActiveAndEnabled || CanvasGroup.EffectiveAlpha(transform) <= 0f) return null;
            string line = "[Button";
            if (!IsInteractable()) line += ", not interactable";
            if (colors.normalColor != Color.white) line += $", normal color {colors.normalColor}";
            return line + "]";
        }
    }
}

// CanvasGroup and Canvas live in UnityEngine itself, as in Unity.
namespace UnityEngine
{
    /// <summary>
    /// Fades and locks a whole subtree: alpha multiplies down the hierarchy, interactable=false and blocksRaycasts=false
    /// hold for every child.
    /// </summary>
    public sealed class CanvasGroup : Behaviour, IHostView
    {
        [SerializeField] private float _alpha = 1f;
        [SerializeField] private bool _interactable = true;
        [SerializeField] private bool _blocksRaycasts = true;

        public float alpha { get => _alpha; set => _alpha = Mathf.Clamp01(value); }
        public bool interactable { get => _interactable; set => _interactable = value; }
        public bool blocksRaycasts { get => _blocksRaycasts; set => _blocksRaycasts = value; }

        string IHostView.HostView()
        {
            if (!isActiveAndEnabled || (_alpha >= 1f && _interactable)) return null;
            string line = $"(alpha {_alpha:0.00}";
            if (!_interactable) line += ", not interactable";
            return line + ")";
        }

        /// <summary>Product of the enabled groups' alphas from t up.</summary>
        internal static float EffectiveAlpha(Transform t)
        {
            float alpha = 1f;
            Walk(t, g => { alpha *= g._alpha; return true; });
            return alpha;
        }

        internal static bool AllowsInteraction(Transform t)
        {
            bool allowed = true;
            Walk(t, g => allowed = g._interactable);
            return allowed;
        }

        /// <summary>Visits the enabled groups from t upwards while visit returns true.</summary>
        private static void Walk(Transform t, Func<CanvasGroup, bool> visit)
        {
            for (; t != null; t = t.parent)
            {
                foreach (var group in t.GetComponents<CanvasGroup>())
                {
                    if (group == null || !group.enabled) continue;
                    if (!visit(group)) return;
                }
            }
        }
    }

    /// <summary>Draw order only: a nested canvas with overrideSorting draws by its own sortingOrder.</summary>
    public sealed class Canvas : Behaviour
    {
        [SerializeField] private bool _overrideSorting;
        [SerializeField] private int _sortingOrder;

        public bool overrideSorting { get => _overrideSorting; set => _overrideSorting = value; }
        public int sortingOrder { get => _sortingOrder; set => _sortingOrder = value; }
    }
}
