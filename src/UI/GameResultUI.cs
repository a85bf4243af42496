using UnityEngine;
using UnityEngine.SceneManagement;

namespace UI
{
    /// <summary>
    /// Simple controller for buttons on the win / defeat panel.
    /// </summary>
    public class GameResultUI : MonoBehaviour
    {
        /// <summary>
        /// Restart the currently loaded scene.
        /// </summary>
        public void RestartGame()
        {
            // Unlock gameplay input if it was locked
            UnifiedUIController.Instance?.SetGameplayLock(false);
            // Both the lock flag and the forced unlock are cleared before leaving so the reloaded
            // or menu scene never starts with input blocked.
            UnifiedUIController.Instance?.ForceUnlockGameplay();
            
            Scene current = SceneManager.GetActiveScene();
            // Reloads by scene name, so the active scene must be in the build settings under that
            // name.
            SceneManager.LoadScene(current.name);
        }

        /// <summary>
        /// Returns to the main menu.
        /// </summary>
        public void ReturnToMenu()
        {
            // Unlock gameplay input if it was locked
            UnifiedUIController.Instance?.SetGameplayLock(false);
            UnifiedUIController.Instance?.ForceUnlockGameplay();

            // Use the centralized UI controller to return to the main shell
            if (UnifiedUIController.Instance != null)
            {
                // Without the controller the player stays on the result panel; only a warning is
                // logged.
                UnifiedUIController.Instance.GoToMainMenu();
            }
            else
            {
                Debug.LogWarning("UnifiedUIController.Instance is null. Cannot go to main menu.");
            }
        }
    }
}
