/*
 * Stores an atlas name as a serialized string on a component.
 */
using UnityEngine;

public class NGUIRefAtlas : MonoBehaviour
{

    public string AtlasName;

}
