/*
 * Hosts the app's startup and per-frame loop as a persistent Unity component that subclasses
 * extend through the protected virtual hooks. Awake keeps the object across scene loads and calls
 * OnInit. Start then runs OnPreSelfInit, SelfInit and OnStart: SelfInit builds the managers, sets
 * up resource paths, wires the RPC callbacks and sends the "AppStartUp" notification through the
 * PureMVC facade. Each frame, Update ticks the FX, RPC, upgrade and clock managers, then the
 * subclass hook, then relays resource-extraction progress and errors. The public delegate fields
 * are assigned by other code, and App invokes them by name.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using JallaTor.Net;
using JallaTor.Common;
using PureMVC.Interfaces;
using PureMVC.Patterns;
using UnityFramework.Resource;
using JallaTor.UI;
using JallaTor.Command;
using JallaTor.Data;
using LitJson;

namespace JallaTor.Application
{
    /// <summary>
    /// These attributes make Unity add UIMgr and GraphicsResMgr to the GameObject, so the
    /// GetComponent calls in SelfInit can find them.
    /// </summary>
    [RequireComponent(typeof(UIMgr))]
    [RequireComponent(typeof(GraphicsResMgr))]
    public class App : MonoBehaviour
    { 
        /// <summary>
        /// This is assigned in SelfInit, which runs from Start, not Awake, so Instance is still
        /// null for code that runs before this component's Start.
        /// </summary>
        private static App s_instance;

        /// <summary>
        /// Cleared in OnDestroy, so other code can test it to see whether the app object has been
        /// torn down.
        /// </summary>
        public static bool IsRunning = true;
        /// <summary>
        /// When true, EngineStart and LoadTextCmd log Time.time at their steps so startup timing
        /// can be read from the log.
        /// </summary>
        public static bool ProfileLoadTime = true;
        public static float RequestTimeout = 5;
        public static bool DebugAndroidAssets = false;
        public static bool DebugIOSAssets = false;

        public LightProbes LightProbes;
        public Camera MainCamera;

        public Dictionary<string, Assembly> LoadedDllDic = new Dictionary<string, Assembly>();

        protected UpgradeManager m_upgradeMgr;
        protected UIMgr m_uiMgr;
        protected GraphicsResMgr m_graphMgr;
        protected ClockMgr m_clockMgr;
        protected RecycleDataMgr m_recycleDataMgr;
        

        protected List<string> m_sharedShaderList = null;
        protected List<string> m_depedenciesList = null;
        protected List<string> m_fontsList = null;
        protected List<string> m_localizationList = null;
        /// <summary>
        /// Set by the subclass's InitPersistentBasePath; SelfInit passes it straight to
        /// ResPathManager.Init.
        /// </summary>
        protected string m_persistentBasePath = null;

        protected bool m_encryptLuaScript = false;

        protected bool m_isVerifyVersion = false;
        protected bool m_isFirstLoadServerURL = true;

        public static App Instance
        {
            get { return s_instance; }
        }

        public UpgradeManager UpgradeMgr
        {
            get { return m_upgradeMgr; }
        }

        public GraphicsResMgr Graphics
        {
            get { return m_graphMgr; }
        }

        public ClockMgr Clock
        {
            get { return m_clockMgr; }
        }

        public UIMgr UIMgr
        {
            get { return m_uiMgr; }
        }

        public RecycleDataMgr RecycleDataMgr
        {
            get { return m_recycleDataMgr; }
        }

        public List<string> SharedShaders
        {
            set { m_sharedShaderList = value; }
            get { return m_sharedShaderList; }
        }

        public List<string> Depedencies
        {
            set { m_depedenciesList = value; }
            get { return m_depedenciesList; }
        }

        public List<string> Fonts
        {
            set { m_fontsList = value; }
            get { return m_fontsList; }
        }

        public List<string> Localizations
        {
            set { m_localizationList = value; }
            get { return m_localizationList; }
        }

        public bool IsVerifyVersion
        {
            get { return m_isVerifyVersion; }
            set { m_isVerifyVersion = value; }
        }

        public bool IsFirstLoadServerURL
        {
            get { return m_isFirstLoadServerURL; }
            set { m_isFirstLoadServerURL = value; }
        }
        #region ClientMethod
        protected virtual void OnInit()
        {
        }

        protected virtual void OnStart()
        { 
        }

        protected virtual void OnDeInit()
        {
        }

        protected virtual void OnGUICode()
        { 
        }

        protected virtual void OnSysConfLoaded()
        { 
        }

        protected virtual void OnRPCConnected()
        { 
        }

        protected virtual void OnRPCDisConnected()
        { 
        }

        protected virtual void OnGraphicsLoaded()
        { 
        }

        protected virtual void OnStartUpgrade()
        { 
        }

        protected virtual void OnFinishUpgrade()
        { 
        }

        protected virtual void OnUIRootLoaded()
        { 
        }

        protected virtual void OnUpdate()
        { 
        }

        protected virtual void OnLateUpdate()
        { 
        }

        protected virtual void OnFixedUpdate()
        { 
        }

        protected virtual void RegisterCSharpFunc4Lua()
        {
            
        }

        /// <summary>
        /// The base version throws, so every concrete subclass must override it. The value the
        /// override leaves in m_persistentBasePath is what SelfInit hands to ResPathManager.Init on
        /// the next line.
        /// </summary>
        protected virtual void InitPersistentBasePath() 
        {
            throw new Exception("InitPersistentBasePath must be override");
        }
        #endregion ClientMethod

        /// <summary>
        /// Order matters here: managers are created first, then the persistent path is set and
        /// ResPathManager initialised, then the RPC listeners are installed and Lua functions
        /// registered. The "AppStartUp" notification is sent last, so the startup command sees
        /// every manager already in place.
        /// </summary>
        void SelfInit()
        {
            UnityFramework.Resource.UFResource.SetDebug(true); 
            JallaTor.Common.Logger.DEBUG = true;
            StreamSock._usingEncrypt = true;
            // The singleton is published only after the debug flags are set and before any manager
            // is created, so code inside the managers' constructors can already reach
            // App.Instance.
            s_instance = this;

            // Init individual services            
            m_uiMgr = GetComponent<UIMgr>();
            
            m_upgradeMgr = new UpgradeManager();
            m_graphMgr = GetComponent<GraphicsResMgr>();
            m_clockMgr = new ClockMgr();
            m_recycleDataMgr = new RecycleDataMgr();

            // Unity's bool conversion is false when the component is missing or destroyed, so Init
            // is skipped rather than called on a null reference.
            if (m_uiMgr)
                m_uiMgr.Init();

            InitPersistentBasePath();
            ResPathManager.Init(m_persistentBasePath);

            InstallListeners();
            // -1 is Unity's SleepTimeout.NeverSleep value, which keeps the device screen from
            // dimming while the app runs.
            Screen.sleepTimeout = -1;

            RegisterCSharpFunc4Lua();
            InitMVC();

            // The handler logs the exception and shows a message box through OnOKMsgBoxWithString.
            // When OK is pressed, it clears the persistent platform resource directory and quits.
            // OnOKMsgBoxWithString is invoked without a null check, so it must be assigned before
            // any I/O exception is reported.
            OnIOException = (Exception exp) =>
            {
                Debug.LogError(exp.ToString());
                OnOKMsgBoxWithString(TextDef.IO_EXCEPTION, ()=>
                {
                    FetchVersionInfoCmd.ClearDirectory(ResPathManager.PERSISTENT_RES_PLATFORM_URL);
                    UnityEngine.Application.Quit();
                }, TextDef.OK);
            };
        }

        public Action OnScriptStartUp;

        /// <summary>
        /// EngineStart
        /// </summary>
        public void EngineStart( )
        {
            if (ProfileLoadTime)
                Debug.Log("EngineStart  time:" + UnityEngine.Time.time);
            if (OnScriptStartUp != null)
            {
                OnScriptStartUp();
            }
        }

        public Action<GameObject> OnNGUIRootLoaded;
        public Action<GameObject, Camera> OnAttachUIObj;
        public Action<GameObject> OnResetFontAndAtlas;
        public Action<GameObject> OnResetUIRoot;
        public Action OnHideCSharpUI;
        public Action OHideStartLoading;
        public Action<string, Action> OnOKMsgBox;
        public Action<string, Action, string> OnOKMsgBoxWithString;
        public Action<Action, Action, string> OnCarrierDataNetworkDownload;
        public Action<List<string>> OnStartLoadFontsAndAtlasRoot;
        public Action OnInitLuaEngine;
        public Action<short, Packet> OnInvokeCommand;
        public Action<object> OnRegistOnConnectedCallback;
        public Action<object> OnRegistOnDisConnectedCallback;
        public Action OnCallOnConnectedCallback;
        public Action OnCallOnDisConnectedCallback;
        public Action OnInitConfigLoader;
        public Func<string, string, string, object[], string> OnCallLuaFunction;
        public Action<GameObject, Action> OnLoadRequiredAtlas;
        public Action<GameObject> OnUnloadRequiredAtlas;
        public Action<string> OnShowMsg;
        public Action<float> OnSetLoadingBarPercent;
        public Action<bool> OnShowLoadingBar;
        public Action<byte[]> OnLoadLocalization;
        public Action<GameObject> OnLoadUIEffectObject;
        public Action OnOneConfLoaded;

        #region Inject Data Interface
        public Assembly ConfigAssembly;
        public Action<short, Packet> CustomInvokeFunc;
        public Action OnNewVersionCatch;
        public Action OnReloadLocalizationFinish;
        public Action<Exception> OnIOException;

        public Action OnReloadServerURLSucc;
        #endregion
        #region lua
        #region CS调用lua
        public string LuaSC;
        /// <summary>
        /// A fixed carrier of a function kind plus six untyped argument slots. It is the single
        /// parameter of OnCSharp2LuaFunc and OnGetConfigFunc, so callers fill only the slots their
        /// FuncType needs and leave the rest null.
        /// </summary>
        public struct LuaFuncParas
        {
            public int FuncType;
            public object Para1;
            public object Para2;
            public object Para3;
            public object Para4;
            public object Para5;
            public object Para6;
        }
        #endregion
        #region lua调用CS
        public Func<LuaFuncParas, string> OnCSharp2LuaFunc;
        public Func<LuaFuncParas, JsonData> OnGetConfigFunc;
        #endregion
        #endregion
        /// <summary>
        /// The command must be registered before the notification is sent, because PureMVC runs
        /// only the commands already mapped to a name. The App itself travels as the notification
        /// body.
        /// </summary>
        void InitMVC()
        {
            IFacade facade = AppFacade.Instance;

            facade.RegisterCommand("AppStartUp", typeof(AppStartUpCmd));

            facade.SendNotification("AppStartUp",this);
        }

        /// <summary>
        /// Sends "ReloadLocalization" with this App as the body; whatever command handles that name
        /// does the reload.
        /// </summary>
        public void ReloadLocalization()
        {
            IFacade facade = AppFacade.Instance;
            facade.SendNotification("ReloadLocalization", this);
        }

        /// <summary>
        /// Fetches the system-config proxy and casts its Data to SystemConfigInfo, so that proxy
        /// must already be registered with parsed config. It then sends the URLS_CONFIG value with
        /// "FetchServerURLInfo".
        /// </summary>
        public void ReloadServerURL()
        {
            IFacade facade = AppFacade.Instance;
            SystemConfigInfo sysCfg = (SystemConfigInfo)AppFacade.Instance.RetrieveProxy(ProxyDef.PROXY_SYSTEM_CONFIG).Data;
            facade.SendNotification("FetchServerURLInfo", sysCfg.ServerURL);
        }

        /// <summary>
        /// DontDestroyOnLoad keeps this object, and with it the managers and the singleton, alive
        /// when scenes change.
        /// </summary>
        private void Awake()
        {
            GameObject.DontDestroyOnLoad(this.gameObject);
            OnInit();
        }

        protected virtual void OnPreSelfInit()
        { 
        }

        /// <summary>
        /// Subclasses get one hook before SelfInit and one after it, so OnStart can rely on every
        /// manager and the facade being ready.
        /// </summary>
        private void Start()
        {
            OnPreSelfInit();
            SelfInit();
            OnStart();
        }

        /// <summary>
        /// Shared managers are ticked before OnUpdate, so subclass code sees this frame's clock and
        /// RPC state.
        /// </summary>
        private void Update()
        {
            FXManager.Update();
            RPCMgr.Get().Update();
            m_upgradeMgr.Update();
            m_clockMgr.Update();

            OnUpdate();

            // ExtractResCmd reports progress through static fields, so they are polled here and
            // rebroadcast as notifications on every frame while a file name is set.
            if (!string.IsNullOrEmpty(ExtractResCmd.CurrentExtractFile))
            {
                AppFacade.Instance.SendNotification("ExtractResourceFile",ExtractResCmd.CurrentExtractFile);
                AppFacade.Instance.SendNotification("ExtractResourceProgess", ExtractResCmd.CurrentExtractProgress);
            }
            // The error message is shown once and then cleared on the next line, so the same box
            // is not opened again on the next frame.
            if (!string.IsNullOrEmpty(ExtractResCmd.ExtractFileError))
            {
                OnOKMsgBoxWithString(
                    ExtractResCmd.ExtractFileError,
                    ()=>
                    {
                        FetchVersionInfoCmd.ClearDirectory(ResPathManager.PERSISTENT_RES_PLATFORM_URL);
                        UnityEngine.Application.Quit();
                    },
                    TextDef.OK);
                ExtractResCmd.ExtractFileError = string.Empty;
            }
        }

        private void LateUpdate()
        {
            OnLateUpdate();
        }

        private void FixedUpdate()
        {
            OnFixedUpdate();
        }

        private void OnLevelWasLoaded()
        {
        }

        public virtual void OnDestroy()
        {
            IsRunning = false;
        }

        private void OnApplicationQuit()
        {
        }

        private void OnApplicationFocus(bool focusStat)
        {

        }

        /// <summary>
        /// Assigning the callbacks replaces any handler already on RPCMgr, and routes connect and
        /// disconnect events into the virtual OnRPCConnected and OnRPCDisConnected hooks.
        /// </summary>
        private void InstallListeners()
        {
            RPCMgr.Get().OnConnected = () =>
            {
                OnRPCConnected();
            };

            RPCMgr.Get().OnDisConnected = () =>
            {
                OnRPCDisConnected();
            };
        }
    }
}
