/*
 * Reads pridetra_config.txt, preferring a copy in the persistent resource folder over the packaged
 * one, and parses it as JSON. It stores four string lists on App.Instance: shared shaders,
 * dependencies, fonts and localizations. It then sends NOTI_STR_LOAD_DLL, so DLL loading starts
 * only after these lists are set.
 */
using PureMVC.Interfaces;
using PureMVC.Patterns;
using System.IO;
using JallaTor.Data;
using UnityEngine;
using UnityFramework.Resource;
using JallaTor.Application;
using LitJson;
using System.Collections.Generic;

namespace JallaTor.Command
{
    class LoadWelvimexConfig : SimpleCommand
    {
        public override void Execute(INotification notification)
        {
            if(App.ProfileLoadTime) Debug.Log("LoadWelvimexConfig:Execute" + "  time:" + Time.time) ;
            StartLoad();
        }

        void StartLoad()
        {
            // Existence is tested on the plain PERSISTENT_RES_PLATFORM_URL path, but the request
            // uses the path from GetPersistentResPathWithProtocol, so both must point at the same
            // file.
            if(File.Exists(ResPathManager.PERSISTENT_RES_PLATFORM_URL + "/pridetra_config.txt"))
            {
                UFResource.ReqText(ResPathManager.GetPersistentResPathWithProtocol("", "/pridetra_config.txt"), OnLoaded,
                () =>
                {
                    // On failure only an error is logged, and LOAD_DLL is not sent.
                    Debug.LogError("Don't Find pridetra_config.txt in persistent path");
                });
            }
            else
            {
                UFResource.ReqText(ResPathManager.GetPackageResPath("pridetra_config.txt"), OnLoaded,
                () =>
                {
                    Debug.LogError("Don't Find pridetra_config.txt in local path");
                });
            }
        }

        // 更新配置
        void OnLoaded(string text)
        {
            if(App.ProfileLoadTime) Debug.Log("LoadWelvimexConfig:OnLoaded" + "  time:" + Time.time) ;
            // Each of the four keys must exist and hold an array of strings, because every element
            // is cast with (string); element order is kept, and an empty array gives an empty
            // list.
            JsonData jsonData = JsonMapper.ToObject(text);

            // load SharedShaders
            List<string> sharedShaders = new List<string>();
            JsonData sharedShadersJson = jsonData["SharedShaderList"];
            for (int i=0; i<sharedShadersJson.Count; i++)
            {
                sharedShaders.Add((string)sharedShadersJson[i]);
            }
            // Each list replaces the previous one on App.Instance rather than adding to it.
            App.Instance.SharedShaders = sharedShaders;

            // load Depedencies
            List<string> depedenciesList = new List<string>();
            JsonData depedenciesListJson = jsonData["DepedenciesList"];
            for (int i=0; i<depedenciesListJson.Count; i++)
            {
                depedenciesList.Add((string)depedenciesListJson[i]);
            }
            App.Instance.Depedencies = depedenciesList;

            // load fonts
            List<string> fontsList = new List<string>();
            JsonData fontsJsonList = jsonData["FontsList"];
            for (int i=0; i<fontsJsonList.Count; i++)
            {
                fontsList.Add((string)fontsJsonList[i]);
            }
            App.Instance.Fonts = fontsList;

            // load localizations
            List<string> localizationsList = new List<string>();
            JsonData localizationsJsonList = jsonData["LocalizationList"];
            for (int i=0; i<localizationsJsonList.Count; i++)
            {
                localizationsList.Add((string)localizationsJsonList[i]);
            }
            App.Instance.Localizations = localizationsList;

            AppFacade.Instance.SendNotification(AppFacade.NOTI_STR_LOAD_DLL);
        }
    }
}
