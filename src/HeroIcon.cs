/*
 * Holds Inspector-set references for a hero icon: a texture, a border, a profession sprite, star
 * objects, a level label and a selection marker.
 */
using UnityEngine;
public class HeroIcon : MonoBehaviour {
    public UIEventListener Listener;
    public UITexture TexIcon;
    public UISprite SprBoard;          
    public UISprite SprProfession;   
    public GameObject SelectObj;
    public GameObject[] Stars;
    public GameObject[] StarBgs;
    public UILabel LabLv;
}
