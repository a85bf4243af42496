using UnityEngine;
using UnityEngine.Video;
using UnityEngine.SceneManagement;
using UnityEngine.InputSystem;

public class SplashScreenController : MonoBehaviour
{
    [SerializeField] private VideoPlayer _videoPlayer;
    [SerializeField] private string _nextSceneName = "MainMenu";
    [SerializeField] private bool _skipOnAnyKey = true;

    private bool _isLoading;

    private void Start()
    {
        _videoPlayer.loopPointReached += OnVideoFinished;
    }

    private void Update()
    {
        // Each device can be absent, so every check guards against a null current device before
        // reading its press state.
        if (_skipOnAnyKey && 
            (Keyboard.current != null && Keyboard.current.anyKey.wasPressedThisFrame || 
             Mouse.current != null && Mouse.current.leftButton.wasPressedThisFrame ||
             Touchscreen.current != null && Touchscreen.current.primaryTouch.press.wasPressedThisFrame))
        {
            LoadNextScene();
        }
    }

    private void OnVideoFinished(VideoPlayer vp)
    {
        LoadNextScene();
    }

    private void LoadNextScene()
    {
        // Input and video end can both fire, and input can fire on several frames before the scene
        // unloads; the flag keeps the load to one call.
        if (_isLoading) return;
        _isLoading = true;
        // Unhooked first so the end event cannot call back during the scene change.
        _videoPlayer.loopPointReached -= OnVideoFinished;
        
        SceneManager.LoadScene(_nextSceneName);
    }
}
