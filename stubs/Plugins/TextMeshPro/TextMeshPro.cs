// Stand-in for TextMeshPro: text components that hold their text, colours and sizes.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro {

    public abstract class TMP_Text : MaskableGraphic {
        public virtual string text { get; set; } = "";
        public float fontSize { get; set; } = 36f;

        // The material's face colour, which tints the vertex colour.
        public Color32 faceColor { get; set; } = new Color32(255, 255, 255, 255);

        public float alpha {
            get => color.a;
            set { Color c = color; c.a = value; color = c; }
        }

        public void SetText(string text) => this.text = text;
    }

    // The text of a UI canvas.
    public class TextMeshProUGUI : TMP_Text { }

    // The text in the 3D world, drawn by its MeshRenderer.
    [RequireComponent(typeof(MeshRenderer))]
    public class TextMeshPro : TMP_Text { }
}
