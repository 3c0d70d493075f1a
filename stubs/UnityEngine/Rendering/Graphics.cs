// Stand-in for the Unity engine: Graphics, GL, CommandBuffer and Gizmos. What is a plain copy or
// a clear happens to the textures' pixels; what a shader or the screen would draw is not drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine {

    public static class Graphics {
        // Sets dest as the render target; without a material the source is copied into it. A
        // material's pass would run its shader on the GPU: the material gets the source as
        // _MainTex and nothing is drawn.
        public static void Blit(Texture source, RenderTexture dest) {
            RenderTexture.active = dest;
            if (dest != null && source != null) dest.CopyFrom(source);
        }
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass = -1) {
            mat.SetTexture("_MainTex", source);
            RenderTexture.active = dest;
        }

        public static void ExecuteCommandBuffer(Rendering.CommandBuffer buffer) {
            foreach (Action command in buffer.commands) command();
        }
    }

    // Immediate-mode drawing: nothing to keep, nothing drawn.
    public static class GL {
        public const int QUADS = 7;
        public static void PushMatrix() { }
        public static void PopMatrix() { }
        public static void LoadOrtho() { }
        public static void Begin(int mode) { }
        public static void End() { }
        public static void TexCoord2(float x, float y) { }
        public static void Vertex3(float x, float y, float z) { }
    }

    // Editor-only drawing.
    public static class Gizmos {
        public static Color color { get; set; } = Color.white;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }
}

namespace UnityEngine.Rendering {

    // Records commands that Graphics.ExecuteCommandBuffer runs in order.
    public class CommandBuffer {
        internal readonly List<Action> commands = new List<Action>();
        RenderTexture target;

        public void SetRenderTarget(RenderTexture rt) => commands.Add(() => { target = rt; RenderTexture.active = rt; });
        public void ClearRenderTarget(bool clearDepth, bool clearColor, Color backgroundColor) =>
            commands.Add(() => { if (clearColor && target != null) target.Fill(backgroundColor); });
        public void Release() => commands.Clear();
    }
}
