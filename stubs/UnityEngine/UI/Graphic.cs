// Stand-in for the Unity engine's UI: Graphic and its kin. They keep what is set and draw nothing.
namespace UnityEngine.UI {

    public abstract class Graphic : MonoBehaviour {
        public virtual Color color { get; set; } = Color.white;
        public RectTransform rectTransform => transform as RectTransform ?? (RectTransform)gameObject.AddComponent(typeof(RectTransform));
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic { }
}
