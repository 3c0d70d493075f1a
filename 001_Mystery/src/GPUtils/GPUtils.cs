/*
 * Static helpers for moving float data between CPU arrays and GPU textures. Arrays become raw
 * bytes, four per float, which load into RGBAFloat textures and can be blitted into render
 * textures; readback bytes convert back to floats. A low-level quad draw renders a material into a
 * render texture.
 */
using UnityEngine;

namespace GPUtils
{
    public class GPUtils
    {
        public static RenderTexture createFloatTex(int size)
        {
            // No depth buffer; clamp and point filtering keep each texel a separate boid with no
            // blending between neighbours.
            RenderTexture tex = new RenderTexture(size, size, 0, RenderTextureFormat.ARGBFloat);
            tex.wrapMode = TextureWrapMode.Clamp;
            tex.filterMode = FilterMode.Point;
            tex.Create();
            return tex;
        }

        public static void DrawLowLevelQuad(float x1, float y1, float x2, float y2, RenderTexture dest, Material material)
        {
            RenderTexture.active = dest;
            // Fixed at true, so v runs from 1 at y1 to 0 at y2, flipping the texture vertically.
            bool d3d = true;
            GL.PushMatrix();
            GL.LoadOrtho(); 
            // One quad per shader pass, all drawn into dest.
            for (int i = 0; i < material.passCount; ++i)
            {
                material.SetPass(i);

                GL.Begin(GL.QUADS);
                float y_0, y_1;

                if (d3d)
                {
                    y_0 = 1;
                    y_1 = 0;
                }
                else
                {
                    y_0 = 0;
                    y_1 = 1;
                }
             
                GL.TexCoord2(0, y_0);
                GL.Vertex3(x1, y1, 0.1f);
                
                GL.TexCoord2(1, y_0);
                GL.Vertex3(x2, y1, 0.1f);
                
                GL.TexCoord2(1, y_1);
                GL.Vertex3(x2, y2, 0.1f);
                
                GL.TexCoord2(0, y_1);
                GL.Vertex3(x1, y2, 0.1f);
                
                GL.End();
            }
            GL.PopMatrix();
        }


        public static byte[] floatsToBytes(float[] floats)
        {
            // Four bytes per float in the platform's byte order, the layout LoadRawTextureData
            // receives.
            byte[] bytes = new byte[floats.Length * 4];
            int index = 0;
            for (int i = 0; i < floats.Length; i++)
            {
                float val = floats[i];

                byte[] bites = System.BitConverter.GetBytes(val);
                System.Buffer.BlockCopy(bites, 0, bytes, index, bites.Length);
                index += bites.Length;
            }

            return bytes;
        }

        public static float[] bytesToFloats(byte[] bytes)
        {
            // Trailing bytes beyond a multiple of four are ignored.
            float[] floats = new float[bytes.Length / 4];

            int index = 0;
            for (int i = 0; i < floats.Length; i++)
            {
                floats[i] = System.BitConverter.ToSingle(bytes, index);
                index += 4;
            }

            return floats;
        }

        public static void bytesToFloats(ref byte[] bytes, ref float[] floats)
        {
            // Copies raw bytes with no conversion; floats must hold at least bytes.Length / 4
            // elements or BlockCopy throws.
            System.Buffer.BlockCopy(bytes, 0, floats, 0, bytes.Length);
        }
        
        
        public static Texture2D createFloatingPointTextureFromData(int width, int height, float[] data)
        {
            // data must hold width × height × 4 floats, one RGBA value per texel in row order.
            byte[] dataBytes = floatsToBytes(data);
            //need a floating point texture to store the intiial values
            Texture2D texture;
            texture = new Texture2D(width, height, TextureFormat.RGBAFloat, false);
            texture.LoadRawTextureData(dataBytes);
            texture.Apply();
            texture.filterMode = FilterMode.Point;

            return texture;
        }
        
        public static void setFloatingPointRenderTexture(RenderTexture texture, float[] data)
        {
            byte[] dataBytes = floatsToBytes(data);
            //need a floating point texture to store the intiial values
            Texture2D tempTexture;
            // Staging texture the size of the target; it is destroyed after the blit copies it
            // into the render texture.
            tempTexture= new Texture2D(texture.width, texture.height, TextureFormat.RGBAFloat, false);
            tempTexture.LoadRawTextureData(dataBytes);
            tempTexture.Apply();
            
            //set starting data from floating point texture
            Graphics.Blit(tempTexture, texture);
            Object.Destroy(tempTexture);
        }
        
    }
}
