// The startup scene that Unity would load: the App object, the UIRoots with their frames and the log window, plus the data folder.
using System;
using System.IO;
using JallaTor;
using JallaTor.Application;
using JallaTor.UI;
using UnityEngine;

namespace Player
{
    public static class StartUpScene
    {
        /// <summary>
        /// Copies resDir (the checkout's res/) into a new temp folder and points the stand-in's paths
        /// at the copy: ResPathManager reads dataPath/../../res, the persistent folder holds res/,
        /// streaming assets (res.zip) are res/ itself and Resources.Load reads res/Resources.
        /// </summary>
        public static string PrepareWorkCopy(string resDir)
        {
            string work = Path.Combine(Path.GetTempPath(), "jallator-" + Guid.NewGuid().ToString("N"));
            CopyDir(resDir, Path.Combine(work, "res"));
            UnityEngine.Application.dataPath = Directory.CreateDirectory(Path.Combine(work, "Player/Data")).FullName;
            UnityEngine.Application.persistentDataPath = work;
            UnityEngine.Application.streamingAssetsPath = Path.Combine(work, "res");
            Resources.RootPath = Path.Combine(work, "res/Resources");
            return work;
        }

        static void CopyDir(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from))
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            foreach (string dir in Directory.GetDirectories(from))
                CopyDir(dir, Path.Combine(to, Path.GetFileName(dir)));
        }

        /// <summary>
        /// Builds the objects inactive, fills the fields a scene would hold, then activates them, so
        /// each Awake sees its fields as it does after Unity loads a scene. App.Start runs on the first frame.
        /// </summary>
        public static App Build()
        {
            GameObject appObj = new GameObject("App");
            appObj.SetActive(false);
            App app = appObj.AddComponent<ClientApp>();
            appObj.GetComponent<GraphicsResMgr>().shaders = new Shader[0];

            GameObject root = new GameObject("UIRoot");
            root.SetActive(false);
            root.AddComponent<UIRoot>();

            StartUpFrame frame = Child(root, "StartUpFrame").AddComponent<StartUpFrame>();
            frame.LabelInfo = Child(frame.gameObject, "LabelInfo").AddComponent<UILabel>();
            frame.ScreenBG = Child(frame.gameObject, "ScreenBG");
            frame.LoadingBar = Child(frame.gameObject, "LoadingBar").AddComponent<UISlider>();
            frame.BtnDev = Button(frame.gameObject, "BtnDev");

            // MsgBox has a UIRoot of its own, so boxes still open once StartUpFrame.Hide has switched the start screen's root off.
            GameObject boxRoot = new GameObject("MsgBoxRoot");
            boxRoot.SetActive(false);
            boxRoot.AddComponent<UIRoot>();
            GameObject boxObj = Child(boxRoot, "MsgBox");
            boxObj.AddComponent<UIPanel>();
            MsgBox box = boxObj.AddComponent<MsgBox>();
            GameObject boxFrame = Child(boxObj, "Frame");
            box.LabTitleLabel = Child(boxFrame, "LabTitle").AddComponent<UILabel>();
            box.LabDescLabel = Child(boxFrame, "LabDesc").AddComponent<UILabel>();
            box.BtnOkListener = Button(boxFrame, "BtnOk");
            box.BtnYesListener = Button(boxFrame, "BtnYes");
            box.BtnNoListener = Button(boxFrame, "BtnNo");

            DevFrame dev = Child(root, "DevFrame").AddComponent<DevFrame>();
            dev.LabelInfo = Child(dev.gameObject, "LabelInfo").AddComponent<UILabel>();
            dev.btnClose = Button(dev.gameObject, "BtnClose");
            dev.btnClearCache = Button(dev.gameObject, "BtnClearCache");
            dev.btnTestServer = Button(dev.gameObject, "BtnTestServer");
            dev.btnTestUpdate = Button(dev.gameObject, "BtnTestUpdate");
            dev.gameObject.SetActive(false);
            frame.DevFrame = dev.gameObject;

            // The log window with its /gm line (LoggerUI is internal to the game assembly).
            new GameObject("LoggerUI").AddComponent(typeof(App).Assembly.GetType("JallaTor.Common.LoggerUI"));

            root.SetActive(true);
            boxRoot.SetActive(true);
            appObj.SetActive(true);
            return app;
        }

        static GameObject Child(GameObject parent, string name)
        {
            GameObject go = new GameObject(name);
            go.transform.parent = parent.transform;
            return go;
        }

        // A button: the listener, and the caption label MsgBox finds with GetComponentInChildren.
        static UIEventListener Button(GameObject parent, string name)
        {
            GameObject go = Child(parent, name);
            Child(go, "Label").AddComponent<UILabel>();
            return go.AddComponent<UIEventListener>();
        }
    }
}
