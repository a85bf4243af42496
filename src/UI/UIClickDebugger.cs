/*
 * Hooks trickle-down pointer and click callbacks onto a UIDocument's root so that each press and
 * click inside that panel is logged with the target's ancestor path and hit-test state. It also
 * offers Inspector context-menu commands that either report picking and visibility state or force
 * elements to be pickable. The document reference is found in OnEnable and its callbacks are
 * removed in OnDisable. The picking-mode and absolute-position commands read that cached
 * reference, so they only work after the component has been enabled. The scene-wide commands look
 * up every UIDocument on their own, including inactive ones, and set picking mode to Position and
 * focusable to true on buttons, sliders, dropdowns, text fields and scroll view parts.
 */
#nullable enable
using UnityEngine;
using UnityEngine.UIElements;

namespace UI
{
    /// <summary>
    /// Debug tool to trace exactly what elements are receiving pointer events
    /// and why clicks might not be reaching interactive elements.
    /// </summary>
    public class UIClickDebugger : MonoBehaviour
    {
        /// <summary>
        /// Master switch for all four event callbacks. The context-menu commands log whatever this
        /// is set to.
        /// </summary>
        [Header("Settings")]
        [SerializeField] private bool _enableLogging = true;
        /// <summary>
        /// Adds PointerUp and MouseDown logging on top of the PointerDown and Click logging, which
        /// depends only on _enableLogging.
        /// </summary>
        [SerializeField] private bool _logAllPointerEvents = false;

        /// <summary>
        /// Filled in OnEnable and read by OnDisable and by the two commands that scan a single
        /// document. It stays null if no UIDocument is found on this object or its parents.
        /// </summary>
        private UIDocument? _uiDocument;

        private void OnEnable()
        {
            _uiDocument = GetComponent<UIDocument>();
            if (_uiDocument == null)
            {
                // Passing true also accepts a UIDocument on an inactive parent, so the debugger
                // can sit on a child object of the document.
                _uiDocument = GetComponentInParent<UIDocument>(true);
            }

            // If the root does not exist yet when the component is enabled, no callbacks are
            // registered and nothing is logged until the component is disabled and enabled again.
            if (_uiDocument != null && _uiDocument.rootVisualElement != null)
            {
                RegisterCallbacks(_uiDocument.rootVisualElement);
            }
        }

        /// <summary>
        /// Unregistration reads the same cached root as OnEnable. If the document's root has been
        /// replaced in the meantime, the old root keeps its callbacks.
        /// </summary>
        private void OnDisable()
        {
            if (_uiDocument != null && _uiDocument.rootVisualElement != null)
            {
                UnregisterCallbacks(_uiDocument.rootVisualElement);
            }
        }

        /// <summary>
        /// Registering in the trickle-down phase means the root sees each event before the target
        /// does. The log line is written even if the target later stops propagation.
        /// </summary>
        private void RegisterCallbacks(VisualElement root)
        {
            // Use TrickleDown to see events FIRST (before they reach target)
            root.RegisterCallback<PointerDownEvent>(OnPointerDown, TrickleDown.TrickleDown);
            root.RegisterCallback<PointerUpEvent>(OnPointerUp, TrickleDown.TrickleDown);
            root.RegisterCallback<ClickEvent>(OnClick, TrickleDown.TrickleDown);
            root.RegisterCallback<MouseDownEvent>(HandleMouseDown, TrickleDown.TrickleDown);
        }

        /// <summary>
        /// Each call must pass the same TrickleDown phase used at registration, or the callback is
        /// not matched and is left attached.
        /// </summary>
        private void UnregisterCallbacks(VisualElement root)
        {
            root.UnregisterCallback<PointerDownEvent>(OnPointerDown, TrickleDown.TrickleDown);
            root.UnregisterCallback<PointerUpEvent>(OnPointerUp, TrickleDown.TrickleDown);
            root.UnregisterCallback<ClickEvent>(OnClick, TrickleDown.TrickleDown);
            root.UnregisterCallback<MouseDownEvent>(HandleMouseDown, TrickleDown.TrickleDown);
        }

        /// <summary>
        /// Logs the state that decides whether an element can be hit. For example, a PickingMode of
        /// Ignore, Visible false or EnabledSelf false on the target each show up in this line.
        /// </summary>
        private void OnPointerDown(PointerDownEvent evt)
        {
            if (!_enableLogging)
                return;

            // The target can be a non-VisualElement event handler, in which case the cast gives
            // null, the path prints as "(null)" and every property prints empty.
            var target = evt.target as VisualElement;
            Debug.Log($"[UIClickDebugger] PointerDown on: {GetElementPath(target)}\n" +
                      $"  Position: {evt.position}\n" +
                      $"  PickingMode: {target?.pickingMode}\n" +
                      $"  Visible: {target?.visible}\n" +
                      $"  Display: {target?.style.display.value}\n" +
                      $"  EnabledSelf: {target?.enabledSelf}");
        }

        /// <summary>
        /// Only runs when both _enableLogging and _logAllPointerEvents are true.
        /// </summary>
        private void OnPointerUp(PointerUpEvent evt)
        {
            if (!_enableLogging || !_logAllPointerEvents)
                return;

            var target = evt.target as VisualElement;
            Debug.Log($"[UIClickDebugger] PointerUp on: {GetElementPath(target)}");
        }

        /// <summary>
        /// A ClickEvent is only raised after a press and release on the same element, so seeing
        /// PointerDown without a CLICK line shows that the click never completed on one target.
        /// </summary>
        private void OnClick(ClickEvent evt)
        {
            if (!_enableLogging)
                return;

            var target = evt.target as VisualElement;
            Debug.Log($"[UIClickDebugger] <color=green>CLICK</color> on: {GetElementPath(target)}\n" +
                      $"  Type: {target?.GetType().Name}\n" +
                      $"  PickingMode: {target?.pickingMode}\n" +
                      $"  Visible: {target?.visible}\n" +
                      $"  EnabledSelf: {target?.enabledSelf}");
        }

        /// <summary>
        /// Like OnPointerUp, this is gated by both flags. It reports the legacy mouse event that
        /// goes along with the pointer event.
        /// </summary>
        private void HandleMouseDown(MouseDownEvent evt)
        {
            if (!_enableLogging || !_logAllPointerEvents)
                return;

            var target = evt.target as VisualElement;
            Debug.Log($"[UIClickDebugger] MouseDown on: {GetElementPath(target)}");
        }

        /// <summary>
        /// Builds a slash-separated path from at most five ancestors above the element down to the
        /// element itself. For example, a button "Play" inside "Menu" inside an unnamed root gives
        /// "VisualElement/Menu/Play" if the root is a plain VisualElement. Deeper ancestors are
        /// dropped.
        /// </summary>
        private string GetElementPath(VisualElement? element)
        {
            if (element == null)
                return "(null)";

            var name = element.name ?? element.GetType().Name;
            var parent = element.parent;
            int depth = 0;

            // Each pass puts one ancestor's name in front, or its type name when the name is null
            // or empty. The depth cap stops after five ancestors.
            while (parent != null && depth < 5)
            {
                var parentName = !string.IsNullOrEmpty(parent.name) ? parent.name : parent.GetType().Name;
                name = $"{parentName}/{name}";
                parent = parent.parent;
                depth++;
            }

            return name;
        }

        /// <summary>
        /// Call this from the Inspector context menu to analyze picking modes.
        /// </summary>
        [ContextMenu("Debug/Analyze Picking Modes")]
        private void AnalyzePickingModes()
        {
            if (_uiDocument == null || _uiDocument.rootVisualElement == null)
            {
                Debug.LogWarning("No UIDocument found");
                return;
            }

            Debug.Log("=== Analyzing Picking Modes ===");
            AnalyzeElement(_uiDocument.rootVisualElement, 0);
        }

        /// <summary>
        /// Walks the tree depth-first and logs only the built-in interactive control types. Each
        /// line is indented two spaces per level, so a button three levels down gets six spaces.
        /// </summary>
        private void AnalyzeElement(VisualElement element, int depth)
        {
            // Children below depth 10 are not visited. The root is depth 0, so eleven levels are
            // scanned at most.
            if (depth > 10)
                return;

            var indent = new string(' ', depth * 2);
            // Subclasses of these controls match too. Custom clickable elements that do not derive
            // from one of these types are never reported.
            var isInteractive = element is Button || element is Slider ||
                                element is SliderInt || element is DropdownField ||
                                element is TextField || element is Toggle;

            if (isInteractive)
            {
                // Only the control's own picking mode is checked. An ancestor or an inner part set
                // to Ignore is not flagged.
                var pickingInfo = element.pickingMode == PickingMode.Ignore ? " <-- PROBLEM: Ignore mode!" : "";
                Debug.Log($"{indent}[{element.GetType().Name}] {element.name} - PickingMode: {element.pickingMode}{pickingInfo}");
            }

            foreach (var child in element.Children())
            {
                AnalyzeElement(child, depth + 1);
            }
        }

        /// <summary>
        /// Check for elements with absolute position that might be blocking clicks.
        /// </summary>
        [ContextMenu("Debug/Check for Overlapping Elements")]
        private void CheckForOverlappingElements()
        {
            if (_uiDocument == null || _uiDocument.rootVisualElement == null)
            {
                Debug.LogWarning("No UIDocument found");
                return;
            }

            Debug.Log("=== Checking for Overlapping Elements ===");

            var root = _uiDocument.rootVisualElement;

            // Check for elements with absolute positioning
            CheckOverlap(root, 0);
        }

        /// <summary>
        /// Uses the same depth-first walk and ten-level limit as AnalyzeElement, but reports every
        /// element whose position is absolute, whatever its type.
        /// </summary>
        private void CheckOverlap(VisualElement element, int depth)
        {
            if (depth > 10)
                return;

            // This reads the inline style, so elements made absolute only through a stylesheet are
            // not listed.
            if (element.style.position == Position.Absolute)
            {
                var indent = new string(' ', depth * 2);
                Debug.Log($"{indent}[ABSOLUTE POSITION] {element.name ?? element.GetType().Name} - " +
                          $"Visible: {element.visible}, Display: {element.style.display.value}");
            }

            foreach (var child in element.Children())
            {
                CheckOverlap(child, depth + 1);
            }
        }

        /// <summary>
        /// Debug method to check all UIDocuments in the scene.
        /// </summary>
        [ContextMenu("Debug/Check All UIDocuments")]
        private void CheckAllUIDocuments()
        {
            // Includes inactive GameObjects so that disabled panels are counted and shown as
            // HIDDEN.
            var allDocuments = FindObjectsByType<UIDocument>(FindObjectsInactive.Include, FindObjectsSortMode.None);
            Debug.Log($"=== Found {allDocuments.Length} UIDocuments ===");

            foreach (var doc in allDocuments)
            {
                var root = doc.rootVisualElement;
                var gameObjectActive = doc.gameObject.activeInHierarchy;
                // A document without a root falls back to DisplayStyle.None, not visible and
                // Ignore, so it is reported as HIDDEN and never gets the blocking warning.
                var displayStyle = root?.style.display.value ?? DisplayStyle.None;
                var visible = root?.visible ?? false;
                var pickingMode = root?.pickingMode ?? PickingMode.Ignore;
                var sortingOrder = doc.sortingOrder;
                var panelName = doc.panelSettings != null ? doc.panelSettings.name : "NULL";

                // VISIBLE needs all three: an active GameObject, a visible root and an inline
                // display of Flex.
                var status = gameObjectActive && visible && displayStyle == DisplayStyle.Flex ? "VISIBLE" : "HIDDEN";
                // A visible root in Position mode is hit-tested and can catch pointer events meant
                // for documents behind it, which is why display is not part of this test.
                var warning = pickingMode == PickingMode.Position && gameObjectActive && visible ? " (can block clicks)" : "";

                Debug.Log($"[{status}] {doc.name}\n" +
                          $"  Active: {gameObjectActive}, Visible: {visible}, Display: {displayStyle}\n" +
                          $"  PickingMode: {pickingMode}{warning}\n" +
                          $"  SortingOrder: {sortingOrder}, Panel: {panelName}");
            }
        }

        /// <summary>
        /// Force fix all interactive elements in all UIDocuments.
        /// </summary>
        [ContextMenu("Debug/Force Fix All Interactive Elements")]
        private void ForceFixAllInteractiveElements()
        {
            // Applies to every document, active or not, and changes live elements, not the UXML
            // assets.
            var allDocuments = FindObjectsByType<UIDocument>(FindObjectsInactive.Include, FindObjectsSortMode.None);
            int fixedCount = 0;

            foreach (var doc in allDocuments)
            {
                if (doc.rootVisualElement == null)
                    continue;

                // Fix all buttons
                doc.rootVisualElement.Query<Button>().ForEach(button =>
                {
                    // fixedCount goes up only for buttons whose picking mode actually changed.
                    // Slider, dropdown and scroll view changes are not counted in the final total.
                    if (button.pickingMode != PickingMode.Position)
                    {
                        button.pickingMode = PickingMode.Position;
                        fixedCount++;
                    }
                    // Focusable is set on every button, even ones whose picking mode was already
                    // correct.
                    button.focusable = true;
                });

                // Fix all sliders
                doc.rootVisualElement.Query<Slider>().ForEach(slider =>
                {
                    // The outer control and its inner dragger, tracker and drag container each
                    // need Position, because hit testing looks at the element under the pointer.
                    slider.pickingMode = PickingMode.Position;
                    slider.focusable = true;
                    FixSliderInternal(slider);
                });

                doc.rootVisualElement.Query<SliderInt>().ForEach(slider =>
                {
                    slider.pickingMode = PickingMode.Position;
                    slider.focusable = true;
                    FixSliderInternal(slider);
                });

                // Fix all dropdowns
                doc.rootVisualElement.Query<DropdownField>().ForEach(dropdown =>
                {
                    dropdown.pickingMode = PickingMode.Position;
                    dropdown.focusable = true;

                    // Q with a null name returns only the first element that has this class, so
                    // only one inner input per dropdown is changed.
                    var input = dropdown.Q(null, "unity-base-popup-field__input");
                    if (input != null)
                    {
                        input.pickingMode = PickingMode.Position;
                    }
                });

                // Fix all scrollviews and their contents
                doc.rootVisualElement.Query<ScrollView>().ForEach(scroll =>
                {
                    // Sets the scroll view and both of its inner containers, since any of them in
                    // Ignore mode changes which element is hit.
                    scroll.pickingMode = PickingMode.Position;
                    scroll.contentContainer.pickingMode = PickingMode.Position;
                    scroll.contentViewport.pickingMode = PickingMode.Position;
                });
            }

            Debug.Log($"=== Fixed {fixedCount} elements across {allDocuments.Length} UIDocuments ===");
        }

        /// <summary>
        /// Each lookup takes only the first element with the given class and silently skips parts
        /// that are not there. The inline input field is not touched here, unlike in
        /// DeepFixElement.
        /// </summary>
        private void FixSliderInternal(VisualElement slider)
        {
            var dragger = slider.Q(null, "unity-base-slider__dragger");
            if (dragger != null)
                dragger.pickingMode = PickingMode.Position;

            var tracker = slider.Q(null, "unity-base-slider__tracker");
            if (tracker != null)
                tracker.pickingMode = PickingMode.Position;

            var dragContainer = slider.Q(null, "unity-base-slider__drag-container");
            if (dragContainer != null)
                dragContainer.pickingMode = PickingMode.Position;
        }

        /// <summary>
        /// Inspect ScrollView contents and their elements.
        /// </summary>
        [ContextMenu("Debug/Inspect ScrollView Contents")]
        private void InspectScrollViewContents()
        {
            // Only reports and changes nothing. Inactive documents are found here but skipped by
            // the activeInHierarchy check below.
            var allDocuments = FindObjectsByType<UIDocument>(FindObjectsInactive.Include, FindObjectsSortMode.None);

            foreach (var doc in allDocuments)
            {
                if (doc.rootVisualElement == null || !doc.gameObject.activeInHierarchy)
                    continue;

                doc.rootVisualElement.Query<ScrollView>().ForEach(scroll =>
                {
                    // Only the scroll view's own visible flag is checked. Hidden ancestors do not
                    // cause it to be skipped.
                    if (!scroll.visible)
                        return;

                    Debug.Log($"=== ScrollView in {doc.name} ===");
                    Debug.Log($"  ScrollView bounds: {scroll.worldBound}");
                    Debug.Log($"  ContentViewport bounds: {scroll.contentViewport.worldBound}");
                    Debug.Log($"  ContentContainer bounds: {scroll.contentContainer.worldBound}");
                    Debug.Log($"  ContentContainer childCount: {scroll.contentContainer.childCount}");

                    int index = 0;
                    foreach (var child in scroll.contentContainer.Children())
                    {
                        var bounds = child.worldBound;
                        // A width or height of zero or less usually means the child has not been
                        // laid out yet or has collapsed, and nothing inside it can be hit.
                        var zeroInfo = bounds.width <= 0 || bounds.height <= 0 ? " <-- ZERO SIZE!" : "";
                        Debug.Log($"  [{index}] {child.name ?? child.GetType().Name}: " +
                                  $"bounds={bounds}, picking={child.pickingMode}{zeroInfo}");

                        // Show interactive elements within
                        var interactives = new System.Collections.Generic.List<string>();
                        child.Query<Button>().ForEach(b => interactives.Add($"Button({b.name})"));
                        child.Query<Slider>().ForEach(s => interactives.Add($"Slider({s.name})"));
                        child.Query<SliderInt>().ForEach(s => interactives.Add($"SliderInt({s.name})"));
                        child.Query<DropdownField>().ForEach(d => interactives.Add($"Dropdown({d.name})"));

                        if (interactives.Count > 0)
                        {
                            Debug.Log($"      Interactive elements: {string.Join(", ", interactives)}");
                        }

                        index++;
                        // Stops after logging eleven children (indexes 0 to 10) and prints a count
                        // of the rest taken from childCount.
                        if (index > 10)
                        {
                            Debug.Log($"  ... and {scroll.contentContainer.childCount - 10} more children");
                            break;
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Deep fix ScrollView items - fix ALL nested interactive elements.
        /// </summary>
        [ContextMenu("Debug/Deep Fix ScrollView Items")]
        private void DeepFixScrollViewItems()
        {
            // Goes through active and inactive documents alike and changes only elements inside
            // ScrollViews.
            var allDocuments = FindObjectsByType<UIDocument>(FindObjectsInactive.Include, FindObjectsSortMode.None);
            int totalFixed = 0;

            foreach (var doc in allDocuments)
            {
                if (doc.rootVisualElement == null)
                    continue;

                doc.rootVisualElement.Query<ScrollView>().ForEach(scroll =>
                {
                    // Fix the scroll view itself
                    scroll.contentViewport.pickingMode = PickingMode.Position;
                    scroll.contentContainer.pickingMode = PickingMode.Position;

                    // Fix internal scroll view parts
                    var scrollerContainer = scroll.Q(null, "unity-scroll-view__content-and-vertical-scroll-container");
                    // Looks up just the first element with this class. When it is missing, for
                    // example in a horizontal-only layout, the step is skipped.
                    if (scrollerContainer != null)
                        scrollerContainer.pickingMode = PickingMode.Position;

                    // Deep fix ALL content container children
                    foreach (var child in scroll.contentContainer.Children())
                    {
                        // totalFixed counts only these direct children. Nested controls changed by
                        // DeepFixElement are not included.
                        child.pickingMode = PickingMode.Position;
                        totalFixed++;
                        DeepFixElement(child);
                    }
                });
            }

            Debug.Log($"=== Deep fixed {totalFixed} elements in ScrollViews ===");
        }

        /// <summary>
        /// Uses queries that search the whole subtree under the element, so controls nested at any
        /// depth are changed. This also applies to each control's inner parts found by class name.
        /// </summary>
        private void DeepFixElement(VisualElement element)
        {
            // Recursively fix ALL interactive elements inside
            element.Query<Slider>().ForEach(slider =>
            {
                slider.pickingMode = PickingMode.Position;
                slider.focusable = true;

                // Fix ALL slider internal parts
                slider.Query<VisualElement>().ForEach(part =>
                {
                    // Every descendant of the slider with one of these classes is changed, not
                    // just the first match as in FixSliderInternal.
                    if (part.ClassListContains("unity-base-slider__dragger") ||
                        part.ClassListContains("unity-base-slider__tracker") ||
                        part.ClassListContains("unity-base-slider__drag-container") ||
                        part.ClassListContains("unity-base-slider__input"))
                    {
                        part.pickingMode = PickingMode.Position;
                    }
                });
            });

            element.Query<SliderInt>().ForEach(slider =>
            {
                slider.pickingMode = PickingMode.Position;
                slider.focusable = true;

                slider.Query<VisualElement>().ForEach(part =>
                {
                    if (part.ClassListContains("unity-base-slider__dragger") ||
                        part.ClassListContains("unity-base-slider__tracker") ||
                        part.ClassListContains("unity-base-slider__drag-container") ||
                        part.ClassListContains("unity-base-slider__input"))
                    {
                        part.pickingMode = PickingMode.Position;
                    }
                });
            });

            element.Query<DropdownField>().ForEach(dropdown =>
            {
                dropdown.pickingMode = PickingMode.Position;
                dropdown.focusable = true;

                dropdown.Query<VisualElement>().ForEach(part =>
                {
                    // Both the popup-specific input class and the general base-field input class
                    // are matched, so the dropdown's inner field is covered whichever class it
                    // has.
                    if (part.ClassListContains("unity-base-popup-field__input") ||
                        part.ClassListContains("unity-base-popup-field__text") ||
                        part.ClassListContains("unity-base-popup-field__arrow") ||
                        part.ClassListContains("unity-base-field__input"))
                    {
                        part.pickingMode = PickingMode.Position;
                    }
                });
            });

            element.Query<Button>().ForEach(button =>
            {
                button.pickingMode = PickingMode.Position;
                button.focusable = true;
            });

            element.Query<TextField>().ForEach(textField =>
            {
                textField.pickingMode = PickingMode.Position;
                textField.focusable = true;
                // Only the first element with the text field input class is changed.
                var input = textField.Q(null, "unity-text-field__input");
                if (input != null)
                    input.pickingMode = PickingMode.Position;
            });
        }
    }
}
