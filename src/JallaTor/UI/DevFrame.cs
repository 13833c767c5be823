/*
 * Test panel that shows the app's version and server settings, and lets a tester clear the
 * downloaded resource cache and check whether the server-list and upgrade endpoints respond. Awake
 * wires the four buttons, and OnEnable refreshes the info label each time the panel is shown. Each
 * check sends an asynchronous text request, and its result ends in a message box saying whether
 * the test passed or failed. All shown data is read from proxies retrieved through AppFacade.
 */
using UnityEngine;
using System;
using System.IO;
using System.Text;
using JallaTor.Application;
using JallaTor.Data;

using Object = UnityEngine.Object;
using UnityFramework.Resource;
using LitJson;
namespace JallaTor.UI
{
    /// <summary>
    /// 开发用面板，用来在测试的时候安装
    /// </summary>
    public class DevFrame : MonoBehaviour
    {
        /// <summary>
        /// Shows either the settings summary or the raw response text from the last check.
        /// </summary>
        public UILabel LabelInfo;

        public UIEventListener btnClose;
        public UIEventListener btnClearCache;
        public UIEventListener btnTestServer;
        public UIEventListener btnTestUpdate;

        void Awake()
        {
            // Only btnClose is checked here, and when it is assigned the other three buttons are
            // wired too.
            if (btnClose)
            {
                btnClose.onClick = delegate(GameObject go) { this.gameObject.SetActive(false); };

                // Empties the platform's persistent resource folder but keeps the folder itself.
                btnClearCache.onClick = delegate { ClearDirectory(ResPathManager.PERSISTENT_RES_PLATFORM_URL); };

                btnTestServer.onClick = (go) =>
                                    {
                                        var versionInfo = (AppVersionInfo)AppFacade.Instance.RetrieveProxy(ProxyDef.PROXY_VERSION_INFO).Data;
                                        var sysConfig = (SystemConfigInfo)AppFacade.Instance.RetrieveProxy(ProxyDef.PROXY_SYSTEM_CONFIG).Data;
                                        var account = (AccountInfo)AppFacade.Instance.RetrieveProxy(ProxyDef.PROXY_ACCOUNT_INFO).Data;

                                        StringBuilder str = new StringBuilder();
                                        // The parameters begin with "&", so they are appended
                                        // directly to ServerURL as it stands.
                                        str.Append(sysConfig.ServerURL)
                                           .Append("&version=").Append(versionInfo.CurrentVersion)
                                           .Append("&platform=").Append(account.Platform)
                                           .Append("&pId=").Append(account.PID)
                                           .Append("&guid=").Append(Guid.NewGuid().ToString("N"));

                                        string url = str.ToString();
                                        // A response goes to OnServerURLsLoaded. If the request
                                        // fails, a network-error box with a reconnect label
                                        // appears, and its action reports "测试失败！" (test failed).
                                        UFResource.ReqText(url,
                                                            new OnReqTextCallback(OnServerURLsLoaded),
                                                            () =>
                                                                    App.Instance.OnOKMsgBoxWithString(TextDef.NetworkError,
                                                                            () => { MsgBox.ActiveOK("测试失败！", null); },
                                                                            TextDef.Reconnect));
                                    };

                btnTestUpdate.onClick = delegate
                                            {
                                                string url = App.Instance.UpgradeMgr.GetUpgradeURL();

                                                // A fresh guid query parameter makes each upgrade
                                                // request URL distinct.
                                                UFResource.ReqText( url + "?guid=" + Guid.NewGuid().ToString("N"),
                                                                        (str) =>
                                                                                {
                                                                                    try
                                                                                    {
                                                                                        // The notification is sent before parsing, so it
                                                                                        // goes out even when the text then fails to parse.
                                                                                        AppFacade.Instance.SendNotification("UpgradeInfoFetchSuccess");
                                                                                        // Deserialising into UpgradeInfo is the check
                                                                                        // itself, and any exception it throws moves control
                                                                                        // to the catch block.
                                                                                        var info = JsonMapper.ToObject<UpgradeInfo>(str);
														
                                                                                        MsgBox.ActiveOK("测试通过！", null);
                                                                                        LabelInfo.text = str;
                                                                                    }
                                                                                    catch (Exception e)
                                                                                    {
                                                                                        App.Instance.OnOKMsgBoxWithString(TextDef.NetworkError,
                                                                                                () =>
                                                                                                        {
                                                                                                            // On a parse failure the raw response appears in the
                                                                                                            // label only once the error box's action runs.
                                                                                                            LabelInfo.text = str;
                                                                                                            MsgBox.ActiveOK("测试失败！", null);
                                                                                                        },
                                                                                                TextDef.Reconnect);
                                                                                        UnityEngine.Debug.LogError(e.ToString());
                                                                                    }
                                                                                },
                                                                                () =>
                                                                                            App.Instance.OnOKMsgBoxWithString(TextDef.NetworkError,
                                                                                                    () => { MsgBox.ActiveOK("测试失败！", null); },
                                                                                                    TextDef.Reconnect));
                                            };

            }
        }

        void OnEnable()
        {
            // Runs on every activation, so the label shows the settings again after a check has
            // replaced them.
            InitInfo();
        }

        void OnServerURLsLoaded(string text)
        {
            try
            {
                LabelInfo.text = text;
                var data = JsonMapper.ToObject(text);
                // A response passes only if it parses as JSON and has a top-level "serverList"
                // key, and the raw text stays in the label either way.
                if (!data.ContainsKey("serverList"))
                {
                    MsgBox.ActiveOK("load serverList error: " + text, null);
                    return;
                }
                MsgBox.ActiveOK("测试通过！", null);
            }
            catch (Exception)
            {
                LabelInfo.text = text;
                MsgBox.ActiveOK("load serverList exception", null);
            }
        }

        private void InitInfo()
        {
            // Any exception while reading the proxies or building the text is shown in a message
            // box and not passed on.
            try
            {
                var versionInfo = (AppVersionInfo)AppFacade.Instance.RetrieveProxy(ProxyDef.PROXY_VERSION_INFO).Data;
                var sysConfig = (SystemConfigInfo)AppFacade.Instance.RetrieveProxy(ProxyDef.PROXY_SYSTEM_CONFIG).Data;
                StringBuilder str = new StringBuilder();
                str.AppendLine("Version : " + versionInfo.CurrentVersion);
                str.AppendLine("Sandbox : " + sysConfig.IsSandbox);
                str.AppendLine("ServerURL : " + sysConfig.ServerURL);
                str.AppendLine("UpgradeURL : " + sysConfig.UpgradeURL);

                LabelInfo.text = str.ToString();
            }
            catch (Exception e)
            {
                MsgBox.ActiveOK("InitInfo exception: " + e.ToString(), null);
            }
        }

        /// <summary>
        /// 删除整个文件夹
        /// </summary>
        /// <param name="path"></param>
        private static void ClearDirectory(string path)
        {
            try
            {
                DirectoryInfo dirInfo = new DirectoryInfo(path);
                // A missing directory is left alone, with nothing deleted and nothing logged.
                if (dirInfo.Exists)
                {
                    //删除所有子文件夹
                    foreach (DirectoryInfo d in dirInfo.GetDirectories())
                    {
                        // Subdirectories are deleted recursively first and then the top-level
                        // files, while the root directory itself remains.
                        d.Delete(true);
                    }

                    //删除所有的文件
                    foreach (FileInfo fileInfo in dirInfo.GetFiles())
                    {
                        fileInfo.Delete();
                    }
                }
            }
            catch (Exception e)
            {
                // The first failure stops the remaining deletions and is only logged.
                UnityEngine.Debug.LogError(e.ToString());
            }
        }

    }
}
