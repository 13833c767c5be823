/*
 * Holds Inspector-set references for a fuller hero icon. Beyond the icon, stars and level, it
 * covers experience and HP sliders, grade sprites, state and morale widgets, and cooldown, dead
 * and fight markers. It is a plain data holder, so other code must fill and toggle every field.
 */
using UnityEngine;
public class HeroIconScript : MonoBehaviour
{
    public UIEventListener Listener;
    public UITexture TexIcon;
    public UISprite SprBoard;
    public UISprite SprProfession;
    public UISprite SprProfessionBg;
    public GameObject[] Stars;
    public GameObject[] StarBgs;
    public UILabel LabLv;
    public UISlider ExpBar;
    public UISprite SprExp;
    public GameObject ActivedObj;
    public GameObject CdObj;
    public GameObject LvObj;
    public UISlider HpBar;
    public GameObject FightObj;
    public UISprite[] Grades;
    public GameObject Dead;
    public GameObject StarFg;
    public GameObject StarBg;
    public GameObject StateObj;
    public UILabel StateLab;
    public UISprite SprMorale;
    public UISprite SprGrade;
    public MeshRenderer ExpQuad;
    public GameObject ExpLine;
    public GameObject ExpFull;
}
