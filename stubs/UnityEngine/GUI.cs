// Stand-in for Unity's immediate-mode GUI, GUILayout, Event and Gizmos: nothing is drawn; each OnGUI pass records
// what it showed, and buttons and text areas take the input a host or test hands in beforehand.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class GUI
    {
        public delegate void WindowFunction(int id);

        // Host side: labels of buttons to press in the next pass (each press is used once), the text the next
        // text area returns, and the texts shown by the last window.
        public static readonly List<string> PendingClicks = new List<string>();
        public static string PendingText;
        public static readonly List<string> Shown = new List<string>();

        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text)
        {
            Shown.Clear();
            Shown.Add(text);
            func(id);
            return clientRect;
        }

        public static void DragWindow()
        {
        }
    }

    public sealed class GUILayoutOption
    {
    }

    public static class GUILayout
    {
        public static GUILayoutOption Width(float width)
        {
            return new GUILayoutOption();
        }

        public static GUILayoutOption Height(float height)
        {
            return new GUILayoutOption();
        }

        public static void Label(string text, params GUILayoutOption[] options)
        {
            GUI.Shown.Add(text);
        }

        public static bool Button(string text, params GUILayoutOption[] options)
        {
            GUI.Shown.Add(text);
            return GUI.PendingClicks.Remove(text);
        }

        public static string TextArea(string text, params GUILayoutOption[] options)
        {
            if (GUI.PendingText == null)
                return text;
            text = GUI.PendingText;
            GUI.PendingText = null;
            return text;
        }

        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options)
        {
            return scrollPosition;
        }

        public static void EndScrollView()
        {
        }

        public static void BeginHorizontal(params GUILayoutOption[] options)
        {
        }

        public static void EndHorizontal()
        {
        }
    }

    public class Event
    {
        public static Event current { get; } = new Event();

        public void Use()
        {
        }
    }

    public static class Gizmos
    {
        public static Color color { get; set; }

        public static void DrawWireCube(Vector3 center, Vector3 size)
        {
        }
    }
}
