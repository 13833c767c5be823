/*
 * Runs a staged startup load in three steps: shared shader asset bundles, then dependency info
 * objects, then localization text, and finally hands the font list to a startup callback on App.
 * Each step requests all of its items at once and counts the callbacks that come back; the last
 * callback starts the next step. A step with an empty list moves straight to the next one. The
 * loading bar moves from 0 to 0.1 during the shader step and from 0.1 to 0.5 during the
 * localization step.
 */
using UnityEngine;

using PureMVC.Interfaces;
using PureMVC.Patterns;

using UnityFramework.Resource;
using JallaTor.Application;

namespace JallaTor.Command
{
    class LuaScriptStartUpCmd : SimpleCommand
    {
        /// <summary>
        /// Each requested/loaded pair tracks one step; the step is done when the loaded count
        /// reaches the requested count.
        /// </summary>
        private int m_sharedShaderCount = 0;
        private int m_sharedShaderLoadedCount = 0;

        private int m_depedeciesCount = 0;
        private int m_depedeciesLoadedCount = 0;
        private int m_localizationsCount = 0;
        private int m_localizationsLoadedCount = 0;

        public override void Execute(INotification notification)
        {
            if (App.ProfileLoadTime) Debug.Log("LuaScriptStartUpCmd:Execute  time:" + Time.time);

            var sharedShaderResList = App.Instance.SharedShaders;
            m_sharedShaderCount = sharedShaderResList.Count;
            for (int i = 0; i < m_sharedShaderCount; i++)
            {
                string path = ResPathManager.GetResPath(ResPathManager.ShaderPath, sharedShaderResList[i]);
                UFResource.ReqAssetBundle(path, () =>
                {
                    OnShaderLoaded();
                }, null);
            }

            // With no shaders, no load callback will ever fire, so the chain has to be continued
            // here or it stalls.
            if (m_sharedShaderCount == 0)
            {
                LoadDepedencies();
            }
        }

        private void OnShaderLoaded()
        {
            m_sharedShaderLoadedCount++;

            // Example: with 4 shaders, the second callback gives 0.1 * (2 / 4) = 0.05.
            float percent = 0.1f * ((float)m_sharedShaderLoadedCount / (float)m_sharedShaderCount);
            App.Instance.OnSetLoadingBarPercent(percent);

            // Only the final shader callback warms up shaders and starts the dependency step.
            if (m_sharedShaderLoadedCount == m_sharedShaderCount)
            {
                //warm up all hasn't precompiled shaders
                Shader.WarmupAllShaders();

                LoadDepedencies();
            }
        }

        private void LoadDepedencies()
        {
            var depedenciesResList = App.Instance.Depedencies;
            m_depedeciesCount = depedenciesResList.Count;
            // An empty list goes straight on to localizations; the loop below then does nothing.
            if (depedenciesResList.Count == 0)
            {
                LoadLocalizations();
            }
            for (int i = 0; i < depedenciesResList.Count; i++)
            {
                string path = ResPathManager.GetResPath(ResPathManager.DepedeciesPath, depedenciesResList[i]);
                UFResource.ReqObject(path, (Object obj) =>
                {
                    OnDepedenciesLoaded(obj);
                });
            }
        }

        void OnDepedenciesLoaded(Object obj)
        {
            // The folder, resource and dependency tables are registered with UFResource before
            // this item is counted, so they are all in place before localization loading begins.
            DepedenciesInfo info = obj as DepedenciesInfo;
            UFResource.AddFolderInfos(info.FolderIdxs, info.FolderValues);
            UFResource.AddResInfos(info.ResIdxs, info.ResValues);
            UFResource.AddDepedencyDatas(info.Depedencies);

            m_depedeciesLoadedCount++;
            if (m_depedeciesLoadedCount == m_depedeciesCount)
            {
                LoadLocalizations();
            }

        }

        private void LoadLocalizations()
        {
            var localizationsResList = App.Instance.Localizations;
            m_localizationsCount = localizationsResList.Count;
            for (int i = 0; i < localizationsResList.Count; i++)
            {
                LoadLocalization(localizationsResList[i]);
            }

            // This check comes after the loop because, with an empty list, no callback will reach
            // OnStart.
            if (m_localizationsCount == 0) OnStart();
        }

        private void LoadLocalization(string name)
        {
            UFResource.ReqTextBytes(ResPathManager.GetResPath(ResPathManager.LanguagePath, name), (byte[] bytes) =>
            {
                // App receives each localization's bytes before that item is counted toward
                // completion.
                App.Instance.OnLoadLocalization(bytes);
                OnLocalizationLoaded(bytes);
            });
        }

        void OnLocalizationLoaded(byte[] bytes)
        {
            m_localizationsLoadedCount++;

            // Example: with 4 localizations, the second callback gives 0.1 + 0.4 * (2 / 4) = 0.3.
            float percent = 0.1f + 0.4f * ((float)m_localizationsLoadedCount / (float)m_localizationsCount);
            App.Instance.OnSetLoadingBarPercent(percent);

            if (m_localizationsLoadedCount == m_localizationsCount)
            {
                OnStart();
            }
        }

        /// <summary>
        /// This is the end of the chain. If OnStartLoadFontsAndAtlasRoot is unset, nothing more
        /// happens here.
        /// </summary>
        private void OnStart()
        {
            if(App.ProfileLoadTime)Debug.Log("Start LoadFont  time:"+Time.time);

            if (App.Instance.OnStartLoadFontsAndAtlasRoot != null)
            {
                App.Instance.OnStartLoadFontsAndAtlasRoot(App.Instance.Fonts);
            }
        }



    }
}
