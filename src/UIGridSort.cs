using UnityEngine;
using System.Collections.Generic;


/// <summary>
/// All children added to the game object with this script will be repositioned to be on a grid of specified dimensions.
/// If you want the cells to automatically set their scale based on the dimensions of their content, take a look at UITable.
/// </summary>

public class UIGridSort : MonoBehaviour
{
    public enum Arrangement
    {
        Horizontal,
        Vertical,
    }

    public Arrangement arrangement = Arrangement.Horizontal;
    public int maxPerLine = 0;
    public float cellWidth = 200f;
    public float cellHeight = 200f;
    public bool sorted = false;
    public bool hideInactive = true;

    /// <summary>
    /// Script can be used to reposition the grid after the changes were made.
    /// </summary>

    public bool repositionNow { set { if (value) Reposition(); } }

    void Start()
    {
        Reposition();
    }

    static public int SortByName(Transform a, Transform b) { return string.Compare(a.name, b.name); }

    /// <summary>
    /// Recalculate the position of all elements within the grid, sorting them alphabetically if necessary.
    /// </summary>

    public void Reposition()
    {
        Transform myTrans = transform;
        int x = 0, y = 0;

        if (sorted)
        {
            List<Transform> list = new List<Transform>();

            for (int i = 0; i < myTrans.childCount; ++i)
            {
                Transform t = myTrans.GetChild(i);

                // Skip uninitialized widgets (used for backgrounds)
                if (t.gameObject.name.IndexOf("_UIDrawCall [") == 0)
                    continue;

                // Inactive children are filtered here when hideInactive is set, which makes the
                // check in the next loop redundant.
                if (t && (!hideInactive || NGUITools.GetActive(t.gameObject))) list.Add(t);
            }

            // Sort the list using the desired sorting logic
            list.Sort(UIGridSort.SortByName);

            for (int i = 0; i < list.Count; ++i)
            {
                Transform t = list[i];

                if (!NGUITools.GetActive(t.gameObject) && hideInactive) continue;

                // The existing z is kept so that child draw depth does not change.
                float depth = t.localPosition.z;

                // In Vertical mode the axes swap: x counts down a column and y picks the column.
                t.localPosition = (arrangement == Arrangement.Horizontal) ?
                    new Vector3(cellWidth * x, -cellHeight * y, depth) :
                    new Vector3(cellWidth * y, -cellHeight * x, depth);

                // With maxPerLine 0 or less, everything stays on one line. Example: maxPerLine 3
                // places the fourth item at x=0, y=1.
                if (++x >= maxPerLine && maxPerLine > 0)
                {
                    x = 0;
                    ++y;
                }
            }
        }
        else
        {
            for (int i = 0; i < myTrans.childCount; ++i)
            {
                Transform t = myTrans.GetChild(i);

                // Skip uninitialized widgets (used for backgrounds)
                if (t.gameObject.name.IndexOf("_UIDrawCall [") == 0)
                    continue;

                if (!NGUITools.GetActive(t.gameObject) && hideInactive) continue;

                float depth = t.localPosition.z;

                t.localPosition = (arrangement == Arrangement.Horizontal) ?
                    new Vector3(cellWidth * x, -cellHeight * y, depth) :
                    new Vector3(cellWidth * y, -cellHeight * x, depth);

                if (++x >= maxPerLine && maxPerLine > 0)
                {
                    x = 0;
                    ++y;
                }
            }
        }
    }
}
