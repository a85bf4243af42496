using UnityEngine;

[CreateAssetMenu(fileName = "GameConfig", menuName = "Game/GameConfig")]
public class GameConfig : ScriptableObject
{
    [Header("Audio SFX")]
    public AudioClip uiClickSound;
    public AudioClip victorySound;
    public AudioClip defeatSound;

    /// <summary>
    /// Music clip for the main menu, with its own volume below.
    /// </summary>
    public AudioClip mainMenuMusic;

    /// <summary>
    /// Volumes are kept between 0 and 1 in the inspector.
    /// </summary>
    [Range(0f, 1f)] public float uiClickVolume = 0.6f;
    [Range(0f, 1f)] public float victoryVolume = 0.6f;
    [Range(0f, 1f)] public float defeatVolume = 0.6f;
    [Range(0f, 1f)] public float mainMenuMusicVolume = 0.5f;
}
