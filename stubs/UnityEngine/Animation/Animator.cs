// Stand-in for the Unity engine: Animator and Animation. Nothing is animated; the Animator keeps
// the state it was told to play and its playback time, and gives them back.
namespace UnityEngine {

    public class Animator : Behaviour {
        string stateName;
        float normalizedTime;

        public float playbackTime { get; set; }
        public AnimatorRecorderMode recorderMode { get; private set; }

        public void Play(string stateName, int layer, float normalizedTime) {
            this.stateName = stateName;
            this.normalizedTime = normalizedTime;
        }
        public void StartPlayback() => recorderMode = AnimatorRecorderMode.Playback;
        public void StopPlayback() => recorderMode = AnimatorRecorderMode.Offline;

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo(stateName, normalizedTime);
    }

    public enum AnimatorRecorderMode { Offline, Playback }

    public struct AnimatorStateInfo {
        readonly string name;
        public float normalizedTime { get; }
        internal AnimatorStateInfo(string name, float normalizedTime) { this.name = name; this.normalizedTime = normalizedTime; }
        public bool IsName(string name) => name == this.name;
    }

    public class Animation : Behaviour { }
}
