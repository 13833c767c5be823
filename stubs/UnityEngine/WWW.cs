// Stand-in for Unity's WWW: reads file:// URLs and plain local paths, or GETs http(s):// URLs, on a worker thread;
// coroutines that yield it wait until it is done.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace UnityEngine
{
    public class WWW : IDisposable, IYieldWait
    {
        readonly string m_url;
        volatile bool m_done;
        volatile float m_progress;
        byte[] m_bytes = new byte[0];
        string m_error;
        AssetBundle m_assetBundle;

        public WWW(string url)
        {
            m_url = url;
            new Thread(Fetch) { IsBackground = true }.Start();
        }

        public bool isDone
        {
            get { return m_done; }
        }

        public float progress
        {
            get { return m_done ? 1f : m_progress; }
        }

        public string error
        {
            get { return m_done ? m_error : null; }
        }

        public byte[] bytes
        {
            get { return m_done ? m_bytes : new byte[0]; }
        }

        public string text
        {
            get { return Encoding.UTF8.GetString(bytes).TrimStart('\uFEFF'); }
        }

        // The bundle read from the downloaded JSON (see AssetBundle.cs); null before done, on error or bad data.
        public AssetBundle assetBundle
        {
            get
            {
                if (m_assetBundle == null && m_done && m_error == null)
                    m_assetBundle = AssetBundle.Read(m_bytes, m_url);
                return m_assetBundle;
            }
        }

        bool IYieldWait.KeepWaiting
        {
            get { return !m_done; }
        }

        public void Dispose()
        {
            // This stub only drops the cached bundle and leaves the worker thread running, while
            // Unity's Dispose aborts an unfinished download.
            m_assetBundle = null;
        }

        void Fetch()
        {
            try
            {
                if (m_url.StartsWith("http://") || m_url.StartsWith("https://"))
                    m_bytes = Download();
                else
                    m_bytes = File.ReadAllBytes(LocalPath(m_url));
            }
            catch (WebException e)
            {
                HttpWebResponse response = e.Response as HttpWebResponse;
                m_error = response != null ? (int)response.StatusCode + " " + response.StatusDescription : e.Message;
            }
            catch (Exception e)
            {
                m_error = e.Message;
            }
            m_done = true;
        }

        byte[] Download()
        {
            using (WebResponse response = WebRequest.Create(m_url).GetResponse())
            using (Stream stream = response.GetResponseStream())
            {
                MemoryStream data = new MemoryStream();
                byte[] buffer = new byte[16384];
                int read;
                while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    data.Write(buffer, 0, read);
                    if (response.ContentLength > 0)
                        m_progress = (float)data.Length / response.ContentLength;
                }
                return data.ToArray();
            }
        }

        static string LocalPath(string url)
        {
            if (!url.StartsWith("file://"))
                return url;
            url = url.Substring("file://".Length);
            while (url.StartsWith("//"))
                url = url.Substring(1);
            return url;
        }
    }
}
