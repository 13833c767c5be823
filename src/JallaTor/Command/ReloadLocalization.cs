/*
 * Reloads every localization listed on App. It requests each text asset, passes the bytes to
 * App.OnLoadLocalization and counts how many have arrived. When all have arrived, or when the list
 * is empty, it invokes OnReloadLocalizationFinish if that is assigned. Unlike the startup
 * sequence, it does not update the loading bar.
 */
using UnityFramework.Resource;
using JallaTor.Application;

using PureMVC.Interfaces;
using PureMVC.Patterns;

namespace JallaTor.Command
{
    class ReloadLocalization : SimpleCommand
    {
        private int m_localizationsCount = 0;
        private int m_localizationsLoadedCount = 0;
        public override void Execute(INotification notification)
        {
            StartLoad();
        }
        private void StartLoad()
        {
            // Both counters are reset so that counts from an earlier run cannot cause an early or
            // missed finish.
            m_localizationsCount = 0;
            m_localizationsLoadedCount = 0;

            var localizationsResList = App.Instance.Localizations;
            m_localizationsCount = localizationsResList.Count;
            for (int i = 0; i < localizationsResList.Count; i++)
            {
                LoadLocalization(localizationsResList[i]);
            }

            // An empty list finishes at once, because no load callback would ever call OnFinish.
            if (m_localizationsCount == 0) OnFinish();

        }

        private void LoadLocalization(string name)
        {
            UFResource.ReqTextBytes(ResPathManager.GetResPath(ResPathManager.LanguagePath, name), (byte[] bytes) =>
            {
                App.Instance.OnLoadLocalization(bytes);
                OnLocalizationLoaded(bytes);
            });
        }

        void OnLocalizationLoaded(byte[] bytes)
        {
            m_localizationsLoadedCount++;

            // Only the last arriving localization triggers OnFinish.
            if (m_localizationsLoadedCount == m_localizationsCount )
            {
                OnFinish();
            }
        }

        private void OnFinish()
        {
            if (App.Instance.OnReloadLocalizationFinish != null)
            {
                App.Instance.OnReloadLocalizationFinish();
            }
        }

    }
}
