// Stand-in for NGUI's text: UILabel, UIFont and NGUIText, with a plain fixed-advance layout (every character is fontSize wide and a line is fontSize tall).
using UnityEngine;

public class UIFont : MonoBehaviour
{
    public Material material;
}

public class UILabel : UIWidget
{
    public string text = "";
    public int fontSize = 16;
    public Object ambigiousFont;
    public Material material;

    public void UpdateNGUIText()
    {
        NGUIText.fontSize = fontSize;
    }

    // The link of the [url=...]...[/url] span printed under the world position, or null.
    public string GetUrlAtPosition(Vector3 worldPos)
    {
        if (string.IsNullOrEmpty(text)) return null;
        Vector3 scale = transform.lossyScale;
        Vector3 local = worldPos - transform.position;
        if (scale.x != 0f) local.x /= scale.x;
        if (scale.y != 0f) local.y /= scale.y;

        UpdateNGUIText();
        var verts = new BetterList<Vector3>();
        var indices = new BetterList<int>();
        NGUIText.PrintCharacterPositions(text, verts, indices);
        float half = fontSize * 0.5f;
        for (int i = 0; i + 1 < verts.size; ++i)
        {
            if (indices[i + 1] != indices[i] + 1 || verts[i].y != verts[i + 1].y) continue;
            if (local.x < verts[i].x || local.x >= verts[i + 1].x || Mathf.Abs(local.y - verts[i].y) > half) continue;
            int index = indices[i];
            int start = text.LastIndexOf("[url=", index);
            if (start < 0) return null;
            int close = text.IndexOf(']', start);
            int end = text.IndexOf("[/url]", start);
            if (close < 0 || close >= index || (end >= 0 && end < index)) return null;
            return text.Substring(start + 5, close - start - 5);
        }
        return null;
    }
}

public static class NGUIText
{
    public static int fontSize = 16;

    // For each printed character, a vertex at its left edge (with its index) and one at its right edge
    // (with the next index); a line break gets only its left vertex and starts the next line. Vertices sit
    // on the middle of their line: the first line at y = -fontSize / 2, x from 0. [url=...] and [/url]
    // markup prints nothing.
    public static void PrintCharacterPositions(string text, BetterList<Vector3> verts, BetterList<int> indices)
    {
        float x = 0f, y = -fontSize * 0.5f;
        for (int i = 0; i < text.Length; ++i)
        {
            char ch = text[i];
            if (ch == '[')
            {
                int skip = UrlTagLength(text, i);
                if (skip > 0)
                {
                    i += skip - 1;
                    continue;
                }
            }
            verts.Add(new Vector3(x, y));
            indices.Add(i);
            if (ch == '\n')
            {
                x = 0f;
                y -= fontSize;
                continue;
            }
            x += fontSize;
            verts.Add(new Vector3(x, y));
            indices.Add(i + 1);
        }
    }

    static int UrlTagLength(string text, int i)
    {
        if (string.CompareOrdinal(text, i, "[/url]", 0, 6) == 0) return 6;
        if (string.CompareOrdinal(text, i, "[url=", 0, 5) != 0) return 0;
        int close = text.IndexOf(']', i);
        return close < 0 ? 0 : close - i + 1;
    }
}
