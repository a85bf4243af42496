/*
 * Keeps a stack of open UI screens found among this object's children, with the top entry as the
 * current screen. Opening a screen disables input on the current one and may hide it, recording
 * that choice in the pushed entry. CloseLast pops the top entry, and once that screen reports its
 * close is complete, it reshows the screen below if it was hidden and makes it interactable again.
 * The object survives scene loads, and lookup by type relies on the cache built in Awake.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Core.UI
{
    [DefaultExecutionOrder(-75)]
    public class UIManager : MonoBehaviour
    {
        [SerializeField] private UIScreen _initialScreen;

        public static UIManager Instance { get; private set; }
        public UIScreen CurrentScreen => _screenStack.Count > 0 ? _screenStack.Peek().Screen : null;

        private readonly List<UIScreen> _allScreens = new();
        private readonly Dictionary<Type, UIScreen> _screenMap = new();
        private readonly Stack<ScreenEntry> _screenStack = new();

        private void Awake()
        {
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
                return;
            }

            Instance = this;
            DontDestroyOnLoad(gameObject);
            CacheScreens();
        }

        private void Start()
        {
            if (_initialScreen != null)
                OpenScreen(_initialScreen, hideCurrent: false);
        }
        
        public void ProcessBackPressed()
        {
            CurrentScreen?.OnBackPressed();
        }

        private void CacheScreens()
        {
            _allScreens.Clear();
            _screenMap.Clear();
            
            // Inactive children are included, and when two screens share a type, the later one
            // found replaces the earlier in _screenMap.
            foreach (var screen in GetComponentsInChildren<UIScreen>(true))
            {
                if (screen == null)
                    continue;

                if(!screen.IsInitialized)
                    screen.Setup(this);
                _allScreens.Add(screen);
                _screenMap[screen.GetType()] = screen;
            }
        }

        public void OpenScreen<T>(bool hideCurrent = true) where T : UIScreen
        {
            if (!_screenMap.TryGetValue(typeof(T), out var screen))
            {
                Debug.LogError($"UIManager: Screen of type {typeof(T).Name} not found in scene.");
                return;
            }

            OpenScreen(screen, hideCurrent);
        }

        public void OpenScreen(UIScreen screen, bool hideCurrent = true)
        {
            if (screen == null)
            {
                Debug.LogWarning("UIManager: Attempted to open a null screen.");
                return;
            }

            // A screen passed by reference may not come from the cache, so it is set up here on
            // first use.
            if(!screen.IsInitialized)
                screen.Setup(this);

            var currentScreen = CurrentScreen;

            // Only the top entry is compared, so a screen lower in the stack can be pushed again.
            if (currentScreen == screen && screen.IsOpen)
                return;

            bool wasHidden = false;

            if (currentScreen != null)
            {
                currentScreen.SetInteractable(false);

                if (hideCurrent)
                {
                    currentScreen.HideTemporarily();
                    wasHidden = true;
                }
            }

            screen.Open();
            // For example, with Menu on top, opening Settings hides Menu and pushes the entry
            // (Settings, true).
            _screenStack.Push(new ScreenEntry(screen, wasHidden));
        }

        public void CloseLast()
        {
            if (_screenStack.Count == 0)
                return;

            // The entry leaves the stack at once, so CurrentScreen already returns the screen
            // below while the close animation runs.
            var closingEntry = _screenStack.Pop();
            var closingScreen = closingEntry.Screen;

            // Wire up the callback — fires when close animation completes
            closingScreen.onCloseComplete += OnClosingComplete;
            closingScreen.Close();

            // Unsubscribes itself so it runs once per close, and it peeks the stack only when the
            // animation ends, so a screen opened in the meantime is the one restored.
            void OnClosingComplete()
            {
                closingScreen.onCloseComplete -= OnClosingComplete;

                if (_screenStack.Count == 0)
                    return;

                var previousEntry = _screenStack.Peek();

                if (closingEntry.WasHidden)
                {
                    previousEntry.Screen.ShowFromHidden();
                }

                previousEntry.Screen.SetInteractable(true);
            }
        }

        private readonly struct ScreenEntry
        {
            public readonly UIScreen Screen;
            public readonly bool WasHidden;

            public ScreenEntry(UIScreen screen, bool wasHidden)
            {
                Screen = screen;
                WasHidden = wasHidden;
            }
        }
    }
}
