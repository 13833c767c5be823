// Host program: runs the client's startup on the stand-in engine against a working copy of res/.
// Usage: mono Player.exe [resFolder (default res)] [maxFrames (default 900)]
using System;
using System.IO;
using System.Threading;
using JallaTor.Application;
using JallaTor.UI;
using UnityEngine;

namespace Player
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string resDir = args.Length > 0 ? args[0] : "res";
            int maxFrames = args.Length > 1 ? int.Parse(args[1]) : 900;
            string work = StartUpScene.PrepareWorkCopy(resDir);
            Console.WriteLine("Player: data copied to " + work);

            App app = StartUpScene.Build();
            // The script engine would take over here; the host only notes that the startup ended.
            bool started = false;
            app.OnScriptStartUp = () => started = true;

            // About 30 frames a second of real time, so game-time timeouts match wall-clock time.
            // What the screen shows is printed when it changes: the StartUpFrame label and loading bar.
            int frames = 0;
            string screen = null;
            while (!started && !UnityEngine.Application.QuitRequested && !MsgBox.s_instance.Actived && frames < maxFrames)
            {
                Engine.Frame();
                frames++;
                StartUpFrame frame = StartUpFrame.s_instance;
                string shown = frame.LabelInfo.text + (frame.LoadingBar.gameObject.activeSelf ? " [" + frame.LoadingBar.value.ToString("0%") + "]" : "");
                if (shown != screen)
                    Console.WriteLine("StartUpFrame: " + (screen = shown));
                Thread.Sleep(33);
            }

            Console.WriteLine("Player: " + (started ? "startup finished" : "startup stopped") + " after " + frames + " frames");
            Console.WriteLine("Player: StartUpFrame label: " + StartUpFrame.s_instance.LabelInfo.text);
            if (MsgBox.s_instance.Actived)
                Console.WriteLine("Player: MsgBox open: " + MsgBox.s_instance.LabDescLabel.text);
            Directory.Delete(work, true);
            return started ? 0 : 1;
        }
    }
}
