/*
 * ScriptableObject asset holding index and string arrays for folders and resources, plus two
 * arrays of dependency data.
 */
using System;
using UnityEngine;
using UnityFramework.Resource;

[System.Serializable]
public class DepedenciesInfo : ScriptableObject
{
	public int[] FolderIdxs;
	public string[] FolderValues;
	public int[] ResIdxs;
	public string[] ResValues;

	public UFDepedencyData[] Depedencies;
	public UFDepedencyData[] SearchItems;
}
