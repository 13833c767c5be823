using JallaTor.Common;
using JallaTor.UI;

namespace JallaTor.Application
{
    /// <summary>
    /// The client's App: sets the persistent path, joins the startup hooks to the classes that
    /// serve them, and starts and updates the services App itself does not drive (AudioMgr,
    /// HttpUtil, ConfFact). Hooks of the script engine and the game's own configs stay unassigned.
    /// </summary>
    public class ClientApp : App
    {
        protected override void InitPersistentBasePath()
        {
            m_persistentBasePath = UnityEngine.Application.persistentDataPath;
        }

        protected override void OnPreSelfInit()
        {
            StartUpFrame frame = StartUpFrame.s_instance;
            OnShowMsg = frame.SetText;
            OnShowLoadingBar = frame.SetLoadingBarActive;
            OnSetLoadingBarPercent = frame.SetLoadingPercent;
            OHideStartLoading = frame.Hide;

            OnOKMsgBox = (text, onOK) => MsgBox.ActiveOK(text, () => onOK());
            OnOKMsgBoxWithString = (text, onOK, okText) => MsgBox.ActiveFrame(text, MsgBox.MsgType.MSG_OK, () => onOK(), null, okText);
            OnCarrierDataNetworkDownload = (onYes, onNo, size) => MsgBox.ActiveYesNo(string.Format(TextDef.TIP_NO_WIFI, size), () => onYes(), () => onNo());

            OnInitConfigLoader = () =>
            {
                OnShowMsg(TextDef.INIT_CONFIG_TEXT);
                ConfFact.OnReloaddHandler = ConfFact.DoReload;
                ConfFact.OnReqConfHandler = ConfFact.DoReqConf;
                ConfFact.OnConfLoadedHandler = ConfFact.DoOnConfLoaded;
            };
            // The language tables belong to the script engine; the bytes are only loaded here.
            OnLoadLocalization = bytes => { };

            OnStartLoadFontsAndAtlasRoot = fonts =>
            {
                OnShowMsg(TextDef.INIT_FONT_TEXT);
                FontMgr.Instance.Init(fonts, () => AtlasMgr.Instance.Init(EngineStart));
            };
            OnLoadRequiredAtlas = AtlasMgr.Instance.LoadRequiredAtlas;
            OnUnloadRequiredAtlas = AtlasMgr.Instance.UnloadRequiredAtlas;
        }

        protected override void OnStart()
        {
            StartUpFrame.s_instance.Show();
            AudioMgr.Start();
        }

        protected override void OnUpdate()
        {
            ConfFact.Update();
            AudioMgr.Update();
            HttpUtil.Update();
        }
    }
}
