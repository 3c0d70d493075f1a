/*
 * Extends SingleSpiralGPUBoids with repeat-offset uniforms for its position shader and a mapping
 * texture built on the CPU. UpdateSim sets the extra uniforms and then hands off to the base
 * simulation. SetFromActive, after the base takes in the incoming state, reads the positions back
 * and rebuilds the mapping by greedy nearest-slot matching onto a line of slots across the world's
 * x extent.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

public class MultiSpiralGPUBoids : SingleSpiralGPUBoids
{
    public int NUM_OFFSETS = 8;
    public float repeatOffsetX = 1;
    public float repeatOffsetY = 1;
    public float repeatFrequencyX = 1;
    public float repeatFrequencyY = 1;

    public override void UpdateSim(float simulationTime)
    {
        if (!initialised)
        {
            return;
        }
        if (simulationEnabled == false && !DEBUG_MODE)
        {
            return;
        }
        // Blit destination must be a ARGBHalf (16 bits per channel as float) render texture
        // https://forum.unity.com/threads/from-compute-buffer-to-render-texture.734459/
        var numBoidsAcross = Mathf.Floor(boidParams.NUM_BOIDS / (int)spiralDecimation);
        updatePositionsMaterial.SetFloat("_NumBoidsAcross", numBoidsAcross);
        updatePositionsMaterial.SetFloat("_RepeatOffsetX", repeatOffsetX);
        updatePositionsMaterial.SetFloat("_RepeatOffsetY", repeatOffsetY);
        updatePositionsMaterial.SetFloat("_RepeatFrequencyX", repeatFrequencyX);
        updatePositionsMaterial.SetFloat("_RepeatFrequencyY", repeatFrequencyY);


        base.UpdateSim(simulationTime);
    }

    /// <summary>
    /// Each texel, in order, claims the nearest unclaimed slot by squared distance. Its red channel
    /// gets the slot's normalized x and its green channel gets the slot's offset index over
    /// NUM_OFFSETS. The claimed slot is then removed, so earlier texels get first pick. The work
    /// grows with texels times slots.
    /// </summary>
    public void UpdateMappingTexture()
    {
        // Fill out texture data
        positionData = getPositionData();

        Dictionary<int, Vector3> activePositions = new Dictionary<int, Vector3>();

        List<Vector4> availablePositions = new List<Vector4>();
        float[] data = new float[boidParams.NUM_BOIDS * 4];

        int numBoidsToSkip = Mathf.FloorToInt(boidParams.NUM_BOIDS / (int)spiralDecimation);

        int j = 0;
        for (int i = 0; i < boidTexSize * boidTexSize; ++i)
        {
            activePositions.Add(i, new Vector3(positionData[j],
                                                positionData[j + 1],
                                                positionData[j + 2]));
            float normalizedFloatSlot = (float)i / (float)boidParams.NUM_BOIDS % 1;
            // Every texel starts as (0, 1, 1, 1); the matching loop below overwrites red, green
            // and blue.
            data[j] = 0;
            data[j + 1] = 1;
            data[j + 2] = 1;
            data[j + 3] = 1;
            j += 4;

        }
        for (int i = 0; i < boidParams.NUM_BOIDS; ++i)
        {
            // add positions in along screen X, spread out along Z
            float normalizedFloatSlot = (float)i / (float)boidParams.NUM_BOIDS % 1;
            float index = (float)i % NUM_OFFSETS;
            // Slot i sits at x = -W + (i / N) * 2W on the line y = z = 0, with w = i mod
            // NUM_OFFSETS. Example with N = 4, W = 10 and 8 offsets: x is -10, -5, 0, 5 and w is
            // 0, 1, 2, 3.
            availablePositions.Add(new Vector4(-boidParams.WORLD_SIZE.x + normalizedFloatSlot * boidParams.WORLD_SIZE.x * 2, 0, 0, index));
        }

        // basically, loop through the grid positions, figure out what's closest in world space to those positions.
        // lock that world space position in, repeat until we're out of world space positions
        // worst O(n^2) loop imaginable; but only runs once every update
        foreach (KeyValuePair<int, Vector3> floatPair in activePositions)
        {
            int index = 0;
            // Distances are squared, and so is this cap: 4 * WORLD_SIZE.x.
            float minDist = Mathf.Pow(boidParams.WORLD_SIZE.x * 4, 2);
            for (int i = 0; i < availablePositions.Count; ++i)
            {
                Vector4 slotPosition4 = availablePositions[i];
                Vector3 slotPosition3 = new Vector3(slotPosition4.x, slotPosition4.y, slotPosition4.z);
                var dist = Vector3.SqrMagnitude(slotPosition3 - floatPair.Value);
                if (dist < minDist)
                {
                    index = i;
                    minDist = dist;
                }
            }
            if (index > availablePositions.Count || availablePositions.Count == 0)
            {
                Debug.Log("Warning, no more available slots with index " + index);
                data[floatPair.Key * 4] = -1;
            }
            else
            {
                // Maps x from [-W, W] into [0, 1]: -W gives 0, 0 gives 0.5 and 5 with W = 10 gives
                // 0.75.
                data[floatPair.Key * 4] = .5f + availablePositions[index].x / boidParams.WORLD_SIZE.x * .5f; // x
                // With 8 offsets, a slot index of 3 stores 0.375.
                data[floatPair.Key * 4 + 1] = availablePositions[index].w / NUM_OFFSETS;// y
                data[floatPair.Key * 4 + 2] = 0; // z
            }

            availablePositions.RemoveAt(index);
        }

        mappingTexture = GPUtils.GPUtils.createFloatingPointTextureFromData(boidTexSize, boidTexSize, data);
    }

	/// <summary>
	/// The base must copy the incoming state first, because the mapping reads positions back from
	/// this object.
	/// </summary>
	public override void SetFromActive(Texture activePositions, Texture activeVelocities)
	{
        base.SetFromActive(activePositions, activeVelocities);
        UpdateMappingTexture();
    }
}
