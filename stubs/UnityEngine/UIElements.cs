// Stand-in for Unity's UI Toolkit (UnityEngine.UIElements), not Unity's code: only what src/ uses.
// UIDocument builds its rootVisualElement from a VisualTreeAsset (a UXML file) when enabled; a VisualElement tree with
// names, classes, inline display/position, visible, pickingMode, enabled state; Q/Query; callbacks with TrickleDown and
// the pointer/mouse/click events the code registers. There is no styling or layout engine: worldBound is always empty.
// Host side (not Unity's API, marked so below): VisualTreeAsset.FromFile, UIDocument.HostClick, UIDocument's IHostView line.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace UnityEngine.UIElements
{
    public enum DisplayStyle { Flex, None }
    public enum Position { Relative, Absolute }
    public enum PickingMode { Position, Ignore }
    public enum TrickleDown { NoTrickleDown, TrickleDown }

    /// <summary>An inline style value; an unset one reads as the enum's first value (Flex, Relative).</summary>
    public struct StyleEnum<T> : IEquatable<StyleEnum<T>> where T : struct, IConvertible
    {
        public T value;

        public StyleEnum(T v) { value = v; }

        public static implicit operator StyleEnum<T>(T v) => new StyleEnum<T>(v);
        public static bool operator ==(StyleEnum<T> a, StyleEnum<T> b) => a.Equals(b);
        public static bool operator !=(StyleEnum<T> a, StyleEnum<T> b) => !a.Equals(b);
        public bool Equals(StyleEnum<T> other) => EqualityComparer<T>.Default.Equals(value, other.value);
        public override bool Equals(object obj) => obj is StyleEnum<T> other && Equals(other);
        public override int GetHashCode() => value.GetHashCode();
    }

    public interface IStyle
    {
        StyleEnum<DisplayStyle> display { get; set; }
        StyleEnum<Position> position { get; set; }
    }

    internal sealed class InlineStyle : IStyle
    {
        public StyleEnum<DisplayStyle> display { get; set; }
        public StyleEnum<Position> position { get; set; }
    }

    public interface IEventHandler { }

    public delegate void EventCallback<in TEventType>(TEventType evt);

    public abstract class EventBase
    {
        public IEventHandler target { get; internal set; }
    }

    public abstract class EventBase<T> : EventBase where T : EventBase<T>, new() { }

    public abstract class PointerEventBase<T> : EventBase<T> where T : PointerEventBase<T>, new()
    {
        public Vector3 position { get; internal set; }
    }

    public sealed class PointerDownEvent : PointerEventBase<PointerDownEvent> { }
    public sealed class PointerUpEvent : PointerEventBase<PointerUpEvent> { }
    public sealed class ClickEvent : PointerEventBase<ClickEvent> { }
    public sealed class MouseDownEvent : EventBase<MouseDownEvent> { }

    public class VisualElement : IEventHandler
    {
        private readonly List<VisualElement> _children = new List<VisualElement>();
        private readonly HashSet<string> _classes = new HashSet<string>();
        private readonly InlineStyle _style = new InlineStyle();
        private readonly List<Callback> _callbacks = new List<Callback>();
        private VisualElement _hierarchyParent;
        private VisualElement _logicalParent;

        private sealed class Callback
        {
            public Type EventType;
            public Delegate Original;
            public TrickleDown Phase;
            public Action<EventBase> Invoke;
        }

        public string name { get; set; } = string.Empty;
        public VisualElement parent => _logicalParent;
        public IStyle style => _style;
        public bool visible { get; set; } = true;
        public PickingMode pickingMode { get; set; } = PickingMode.Position;
        public bool focusable { get; set; }
        public bool enabledSelf { get; } = true;
        public virtual VisualElement contentContainer => this;
        public int childCount => contentContainer._children.Count;

        /// <summary>No layout engine here: every element has an empty rectangle.</summary>
        public Rect worldBound => new Rect(0f, 0f, 0f, 0f);

        public IEnumerable<VisualElement> Children() => contentContainer._children;
        public void AddToClassList(string className) => _classes.Add(className);
        public bool ClassListContains(string cls) => _classes.Contains(cls);

        /// <summary>Adds to contentContainer (so a ScrollView's items land in its content), as Unity's Add does.</summary>
        internal void Add(VisualElement child)
        {
            contentContainer.HierarchyAdd(child);
            child._logicalParent = this;
        }

        internal void HierarchyAdd(VisualElement child)
        {
            _children.Add(child);
            child._hierarchyParent = this;
            child._logicalParent = this;
        }

        internal VisualElement HierarchyParent => _hierarchyParent;
        internal IReadOnlyList<VisualElement> HierarchyChildren => _children;

        /// <summary>Shown on screen: displayed and visible, and so are all its ancestors.</summary>
        internal bool IsShown()
        {
            for (var e = this; e != null; e = e._hierarchyParent)
                if (e.style.display == DisplayStyle.None || !e.visible) return false;
            return true;
        }

        internal bool IsEnabledInHierarchy()
        {
            for (var e = this; e != null; e = e._hierarchyParent)
                if (!e.enabledSelf) return false;
            return true;
        }

        public void RegisterCallback<TEventType>(EventCallback<TEventType> callback, TrickleDown useTrickleDown = TrickleDown.NoTrickleDown)
            where TEventType : EventBase<TEventType>, new()
        {
            // As in Unity, registering the same callback twice for the same phase has no effect.
            if (_callbacks.Any(c => c.EventType == typeof(TEventType) && c.Phase == useTrickleDown && c.Original.Equals(callback)))
                return;
            _callbacks.Add(new Callback
            {
                EventType = typeof(TEventType),
                Original = callback,
                Phase = useTrickleDown,
                Invoke = e => callback((TEventType)e)
            });
        }

        public void UnregisterCallback<TEventType>(EventCallback<TEventType> callback, TrickleDown useTrickleDown = TrickleDown.NoTrickleDown)
            where TEventType : EventBase<TEventType>, new()
        {
            _callbacks.RemoveAll(c => c.EventType == typeof(TEventType) && c.Phase == useTrickleDown && c.Original.Equals(callback));
        }

        /// <summary>
        /// Dispatches as Unity does: trickle-down callbacks from the root to the target's parent, then the target's own
        /// callbacks (trickle-down ones first), then bubble-up callbacks from the parent back to the root.
        /// </summary>
        internal static void Dispatch(EventBase evt, VisualElement target)
        {
            evt.target = target;
            var ancestors = new List<VisualElement>();
            for (var e = target._hierarchyParent; e != null; e = e._hierarchyParent)
                ancestors.Add(e);

            for (int i = ancestors.Count - 1; i >= 0; i--)
                ancestors[i].InvokeCallbacks(evt, TrickleDown.TrickleDown);
            target.InvokeCallbacks(evt, TrickleDown.TrickleDown);
            target.InvokeCallbacks(evt, TrickleDown.NoTrickleDown);
            foreach (var ancestor in ancestors)
                ancestor.InvokeCallbacks(evt, TrickleDown.NoTrickleDown);
        }

        private void InvokeCallbacks(EventBase evt, TrickleDown phase)
        {
            var type = evt.GetType();
            foreach (var c in _callbacks.Where(c => c.EventType == type && c.Phase == phase).ToList())
            {
                try { c.Invoke(evt); }
                catch (Exception ex) { Debug.LogException(ex); }
            }
        }
    }

    public class TextElement : VisualElement
    {
        public string text { get; set; } = string.Empty;
    }

    public class Label : TextElement { }

    public class Button : TextElement
    {
        private bool _pressed;

        public event Action clicked;

        /// <summary>Like Unity's Clickable: a press that reached the button, then its release, fires clicked.</summary>
        public Button()
        {
            RegisterCallback<PointerDownEvent>(evt => _pressed = true);
            RegisterCallback<PointerUpEvent>(evt =>
            {
                if (!_pressed) return;
                _pressed = false;
                clicked?.Invoke();
            });
        }
    }

    public class Slider : VisualElement { }
    public class SliderInt : VisualElement { }
    public class DropdownField : VisualElement { }
    public class TextField : VisualElement { }
    public class Toggle : VisualElement { }

    /// <summary>Children go into contentContainer, inside contentViewport, inside the content-and-scroller container.</summary>
    public class ScrollView : VisualElement
    {
        private readonly VisualElement _contentContainer;

        public VisualElement contentViewport { get; }
        public override VisualElement contentContainer => _contentContainer;

        public ScrollView()
        {
            var contentAndScroller = new VisualElement { name = "unity-content-and-vertical-scroll-container" };
            contentAndScroller.AddToClassList("unity-scroll-view__content-and-vertical-scroll-container");
            contentViewport = new VisualElement { name = "unity-content-viewport" };
            contentViewport.AddToClassList("unity-scroll-view__content-viewport");
            _contentContainer = new VisualElement { name = "unity-content-container" };
            _contentContainer.AddToClassList("unity-scroll-view__content-container");
            HierarchyAdd(contentAndScroller);
            contentAndScroller.HierarchyAdd(contentViewport);
            contentViewport.HierarchyAdd(_contentContainer);
        }
    }

    public struct UQueryBuilder<T> where T : VisualElement
    {
        private readonly VisualElement _root;
        private readonly string _name;
        private readonly string _className;

        internal UQueryBuilder(VisualElement root, string name, string className)
        {
            _root = root;
            _name = name;
            _className = className;
        }

        public void ForEach(Action<T> funcCall)
        {
            foreach (var e in UQueryExtensions.Matches<T>(_root, _name, _className).ToList())
                funcCall(e);
        }
    }

    /// <summary>Queries walk the element itself and all its descendants (internal parts too), depth first.</summary>
    public static class UQueryExtensions
    {
        public static VisualElement Q(this VisualElement e, string name = null, string className = null)
            => Matches<VisualElement>(e, name, className).FirstOrDefault();

        public static T Q<T>(this VisualElement e, string name = null, string className = null) where T : VisualElement
            => Matches<T>(e, name, className).FirstOrDefault();

        public static UQueryBuilder<T> Query<T>(this VisualElement e, string name = null, string className = null) where T : VisualElement
            => new UQueryBuilder<T>(e, name, className);

        internal static IEnumerable<T> Matches<T>(VisualElement e, string name, string className) where T : VisualElement
        {
            if (e is T match && (name == null || e.name == name) && (className == null || e.ClassListContains(className)))
                yield return match;
            foreach (var child in e.HierarchyChildren.ToList())
                foreach (var m in Matches<T>(child, name, className))
                    yield return m;
        }
    }

    /// <summary>A parsed UXML file; each UIDocument build makes a fresh element tree from it.</summary>
    public class VisualTreeAsset : ScriptableObject
    {
        private XElement _uxml;

        /// <summary>Host API, not Unity's (Unity imports .uxml files as assets): reads a UXML file.</summary>
        public static VisualTreeAsset FromFile(string path)
        {
            var asset = ScriptableObject.CreateInstance<VisualTreeAsset>();
            asset.name = Path.GetFileNameWithoutExtension(path);
            asset._uxml = XDocument.Load(path).Root;
            return asset;
        }

        internal void CloneTree(VisualElement target)
        {
            foreach (var child in _uxml.Elements())
                Build(child, target);
        }

        private void Build(XElement xml, VisualElement parent)
        {
            var typeName = xml.Name.LocalName;
            var type = typeof(VisualElement).Assembly.GetType("UnityEngine.UIElements." + typeName);
            if (type == null || !typeof(VisualElement).IsAssignableFrom(type))
            {
                Debug.LogError($"[VisualTreeAsset] {name}: unknown element <{typeName}>");
                return;
            }

            var element = (VisualElement)Activator.CreateInstance(type);
            foreach (var attr in xml.Attributes().Where(a => !a.IsNamespaceDeclaration))
            {
                switch (attr.Name.LocalName)
                {
                    case "name": element.name = attr.Value; break;
                    case "text" when element is TextElement textElement: textElement.text = attr.Value; break;
                    case "class":
                        foreach (var cls in attr.Value.Split(' ', StringSplitOptions.RemoveEmptyEntries))
                            element.AddToClassList(cls);
                        break;
                    case "picking-mode": element.pickingMode = Enum.Parse<PickingMode>(attr.Value, true); break;
                    case "style": ApplyInlineStyle(element, attr.Value); break;
                }
            }

            parent.Add(element);
            foreach (var child in xml.Elements())
                Build(child, element);
        }

        /// <summary>Only display and position are read; other properties are layout, which is not modelled.</summary>
        private static void ApplyInlineStyle(VisualElement element, string css)
        {
            foreach (var declaration in css.Split(';', StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = declaration.Split(':', 2);
                if (parts.Length != 2) continue;
                var value = parts[1].Trim();
                switch (parts[0].Trim())
                {
                    case "display": element.style.display = Enum.Parse<DisplayStyle>(value, true); break;
                    case "position": element.style.position = Enum.Parse<Position>(value, true); break;
                }
            }
        }
    }

    public class PanelTextSettings : ScriptableObject { }

    public class PanelSettings : ScriptableObject
    {
        [SerializeField] private PanelTextSettings _textSettings;

        public PanelTextSettings textSettings
        {
            get => _textSettings;
            set => _textSettings = value;
        }
    }

    /// <summary>The text job system's switch that the startup workarounds turn off by reflection.</summary>
    internal static class UITKTextJobSystem
    {
        internal static bool enabled { get; set; } = true;
    }

    /// <summary>
    /// Builds rootVisualElement from visualTreeAsset each time it is enabled (a new tree; the old one is dropped on
    /// disable). Runs before default-order scripts, so their OnEnable finds the tree, as in Unity.
    /// </summary>
    [DefaultExecutionOrder(-100)]
    public sealed class UIDocument : MonoBehaviour, IHostView
    {
        private static readonly List<UIDocument> _enabledDocuments = new List<UIDocument>();

        [SerializeField] private PanelSettings _panelSettings;
        [SerializeField] private VisualTreeAsset _visualTreeAsset;
        [SerializeField] private float _sortingOrder;

        private VisualElement _rootVisualElement;

        public PanelSettings panelSettings
        {
            get => _panelSettings;
            set => _panelSettings = value;
        }

        /// <summary>Setting it on an enabled document rebuilds the tree, as Unity does.</summary>
        public VisualTreeAsset visualTreeAsset
        {
            get => _visualTreeAsset;
            set
            {
                _visualTreeAsset = value;
                if (_rootVisualElement != null) BuildTree();
            }
        }

        public float sortingOrder
        {
            get => _sortingOrder;
        }

        public VisualElement rootVisualElement => _rootVisualElement;

        private void OnEnable()
        {
            BuildTree();
            _enabledDocuments.Add(this);
        }

        private void OnDisable()
        {
            _enabledDocuments.Remove(this);
            _rootVisualElement = null;
        }

        private void BuildTree()
        {
            _rootVisualElement = new VisualElement { name = gameObject.name + "-container" };
            if (_visualTreeAsset != null)
                _visualTreeAsset.CloneTree(_rootVisualElement);
        }

        /// <summary>
        /// Host API, not Unity's: clicks the first shown, enabled element with this name, searching the enabled documents
        /// from the highest sortingOrder down. The pick honours pickingMode (an Ignore element passes the click to its
        /// nearest pickable ancestor). Sends PointerDown, MouseDown and PointerUp (a Button fires clicked on the release),
        /// then ClickEvent. Returns false if no such element is shown or nothing there takes the pick.
        /// </summary>
        public static bool HostClick(string elementName)
        {
            VisualElement element = null;
            foreach (var doc in _enabledDocuments.OrderByDescending(d => d._sortingOrder).ToList())
            {
                if (doc._rootVisualElement == null) continue;
                element = UQueryExtensions.Matches<VisualElement>(doc._rootVisualElement, elementName, null)
                    .FirstOrDefault(e => e.IsShown() && e.IsEnabledInHierarchy());
                if (element != null) break;
            }

            if (element == null)
            {
                Debug.Log($"[UIDocument] No shown, enabled element named '{elementName}' to click");
                return false;
            }

            var target = element;
            while (target != null && target.pickingMode == PickingMode.Ignore)
                target = target.HierarchyParent;
            if (target == null)
            {
                Debug.Log($"[UIDocument] '{elementName}' and its ancestors ignore picking; the click reaches nothing");
                return false;
            }

            var position = new Vector3(target.worldBound.center.x, target.worldBound.center.y, 0f);
            VisualElement.Dispatch(new PointerDownEvent { position = position }, target);
            VisualElement.Dispatch(new MouseDownEvent(), target);
            VisualElement.Dispatch(new PointerUpEvent { position = position }, target);
            VisualElement.Dispatch(new ClickEvent { position = position }, target);
            return true;
        }

        /// <summary>Host view, not Unity's: the document's shown texts and controls, e.g. [Button PlayButton "Play"].</summary>
        string IHostView.HostView()
        {
            if (!isActiveAndEnabled || _rootVisualElement == null || !_rootVisualElement.IsShown())
                return null;

            var line = new StringBuilder($"UIDocument {name}:");
            foreach (var e in UQueryExtensions.Matches<VisualElement>(_rootVisualElement, null, null))
            {
                if (e.GetType() == typeof(VisualElement) || !e.IsShown()) continue;
                line.Append($" [{e.GetType().Name} {e.name}");
                if (e is TextElement textElement) line.Append($" \"{textElement.text}\"");
                if (!e.IsEnabledInHierarchy()) line.Append(" disabled");
                line.Append(']');
            }
            return line.ToString();
        }
    }
}
