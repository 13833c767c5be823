/*
 * Loads runtime assemblies listed in a DllLoadSequence asset, one bundle at a time in list order,
 * and records each one under its simple name in App.Instance.LoadedDllDic. It sends
 * NOTI_STR_LOAD_CSHARP_CONF when the last entry is done, or at once if the list is empty.
 */
using System;
using UnityEngine;
using UnityFramework.Resource;
using PureMVC.Interfaces;
using PureMVC.Patterns;
using JallaTor.Application;
using JallaTor.Common;
using System.Reflection;
using JallaTor.Data;

namespace JallaTor.Command
{
    class LoadDllCmd : SimpleCommand
    {
        int m_toLoadedCount = 0;
        /// <summary>
        /// Counts finished entries and also serves as the index of the next entry to request.
        /// </summary>
        int m_loadedCount = 0;
        string[] m_dlls;
       
        public override void Execute(INotification notification)
        {
            if(App.ProfileLoadTime) Debug.Log("LoadDllCmd:Execute" + "  time:" + Time.time) ;

            UFResource.ReqObject(ResPathManager.GetResPath(ResPathManager.DllPath, "DllLoadSequence.bundle"), OnLoadDllLoadSequence) ;
        }

        void OnLoadDllLoadSequence(UnityEngine.Object obj)
        {
            DllLoadSequence dllSequence = obj as DllLoadSequence;

            if(dllSequence.Dlls.Length == 0)
            {
                OnFinish();
                return ;
            }

            m_toLoadedCount = dllSequence.Dlls.Length ;
            m_loadedCount = 0 ;
            m_dlls = dllSequence.Dlls ;
            LoadCurrentDll();
        }

        /// <summary>
        /// Called with null for blank entries, and every call advances the count whether or not an
        /// assembly loaded; with ["A", "", "B"], A loads, the blank is skipped, B loads, and the
        /// third call finishes.
        /// </summary>
        void OnLoadDllBytes(byte[] data)
        {
            if (data != null)
            {
                Assembly asm = Assembly.Load(data);
                Debug.Log("Load assembly:" + asm.GetName());
                App.Instance.LoadedDllDic.Add(asm.GetName().Name, asm) ;
            }

            m_loadedCount ++;
            if(m_loadedCount == m_toLoadedCount)
            {
                OnFinish();
            } else
            {
                LoadCurrentDll();
            }
        }

        void LoadCurrentDll()
        {
            // The next request starts only from the previous callback, so assemblies load strictly
            // in sequence order.
            string dll = m_dlls[m_loadedCount];
            if(dll == String.Empty)
            {
                OnLoadDllBytes(null);
                return ;
            }
            UFResource.ReqDll(ResPathManager.GetResPath(ResPathManager.DllPath, dll + ".bundle"), OnLoadDllBytes,
            () =>
            {
                
            });
        }

        void OnFinish()
        {
            if(App.ProfileLoadTime) Debug.Log("LoadDllCmd:OnFinish" + "  time:" + Time.time) ;
            Debug.Log("Finish load dlls" + "   " + Time.time) ;
            AppFacade.Instance.SendNotification(AppFacade.NOTI_STR_LOAD_CSHARP_CONF);
        }
    }
}
