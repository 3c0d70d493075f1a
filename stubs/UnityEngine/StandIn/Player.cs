// Stand-in for the Unity engine: the host API. The example, the tests and any run play the
// engine's part through it: one frame at a time, or for a while, from a clean world.
using UnityEngine.SceneManagement;

namespace UnityEngine.StandIn {

    public static class Player {
        // One frame: Start for new scripts, FixedUpdate, Update, coroutines and Invokes,
        // LateUpdate, end-of-frame coroutines, audio, then what Destroy and LoadScene left for
        // the frame's end.
        public static void Step(float deltaTime = 1f / 60) {
            Time.Advance(deltaTime);
            World.RunStarts();
            while (Time.fixedTime + Time.fixedDeltaTime <= Time.time) {
                Time.AdvanceFixed();
                World.RunMessage("FixedUpdate");
            }
            World.RunMessage("Update");
            World.RunCoroutines(false);
            World.RunInvokes();
            World.RunMessage("LateUpdate");
            World.RunCoroutines(true);
            World.RunAudio(deltaTime);
            World.RunDestroys();
            SceneManager.FinishLoads();
            World.EndFrame();
        }

        public static void Run(float seconds, float deltaTime = 1f / 60) {
            float end = Time.time + seconds - deltaTime * 0.5f;
            while (Time.time < end) Step(deltaTime);
        }

        // Destroys every object and clears Time, PlayerPrefs and the stand-ins' own state.
        public static void Reset() {
            World.Clear();
            Time.Clear();
            PlayerPrefs.DeleteAll();
            SceneManager.Clear();
            Application.Clear();
        }
    }
}
