/*
 * Serializable rotation and scale that build a rotation-scale matrix with zero translation and can
 * be blended between two settings.
 */
using UnityEngine;

[System.Serializable]
public class BonoboNormalColourSettings {
    public Vector3 rotation;
    public Vector3 scale;

    public Matrix4x4 getMatrix()
    {
        return Matrix4x4.TRS(
                    Vector3.zero,
                    Quaternion.Euler(this.rotation),
                    this.scale
                  );
    }

    /// <summary>
    /// Blends the Euler angles and scale componentwise; the rotation is not blended as a
    /// quaternion.
    /// </summary>
    public static BonoboNormalColourSettings Lerp (BonoboNormalColourSettings a, BonoboNormalColourSettings b, float t)
    {
        BonoboNormalColourSettings settings = new BonoboNormalColourSettings ();

        settings.rotation = Vector3.Lerp (a.rotation, b.rotation, t);
        settings.scale = Vector3.Lerp (a.scale, b.scale, t);

        return settings;
    }
}
