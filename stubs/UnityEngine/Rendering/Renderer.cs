// Stand-in for the Unity engine: the Renderer family. A renderer keeps its materials, property
// block, colours, widths and points, and draws nothing. `material` is the renderer's own copy of
// the shared material, made when first read after a material was assigned; `sharedMaterial` is
// the material as assigned.
using System;

namespace UnityEngine {

    public class Renderer : Component {
        Material shared, own;
        MaterialPropertyBlock block = new MaterialPropertyBlock();

        public bool enabled { get; set; } = true;

        public Material sharedMaterial { get => shared; set => shared = value; }
        public Material material {
            get {
                if (shared != null && shared != own) { own = Instantiate(shared); own.name = shared.name + " (Instance)"; shared = own; }
                return shared;
            }
            set => shared = value;
        }

        // The renderer keeps a copy of the block's values.
        public void SetPropertyBlock(MaterialPropertyBlock properties) { block.Clear(); block.props.CopyFrom(properties.props); }
        public void GetPropertyBlock(MaterialPropertyBlock dest) { dest.Clear(); dest.props.CopyFrom(block.props); }

        internal override Component CloneComponent() {
            var copy = (Renderer)base.CloneComponent();
            copy.own = null;
            copy.block = new MaterialPropertyBlock();
            copy.block.props.CopyFrom(block.props);
            return copy;
        }
    }

    public class MeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer {
        public Color color { get; set; } = Color.white;
    }

    public class LineRenderer : Renderer {
        Vector3[] points = new Vector3[2];

        public int positionCount { get => points.Length; set => Array.Resize(ref points, value); }
        public void SetPosition(int index, Vector3 position) => points[index] = position;
        public Vector3 GetPosition(int index) => points[index];

        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public float widthMultiplier { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public void SetWidth(float start, float end) { startWidth = start; endWidth = end; }
        public void SetColors(Color start, Color end) { startColor = start; endColor = end; }

        internal override Component CloneComponent() {
            var copy = (LineRenderer)base.CloneComponent();
            copy.points = (Vector3[])points.Clone();
            return copy;
        }
    }

    public class TrailRenderer : Renderer {
        public float time { get; set; } = 5f;
    }
}
