/*
 * Holds references for a hint panel and counts how long the component has been updating.
 */
using UnityEngine;
public class BattleHintScript : MonoBehaviour {
    public float DestroyTime;
    public UISprite Bg;
    public GameObject LeftHeroCore;
    public GameObject RightHeroCore;
    public UISprite MidArrow;
    public float RunTime;
    private void Update() {
        // Time.deltaTime is scaled time, so RunTime stops growing while Time.timeScale is zero.
        RunTime += Time.deltaTime;
    }
}
