// Stand-in for the Unity engine's UI: Canvas, CanvasRenderer and CanvasGroup. They keep what is
// set and draw nothing.
namespace UnityEngine {

    public sealed class Canvas : Behaviour { }

    public sealed class CanvasRenderer : Component { }

    public sealed class CanvasGroup : Behaviour {
        public float alpha { get; set; } = 1f;
    }
}
