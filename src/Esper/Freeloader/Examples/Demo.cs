/*
 * Waits two seconds, starts a loading screen for one scene if none is already loading, and feeds
 * it a progress value that rises by 10 each second up to 100.
 */
using System.Collections;
using UnityEngine;

namespace Esper.Freeloader.Examples
{
    public class Demo : MonoBehaviour
    {
        private static float progress;

        private void Awake()
        {
            DontDestroyOnLoad(this);
        }

        private void Start()
        {
            progress = 0;
            StartCoroutine(Test());
        }

        private IEnumerator Test()
        {
            yield return new WaitForSeconds(2);

            if (!LoadingScreen.Instance.IsLoading)
            {
                LoadingProgressTracker progressTracker = new("Loading...", () => progress);
                LoadingScreen.Instance.Load("SceneToLoad", new LoadingProgressTracker[] { progressTracker });
            }

            // Ten steps of 10 take about ten seconds to reach 100. The loop runs even if no load
            // was started.
            while (progress < 100)
            {
                progress += 10;
                yield return new WaitForSeconds(1);
            }
        }
    }
}
