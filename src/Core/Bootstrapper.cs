/*
 * Loads the scene named in _nextSceneName as soon as this component starts.
 */
using UnityEngine.SceneManagement;
using UnityEngine;

namespace Core
{
    public class Bootstrapper : MonoBehaviour
    {
        [SerializeField] private string _nextSceneName = "MainMenu";

        private void Start()
        {
            SceneManager.LoadScene(_nextSceneName);
        }
    }
}
