/*
 * Copies the bundled res.zip archive out of streaming assets, unpacks it into the persistent data
 * path, and then sends FetchConfigInfo to continue startup. Execute skips the whole step on
 * Windows editor and player builds, and on iPhone when no res.zip is bundled, sending
 * FetchConfigInfo at once. Otherwise DownloadAllZipFiles loads each archive through UFResource.
 * When the completion count reaches the total, StartExtract unpacks on a thread-pool thread and
 * publishes progress through static fields. Failures are logged and passed to
 * App.Instance.OnIOException instead of continuing.
 */
using System;
using System.IO;
using System.Threading;
using PureMVC.Interfaces;
using PureMVC.Patterns;
using JallaTor.Application;
using JallaTor.Data;
using UnityEngine;
using UnityFramework.Resource;

namespace JallaTor.Command
{
    /// <summary>
    /// 解压资源
    /// </summary>
    public class ExtractResCmd : SimpleCommand
    {
        /// <summary>
        /// These are written from the unpacking worker thread while extraction runs, so readers see
        /// the latest reported progress and file name.
        /// </summary>
        public static float CurrentExtractProgress = 0f;
        public static string CurrentExtractFile = string.Empty;
        public static string ExtractFileError = string.Empty;

        public override void Execute(INotification notification)
        {
            if (UnityEngine.Application.platform == RuntimePlatform.WindowsEditor || UnityEngine.Application.platform == RuntimePlatform.WindowsPlayer)
            {
                AppFacade.Instance.SendNotification("FetchConfigInfo");
                return;
            }

            // ios support no res file
            if (UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer)
            {
                string resFilePath = UnityEngine.Application.streamingAssetsPath + "/res.zip";
                if (!File.Exists(resFilePath))
                {
                    AppFacade.Instance.SendNotification("FetchConfigInfo");
                    return;
                }
            }

            if(App.ProfileLoadTime)Debug.Log("Start DownloadAllZipFiles  time:" + DateTime.Now);
            string[] filenames = new string[1];
            filenames[0] = "res.zip";
            DownloadAllZipFiles(filenames);
        }


        /// <summary>
        /// Counts completed downloads against the expected total; extraction starts only when the
        /// two are equal.
        /// </summary>
        private int m_cnt = 0;
        private int m_toCnt = 0;
        private void DownloadAllZipFiles(string[] files)
        {
            m_cnt = 0;
            m_toCnt = files.Length;
            foreach (string file in files)
            {
                DownloadFile(file);
            }
        }

        private void DownloadFile(string file)
        {
            string head = UnityEngine.Application.platform == RuntimePlatform.Android ? "" : "file:///";
            UFResource.DownloadResource(head + UnityEngine.Application.streamingAssetsPath + "/" + file, bytes =>
            {
                if(App.ProfileLoadTime)Debug.Log("Finish DownloadAllZipFiles  time:" + DateTime.Now);
				MemoryStream st = new MemoryStream(bytes);
                m_cnt++;
                if (m_cnt == m_toCnt)
                {
                    if(App.ProfileLoadTime)Debug.Log("StartExtract  time:" + DateTime.Now);
                    // Only the stream of the download that completes the count is extracted; with
                    // the single res.zip, that is the whole archive.
                    StartExtract(st);
                }
            });
        }

        private void StartExtract(Stream stream)
        {
			// This is read on the calling thread before the work item is queued, so the worker
			// only uses the captured string.
			string persistentDataPath = ResPathManager.GetPersistentDataPath();
			ThreadPool.QueueUserWorkItem((o) =>
	         {
				try
                {
					if(App.ProfileLoadTime)Debug.Log("Start unpack!" + DateTime.Now);
					string strError = string.Empty;

					if(ZipUtil.Unpack(stream, persistentDataPath, string.Empty, (filename, progress) =>
                       	{
							CurrentExtractFile = filename;
							CurrentExtractProgress = progress;
						}, out strError))
					{
						CurrentExtractFile = string.Empty;
						if(App.ProfileLoadTime)Debug.Log("Unpack succ!!!" + DateTime.Now);
						AppFacade.Instance.SendNotification("FetchConfigInfo");
					}
					else
					{
						Debug.LogError(strError);
						if(App.Instance.OnIOException!=null)
							App.Instance.OnIOException(new Exception("Unpack exception"));
					}
				}
				catch(Exception e)
				{
					Debug.LogError(e.ToString());
					if(App.Instance.OnIOException!=null)App.Instance.OnIOException(e);
				}
			});			
        }
    }
}
