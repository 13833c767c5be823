// Stand-in for 2D Toolkit: the text mesh, sprites and sprite animator keep their settings; nothing is drawn.
using UnityEngine;

public class tk2dTextMesh : MonoBehaviour
{
    public string text = "";
    public Color color = Color.white;

    // Applies the settings to the mesh; there is no mesh here.
    public void Commit() { }
}

public class tk2dBaseSprite : MonoBehaviour
{
    public Color color = Color.white;
}

public class tk2dSprite : tk2dBaseSprite { }

public class tk2dSlicedSprite : tk2dBaseSprite { }

public class tk2dTiledSprite : tk2dBaseSprite { }

public class tk2dSpriteAnimator : MonoBehaviour { }
