/*
 * Holds shared NGUI fonts, atlases and the 2D camera on an object kept across scene loads.
 */
using UnityEngine;

/// <summary>
/// Atlas资源列表
/// </summary>
public class AtlasRoot : ScriptableObject
{
    public UIAtlas[] AtlasList;
}


public class NGUIRoot : MonoBehaviour
{

    public Font[] CommonFonts;
    public UIAtlas[] CommonAtlas;
    public Camera Camera2D;

    void Start()
    {
        // Keeps the shared fonts, atlases and camera alive when a new scene loads.
        DontDestroyOnLoad(gameObject);
    }
}
