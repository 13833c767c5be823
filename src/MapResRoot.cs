/*
 * Applies one color to every material in mats, in array order.
 */
using UnityEngine;

public class MapResRoot : MonoBehaviour
{
	public Material[] mats;

	public void SetColor(Color color)
	{
		for (int i = 0; i < mats.Length; ++i)
		{
			mats[i].color = color;
		}
	}
}
