/*
 * Loads the localized UI strings into the static TextDef fields and then moves startup on to
 * fetching version info. A downloaded copy in the persistent resource folder is used if it exists;
 * otherwise the copy packaged with the app is used. The file is parsed as JSON with LitJson, with
 * one key per TextDef field.
 */
using System;
using PureMVC.Interfaces;
using LitJson;
using JallaTor.Application;

namespace JallaTor.Command
{
    class LoadTextCmd :PureMVC.Patterns.SimpleCommand
    {
        public override void Execute(INotification notification)
        {
            if (App.ProfileLoadTime)UnityEngine.Debug.Log("LoadTextCmd:Execute  time:"+UnityEngine.Time.time);
            StartLoad();
        }

        void StartLoad()
        {
            // Existence is checked on the plain file path, but the request goes through
            // ResPathManager's protocol-prefixed form of the same location.
            if (System.IO.File.Exists(ResPathManager.PERSISTENT_RES_PLATFORM_URL + "/pridetra_text.txt"))
			{
				UnityFramework.Resource.UFResource.ReqText(ResPathManager.GetPersistentResPathWithProtocol("", "/pridetra_text.txt"), OnLoaded, () => { UnityEngine.Debug.LogError("Don't Find pridetra_text.txt in persistent path"); });
			}
            else
            {
				UnityFramework.Resource.UFResource.ReqText(ResPathManager.GetPackageResPath("pridetra_text.txt"), OnLoaded, () => { UnityEngine.Debug.LogError("Don't Find pridetra_text.txt in local path"); });
			}
        }

        /// <summary>
        /// Each key is read and cast to string in turn. A missing key or a non-string value throws,
        /// and the catch logs it with the raw text. Fields assigned before the failing key keep
        /// their new values, and the rest keep whatever they held before.
        /// </summary>
        void OnLoaded(string text)
        {
            try
            {
                if (App.ProfileLoadTime)UnityEngine.Debug.Log("LoadTextCmd:OnLoaded  time:"+UnityEngine.Time.time);
                JsonData data = JsonMapper.ToObject(text);
                TextDef.NetworkError = (string)data["NetworkError"];
                TextDef.Reconnect = (string)data["Reconnect"];
                TextDef.VersionError = (string)data["VersionError"];
                TextDef.OK = (string)data["OK"];
                TextDef.ForceUpdate = (string)data["ForceUpdate"];
                TextDef.FETCH_VERSION_INFO_TEXT = (string)data["FETCH_VERSION_INFO_TEXT"];
                TextDef.FETCH_VERSION_FAIL_TEXT = (string)data["FETCH_VERSION_FAIL_TEXT"];
                TextDef.FETCH_UPGRADE_INFO_TEXT = (string)data["FETCH_UPGRADE_INFO_TEXT"];
                TextDef.FETCH_UPGRADE_FAIL_TEXT = (string)data["FETCH_UPGRADE_FAIL_TEXT"];
                TextDef.INSTALL_UPGRADE_INFO_TEXT = (string)data["INSTALL_UPGRADE_INFO_TEXT"];
                TextDef.EXTRACT_RESOURCE_TEXT = (string)data["EXTRACT_RESOURCE_TEXT"];
                TextDef.LOAD_CONFIG_SUCC_TEXT = (string)data["LOAD_CONFIG_SUCC_TEXT"];
                TextDef.INIT_CONFIG_TEXT = (string)data["INIT_CONFIG_TEXT"];
                TextDef.INIT_FONT_TEXT = (string)data["INIT_FONT_TEXT"];
                TextDef.FETCH_SERVER_INFO = (string)data["FETCH_SERVER_INFO"];
                TextDef.MSGBOX_TITLE = (string)data["MSGBOX_TITLE"];
                TextDef.TIP_NO_WIFI = (string)data["TIP_NO_WIFI"];
                TextDef.MSGBOX_Quit = (string)data["MSGBOX_Quit"];
                TextDef.IO_EXCEPTION = (string)data["IO_EXCEPTION"];
            }
            catch (Exception exp)
            {
                UnityEngine.Debug.LogError(exp + "\n" + text);
            }
            // Sent whether or not parsing succeeded, so startup carries on with any strings that
            // loaded. It runs only from this success callback, not from the ReqText failure
            // callbacks.
            AppFacade.Instance.SendNotification("FetchVersionInfo");
        }
    }
}
