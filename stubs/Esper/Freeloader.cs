// Stand-in for the Esper Freeloader asset (loading screen), not its code: a kept LoadingScreen that
// shows while it waits for every LoadingProgressTracker to reach 100, loads the scene through
// SceneManager, hides and invokes onComplete. Written from what SceneLoader and the Freeloader Demo call.
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace Esper.Freeloader
{
    /// <summary>
    /// One process the loading screen waits for: its progress runs from 0 to 100.
    /// </summary>
    public class LoadingProgressTracker
    {
        private readonly Func<float> _progress;

        public LoadingProgressTracker(string description, Func<float> progress)
        {
            Description = description;
            _progress = progress;
        }

        public string Description { get; }

        public float Progress => _progress();
    }

    /// <summary>
    /// Kept across scenes. While loading, the optional panel is active and the host's look shows the
    /// current process and its progress.
    /// </summary>
    public class LoadingScreen : MonoBehaviour, IHostView
    {
        public static LoadingScreen Instance { get; private set; }

        // Shown while loading, hidden otherwise (optional)
        [SerializeField] private GameObject _panel;

        public UnityEvent onComplete = new UnityEvent();

        public bool IsLoading { get; private set; }

        private LoadingProgressTracker[] _trackers = Array.Empty<LoadingProgressTracker>();
        private string _target;

        private void Awake()
        {
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
                return;
            }

            Instance = this;
            DontDestroyOnLoad(gameObject);
            SetShown(false);
        }

        private void OnDestroy()
        {
            if (Instance == this)
                Instance = null;
        }

        public void Load(string sceneName)
        {
            Load(sceneName, Array.Empty<LoadingProgressTracker>());
        }

        public void Load(int buildIndex)
        {
            if (!Begin($"build index {buildIndex}", Array.Empty<LoadingProgressTracker>())) return;
            StartCoroutine(Run(() => SceneManager.LoadScene(buildIndex)));
        }

        public void Load(string sceneName, params LoadingProgressTracker[] trackers)
        {
            if (!Begin($"'{sceneName}'", trackers)) return;
            StartCoroutine(Run(() => SceneManager.LoadScene(sceneName)));
        }

        private bool Begin(string target, LoadingProgressTracker[] trackers)
        {
            if (IsLoading)
            {
                Debug.LogWarning($"[LoadingScreen] Already loading {_target}; load of {target} ignored.");
                return false;
            }

            IsLoading = true;
            _target = target;
            _trackers = trackers;
            SetShown(true);
            Debug.Log($"[LoadingScreen] Loading {target} ({trackers.Length} process(es)).");
            return true;
        }

        private IEnumerator Run(Action loadScene)
        {
            // The screen is up for at least one frame before anything is loaded.
            yield return null;

            while (!AllDone())
                yield return null;

            Debug.Log($"[LoadingScreen] Processes done, loading scene {_target}.");
            loadScene();

            // The scene changes at the end of this frame; the next step runs in the new scene.
            yield return null;

            SetShown(false);
            IsLoading = false;
            _trackers = Array.Empty<LoadingProgressTracker>();
            Debug.Log($"[LoadingScreen] Loaded {_target}.");
            onComplete?.Invoke();
        }

        private bool AllDone()
        {
            foreach (LoadingProgressTracker tracker in _trackers)
            {
                if (tracker.Progress < 100f)
                    return false;
            }
            return true;
        }

        private void SetShown(bool shown)
        {
            if (_panel != null)
                _panel.SetActive(shown);
        }

        string IHostView.HostView()
        {
            if (!IsLoading) return null;
            foreach (LoadingProgressTracker tracker in _trackers)
            {
                if (tracker.Progress < 100f)
                    return $"Loading screen: {tracker.Description} {Mathf.Clamp(tracker.Progress, 0f, 100f):0}%";
            }
            return $"Loading screen: loading {_target}";
        }
    }
}
