/*
 * Holds the section objects offered as exits and their shared type.
 */
using UnityEngine;

public struct WorldSectionInfo
{
	public GameObject[] sections;
	public WorldSectionType type;

	public WorldSectionInfo(GameObject[] _sections, WorldSectionType _type)
	{
		this.sections = _sections;
		this.type = _type;
	}
}
