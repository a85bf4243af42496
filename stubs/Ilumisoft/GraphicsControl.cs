// Stand-in for Ilumisoft's Graphics Control asset, not its code: GraphicSettingsManager loads a few
// graphics settings (resolution, full screen, vSync, quality level) from PlayerPrefs, applies them to
// the engine stand-in's Screen and QualitySettings, and saves them back. Written from what
// Core.Data.GraphicsPersistenceFixer calls (by reflection).
using UnityEngine;

namespace Ilumisoft.GraphicsControl
{
    public class GraphicSettingsManager : MonoBehaviour
    {
        private const string WidthKey = "GraphicsControl.Width";
        private const string HeightKey = "GraphicsControl.Height";
        private const string FullScreenKey = "GraphicsControl.FullScreen";
        private const string VSyncKey = "GraphicsControl.VSync";
        private const string QualityKey = "GraphicsControl.Quality";

        [SerializeField] private int _width;
        [SerializeField] private int _height;
        [SerializeField] private bool _fullScreen;
        [SerializeField] private bool _vSync;
        [SerializeField] private int _qualityLevel;

        private void Awake()
        {
            // Until LoadSettings runs, the manager holds what the engine shows now.
            _width = Screen.width;
            _height = Screen.height;
            _fullScreen = Screen.fullScreen;
            _vSync = QualitySettings.vSyncCount > 0;
            _qualityLevel = QualitySettings.GetQualityLevel();
        }

        /// <summary>Reads the saved settings; a setting never saved keeps the engine's current value.</summary>
        public void LoadSettings()
        {
            _width = PlayerPrefs.GetInt(WidthKey, Screen.width);
            _height = PlayerPrefs.GetInt(HeightKey, Screen.height);
            _fullScreen = PlayerPrefs.GetInt(FullScreenKey, Screen.fullScreen ? 1 : 0) == 1;
            _vSync = PlayerPrefs.GetInt(VSyncKey, QualitySettings.vSyncCount > 0 ? 1 : 0) == 1;
            _qualityLevel = PlayerPrefs.GetInt(QualityKey, QualitySettings.GetQualityLevel());
            Debug.Log($"[GraphicSettingsManager] Loaded {Describe()}.");
        }

        public void ApplySettings()
        {
            Screen.SetResolution(_width, _height, _fullScreen);
            QualitySettings.vSyncCount = _vSync ? 1 : 0;
            QualitySettings.SetQualityLevel(_qualityLevel);
            Debug.Log($"[GraphicSettingsManager] Applied {Describe()}.");
        }

        public void SaveSettings()
        {
            PlayerPrefs.SetInt(WidthKey, _width);
            PlayerPrefs.SetInt(HeightKey, _height);
            PlayerPrefs.SetInt(FullScreenKey, _fullScreen ? 1 : 0);
            PlayerPrefs.SetInt(VSyncKey, _vSync ? 1 : 0);
            PlayerPrefs.SetInt(QualityKey, _qualityLevel);
            PlayerPrefs.Save();
            Debug.Log($"[GraphicSettingsManager] Saved {Describe()}.");
        }

        private string Describe() =>
            $"{_width}x{_height}, full screen {_fullScreen}, vSync {_vSync}, quality {_qualityLevel}";
    }
}
