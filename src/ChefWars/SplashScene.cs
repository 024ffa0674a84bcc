using RSG;
using UnityEngine;
using Wellador;

namespace ChefWars
{
    /// <summary>
    /// Shows the splash for three seconds and then loads the main menu scene.
    /// </summary>
    public class SplashScene : MonoBehaviour
    {
        private PromiseTimer _promiseTimer;

        // Start is called before the first frame update
        void Start()
        {
            _promiseTimer = new PromiseTimer();
            _promiseTimer.WaitFor(3f).Then(() => GoToNextScene());
        }

        // Update is called once per frame
        void Update()
        {
            // PromiseTimer has no clock of its own. It advances only through these Update calls,
            // scaled by frame time.
            if (_promiseTimer != null)
            {
                _promiseTimer.Update(Time.deltaTime);
            }
        }


        void GoToNextScene()
        {
            SceneManager.LoadScene("MainScene", null);
        }
    }
}
