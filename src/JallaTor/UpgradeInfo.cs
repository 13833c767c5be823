/*
 * Serializable upgrade descriptors. UpgradeInfo gives current, sandbox and force-install versions
 * plus a list of VersionUpgradeMainInfo entries, each pairing source and target versions with a
 * detail URL. VersionUpgradeInfo lists the files for one step and their total size.
 */
using System;
using System.Collections.Generic;

namespace JallaTor
{
	[Serializable]
	public class UpgradeFileInfo
	{
		public string FileName;
		/// <summary>
		/// An int, so any single file size above int.MaxValue bytes cannot be represented.
		/// </summary>
		public int    FileSize;
		public string URL;
		public string StorePath;
		
		public UpgradeFileInfo ()
		{
		}

		public UpgradeFileInfo(string fileName,int fileSize,string url,string storePath)
		{
			FileName = fileName;
			FileSize = fileSize;
			URL      = url;
			StorePath = storePath;
		}
	}

	[Serializable]
	public class VersionUpgradeInfo
	{
		public string Original_Version;
		public string Upgrade_Version;
		public List<UpgradeFileInfo> FileList;
		public int TotalSize;
		public VersionUpgradeInfo ()
		{
		}
	}

	[Serializable]
	public class VersionUpgradeMainInfo
	{
		public string Original_Version;
		public string Upgrade_Version;
		public string DetailURL;
        /// <summary>
        /// Defaults to false whenever the data does not set it.
        /// </summary>
        public bool IsSandbox = false;
		public VersionUpgradeMainInfo ()
		{
		}
	}

    [Serializable]
    public class UpgradeInfo
    {
        public string Current_Version;
        public string Sandbox_Version;
        public string ForceInstall_Version;
        public List<VersionUpgradeMainInfo> VersionList;
        public string InstallURL;
        public UpgradeInfo()
        {
        }
    }
}
