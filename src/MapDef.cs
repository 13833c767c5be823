/*
 * Shared grid dimensions used for array sizes and map bounds.
 */
using UnityEngine;

public class MapDef
{
	public static int SideLength    = 28;
	public static int HeigthCount   = 72;
	public static int WidthCount    = 137;
}
