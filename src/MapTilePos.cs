using UnityEngine;

/// <summary>
/// Holds a tile's highlight states, lock marker and markers, plus its mouse listener.
/// </summary>
public class MapTilePos : MonoBehaviour 
{
  public GameObject LowLight;   // 低亮
  public GameObject Normal;     // 正常
  public GameObject HighLight;  // 高亮 

  public GameObject Lock;       // 是否锁定格子

  public tk2dSprite Restrain;  // 中间上部标志 克制
	public tk2dSpriteAnimator Face;       // face 山石
	public ISceneListener Listener;
}
