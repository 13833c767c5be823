/*
 * MonoBehaviour that only stores a list of atlas name strings.
 */
using UnityEngine;
using System.Collections.Generic;

public class FrameAtlasInfo : MonoBehaviour 
{
    public List<string> AtlasList;
}
