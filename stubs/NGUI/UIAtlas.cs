// Stand-in for NGUI's atlas: UIAtlas with its sprite list and material, UISpriteData, and UISpriteAnimation that steps a sprite through the frames named by a prefix.
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class UISpriteData
{
    public string name;
    public int x;
    public int y;
    public int width;
    public int height;
}

public class UIAtlas : MonoBehaviour
{
    public Material spriteMaterial;
    public List<UISpriteData> spriteList = new List<UISpriteData>();

    public Texture texture
    {
        get { return spriteMaterial != null ? spriteMaterial.mainTexture : null; }
    }

    public UISpriteData GetSprite(string name)
    {
        foreach (var sprite in spriteList)
        {
            if (sprite.name == name) return sprite;
        }
        return null;
    }
}

// Frames are the atlas sprites whose names start with namePrefix, in name order, shown framesPerSecond and looped.
public class UISpriteAnimation : MonoBehaviour
{
    public string namePrefix = "";
    public int framesPerSecond = 30;

    UISprite m_sprite;
    readonly List<string> m_frames = new List<string>();
    string m_framesOf;
    float m_delta;
    int m_index;

    void Update()
    {
        if (m_sprite == null) m_sprite = GetComponent<UISprite>();
        if (m_sprite == null || m_sprite.atlas == null || framesPerSecond <= 0) return;
        if (m_framesOf != namePrefix)
        {
            m_framesOf = namePrefix;
            m_frames.Clear();
            foreach (var sprite in m_sprite.atlas.spriteList)
            {
                if (sprite.name.StartsWith(namePrefix, StringComparison.Ordinal)) m_frames.Add(sprite.name);
            }
            m_frames.Sort(string.CompareOrdinal);
            m_index = 0;
            m_delta = 0f;
        }
        if (m_frames.Count == 0) return;
        m_delta += Time.deltaTime;
        float rate = 1f / framesPerSecond;
        while (m_delta >= rate)
        {
            m_delta -= rate;
            m_index = (m_index + 1) % m_frames.Count;
        }
        m_sprite.spriteName = m_frames[m_index];
    }
}
