using UnityEngine;

public partial class BonoboPoles {

	/// <summary>
	/// A pole stands on the highest surface present at its z: the sands before their maxZ, the
	/// terrain before its maxZ (at the height taken when the pole came round), the ocean past its
	/// minZ, bobbing on the waves. The normal is that surface's.
	/// </summary>
	void GetPoleBasePositionAndNormal(Pole pole, out Vector3 basePosition, out Vector3 surfaceNormal)
	{
		float y = sands.y;
		surfaceNormal = Vector3.up;
		bool onSurface = false;

		if (pole.z < sands.maxZ)
		{
			y = sands.EvaluateHeight(pole.x, pole.z);
			surfaceNormal = sands.EvaluateNormal(pole.x, pole.z);
			onSurface = true;
		}
		if (pole.z < terrain.maxZ && (!onSurface || pole.terrainHeight > y))
		{
			y = pole.terrainHeight;
			surfaceNormal = terrain.EvaluateNormal(pole.x, pole.z);
			onSurface = true;
		}
		if (pole.z > ocean.minZ)
		{
			float oceanY = ocean.EvaluateHeight(pole.x, pole.z) + oceanBobOffset;
			if (!onSurface || oceanY > y)
			{
				y = oceanY;
				surfaceNormal = ocean.EvaluateNormal(pole.x, pole.z);
			}
		}

		basePosition = new Vector3(pole.x, y, pole.z);
	}
}
