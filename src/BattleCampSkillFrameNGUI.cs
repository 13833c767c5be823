/*
 * Holds Inspector-set NGUI references for two icon layouts, a three-slot group and a two-slot
 * group, each with icon listeners, textures, borders and experience-bar objects, plus arrow
 * buttons. It has no logic.
 */
using UnityEngine;
public class BattleCampSkillFrameNGUI : MonoBehaviour {
    public GameObject OffsetObj = null;
    /// <summary>
    /// The field initializers only give the default sizes; Unity serialization replaces these
    /// arrays with whatever the Inspector stores.
    /// </summary>
    public UIEventListener[] CampIconListener = new UIEventListener[3];
    public UITexture[] IconSpriceTexture = new UITexture[3];
    public UISprite[] BorderSprite = new UISprite[3];
    public GameObject ExpQuadObj = null;
    public GameObject ExpLineObj = null;
    public GameObject ExpFullObj = null;
    public UIEventListener BtnArrowRightListener = null;
    public UIEventListener BtnArrowLeftListener = null;
    public GameObject PopIconObj = null;
    public GameObject pvpCampObj = null;
    public UIEventListener[] PvpCampIconListener = new UIEventListener[2];
    public UITexture[] PvpIconSpriceTexture = new UITexture[2];
    public UISprite[] PvpBorderSprite = new UISprite[2];
    public GameObject[] PvpExpQuadObj = new GameObject[2];
    public GameObject[] PvpExpLineObj = new GameObject[2];
    public GameObject[] PvpExpFullObj = new GameObject[2];
}
