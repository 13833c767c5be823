/*
 * A singleton MonoBehaviour that holds the UI root, a separate 3D UI root, the 2D camera and a
 * screen scale. Instance is set only after Init runs. OnRootLoaded instantiates the loaded root
 * prefab, keeps it alive across scene loads and notifies App hooks. AttachUIObj then parents UI
 * objects under that root. The remaining operations forward to optional App callbacks and do
 * nothing when those callbacks are unset.
 */
using UnityEngine;
using UnityFramework.Runtime;
using UnityFramework.Resource;

using JallaTor.Application;



namespace JallaTor.UI
{
	public class UIMgr : MonoBehaviour
	{
		private static UIMgr s_instance;
		public static UIMgr Instance {get {return s_instance;}}

        private Camera m_camera2D;

        private GameObject m_root;
        public GameObject RootObj { get { return m_root; } }

        private GameObject _rootObj3D;
        public GameObject RootObj3D { get { return _rootObj3D; } }

        public Camera Camera { get { return m_camera2D; } set { m_camera2D = value; } }

        private float _screenScale = 1;
        public float ScreenScale { get { return _screenScale; } set { _screenScale = value; } }

		public void Init()
		{
			s_instance = this;
        }

        public void AttachUIObj(GameObject go)
        {
            // Until OnRootLoaded has set the root, attaching does nothing without any error.
            if(!m_root) return;

            // Resetting the local scale and position puts the object at the root's origin at unit
            // scale, whatever its previous transform was.
            go.transform.parent = m_root.transform;
            go.transform.localScale = Vector3.one;
            go.transform.localPosition = Vector3.zero;

            if (App.Instance.OnAttachUIObj != null)
            {
                App.Instance.OnAttachUIObj(go,m_camera2D);
            }

            // The font and atlas reset runs after the OnAttachUIObj hook has seen the object.
            ResetFontAndAtlas(go);
        }

        private void ResetFontAndAtlas(GameObject go)
        {
            //replace atlas
            if (App.Instance.OnResetFontAndAtlas != null)
            {
                App.Instance.OnResetFontAndAtlas(go);
            }
        }

        public void HideCSharpUI()
        {
            if (App.Instance.OnHideCSharpUI != null)
            {
                App.Instance.OnHideCSharpUI();
            }
        }

        public void HideStartLoading()
        {
            if (App.Instance.OHideStartLoading != null)
            {
                App.Instance.OHideStartLoading();
            }
        }

        public GameObject OnRootLoaded(GameObject go)
        {
            // Instantiate adds "(Clone)" to the name, so the prefab's name is copied back.
            GameObject instanceObject = UFRuntime.Instantiate(go) as GameObject;
            instanceObject.name = go.name;
            GameObject.DontDestroyOnLoad(instanceObject);
            m_root = instanceObject;

            if (App.Instance.OnResetUIRoot != null)
            {
                App.Instance.OnResetUIRoot(instanceObject);
            }

            //Create UI3DRoot
            _rootObj3D = new GameObject("UI3DRoot");
            // The 3D root goes on layer 15 and, like the 2D root, is kept across scene loads.
            _rootObj3D.layer = 15;
            _rootObj3D.SetActive(true);
            GameObject.DontDestroyOnLoad(_rootObj3D);



            // OnNGUIRootLoaded fires only after both roots exist and the reset hook has run.
            if(App.Instance.OnNGUIRootLoaded != null)
            {
                App.Instance.OnNGUIRootLoaded(instanceObject);
            }

            return instanceObject;
        }
	}
}
