using UnityEngine;

/// <summary>
/// Float-texture helpers taking vector arrays, one texel per vector, row by row.
/// </summary>
public static class TextureUtils {

    static float[] Floats(Vector4[] data) {
        float[] floats = new float[data.Length * 4];
        for (int i = 0; i < data.Length; i++) {
            floats[i * 4] = data[i].x;
            floats[i * 4 + 1] = data[i].y;
            floats[i * 4 + 2] = data[i].z;
            floats[i * 4 + 3] = data[i].w;
        }
        return floats;
    }

    public static void ClearRenderTexture(RenderTexture texture) {
        UnityEngine.Rendering.CommandBuffer command = new UnityEngine.Rendering.CommandBuffer();
        command.SetRenderTarget(texture);
        command.ClearRenderTarget(true, true, Color.black);
        Graphics.ExecuteCommandBuffer(command);
    }

    /// <summary>
    /// An RGBAFloat texture holding width * height vectors.
    /// </summary>
    public static Texture2D CreateFloatingPointTextureFromData(int width, int height, Vector4[] data) {
        return GPUtils.GPUtils.createFloatingPointTextureFromData(width, height, Floats(data));
    }

    public static void SetFloatingPointRenderTexture(RenderTexture texture, Vector4[] data) {
        GPUtils.GPUtils.setFloatingPointRenderTexture(texture, Floats(data));
    }

    /// <summary>
    /// Loads the vectors into an RGBAFloat texture of as many texels.
    /// </summary>
    public static void SetFloatingPointTexture(Texture2D texture, Vector4[] data) {
        texture.LoadRawTextureData(GPUtils.GPUtils.floatsToBytes(Floats(data)));
        texture.Apply();
    }

    /// <summary>
    /// Each vector takes a texel, its w left at 0.
    /// </summary>
    public static void SetFloatingPointTexture(Texture2D texture, Vector3[] data) {
        Vector4[] vectors = new Vector4[data.Length];
        for (int i = 0; i < data.Length; i++) vectors[i] = data[i];
        SetFloatingPointTexture(texture, vectors);
    }

    public static void Swap(ref RenderTexture a, ref RenderTexture b) {
        RenderTexture t = a;
        a = b;
        b = t;
    }
}
