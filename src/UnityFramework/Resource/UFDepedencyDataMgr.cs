/*
 * Maps resources to dependency records and file paths. Folder and resource names are stored as
 * index tables, so AddFolderInfos and AddResInfos must run before AddDepedencyDatas. That method
 * turns each record's indices into names and files the record under its folder, then its resource
 * name. GetFullPath resolves the same indices and prefers the upgrade path when the upgrade table
 * lists the pair, falling back to the streaming assets path.
 */
using System.Collections.Generic; 
using UnityEngine;

namespace UnityFramework.Resource
{
    [System.Serializable]
    public class UFDepedencyData
    {
        public int FolderIdx;
        public int ResIdx;
        public string ResourcePath;
        public int[] FolderIdxs;
        public int[] ResIdxs;
        public string[] Depedencies;
    }

    public class UFDepedencyDataMgr
    {
        /// <summary>
        /// Folder name to resource name to record. The first record for a pair is kept and later
        /// duplicates are ignored.
        /// </summary>
        Dictionary<string, Dictionary<string, UFDepedencyData>> m_dic = new Dictionary<string, Dictionary<string, UFDepedencyData>>();

        private string m_streamingAssetPath;
        private string m_upgradePath;
        /// <summary>
        /// Only key presence is read; the int values are not used here.
        /// </summary>
        private Dictionary<string, Dictionary<string, int>> m_upgradeResDic = new Dictionary<string, Dictionary<string, int>>();
        private Dictionary<int, string> m_folderDic = new Dictionary<int, string>();
        private Dictionary<int, string> m_resDic = new Dictionary<int, string>();
        
        /// <summary>
        /// idxs and values are parallel arrays, so values must be at least as long as idxs. An
        /// index already present keeps its first name.
        /// </summary>
        public void AddFolderInfos(int[] idxs, string[] values)
        {
            for (int i = 0; i < idxs.Length; i++)
            {
                if (!m_folderDic.ContainsKey(idxs[i]))
                {
                    m_folderDic.Add(idxs[i], values[i]);
                }
            }
        }

        public void AddResInfos(int[] idxs, string[] values)
        {
            for (int i = 0; i < idxs.Length; i++)
            {
                if (!m_resDic.ContainsKey(idxs[i]))
                {
                    m_resDic.Add(idxs[i], values[i]);
                }
            }
        }

        /// <summary>
        /// Indices missing from the tables resolve to string.Empty, so such records are filed under
        /// an empty folder or resource name.
        /// </summary>
        public void AddDepedencyDatas(UFDepedencyData[] datas)
        {
            for (int i = 0; i < datas.Length; i++)
            {
                UFDepedencyData data = datas[i];
                string folder = GetFolder(data.FolderIdx);
                string resName = GetRes(data.ResIdx);
                if (!m_dic.ContainsKey(folder))
                {
                    m_dic.Add(folder, new Dictionary<string, UFDepedencyData>());
                }

                Dictionary<string, UFDepedencyData> d = m_dic[folder];

                if (!d.ContainsKey(resName))
                {
                    d.Add(resName, data);
                }
            }
        }

        public UFDepedencyData GetDepedencyData(string folder, string resName)
        {
            if (m_dic.ContainsKey(folder))
            {
                Dictionary<string, UFDepedencyData> d = m_dic[folder];
                if (d.ContainsKey(resName))
                {
                    return d[resName];
                }
            }

            return null;
        }

        public void InitUpgradeResDic(Dictionary<string, Dictionary<string, int>> dic)
        {
            // Keeps the caller's dictionary rather than a copy, so later changes to it affect
            // GetFullPath.
            m_upgradeResDic = dic;
        }

        public void InitResPathInfo(string streamingAssetPath, string upgradePath)
        {
            m_streamingAssetPath = streamingAssetPath; 
            m_upgradePath = upgradePath;
        }

        /// <summary>
        /// Plain concatenation, so separators must come from the stored strings. With upgrade path
        /// U, folder "ui/" and resource "main.ab" listed in the upgrade table, the result is U +
        /// "ui/main.ab".
        /// </summary>
        public string GetFullPath(int folderIdx, int resIdx)
        {
            string folder = GetFolder(folderIdx);
            string resName = GetRes(resIdx);

            if (m_upgradeResDic.ContainsKey(folder))
            {
                Dictionary<string, int> d = m_upgradeResDic[folder];
                if (d.ContainsKey(resName))
                {
                    return m_upgradePath + folder + resName;
                }
            }
            return m_streamingAssetPath + folder + resName;
        }

        public string GetFolder(int idx)
        {
            if (m_folderDic.ContainsKey(idx))
            {
                return m_folderDic[idx];
            }
            return string.Empty;
        }

        public string GetRes(int idx)
        {
            if (m_resDic.ContainsKey(idx))
            {
                return m_resDic[idx];
            }
            return string.Empty;
        }
    }
}
