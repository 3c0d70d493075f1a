/*
 * Fills the boid position texture with a formation that is computed on the CPU. Init sizes a
 * square texture from the square root of NUM_BOIDS, allocates the CPU-side arrays and calls
 * updateFormationType. That method picks a generator by formationType, packs the generator's float
 * array into an RGBAFloat texture and blits it into positionTexture, then copies the result to
 * positionTextureTemp. Each UpdateSim advances the formation rotation matrix, optionally reads the
 * data back for debug particles, copies positionTexture to positionTextureTemp and marks positions
 * dirty before PostUpdateSim. Most generators shuffle row and column slots, so a boid's texel does
 * not match its place in the formation.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class BonoboidsFormationGenerator : GPUBoidsSource
{

    /// <summary>
    /// Axis that createCylinderFormation lays its rows along; each row's ring lies in the other two
    /// axes.
    /// </summary>
    public enum CylinderAxis
    {
        X,
        Y,
        Z
    }

    /// <summary>
    /// Formation extents per axis; each generator reads the components it needs from this field
    /// directly.
    /// </summary>
    public Vector3 size;
    /// <summary>
    /// Half-range of the uniform random jitter added per axis, so zero gives exact positions.
    /// </summary>
    public Vector3 positionFeather;

    [SOInclude]
    public BonoboFormationType formationType;

    /// <summary>
    /// Texture dimensions in boids, both set to boidTexSize in Init, so the generators only give
    /// correct sizes after Init has run.
    /// </summary>
    int boidWidth;
    int boidHeight;
    public Matrix4x4 formationTransformMatrix;
    /// <summary>
    /// Accumulated Euler angles in degrees; they grow by formationRotationSpeed on every UpdateSim
    /// call, so the rate is per call rather than per second.
    /// </summary>
    Vector3 rotationValues;
    public Vector3 formationRotationSpeed;

    [InspectorButton("updateFormationType")]
    public bool doUpdateFormation;

    #region Param Creation

    /// <summary>
    /// Uploads a float array into a render texture by way of a temporary RGBAFloat Texture2D of the
    /// same size, which is blitted across and then destroyed; the array must hold width × height ×
    /// 4 floats to match the texture's raw data size.
    /// </summary>
    static void setFloatingPointRenderTexture(RenderTexture texture, float[] data){
        byte[] bytes = floatsToBytes(data);
        Texture2D orignalPositions = new Texture2D(texture.width, texture.height, TextureFormat.RGBAFloat, false);
        orignalPositions.LoadRawTextureData(bytes);
        orignalPositions.Apply();
        Graphics.Blit(orignalPositions, texture);
        Destroy(orignalPositions);
    }

    /// <summary>
    /// Same packing as above, but the Texture2D is returned, so the caller owns it and must destroy
    /// it.
    /// </summary>
    static Texture2D createFloatingPointTextureFromData(int width, int height, float[] data)
    {
        byte[] bytes = floatsToBytes(data);
        var tex = new Texture2D(width, height, TextureFormat.RGBAFloat, false);
        tex.LoadRawTextureData(bytes);
        tex.Apply();
        return tex;
    }

    /// <summary>
    /// Serialises each float to 4 bytes in the machine's byte order, so 3 floats give 12 bytes;
    /// RGBAFloat then reads each run of four floats as one texel.
    /// </summary>
    static byte[] floatsToBytes(float[] floats)
    {
        byte[] bytes = new byte[floats.Length * 4];
        int byteOffset = 0;
        for (int i = 0; i < floats.Length; i ++){
            float f = floats[i];
            byte[] data = BitConverter.GetBytes(f);
            Buffer.BlockCopy(data, 0, bytes, byteOffset, data.Length);
            byteOffset += data.Length;
        }
        return bytes;
    }

    #endregion


    #region GPUBoidsSource
    public override void Init(int randomSeed = 1337)
    {
        // Truncating the square root drops boids that do not fill a whole row: NUM_BOIDS of 1000
        // gives a 31×31 texture holding 961 boids.
        boidTexSize = Mathf.FloorToInt(Mathf.Sqrt(boidParams.NUM_BOIDS));
        boidWidth = boidTexSize;
        boidHeight = boidTexSize;

        CreatePosVelNormTextures();

        positionData = new float[boidParams.NUM_BOIDS * 4];
        normalsData = new float[boidParams.NUM_BOIDS * 4];
        velocityData = new float[boidParams.NUM_BOIDS * 4];

        // The matrix is built from the current angles before the first formation, so it already
        // holds a value before the first UpdateSim.
        formationTransformMatrix = Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(rotationValues), Vector3.one);
        updateFormationType();
    }

    public override void UpdateSim(float simulationTime)
    {
        rotationValues += formationRotationSpeed;
        formationTransformMatrix = Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(rotationValues), Vector3.one);
        // In debug mode the GPU data is read back every frame to drive the debug particle system;
        // otherwise that system is switched off if it is active.
        if (DEBUG_MODE)
        {
            positionData = getPositionData();
            normalsData = getNormalData();
            debugPSystem.gameObject.SetActive(true);
            UpdateDebugParticles();
        }
        else
        {
            if (debugPSystem.gameObject.activeSelf)
            {
                debugPSystem.gameObject.SetActive(false);
            }
        }

        // Keeps the temporary copy equal to positionTexture; the copy and the dirty flag are set
        // before PostUpdateSim, which runs last.
        Graphics.Blit(positionTexture, positionTextureTemp);
        positionsDirty = true;

        PostUpdateSim();
    }

    public override void SetFromActive(Texture positionTexture, Texture velocityTexture)
    {
    }
    #endregion

    /// <summary>
    /// Named by the InspectorButton attribute above, so it can be rerun after formationType or size
    /// changes. An enum value without a case leaves positionTexture as it was but still copies it
    /// to positionTextureTemp.
    /// </summary>
    public void updateFormationType()
    {
        switch (formationType)
        {
            case BonoboFormationType.Grid:
                setFloatingPointRenderTexture(positionTexture, createGridFormation(size.x, size.y));
                break;
            case BonoboFormationType.Cylinder:
                // The cylinder is always built along Y here.
                setFloatingPointRenderTexture(positionTexture, createCylinderFormation(size.x, size.y, 12f, CylinderAxis.Y));
                break;
            case BonoboFormationType.Wing:
                setFloatingPointRenderTexture(positionTexture, createWingFormation(size.x, size.z));
                break;
            case BonoboFormationType.RandomSplodge:
                setFloatingPointRenderTexture(positionTexture, createRandomFormation(size.x, size.y));
                break;
            case BonoboFormationType.Sphere:
                setFloatingPointRenderTexture(positionTexture, createSphereFormation(size.x, size.y));
                break;
        }

        Graphics.Blit(positionTexture, positionTextureTemp);
    }

    /// <summary>
    /// Lays boids on a flat XZ grid centred on the origin: X spans size.x, Z spans size.z, and Y is
    /// only jitter. Rows map through one shuffle for the whole grid and columns through a fresh
    /// shuffle per row, so neighbouring texels are scattered in space.
    /// </summary>
    float[] createGridFormation(float width, float height)
    {
        int[] heightLookup = createShuffledIndexLookup(boidHeight);
        float[] data = new float[boidWidth * boidHeight * 4]; // ARGB array
        for (int j = 0; j < boidHeight; j++)
        {
            int[] widthLookup = createShuffledIndexLookup(boidWidth);
            for (int i = 0; i < boidWidth; i++)
            {
                int widthIndex = widthLookup[i];
                int heightIndex = heightLookup[j];
                // Float offset of texel (i, j): four floats per texel, in rows of boidWidth
                // texels.
                int byteIndex = (i + (j * boidWidth)) * 4;
                // With boidWidth 4 and size.x 8, widthIndex 0 to 3 gives x = -4, -2, 0, 2, so the
                // far edge at +4 is not reached.
                data[byteIndex] = size.x * -0.5f + size.x * ((float)widthIndex / ((float)boidWidth)) + UnityEngine.Random.Range(-positionFeather.x, positionFeather.x);
                data[byteIndex + 1] = UnityEngine.Random.Range(-positionFeather.y, positionFeather.y);
                data[byteIndex + 2] = size.z * -0.5f + size.z * ((float)heightIndex / ((float)boidHeight)) + UnityEngine.Random.Range(-positionFeather.z, positionFeather.z);
                // Fourth channel fixed at 1 for every generated boid.
                data[byteIndex + 3] = 1f;
            }
        }
        return data;
    }

    /// <summary>
    /// Scatters boids through an ellipsoid: a point inside the unit sphere has each axis multiplied
    /// by a random factor within ±size. Points therefore cluster toward the centre, and any axis
    /// can flip sign.
    /// </summary>
    float[] createRandomFormation(float width, float height)
    {
        float[] data = new float[boidWidth * boidHeight * 4]; // ARGB array
        for (int j = 0; j < boidHeight; j++)
        {
            for (int i = 0; i < boidWidth; i++)
            {
                int byteIndex = (i + (j * boidWidth)) * 4;
                Vector3 unitSphere = UnityEngine.Random.insideUnitSphere;
                data[byteIndex] = unitSphere.x * UnityEngine.Random.Range(-size.x, size.x);
                data[byteIndex + 1] = unitSphere.y * UnityEngine.Random.Range(-size.y, size.y);
                data[byteIndex + 2] = unitSphere.z * UnityEngine.Random.Range(-size.z, size.z);
                data[byteIndex + 3] = 1f;
            }
        }
        return data;
    }

    /// <summary>
    /// Places rows as rings: widthIndex sets the angle t around the axis and heightIndex sets the
    /// position along it. positionFeather.x jitters the angle in radians whatever the axis.
    /// </summary>
    float[] createCylinderFormation(float width, float height, float sides, CylinderAxis axis = CylinderAxis.Z)
    {
        int[] heightLookup = createShuffledIndexLookup(boidHeight);
        float[] data = new float[boidWidth * boidHeight * 4]; // ARGB array
        for (int j = 0; j < boidHeight; j++)
        {
            int[] widthLookup = createShuffledIndexLookup(boidWidth);
            for (int i = 0; i < boidWidth; i++)
            {
                int widthIndex = widthLookup[i];
                int heightIndex = heightLookup[j];
                int byteIndex = (i + (j * boidWidth)) * 4;
                // With boidWidth 4, widthIndex 1 gives t = π/2, so on the Y axis x = size.x·cos t
                // = 0 and z = size.z.
                float t = ((float)widthIndex / ((float)boidWidth)) * Mathf.PI * 2f + UnityEngine.Random.Range(-positionFeather.x, positionFeather.x);
                switch (axis)
                {
                    case CylinderAxis.X:
                        data[byteIndex] = size.x * -0.5f + size.x * ((float)heightIndex / ((float)boidHeight)) + UnityEngine.Random.Range(-positionFeather.x, positionFeather.x);
                        data[byteIndex + 1] = size.y * Mathf.Cos(t);
                        data[byteIndex + 2] = size.z * Mathf.Sin(t);
                        break;
                    case CylinderAxis.Y:
                        data[byteIndex] = size.x * Mathf.Cos(t);
                        data[byteIndex + 1] = size.y * -0.5f + size.y * ((float)heightIndex / ((float)boidHeight)) + UnityEngine.Random.Range(-positionFeather.y, positionFeather.y);
                        data[byteIndex + 2] = size.z * Mathf.Sin(t);
                        break;
                    case CylinderAxis.Z:
                        data[byteIndex] = size.x * Mathf.Sin(t);
                        data[byteIndex + 1] = size.y * Mathf.Cos(t);
                        data[byteIndex + 2] = size.z * -0.5f + size.z * ((float)heightIndex / ((float)boidHeight)) + UnityEngine.Random.Range(-positionFeather.z, positionFeather.z);
                        break;
                    default:
                        break;
                }

                data[byteIndex + 3] = 1f;
            }
        }
        return data;
    }

    /// <summary>
    /// Puts each boid at a random point on the surface of a sphere of radius size.x; only size.x is
    /// read.
    /// </summary>
    float[] createSphereFormation(float width, float height)
    {
        int[] heightLookup = createShuffledIndexLookup(boidHeight);
        float[] data = new float[boidWidth * boidHeight * 4]; // ARGB array
        for (int j = 0; j < boidHeight; j++)
        {
            int[] widthLookup = createShuffledIndexLookup(boidWidth);
            for (int i = 0; i < boidWidth; i++)
            {
                int widthIndex = widthLookup[i];
                int heightIndex = heightLookup[j];
                int byteIndex = (i + (j * boidWidth)) * 4;
                Vector3 pos = UnityEngine.Random.onUnitSphere * size.x;
                data[byteIndex] = pos.x;
                data[byteIndex + 1] = pos.y;
                data[byteIndex + 2] = pos.z;
                data[byteIndex + 3] = 1f;
            }
        }
        return data;
    }

    /// <summary>
    /// Builds a V shape in XZ, with Y random within ±size.y. factor falls from 1 toward 0 across
    /// the columns, and the row adds a fraction of a column step.
    /// </summary>
    float[] createWingFormation(float width, float height)
    {
        int[] heightLookup = createShuffledIndexLookup(boidHeight);
        float[] data = new float[boidWidth * boidHeight * 4]; // ARGB array
        for (int j = 0; j < boidHeight; j++)
        {
            int[] widthLookup = createShuffledIndexLookup(boidWidth);
            for (int i = 0; i < boidWidth; i++)
            {
                int widthIndex = widthLookup[i];
                int heightIndex = heightLookup[j];
                int byteIndex = (i + (j * boidWidth)) * 4;
                // With boidWidth 4 and heightIndex 0, factor is 1, 0.75, 0.5 and 0.25 for columns
                // 0 to 3, so x goes 0.5, 0.25, 0, -0.25 times size.x.
                float factor = 1f - (((float)widthIndex + ((float)heightIndex / ((float)boidHeight))) / ((float)boidWidth));
                data[byteIndex] = size.x * -0.5f + size.x * factor + UnityEngine.Random.Range(-positionFeather.x, positionFeather.x);
                data[byteIndex + 1] = UnityEngine.Random.Range(-size.y, size.y);
                // Columns in the first half use factor and the rest use 1 − factor, so for the
                // same four columns z goes 0.5, 0.25, 0, 0.25 times size.z: it falls to the middle
                // and rises again.
                if ((float)widthIndex / ((float)boidWidth) < 0.5f)
                {
                    data[byteIndex + 2] = size.z * -0.5f + size.z * factor + UnityEngine.Random.Range(-positionFeather.z, positionFeather.z);
                }
                else
                {
                    data[byteIndex + 2] = size.z * -0.5f + size.z * (1f - factor) + UnityEngine.Random.Range(-positionFeather.z, positionFeather.z);
                }

                data[byteIndex + 3] = 1f;
            }
        }
        return data;
    }

    /// <summary>
    /// Builds the list 0..length−1 and passes it through the Shuffle extension for use as row or
    /// column slots; length 0 gives an empty array.
    /// </summary>
    int[] createShuffledIndexLookup(int length)
    {
        List<int> lookup = new List<int>();
        for (int i = 0; i < length; i++)
        {
            lookup.Add(i);
        }
        lookup.Shuffle<int>();
        return lookup.ToArray();
    }
}
