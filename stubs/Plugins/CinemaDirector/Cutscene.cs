// Stand-in for Cinema Director: a cutscene that plays for its duration and then raises
// CutsceneFinished. Its tracks are the scene's, which are not written, so it moves nothing itself.
using System;
using UnityEngine;

namespace CinemaDirector {

    public class CutsceneEventArgs : EventArgs { }

    public delegate void CutsceneHandler(object sender, CutsceneEventArgs e);

    public class Cutscene : MonoBehaviour {
        public float duration = 30f;

        float runningTime;
        bool playing;

        public event CutsceneHandler CutsceneFinished;

        // Prepares the cutscene ahead of its first play; there is nothing to prepare here.
        public void Optimize() { }

        public void Play() => playing = true;

        void Update() {
            if (!playing) return;
            runningTime += Time.deltaTime;
            if (runningTime < duration) return;
            playing = false;
            runningTime = 0f;
            CutsceneFinished?.Invoke(this, new CutsceneEventArgs());
        }
    }
}
