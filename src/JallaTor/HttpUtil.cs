/*
 * Sends each form-encoded POST on its own background thread and delivers the response on the
 * thread that calls Update. The worker puts the response text into a synchronized queue, and
 * Update drains that queue and invokes the callbacks. A WorkingItem per request records its start
 * time, and Update turns any request unfinished after Timeout seconds into a network error box
 * whose confirmation runs errorCallback.
 */
using System;
using System.Collections;
using UnityEngine;
using System.Text;
using System.Net;
using System.IO;
using System.Threading;
using JallaTor.Application;

namespace JallaTor {
    public class HttpUtil
    {
        /// <summary>
        /// Seconds of unscaled time a request may stay unfinished before Update reports it as
        /// failed.
        /// </summary>
        public static float Timeout = 15f;

        public static void HttpPost(string url, string postData, Action<string> callback)
		{
			HttpPost (url, postData, callback, null);
		}

		public static void HttpPost(string url, string postData, Action<string> callback, Action errorCallback)
		{
			WorkingItem workingItem = new WorkingItem ();
			Thread t = null;
	        t = new Thread(() =>
	        {
				string responseText = "";
	            try
	            {
	                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
	                req.Method = "POST";
	                req.ContentType = "application/x-www-form-urlencoded";
	                
	                byte[] postBytes = Encoding.UTF8.GetBytes(postData);
	                req.ContentLength = postBytes.Length;
	                System.IO.Stream writer = req.GetRequestStream();
	                writer.Write(postBytes, 0, postBytes.Length);
	                writer.Close();

	                HttpWebResponse response = (HttpWebResponse)req.GetResponse();
	                StreamReader sr = new StreamReader(response.GetResponseStream(), Encoding.UTF8);
					responseText = sr.ReadToEnd();
					Debug.LogError("responseText : " + responseText);
	                sr.Close();

					WorkItem workItem = new WorkItem ();
					workItem.callback = callback;
					workItem.para = responseText;
					// Only a successful read enqueues a result; an exception leaves isFinish
					// false, so that request reaches errorCallback only through the timeout in
					// Update.
					s_works.Enqueue(workItem);
					workingItem.isFinish = true;
	            }
	            catch (Exception ex)
	            { 
	                Debug.LogError(ex.ToString());
	            }

	        });
			workingItem.error = errorCallback;
			workingItem.t = t;
			workingItem.startTick = Time.unscaledTime;
			workingItem.isFinish = false;
			s_workings.Enqueue(workingItem);
			t.Start();
		}

		private static Queue s_works = Queue.Synchronized(new Queue());
		private static Queue s_workings = Queue.Synchronized(new Queue());

		public class WorkItem
		{
			public Action<string> callback;
			public string para;
		}
		public class WorkingItem
		{
			public Action error;
			public float startTick;
			public Thread t;
			public bool isFinish = false;
		}

		public static void Update()
		{
			// Checks requests in start order and stops at the first unfinished one still within
			// Timeout, for example one started at 10 s and checked at 20 s with Timeout 15; later
			// requests are checked in a later frame.
			while(s_workings.Count > 0)
			{
				WorkingItem item = s_workings.Peek() as WorkingItem;
				if(item.isFinish)
				{
					s_workings.Dequeue();
				}
				else
				{
					if(Time.unscaledTime - item.startTick < Timeout)
					{
						break;
					}
					if(UnityEngine.Application.platform != RuntimePlatform.IPhonePlayer)
						item.t.Abort();
					if(item.error != null)
					{
						App.Instance.OnOKMsgBox(TextDef.NetworkError, () =>
						{
							item.error();
						});
					}
					s_workings.Dequeue();
				}
			}
			// Response callbacks run here on the thread calling Update, not on the worker.
			while(s_works.Count > 0)
			{
				WorkItem item = s_works.Dequeue() as WorkItem;
				item.callback(item.para);
			}
		}
    }
}
