/*
 * Holds Inspector-set references to an NGUI display: a hero object and texture, a profession icon
 * and name, name, description and quality labels, and a background listener and sprite. It has no
 * behavior of its own.
 */
using UnityEngine;
public class BattleBossShowFrameNGUI : MonoBehaviour {
    public GameObject HeroCoreObj = null;
    public UITexture HeroSpriceTexture = null;
    public GameObject DynamicObj = null;
    public UISprite ProfessionIconSprite = null;
    public UILabel ProfessionNameLabel = null;
    public UILabel HeroNameLabel = null;
    public UILabel StrengthDescLabel = null;
    public UILabel weakDescLabel = null;
    public UILabel QualityLabel = null;
    public UIEventListener BgListener = null;
    public UISprite BgSprite = null;
}
