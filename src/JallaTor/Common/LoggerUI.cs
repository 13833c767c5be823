/*
 * Draws a draggable IMGUI window that shows the shared StrLogUI log, with buttons to clear it and
 * to repeat the last command. A text area sends a line starting with /gm to the server through
 * RPCMgr once Enter adds a newline.
 */
using System;
using UnityEngine;
using System.Text;

namespace JallaTor.Common
{
    class LoggerUI : MonoBehaviour
    {
        public static StringBuilder StrLogUI = new StringBuilder(2048);
        static string gmStr = string.Empty ;
        static string gmStrRecord = string.Empty ;
        /// <summary>
        /// Static fields are computed once, so the centred position uses the screen size at class
        /// initialization, and all instances share one window state.
        /// </summary>
        static Rect windowRect = new Rect((Screen.width - 520f) / 2f, (Screen.height - 470f) / 2f, 520, 470);
        static Vector2 scrollPosition = new Vector2(500, 380) ;

        public void SetVisible(bool value)
        {
            this.gameObject.SetActive(value);
        }

        void OnGUI()
        {
            windowRect = GUI.Window(0, windowRect, DoMyWindow, "Logger");
        }

        private void DoMyWindow(int windowID)
        {
            scrollPosition = GUILayout.BeginScrollView(scrollPosition, GUILayout.Width(500), GUILayout.Height(380));
            
            GUILayout.Label(LoggerUI.StrLogUI + "", new GUILayoutOption[] { });
            GUILayout.EndScrollView();
            
            /********gm start********/
            GUILayout.BeginHorizontal();
            if (GUILayout.Button("Clear Logger", new GUILayoutOption[] { }))
            {
                LoggerUI.StrLogUI.Remove(0, LoggerUI.StrLogUI.Length);
                // Marks the click as consumed so later controls in this pass don't react to it.
                Event.current.Use();
            }

            if (GUILayout.Button("Repeat " + gmStrRecord, new GUILayoutOption[] { }))
            {
                gmStr = gmStrRecord;
                Event.current.Use();
            }
            GUILayout.EndHorizontal();

            gmStr = GUILayout.TextArea(gmStr, new GUILayoutOption[] { });
            if (gmStr.EndsWith("\n"))
            {
                if (gmStr.StartsWith("/gm"))
                {
                    gmStr = gmStr.Remove(gmStr.Length - 1);
                    gmStrRecord = gmStr;

                    // Takes the text after the first space, so "/gm add 5" becomes "add 5"; with
                    // no space, IndexOf returns -1 and the whole "/gm" is sent.
                    string gmCmd = gmStr.Substring(gmStr.IndexOf(" ") + 1);
                    Logger.LogMsg("gm: " + gmCmd);
                    
                    JallaTor.Net.Packet packet = new JallaTor.Net.Packet();

                    packet.PutShort(0);
                    packet.PutInt(JallaTor.Net.RPCMgr.Get().GetRandCode ());
                    packet.PutString(gmCmd);
                    
                    JallaTor.Net.RPCMgr.Get().CallServer(packet);
                }
                // Cleared whether or not a /gm command was sent, so any other line ending in a
                // newline is dropped.
                gmStr = "";
            }

            // Make the window draggable
            GUI.DragWindow();
        }
    }
}
