/*
 * Controls the startup loading screen. On Awake it registers itself in s_instance, fixes the
 * parent UIRoot's scaling to the screen and keeps that root across scene loads. Callers drive the
 * loading bar either directly or through phase methods that each add a weighted share of a
 * progress step. Show and Hide toggle the root, adding and removing the background texture.
 */
using System;
using UnityEngine;
using JallaTor.Common;

namespace JallaTor.UI
{
    public class StartUpFrame : MonoBehaviour
    {
        public static StartUpFrame s_instance;

        public UILabel LabelInfo;
        public GameObject ScreenBG;

        public UISlider LoadingBar;

        public Camera RootCam;
        public static float FontPercent = 0.3f;
        public static float AtlasRoot = 0.2f;
        public static float NguiRoot = 0.5f;

        public UIEventListener BtnDev;

        private GameObject RootObj;
        public GameObject DevFrame;

        private float m_CSConfLoadingWeight = 0.2f;
        private float m_UIFrameLoadingWeight = 0.4f;
        private float m_LuaScriptLoadingWeight = 0.4f;
        private float m_DemoBattleLoadingWeight = 1.0f;

        private int m_devClickCnt = 0;


        void Awake()
        {
            StartUpFrame.s_instance = this;

            RootObj = this.gameObject.transform.parent.gameObject;

            UIRoot root = this.gameObject.transform.parent.gameObject.GetComponent<UIRoot>();

            // 0.5633803 is 640/1136. A screen within 0.001 of that ratio, or taller than it, gets
            // a fixed height that keeps a 1136-unit width. For example, 1920x1080 gives ratio
            // 0.5625, inside the tolerance, so the height is 1080*1136/1920 = 639; 1024x768 gives
            // 852. Screens wider than the ratio get FixedSize with the root's existing heights.
            if (UnityEngine.Screen.height != 640)
            {
                root.scalingStyle = UIRoot.Scaling.FixedSize;

                int manualHeight;
                if (Math.Abs((float)UnityEngine.Screen.height / (float)UnityEngine.Screen.width - 0.5633803f) < 0.001f)
                {
                    root.maximumHeight = root.minimumHeight = root.manualHeight = manualHeight = UnityEngine.Screen.height * 1136 / UnityEngine.Screen.width;
                }
                else if ((float)UnityEngine.Screen.height / (float)UnityEngine.Screen.width > 0.5633803f)
                {
                    root.maximumHeight = root.minimumHeight = root.manualHeight = manualHeight = (int)(1136.0F / UnityEngine.Screen.width * UnityEngine.Screen.height);
                }
            }

            UnityEngine.Object.DontDestroyOnLoad(root.gameObject);


            // Each click from the tenth on shows DevFrame and closes the message box.
            if (BtnDev)
            {
                BtnDev.onClick = (go) =>
                {
                    m_devClickCnt++;

                    if (m_devClickCnt >= 10)
                    {
                        if (DevFrame)
                        {
                            DevFrame.gameObject.SetActive(true);
                            MsgBox.s_instance.DeActive();
                        }
                    }
                };
            }
        }

        void Start()
        {
        }

        void Update()
        {
        }

        public void SetText(string text)
        {
          LabelInfo.text = text;
        }

        /// <summary>
        /// Hiding the bar also disables the info label's rendering.
        /// </summary>
        public void SetLoadingBarActive(bool active)
        {
            NGUITools.SetActive(LoadingBar.gameObject, active);
            LabelInfo.enabled = active;
            
        }

        public void SetLoadingPercent(float percent)
        {
            LoadingBar.value = percent;
        }

        public void Destroy()
        {
            
        }

        /// <summary>
        /// Each phase call adds percent times its weight to the current value, so callers pass
        /// increments. The first three weights sum to 1.0; for example,
        /// SetUIFrameLoadingPercent(0.5) adds 0.2.
        /// </summary>
        public void SetCSConfLoadingPercent(float percent)
        {
            LoadingBar.value += percent * m_CSConfLoadingWeight;
        }

        public void SetUIFrameLoadingPercent(float percent)
        {
            LoadingBar.value += percent * m_UIFrameLoadingWeight;
        }

        public void SetLuaScriptLoadingPercent(float percent)
        {
            LoadingBar.value += percent * m_LuaScriptLoadingWeight;
        }

        public void SetDemoBattleLoadingPercent(float percent)
        {
            LoadingBar.value += percent * m_DemoBattleLoadingWeight;
        }

        public void Show()
        {
            NGUITools.SetActive(RootObj, true);

            // Loaded from Resources on every Show. Hide destroys the UITexture component, so the
            // next Show adds a fresh one sized 1136x640.
            Texture2D tex = Resources.Load("CommonUI/Loading4") as Texture2D;

            UITexture tTexture = ScreenBG.GetComponent<UITexture>();
            if (!tTexture)
            {
                tTexture = ScreenBG.AddComponent<UITexture>();
                tTexture.width = 1136;
                tTexture.height = 640;
            }

            tTexture.mainTexture = tex;
         }

        public void Hide()
        {
            NGUITools.SetActive(RootObj, false);

            UITexture tTexture = ScreenBG.GetComponent<UITexture>();
            if (tTexture)
            {
                tTexture.mainTexture = null;
                UnityEngine.Object.Destroy(tTexture);
            }
        }
    }
}
