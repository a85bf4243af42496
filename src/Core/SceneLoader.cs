/*
 * Persistent singleton that sends scene changes either through the Freeloader LoadingScreen or
 * straight to SceneManager, raising _onLoadStart and _onLoadComplete around them. On the
 * loading-screen path, OnLoadComplete is subscribed to the screen's onComplete before each load,
 * and it unsubscribes itself before firing _onLoadComplete. The reload methods read the active
 * scene's name and pass it to the matching load method.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Esper.Freeloader;

namespace Core
{
    /// <summary>
    /// An order of -90 runs this Awake ahead of default-order scripts, so Instance is set before
    /// they read it.
    /// </summary>
    [DefaultExecutionOrder(-90)]
    public class SceneLoader : MonoBehaviour
    {
    
        [Header("Freeloader")]
        [SerializeField] private bool _useFreeloaderByDefault = true;

        [Header("Events")]
        [SerializeField] private UnityEvent _onLoadStart;
        [SerializeField] private UnityEvent _onLoadComplete;

        public static SceneLoader Instance { get; private set; }
        /// <summary>
        /// False whenever no LoadingScreen exists, including during an instant load.
        /// </summary>
        public bool IsLoading => LoadingScreen.Instance != null && LoadingScreen.Instance.IsLoading;

        private void Awake()
        {
            // Any later copy destroys itself, so the first instance and its serialized events stay
            // in use.
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
                return;
            }

            Instance = this;
            DontDestroyOnLoad(gameObject);
        }

        public void LoadScene(string sceneName)
        {
            if (string.IsNullOrEmpty(sceneName)) return;
            
            // Only this string overload checks _useFreeloaderByDefault; the build-index and
            // process overloads below use the loading screen whenever it exists.
            if (_useFreeloaderByDefault && LoadingScreen.Instance != null)
            {
                _onLoadStart?.Invoke();
                LoadingScreen.Instance.onComplete.AddListener(OnLoadComplete);
                LoadingScreen.Instance.Load(sceneName);
            }
            else
            {
                LoadSceneInstant(sceneName);
            }
        }

        public void LoadSceneInstant(string sceneName)
        {
            if (string.IsNullOrEmpty(sceneName)) return;

            _onLoadStart?.Invoke();
            SceneManager.LoadScene(sceneName);
            _onLoadComplete?.Invoke();
        }

        public void LoadScene(int buildIndex)
        {
            if (LoadingScreen.Instance != null)
            {
                _onLoadStart?.Invoke();
                LoadingScreen.Instance.onComplete.AddListener(OnLoadComplete); 
                LoadingScreen.Instance.Load(buildIndex);
            }
            else
            {
                SceneManager.LoadScene(buildIndex);
            }
        }

        /// <summary>
        /// The trackers reach only the loading screen; without one, the scene loads directly and
        /// neither event is raised.
        /// </summary>
        public void LoadSceneWithProcesses(string sceneName,params LoadingProgressTracker[] processes)
        {
            if (string.IsNullOrEmpty(sceneName)) return;

            if (LoadingScreen.Instance != null)
            {
                _onLoadStart?.Invoke();
                LoadingScreen.Instance.onComplete.AddListener(OnLoadComplete); 
                LoadingScreen.Instance.Load(sceneName, processes);
            }
            else
            {
                SceneManager.LoadScene(sceneName);
            }
        }
        
        private void OnLoadComplete()
        {
            LoadingScreen.Instance?.onComplete.RemoveListener(OnLoadComplete);
            _onLoadComplete?.Invoke();
        }
    
        public void ReloadCurrentScene()
        {
            string currentScene = SceneManager.GetActiveScene().name;
            LoadScene(currentScene);
        }

        public void ReloadCurrentSceneInstant()
        {
            string currentScene = SceneManager.GetActiveScene().name;
            LoadSceneInstant(currentScene);
        }
    }
}
