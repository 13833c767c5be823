/*
 * Works out the packaged and downloaded (persistent) resource roots for each platform and resolves
 * resource names to loader URLs. Init must run first: it sets the roots, passes them to
 * UFDepedencyDataMgr and creates the persistent folders. InitUpgradeResDic then builds, once per
 * session, an index of downloaded files, either from a resInfo file for the given version or by
 * scanning the persistent folder and writing that file. GetResPath returns the persistent URL for
 * names listed in the index and the packaged URL otherwise, and memoizes each answer.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using System;
using JallaTor.Application;

namespace JallaTor
{
    public class ResPathManager
    {
        // root path
        private static string ResPackageBasePath;
        /// <summary>
        /// Plain file-system roots, used for directory creation and Lua paths; the WithFileProtocol
        /// variants are URLs handed to the resource loader.
        /// </summary>
        private static string ResPersistentBasePath;
        private static string ResPackageBasePathWithFileProtocol;    
        private static string ResPersistentBasePathWithFileProtocol; 

        //reletive path
        private static string PlatformFolder;

        public static string Actor_Path = "actor/";
        public static string ActorTexture_Path = "actor_texture/";

        public static string ActorEffectData_Path = "actor_effect_data/";
        public static string ActorEffect_Path = "actor_effect/";

        public static string Gun_Path = "gun/";

        public static string Animation_Path = "animation/";
        public static string AudioPath = "audio/";
        public static string Config_Path = "conf/";
        public static string FXPath = "effect/";
        public static string NGUIPath = "ngui/";
        public static string UIEffectPath = "uieffect/";
        public static string TexturePath = "texture/";
        public static string TextPath = "text/";
        public static string BevEffectDataPath = "BevEffectData/";
        public static string ShaderPath = "shader/";
        public static string LuaPath = "lua/";
        public static string ScenePath = "scene/";
        public static string FightConfigPath = "fightconfig/";
        public static string FightEffect = "fighteffect/";
        public static string FontPath = "font/";
        public static string DepedeciesPath = "dependencies/";
        public static string IllustrationPath = "illustration/";
        public static string DllPath = "dll/";
        public static string LanguagePath = "language/";

        public static string EndlessPath = "endless/";
        public static string SequencePath = "sequence/";
        

        /// <summary>
        /// Upgrade index mapping each type folder with its trailing slash ("" for the root) to the
        /// file names present in the persistent folder; every value is 1, so only key presence
        /// matters.
        /// </summary>
        private static Dictionary<string, Dictionary<string, int>> s_upgradeResDic = new Dictionary<string, Dictionary<string, int>>();
        private static bool s_bInit = false;
        /// <summary>
        /// Memo of GetResPath results per type folder and name; entries are never dropped, so a
        /// result cached before the index loads keeps pointing to the package.
        /// </summary>
        private static Dictionary<string, Dictionary<string, string>> s_helpResPathDic = new Dictionary<string, Dictionary<string, string>>();

        private static string s_persistentDataPath = string.Empty;
        

         public static void Init(string persistentDataPath)
        {
            s_persistentDataPath = persistentDataPath;

            // Default for other platforms: both roots point at a res folder two levels above the
            // data path, under webplayer/.
            ResPackageBasePath = UnityEngine.Application.dataPath + "/../../res/";
            ResPersistentBasePath = ResPackageBasePath;
            PlatformFolder = "webplayer/";

            if (UnityEngine.Application.platform == RuntimePlatform.Android)
            {
                // Packaged files here are reached only through the jar URL inside the application
                // archive, so there is no plain package path and GetBaseLuaPath returns empty.
                ResPackageBasePath = string.Empty;
                ResPackageBasePathWithFileProtocol = "jar:file://" + UnityEngine.Application.dataPath + "!/assets/res/";
                // On Android, GetPersistentDataPath returns s_persistentDataPath, so that field
                // must already be set. A path P gives P/res/ here and P/res/android/ for
                // PERSISTENT_RES_PLATFORM_URL.
                ResPersistentBasePath = GetPersistentDataPath() + "/res/";
                ResPersistentBasePathWithFileProtocol = "file:///" + ResPersistentBasePath;
                PlatformFolder = "android/";

            }
            else if (UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer)
            {
                ResPackageBasePath = UnityEngine.Application.streamingAssetsPath + "/res/";
                ResPersistentBasePath = GetPersistentDataPath() + "/res/";
                PlatformFolder = "ios/";

            }
            else if (UnityEngine.Application.platform == RuntimePlatform.WindowsWebPlayer)
            {
                throw new Exception("Not Support!");
            }

            // Android sets its URLs above; on other platforms the URLs are the plain paths with a
            // file protocol prefix.
            if (UnityEngine.Application.platform != RuntimePlatform.Android)
            {
                ResPackageBasePathWithFileProtocol = "file:///" + ResPackageBasePath;
                ResPersistentBasePathWithFileProtocol = "file:///" + ResPersistentBasePath;
            }

            // Debug flags point both URLs at the local res folder while using a device platform
            // folder; when both flags are set, the iOS block runs last and wins.
            if (JallaTor.Application.App.DebugAndroidAssets)
            {
                ResPackageBasePathWithFileProtocol = "file:///" + UnityEngine.Application.dataPath + "/../../res/";
                ResPersistentBasePathWithFileProtocol = ResPackageBasePathWithFileProtocol;
                PlatformFolder = "android/";
            }

            if (JallaTor.Application.App.DebugIOSAssets)
            {
                ResPackageBasePathWithFileProtocol = "file:///" + UnityEngine.Application.dataPath + "/../../res/";
                ResPersistentBasePathWithFileProtocol = ResPackageBasePathWithFileProtocol;
                PlatformFolder = "ios/";
            }

            // The loader receives both roots with the platform folder already appended.
            UnityFramework.Resource.UFResource.UFDepedencyDataMgr.InitResPathInfo(ResPackageBasePathWithFileProtocol + PlatformFolder, ResPersistentBasePathWithFileProtocol + PlatformFolder);

            //create dirs
            try
            {
                if (!Directory.Exists(ResPersistentBasePath))
                {
                    Directory.CreateDirectory(ResPersistentBasePath);
                }

                // Creates the platform subfolder that holds downloaded files and the resInfo
                // index.
                if (!Directory.Exists(PERSISTENT_RES_PLATFORM_URL))
                {
                    Directory.CreateDirectory(PERSISTENT_RES_PLATFORM_URL);
                }

            }
            catch (Exception ex)
            {
                // Failures are logged and passed to App.Instance.OnIOException if it is set; Init
                // still returns normally with the roots already assigned.
                UnityEngine.Debug.LogError("CreateDirectory exception: ResPersistentBasePath --" + ResPersistentBasePath);
                UnityEngine.Debug.LogError("CreateDirectory exception: PERSISTENT_RES_PLATFORM_URL --" + PERSISTENT_RES_PLATFORM_URL);
                if (JallaTor.Application.App.Instance.OnIOException != null) JallaTor.Application.App.Instance.OnIOException(ex);
            }
        }

        /// <summary>
        /// The version picks the index file name, so a new version finds no file and rebuilds the
        /// index by scanning.
        /// </summary>
        public static void InitUpgradeResDic(string version)
        {
            if (s_bInit) return;

            // Set before any I/O, so a failed load is not retried in this session.
            s_bInit = true;

            string path = PERSISTENT_RES_PLATFORM_URL + "/resInfo_" + version + ".txt";
            try
            {
                if (File.Exists(path))
                {
                    //read upgrade file data to memory
                    using (var file = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite))
                    {
                        var reader = new StreamReader(file);
                        while (!reader.EndOfStream)
                        {
                            string line = reader.ReadLine();
                            if (string.IsNullOrEmpty(line))
                            {
                                // Reading stops at the first empty line. Each line is folder,file,
                                // for example audio/,x.bundle, and a line without a comma or a
                                // repeated pair throws into the catch below.
                                break;
                            }
                            //split
                            var infoArr = line.Split(new char[] { ',' });

                            //add to resdic
                            if (!s_upgradeResDic.ContainsKey(infoArr[0]))
                            {
                                s_upgradeResDic.Add(infoArr[0], new Dictionary<string, int>());
                            }
                            var fileInfoDic = s_upgradeResDic[infoArr[0]];
                            fileInfoDic.Add(infoArr[1], 1);
                        }
                        reader.Close();
                    }
                }
                else
                { 
                    //init from data folder
                    DirectoryInfo rootDir = new DirectoryInfo(ResPersistentBasePath + PlatformFolder);
                    RecursiveInitUpgradeResDic(s_upgradeResDic, rootDir, string.Empty);


                    using (var file = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite))
                    {
                        //delete oldfile
                        file.SetLength(0);

                        StreamWriter writer = new StreamWriter(file);

                        foreach (var pathKey in s_upgradeResDic.Keys)
                        {
                            var fileInfoDic = s_upgradeResDic[pathKey];
                            foreach (var fileNameKey in fileInfoDic.Keys)
                            {
                                writer.WriteLine(pathKey + "," + fileNameKey);
                            }
                        }

                        writer.Flush();
                        writer.Close();
                    }
                }

                // Hands the finished index to the loader; this call is skipped when an exception
                // occurs.
                UnityFramework.Resource.UFResource.UFDepedencyDataMgr.InitUpgradeResDic(s_upgradeResDic);
            }
            catch (Exception ex)
            {
                try
                {
                    // Deleting the index forces a rescan on a later launch; the partly filled
                    // dictionary stays in memory.
                    File.Delete(path);

                }
                catch (Exception ex2)
                {
                    UnityEngine.Debug.LogError(ex2.ToString());
                }

                if (JallaTor.Application.App.Instance.OnIOException != null) JallaTor.Application.App.Instance.OnIOException(ex);
            }
        }

        /// <summary>
        /// Walks the tree depth-first and adds each file under its folder path relative to the
        /// platform folder, so a file two levels down lands under a key like actor/sub/ and root
        /// files under "". Entries go into s_upgradeResDic, which is also the dictionary its one
        /// caller passes in.
        /// </summary>
        private static void RecursiveInitUpgradeResDic(Dictionary<string, Dictionary<string, int>> resDic, DirectoryInfo rootDir, string path)
        {
            if (rootDir.Exists)
            {
                DirectoryInfo[] dirs = rootDir.GetDirectories();
                for (int i = 0; i < dirs.Length; i++)
                {
                    var tempDir = dirs[i];

                    //lua pass
                    if (tempDir.Name == "lua")
                        continue;

                    RecursiveInitUpgradeResDic(resDic, tempDir, path + tempDir.Name + "/");
                }

                FileInfo[] files = rootDir.GetFiles();
                for (int i = 0; i < files.Length; i++)
                {
                    var tempFile = files[i];

                    if (!s_upgradeResDic.ContainsKey(path)) s_upgradeResDic.Add(path, new Dictionary<string, int>());

                    var dic = s_upgradeResDic[path];

                    if (!dic.ContainsKey(tempFile.Name))
                    {
                        dic.Add(tempFile.Name, 1);
                    }

                }
            }

        }


        ///not include platform folder
        public static string GetResPath(string typeFolder, string resName)
        {
            if (!s_bInit)
            {
                // When called early, the lookup below runs against an empty index and caches a
                // package path.
                UnityEngine.Debug.Log("UpgradeResDic has not been inited, res:" + resName);
            }

            if (!s_helpResPathDic.ContainsKey(typeFolder))
            {
                s_helpResPathDic.Add(typeFolder, new Dictionary<string, string>());

            }
            var fileDic = s_helpResPathDic[typeFolder];
            if (fileDic.ContainsKey(resName)) return fileDic[resName];


            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            string path = string.Empty;

            // A name listed in the index has a downloaded copy, which wins over the packaged one:
            // audio/ with x.bundle resolves to the persistent URL, then the platform folder, then
            // audio/x.bundle.
            if (s_upgradeResDic.ContainsKey(typeFolder) && s_upgradeResDic[typeFolder].ContainsKey(resName))
            {
                path = sb.Append(ResPersistentBasePathWithFileProtocol).Append(PlatformFolder).Append(typeFolder).Append(resName).ToString();
            }
            else
                path = sb.Append(ResPackageBasePathWithFileProtocol).Append(PlatformFolder).Append(typeFolder).Append(resName).ToString();

            fileDic.Add(resName, path);
            return path;
        }

        /// <summary>
        /// Always returns the packaged copy, with no index check and no memo; resName carries its
        /// own folder.
        /// </summary>
        public static string GetPackageResPath(string resName)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            return sb.Append(ResPackageBasePathWithFileProtocol).Append(PlatformFolder).Append(resName).ToString();
        }

        public static string GetBaseLuaPath()
        {
            // Returns empty on Android, where packaged files have no file-system path.
            if (ResPackageBasePath != string.Empty) return ResPackageBasePath + PlatformFolder + LuaPath;
            else return string.Empty;
        }

        public static string GetPersistentLuaPath()
        {
            return ResPersistentBasePath + PlatformFolder + LuaPath;
        }

        /// <summary>
        /// Builds the persistent URL directly, bypassing both the index and the memo.
        /// </summary>
        public static string GetPersistentResPathWithProtocol(string typeFolder, string resName)
        {
            return ResPersistentBasePathWithFileProtocol + PlatformFolder + typeFolder + resName;

        }

        public static string PERSISTENT_RES_PLATFORM_URL
        {
            get
            {
                return ResPersistentBasePath + PlatformFolder;
            }
        }

        public static string GetPersistentDataPath()
        {
            // iOS uses Unity's persistent path and ignores the value passed to Init.
            if (UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer) return UnityEngine.Application.persistentDataPath;
            else return s_persistentDataPath;
        }
    }
}
