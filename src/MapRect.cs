/*
 * Builds an origin-centered rectangle from MapDef at start and draws it as a wire gizmo.
 */
using UnityEngine;

[ExecuteInEditMode]
public class MapRect : MonoBehaviour 
{
	Rect rect = new Rect();

	// Use this for initialization
	void Start() 
	{
		float h = MapDef.HeigthCount * Mathf.Sqrt(3) * MapDef.SideLength;
    // WidthCount / 2 is integer division: 137 / 2 = 68, so w = 68 * 28 * 3 + 56 = 5768.
    float w = MapDef.WidthCount / 2 * MapDef.SideLength * 3 + 2 * MapDef.SideLength;

    
    rect.Set(-w / 2, -h / 2, w, h);
	}
		
    private void OnDrawGizmos()
    {
			Gizmos.color = new Color(1, 0, 0.5f);
			Gizmos.DrawWireCube(rect.center, rect.size);
    }
    
}
