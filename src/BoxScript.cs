/*
 * Holds Inspector-set references for a box that has a closed and an opened object, an icon and a
 * click listener.
 */
using UnityEngine;
public class BoxScript : MonoBehaviour {
    public GameObject BoxObj;
    public GameObject BoxOpenObj;
    public UISprite SprBorder;
    public UITexture TexIcon;
    public UIEventListener Listener;
    public Vector3 TkPos;
    public GameObject ItemObj;      	// 箱子准备打开后显示的 道具对象
}
