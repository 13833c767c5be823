/*
 * Scrolls a long grid of items through a fixed pool of icon objects, one line more than fits on
 * screen, by moving the UI camera instead of the content. The line that leaves one end is recycled
 * to the other end and refilled through RefreshIconCallback. Init must run first to build the pool
 * under TargetObj and record the camera's start position; Refresh, RefreshSpecific or
 * RefreshIconList then set the item count and fill the slots. Drag and Press move the camera and
 * seed a velocity that Update decays with a spring. OffsetCam does the recycling and, on passing
 * either end, sets a target that Update springs the camera back to, while RefreshScrollBar maps
 * the camera position between the start and end positions onto the scroll bar.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class NGUIDragIcon : MonoBehaviour
{
    public enum Movement
    {
        Horizontal,
        Vertical,
    }
    /// <summary>
    /// In vertical mode MaxRow is the number of items per line and MaxLine the number of visible
    /// lines. In horizontal mode MaxLine items fill each column and MaxRow columns are visible, as
    /// CalculatePos lays them out.
    /// </summary>
    public int MaxLine = 3;
    public int MaxRow = 6;
    public int CellWidth = 200;
    public int CellHeight = 200;
    /// <summary>
    /// Shifts the end position returned by GetCamAdjustPos. Init adds an anchor-based amount to it
    /// in horizontal mode and takes that amount back on the next Init.
    /// </summary>
    public int EndCamOffset = 0;
    /// <summary>
    /// When false, Update, Drag and Press do nothing, which also pauses the PopItem reveal queue.
    /// </summary>
    public bool ReceiveMsg = true;
    /// <summary>
    /// When true, Drag drops deltas that would push the camera further past the start or end
    /// position.
    /// </summary>
    public bool NoneDragEffect = false;
    public Movement MoveDir;
    public GameObject ItemIcon;
    /// <summary>
    /// Fills a pool object with the data item at the given index. Without it, slots are moved but
    /// never filled or shown by the scroll paths.
    /// </summary>
    public Action<GameObject, int> RefreshIconCallback;
    public UICamera UICam;
    public bool UsingAnim = true;
    /// <summary>
    /// Static, so one handler replaces the default fade-in for every instance.
    /// </summary>
    public static Action<NGUIDragIcon, GameObject, int>  OnAnimItem;
    public float AnimTime = 0.3f;//动画总时间
    public int animType = 0;
    public float animSpeed = 1f;

    public GameObject TargetObj;
    public UIScrollBar ScrollBar;
    /// <summary>
    /// When true, Refresh hides every slot and reveals the filled ones one at a time through the
    /// two queues instead of filling them at once.
    /// </summary>
    public bool PopItem;
    /// <summary>
    /// Parallel queues kept in step by Enqueue and Dequeue: the n-th object goes with the n-th data
    /// index.
    /// </summary>
    Queue<GameObject> m_ObjQueue = new Queue<GameObject>();
    Queue<int> m_IdxQueue = new Queue<int>();
    private UIRoot m_Root;
    /// <summary>
    /// The pool of reused icon objects, treated as a ring by the head and tail slot indices.
    /// </summary>
    private List<GameObject> m_ObjList = new List<GameObject>();
    private int m_IconCount;
    /// <summary>
    /// Data index shown by the head line of slots. It moves in whole lines and stays from 0 up to
    /// below m_IconCount minus the visible item count.
    /// </summary>
    private int m_IconListHeadIdx;

    //物体列表头和尾拥有的索引
    private int m_ObjListHeadIdx;
    /// <summary>
    /// Pool index of the last slot in the tail line. Like m_ObjListHeadIdx, it wraps around the
    /// pool.
    /// </summary>
    private int m_ObjListTailIdx;

    //摄像机的初始位置
    private float m_OriginalCam;
    //修正摄像机的位置
    private Vector3 m_AdjustCamPos;
    //摄像机速度
    private Vector3 m_UpSpeed;

    //最远距离
    private float m_MaxDisIconToCam;

    //存储iconListhead和数据对应字典
    private Dictionary<int, GameObject> m_dataIdx2GoDic = new Dictionary<int, GameObject>();
    /// <summary>
    /// Set by Execute while Imitate jumps to a line; Update then stops inertia at specificPos.
    /// </summary>
    bool isSpecific = false;
    Vector3 specificPos = Vector3.zero;

    //鼠标按下或者弹起
    private bool m_IsPressed;
    /// <summary>
    /// True while Update springs the camera to m_AdjustCamPos after it ran past an end; OffsetCam
    /// skips recycling meanwhile.
    /// </summary>
    private bool m_IsAdjusted;
    /// <summary>
    /// The running Execute coroutine, cleared when it finishes.
    /// </summary>
    private Coroutine cor;
    //Init加到EndCamOffset上的锚点偏移
    private int m_AnchorCamOffset;

    public bool Test;
    // Use this for initialization
    void Awake()
    {
        // The UIRoot's pixelSizeAdjustment lets Drag convert screen-pixel deltas to UI units.
        m_Root = NGUITools.FindInParents<UIRoot>(gameObject);
    }

    // Update is called once per frame
    void Update()
    {
        if (!enabled)
            return;

        if (!ReceiveMsg)
            return;
        
        // Runs before the press check, so PopItem reveals continue while a finger is down.
        Dequeue();

        if (m_IsPressed)
            return;

        // While held (m_IsPressed), both the end spring and inertia are skipped, so the camera
        // follows only Drag.
        if (m_IsAdjusted)
        {
            // Eases the camera toward the end target each frame; a strength of 10 closes most of
            // the gap within a fraction of a second.
            Vector3 pos = NGUIMath.SpringLerp(UICam.transform.localPosition, m_AdjustCamPos, 10, Time.deltaTime);
            UICam.transform.localPosition = pos;

            //IsAdjust
            if (MoveDir == Movement.Vertical)
            {
                // Within 0.1 units the spring ends; only the scroll axis is tested.
                if (Mathf.Abs(pos.y - m_AdjustCamPos.y) < 0.1f)
                    m_IsAdjusted = false;
            }
            else
            {
                if (Mathf.Abs(pos.x - m_AdjustCamPos.x) < 0.1f)
                    m_IsAdjusted = false;
            }
            // Zeroed so leftover drag velocity cannot carry the camera on once the spring ends.
            m_UpSpeed = Vector3.zero;

            RefreshScrollBar();
        }
        else if ((m_UpSpeed.y > 0.01f || m_UpSpeed.y < -0.01f) && MoveDir == Movement.Vertical || 
            (m_UpSpeed.x > 0.01f || m_UpSpeed.x < -0.01f) && MoveDir == Movement.Horizontal)
        {
            //跳转特定行后强制修正高度
            if (isSpecific)
            {
                // Reaching the jump target ends both inertia and the jump; overshooting below it
                // snaps the camera back and skips this frame's movement.
                if (UICam.transform.localPosition == specificPos)
                {
                    m_UpSpeed = Vector3.zero;
                    isSpecific = false;
                }
                if (UICam.transform.localPosition.y < specificPos.y)
                {
                    UICam.transform.localPosition = specificPos;
                    return;
                }
                    
            }

            // Decays the velocity toward zero; below 0.01 on the scroll axis the branch stops
            // running.
            m_UpSpeed = NGUIMath.SpringLerp(m_UpSpeed, Vector3.zero, 10, Time.deltaTime);

            // Passes drag as false so the velocity is not reseeded from itself.
            OffsetCam(m_UpSpeed, false);

            RefreshScrollBar();
        }
    }

    void Drag(Vector2 delta)
    {
        if (!enabled)
            return;

        if (!ReceiveMsg)
            return;

        if (NoneDragEffect)
        {
            // In vertical mode the x tests never block, since both bound positions keep the
            // camera's current x.
            Vector3 vStartPos = GetCamAdjustPos(0);
            Vector3 vEndPos = GetCamAdjustPos(1);

            if (UICam.transform.localPosition.x < vStartPos.x && delta.x > 0)
                return;
            if (UICam.transform.localPosition.x > vEndPos.x && delta.x < 0)
                return;
            if (MoveDir == Movement.Vertical && UICam.transform.localPosition.y > vStartPos.y && delta.y < 0)
                return;
            if (MoveDir == Movement.Vertical && UICam.transform.localPosition.y < vEndPos.y && delta.y > 0)
                return;
        }
        // In horizontal mode, swaps x and y so the scroll axis sits in y for the scaling below;
        // the second swap moves it back.
        SwapVec2(ref delta);

        // Lets NGUI decide from the drag distance whether the release still counts as a click.
        UICamera.currentTouch.clickNotification = UICamera.ClickNotification.BasedOnDelta;
        if (m_Root != null)
            delta *= m_Root.pixelSizeAdjustment;

        // Keeps only the negated y, so the camera moves against the finger: delta (3, 8) becomes
        // (0, -8), or in horizontal mode (-3, 0).
        Vector2 localOffset = Vector2.Scale(delta, -Vector2.up);

        SwapVec2(ref localOffset);

        // Caps one frame's movement at 100 units per axis.
        localOffset.x = Mathf.Clamp(localOffset.x, -100.0f, 100.0f);
        localOffset.y = Mathf.Clamp(localOffset.y, -100.0f, 100.0f);


        // With drag true, OffsetCam also seeds the inertia velocity.
        OffsetCam(localOffset, true);

        RefreshScrollBar();
    }

    void Press(bool isPressed)
    {
        if (!enabled)
            return;

        if (!ReceiveMsg)
            return;

        m_IsPressed = isPressed;

        // A new press cancels any spring toward an end position.
        if (isPressed)
            m_IsAdjusted = false;
    }

    void OffsetCam(Vector3 offset, bool drag)
    {
        // Inertia starts at twice the last drag step: a step of -10 gives a velocity of -20 per
        // frame.
        if (drag)
            m_UpSpeed = offset * 2.0f;

        UICam.transform.localPosition += offset;

        // While springing back to an end, the camera only moves; no lines are recycled.
        if (m_IsAdjusted)
            return;

        //最远距离
        int MaxLineOrRow = MoveDir == Movement.Vertical ? MaxRow : MaxLine;
        int MaxRowOrLine = MoveDir == Movement.Vertical ? MaxLine : MaxRow;
        int CellHeightOrWidth = MoveDir == Movement.Vertical ? CellHeight : CellWidth;
        int CellOtherDir = MoveDir == Movement.Vertical ? CellWidth : CellHeight;

        // Forward scrolling: the camera moves down in vertical mode or right in horizontal mode,
        // so the head line falls behind.
        if (offset.y < 0 || offset.x > 0)
        {
            // The head slot is briefly moved under the camera's parent so that its local position
            // and the camera's are in the same space, then put back under TargetObj.
            m_ObjList[m_ObjListHeadIdx].transform.parent = UICam.transform.parent;
            float distance = 0;
            if (MoveDir == Movement.Vertical)
                distance = Mathf.Abs(UICam.transform.localPosition.y - m_ObjList[m_ObjListHeadIdx].transform.localPosition.y);
            else
                distance = Mathf.Abs(UICam.transform.localPosition.x - m_ObjList[m_ObjListHeadIdx].transform.localPosition.x);

            m_ObjList[m_ObjListHeadIdx].transform.parent = TargetObj.transform;
            // Only during inertia at the first line, when fewer than one line lies beyond the
            // visible lines, does the distance get one extra cell. Example: 22 items, 6 per line,
            // 3 lines: 22 - 18 = 4, and 0 + 6 > 4.
            if (m_IconListHeadIdx == 0 && !drag && m_IconListHeadIdx + MaxLineOrRow > m_IconCount - (MaxLineOrRow * MaxRowOrLine))
                distance += CellHeightOrWidth;

            // Each pass recycles one line and takes one cell off the distance, so a large jump
            // recycles several lines in one call.
            while (distance >= m_MaxDisIconToCam - EndCamOffset)
            {
                m_IconListHeadIdx += MaxLineOrRow;
                // Example: 40 items, 6 per line, 3 lines: the limit is 40 - 18 = 22. Head 0 goes
                // to 6, 12 and 18; the step to 24 is undone and the camera springs to the end
                // position.
                if (m_IconListHeadIdx < m_IconCount - (MaxLineOrRow * MaxRowOrLine))
                { }
                else
                {
                    m_IconListHeadIdx -= MaxLineOrRow;

                    m_AdjustCamPos = GetCamAdjustPos(1);
                    m_IsAdjusted = true;
                    return;
                }
                // The slots of the old head line are the ones reused for the new last line.
                int tmpObjIdx = m_ObjListHeadIdx;

                m_dataIdx2GoDic.Clear();
                // Fills the line just past the visible lines. Indices at or past m_IconCount are
                // hidden instead of filled.
                for (int i = m_IconListHeadIdx + (MaxLineOrRow * MaxRowOrLine); i < m_IconListHeadIdx + (MaxLineOrRow * (MaxRowOrLine + 1)); i++)
                {
                    if (m_IconCount - 1 < i && RefreshIconCallback != null)
                    {
                        m_ObjList[tmpObjIdx].SetActive(false);
                    }
                    else if (RefreshIconCallback != null)
                    {
                        m_ObjList[tmpObjIdx].SetActive(true);
                        RefreshIconCallback(m_ObjList[tmpObjIdx], i);
                        m_dataIdx2GoDic.Add(i, m_ObjList[tmpObjIdx]);
                    }

                    tmpObjIdx++;
                }

                // Maps the remaining visible indices to the slots after the recycled ones,
                // wrapping the pool index, so the dictionary covers the whole pool.
                for (int i = m_IconListHeadIdx; i < m_IconListHeadIdx + (MaxLineOrRow* MaxRowOrLine); i++)
                {
                    if (tmpObjIdx > m_ObjList.Count - 1)
                        tmpObjIdx = 0;
                    m_dataIdx2GoDic.Add(i, m_ObjList[tmpObjIdx]);
                    tmpObjIdx++;
                }
                // Moves each slot of the old head line one pool length ahead: with 3 lines of 200
                // that is 4 × 200 = 800 units down, or right in horizontal mode.
                for(int j=0; j< MaxLineOrRow; ++j)
                {
                    Vector3 slotPos = m_ObjList[m_ObjListHeadIdx].transform.localPosition;
                    if (MoveDir == Movement.Vertical)
                        slotPos.y += CellHeightOrWidth * (MaxRowOrLine + 1) * -1;
                    else
                        slotPos.x += CellHeightOrWidth * (MaxRowOrLine + 1);
                    m_ObjList[m_ObjListHeadIdx].transform.localPosition = slotPos;
                    m_ObjListHeadIdx++;
                    if (m_ObjListHeadIdx > m_ObjList.Count - 1)
                        m_ObjListHeadIdx = 0;
                }

                // Wraps from the end of the pool to the last slot of the first line. Pool 24, 6
                // per line: 23 + 6 = 29 wraps to 5.
                m_ObjListTailIdx += MaxLineOrRow;
                if (m_ObjListTailIdx > m_ObjList.Count - 1)
                    m_ObjListTailIdx = MaxLineOrRow - 1;
                distance -= CellHeightOrWidth;

            }
        }
        else
        {
            // Backward scrolling measures from the tail line instead, using the same reparenting
            // trick.
            m_ObjList[m_ObjListTailIdx].transform.parent = UICam.transform.parent;
            float distance = 0;
            if (MoveDir == Movement.Vertical)
                distance = Mathf.Abs(UICam.transform.localPosition.y - m_ObjList[m_ObjListTailIdx].transform.localPosition.y);
            else
                distance = Mathf.Abs(UICam.transform.localPosition.x - m_ObjList[m_ObjListTailIdx].transform.localPosition.x);

            m_ObjList[m_ObjListTailIdx].transform.parent = TargetObj.transform;
            // Strict comparison here, against >= in the forward loop.
            while (distance > m_MaxDisIconToCam - EndCamOffset)
            {
                // Going below index 0 undoes the step and springs the camera back to the start
                // position.
                m_IconListHeadIdx -= MaxLineOrRow;
                if (m_IconListHeadIdx < 0)
                {
                    m_IconListHeadIdx += MaxLineOrRow;
                    m_AdjustCamPos = GetCamAdjustPos(0);
                    m_IsAdjusted = true;
                    return;
                }
                // The slots of the old tail line, from its first slot, receive the new head line's
                // data.
                int tmpObjIdx = m_ObjListTailIdx - MaxLineOrRow + 1;
                m_dataIdx2GoDic.Clear();
                for (int i = m_IconListHeadIdx; i < m_IconListHeadIdx + (MaxLineOrRow); i++)
                {
                    if (RefreshIconCallback != null)
                    {
                        m_ObjList[tmpObjIdx].SetActive(true);
                        RefreshIconCallback(m_ObjList[tmpObjIdx], i);
                        m_dataIdx2GoDic.Add(i, m_ObjList[tmpObjIdx]);
                    }

                    tmpObjIdx++;
                }
                // Maps the next visible indices to the following slots, wrapping, so the
                // dictionary again covers the whole pool.
                for (int i = m_IconListHeadIdx + (MaxLineOrRow); i < m_IconListHeadIdx + (MaxLineOrRow * (MaxRowOrLine + 1)); i++)
                {
                    if (tmpObjIdx > m_ObjList.Count - 1)
                        tmpObjIdx = 0;
                    m_dataIdx2GoDic.Add(i, m_ObjList[tmpObjIdx]);
                    tmpObjIdx++;
                }

                // Moves the tail line one pool length back, walking backward from the tail slot
                // with wrap-around.
                for (int j = 0; j < MaxLineOrRow; ++j)
                {
                    Vector3 slotPos = m_ObjList[m_ObjListTailIdx].transform.localPosition;
                    if (MoveDir == Movement.Vertical)
                        slotPos.y += CellHeightOrWidth * (MaxRowOrLine + 1);
                    else
                        slotPos.x += CellHeightOrWidth * (MaxRowOrLine + 1) * -1;
                    m_ObjList[m_ObjListTailIdx].transform.localPosition = slotPos;
                    m_ObjListTailIdx--;
                    if (m_ObjListTailIdx < 0)
                        m_ObjListTailIdx = m_ObjList.Count - 1;
                }

                // Wraps to the first slot of the last line. Pool 24, 6 per line: 0 - 6 becomes 18.
                m_ObjListHeadIdx -= MaxLineOrRow;
                if (m_ObjListHeadIdx < 0)
                    m_ObjListHeadIdx = m_ObjList.Count - MaxLineOrRow;
                distance -= CellHeightOrWidth;
            }
        }
    }
    //获取摄像机位置调整后的位置
    Vector3 GetCamAdjustPos(int i)
    {
        // Index 0 gives the start position, 1 the end position; only the scroll axis is changed
        // from the current camera position.
        Vector3 endPos = UICam.transform.localPosition;

        if (i == 0)
        {
            if (MoveDir == Movement.Vertical)
                endPos.y = m_OriginalCam;
            else
                endPos.x = m_OriginalCam;
        }
        else if (i == 1 && m_IconCount > MaxLine * MaxRow)
        {
            int MaxLineOrRow = MoveDir == Movement.Vertical ? MaxRow : MaxLine;
            int MaxRowOrLine = MoveDir == Movement.Vertical ? MaxLine : MaxRow;
            int CHeightOrWidth = MoveDir == Movement.Vertical ? CellHeight : CellWidth;

            // Rounds the item count up to whole lines. Example: 40 items, 6 per line, 3 lines,
            // cell 200: 46 / 6 = 7 lines, 7 - 3 = 4, so y = -800 + EndCamOffset. This is an
            // absolute value, not added to m_OriginalCam.
            int tmpIconCount = m_IconCount;
            int last = m_IconCount % MaxLineOrRow;
            if (last != 0)
                tmpIconCount = m_IconCount + MaxLineOrRow;

            if (MoveDir == Movement.Vertical)
                endPos.y = (tmpIconCount / MaxLineOrRow - MaxRowOrLine) * CHeightOrWidth * -1 + EndCamOffset;
            else
                endPos.x = (tmpIconCount / MaxLineOrRow - MaxRowOrLine) * CHeightOrWidth + EndCamOffset;
        }
        else if (i == 1)
        {
            // When everything fits, the end equals the start, moved by EndCamOffset only if that
            // offset is negative.
            if (EndCamOffset < 0)
            {
                if (MoveDir == Movement.Vertical)
                    endPos.y = m_OriginalCam + EndCamOffset;
                else
                    endPos.x = m_OriginalCam + EndCamOffset;
            }
            else
            {
                if (MoveDir == Movement.Vertical)
                    endPos.y = m_OriginalCam;
                else
                    endPos.x = m_OriginalCam;
            }
        }
        return endPos;
    }

    //刷新滚动条
    void RefreshScrollBar()
    {
        if (ScrollBar == null)
            return;

        // Share of items visible: 18 of 40 gives 0.45. With zero items the float division gives
        // infinity, which the check below treats as above 1.
        float barSize = (float)(MaxLine * MaxRow) / (float)m_IconCount;

        float denominator, scrollValue;
        // When the list fits on screen, a negative EndCamOffset shrinks the bar by that offset
        // over one screen length along the scroll axis.
        if (barSize > 1 && EndCamOffset < 0)
        {
            // Example: 3 lines of 200 and EndCamOffset -150: (600 - 150) / 600 = 0.75.
            float viewLength = MoveDir == Movement.Vertical ? CellHeight * MaxLine : CellWidth * MaxRow;

            barSize = (viewLength + EndCamOffset) / viewLength;
        }
        ScrollBar.barSize = barSize;

        //计算及刷新slider的值
        if (MoveDir == Movement.Vertical)
        {
            // Position between start and end as 0..1: start 0, end -800, camera at -400 gives 0.5.
            // Equal bounds give 0.
            denominator = GetCamAdjustPos(1).y - GetCamAdjustPos(0).y;
            scrollValue = denominator == 0 ? 0 : (UICam.transform.localPosition.y - GetCamAdjustPos(0).y) / (GetCamAdjustPos(1).y - GetCamAdjustPos(0).y);

            ScrollBar.value = scrollValue;
        }
        else
        {
            denominator = GetCamAdjustPos(1).x - GetCamAdjustPos(0).x;
            scrollValue = denominator == 0 ? 0 : (UICam.transform.localPosition.x - GetCamAdjustPos(0).x) / (GetCamAdjustPos(1).x - GetCamAdjustPos(0).x);
            ScrollBar.value = scrollValue;
        }
    }
    //直接行走offset
    public void DirectRow(bool directUp, float momentum)
    {
        // Moves the camera by momentum along y when directUp, else along x, and seeds inertia like
        // a drag.
        float x = directUp ? 0 : momentum;
        float y = directUp ? momentum : 0;

        Vector2 localOffset = new Vector2(x, y); 

        OffsetCam(localOffset, true);
    }

    //模仿行走
    public void Imitate(int iconCount, int specific)
    {
        // Vertical only. Works out specificPos, the camera y for showing the line that holds item
        // number specific, counted from 1.
        Vector3 endPos = UICam.transform.localPosition;
        endPos.y = m_OriginalCam;
        // Example: item 13 with 6 per line is on line ceil(13 / 6) = 3.
        int curLine = Mathf.CeilToInt(specific / (float)MaxRow);
        int lineCount = Mathf.CeilToInt(iconCount / (float)MaxRow);

        int maxLine = MaxLine;
        int baseLine = lineCount - (MaxLine - 1);
        
        // Lines between the first and MaxLine keep the start position; lines within the last
        // MaxLine lines use the end position.
        if(curLine > 1 && curLine < maxLine)
        {
            
        }
        else if(curLine >= baseLine && curLine <= lineCount)
        {
            endPos.y = GetCamAdjustPos(1).y;
        }
        else
        {
            endPos.y = (curLine - 1) / (float)(lineCount - MaxLine) * GetCamAdjustPos(1).y;
            
        }
        specificPos = endPos;

        // A running jump is stopped first, so only one Execute moves the camera at a time.
        if(cor == null)
        {
            cor = StartCoroutine(Execute(iconCount, specific));
        }
        else
        {
            StopAllCoroutines();
            cor = null;
            cor = StartCoroutine(Execute(iconCount, specific));
        }
    }

    IEnumerator Execute(int iconCount, int specific)
    {
        // First data index of the target's line: item 13 gives (3 - 1) × 6 = 12. The target is
        // capped one past the last head index allowed: 40 - 18 - 6 = 16.
        int beginNumber = (Mathf.CeilToInt(specific / (float)MaxRow) - 1) * MaxRow;
        int lastNumber = iconCount - MaxRow * MaxLine - MaxRow;

        beginNumber = beginNumber > lastNumber ? lastNumber + 1 : beginNumber;
        
        // Each frame drags the camera down a growing step (-5, -10, -15 …) until the head index
        // reaches the line before the target, head moving 0, 6, 12 and stopping at 12.
        Vector2 localOffset = new Vector2(0, -5); 

        isSpecific = true;
        while (m_IconListHeadIdx < beginNumber - 1)
        {
            OffsetCam(localOffset, true);
            localOffset.y -= 5;
            yield return null;
        }

        cor = null;
    }

    public void Init(GameObject iconPrefab)
    {
        // Builds the pool, so it must run before any Refresh call. Without TargetObj or UICam it
        // logs an error and leaves everything unchanged.
        if (TargetObj == null)
        {
            Debug.LogError("TargetObj is null");
            return;
        }
        if (UICam == null)
        {
            Debug.LogError("UICam is null");
            return;
        }
        // On a second Init the old pool is destroyed and the anchor offset added last time is
        // removed, so it is added only once.
        if (m_ObjList.Count != 0)
        {
            foreach (GameObject go in m_ObjList)
                Destroy(go);
            m_ObjList.Clear();
            // Takes back the anchor offset the last Init added, so it is added once.
            EndCamOffset -= m_AnchorCamOffset;
            m_AnchorCamOffset = 0;
        }

        // Pool size is one line more than the view: vertical 6 per line × (3 + 1) = 24 objects.
        int rowCount = (MoveDir == Movement.Vertical ? (MaxLine + 1) : (MaxRow + 1));
        int indexCount = (MoveDir == Movement.Vertical ? MaxRow : MaxLine) * rowCount;
        for (int i = 0; i < indexCount; i++)
        {
            Vector3 position = CalculatePos(i);

            GameObject icon = Instantiate(iconPrefab) as GameObject;
            icon.transform.parent = TargetObj.transform;
            icon.transform.localScale = Vector3.one;
            icon.transform.localPosition = position;
            // Names are the pool index padded to four digits, such as 0007.
            icon.name = i.ToString("d4");
            icon.SetActive(true);
            m_ObjList.Add(icon);
            AnimItem(icon, i);

            // Each pool object gets an NGUIDragItem whose m_DragEffect points at this transform.
            NGUIDragItem item = icon.GetComponent<NGUIDragItem>();
            if (item == null)   
                item = icon.AddComponent<NGUIDragItem>();
            item.m_DragEffect = transform;
        }

        //最远距离，根据行列数计算
        m_MaxDisIconToCam = MoveDir == Movement.Vertical ? CellHeight * MaxLine / 2f + CellHeight / 2f + EndCamOffset : CellWidth * MaxRow / 2f + CellWidth / 2f + EndCamOffset;

        //记录摄像机初始位置以备修正用
        m_OriginalCam = MoveDir == Movement.Vertical ? UICam.transform.localPosition.y : UICam.transform.localPosition.x;

        // EndCamOffset is already folded into m_MaxDisIconToCam above, and OffsetCam subtracts the
        // current EndCamOffset again. So in vertical mode the recycle distance is cells only (3 ×
        // 200 / 2 + 100 = 400), while in horizontal mode the anchor amount added here lowers it by
        // that amount.
        if(MoveDir == Movement.Horizontal)
        {
            var item = GetComponentInChildren<UIAnchor>();
            if (!item)
                return;
            // Without a UIAnchor child, Init ends here and no anchor amount is added.
            m_AnchorCamOffset = (int)(Mathf.Abs(item.transform.localPosition.x + 568) * 2);
            EndCamOffset += m_AnchorCamOffset;
        }
    }

    //刷新当前界面
    public void RefreshCurrentView()
    {
        // Runs the callback again on every slot the dictionary maps, to redraw data in place
        // without moving anything.
        foreach (int key in m_dataIdx2GoDic.Keys)
        {
            RefreshIconCallback(m_dataIdx2GoDic[key], key);
        }
    }

    /// <summary>
    /// Redraws one slot with the given data index.
    /// </summary>
    public void RefreshCurrentView(GameObject icon, int idx)
    {
        RefreshIconCallback(icon, idx);
    }

    /// <summary>
    /// Applies the entry animation, unless UsingAnim is false: the static OnAnimItem handler if
    /// set, else an alpha fade.
    /// </summary>
    private void AnimItem(GameObject obj, int i)
    {
        if(UsingAnim == false)
            return;

        if (OnAnimItem != null)
        {
            OnAnimItem(this, obj, i);
        }
        else
        {
            #region 默认动画
            var panel = obj.GetComponent<UIPanel>();
            // Fade length scaled by animSpeed, e.g. 0.3 × 1 = 0.3 s.
            var nTime = AnimTime * animSpeed;
            if (panel != null)
            {
                var targetPos = panel.transform.localPosition;
                panel.alpha = 0f;
                TweenAlpha tAlpha = TweenAlpha.Begin(obj, nTime, 1);
                // Each index waits half a fade longer than the one before: item 4 starts after 0.3
                // / 2 × 4 = 0.6 s.
                tAlpha.delay = nTime / 2f * i;
            }
            #endregion
        }
    }

    //刷新
    public void Refresh(int iconCount)
    {
        //摄像机的初始位置
        Vector3 pos = UICam.transform.localPosition;
        // Puts the camera back at its start position and lays out the pool from data index 0.
        if (MoveDir == Movement.Vertical)
            pos.y = m_OriginalCam;
        else
            pos.x = m_OriginalCam;

        UICam.transform.localPosition = pos;

        m_IconCount = iconCount;
        int rowCount = (MoveDir == Movement.Vertical ? (MaxLine + 1) : (MaxRow + 1));
        int indexCount = (MoveDir == Movement.Vertical ? MaxRow : MaxLine) * rowCount;

        m_dataIdx2GoDic.Clear();
        m_ObjQueue.Clear();
        m_IdxQueue.Clear();
        for (int i = 0; i < indexCount; i++)
        {
            // PopItem starts every slot hidden; Dequeue shows them later.
            m_ObjList[i].SetActive(PopItem == true ? false : true);
            Vector3 position = CalculatePos(i);
            m_ObjList[i].transform.localPosition = position;

            // Slots without data, or with no callback set, are not filled.
            if (m_IconCount > i && RefreshIconCallback != null)
            {
                if (PopItem)
                    Enqueue(m_ObjList[i], i);
                else
                {
                    RefreshIconCallback(m_ObjList[i], i);
                    m_dataIdx2GoDic.Add(i, m_ObjList[i]);
                    AnimItem(m_ObjList[i], i);
                }
            }
        }

        // Hides slots past the last item; with at least a pool's worth of items this loop does not
        // run.
        for (int i = m_IconCount; i < indexCount; i++)
        {
            m_ObjList[i].SetActive(false);
        }

        // Resets the shared ring state: head line at data 0, head slot 0, tail at the last pool
        // slot.
        m_IsAdjusted = false;
        m_IconListHeadIdx = 0;

        //物体的初始位置
        m_ObjListHeadIdx = 0;
        m_ObjListTailIdx = indexCount - 1;

        RefreshScrollBar();
    }
    //刷新行
    public void RefreshSpecific(int iconCount, int specified)
    {
        // Vertical only. Lays the pool out so that the line holding item number specified, counted
        // from 1, is in view.
        Vector3 pos = UICam.transform.localPosition;
        pos.y = m_OriginalCam;
        UICam.transform.localPosition = pos;
        m_IconCount = iconCount;
        int curIndex = MaxLine + 3;
        // Past the first MaxLine lines, specified is moved to the first item of its line.
        if ((float)specified / (float)MaxRow > MaxLine)
        {
            int tmp = specified % MaxRow;
            
            // With 6 per line, 20 (remainder 2) and 24 (remainder 0) both become 19, while 19
            // (remainder 1) stays.
            specified = 1 == tmp ? specified : 0 == tmp ? specified - (MaxRow - 1) : specified - (tmp - 1);
        }

            int visibleCount = MaxLine * MaxRow;
            int curLine = Mathf.CeilToInt(specified / (float)MaxRow);
            int lineCount = Mathf.CeilToInt(iconCount / (float)MaxRow);

            int maxLine = MaxLine;
            int baseLine = lineCount - (MaxLine - 1);
            // Lines between the first and MaxLine are handled by a plain Refresh from the top.
            if (curLine > 1 && curLine < maxLine)
            {
                Refresh(iconCount);
            }
            else
            {
                if(curLine >= baseLine && curLine <= lineCount)
                {
                    pos.y = GetCamAdjustPos(1).y;
                    UICam.transform.localPosition = pos;
                    // The end view keeps the pool of the last lines, from the line before it.
                    curLine = Math.Max(1, lineCount - MaxLine);
                }
                else
                {
                    // Other lines place the camera in proportion between start and end, as in
                    // Imitate.
                    pos.y = (curLine - 1) / (float)(lineCount - MaxLine) * GetCamAdjustPos(1).y;
                    Debug.LogError("numerator: " + (curLine - 1) + " denominator: " + (lineCount - MaxLine));
                    UICam.transform.localPosition = pos;
                }

                Vector3 slotPos = m_ObjList[0].transform.localPosition;
                slotPos.y = -1 * CellHeight * (curLine - 1);

                m_dataIdx2GoDic.Clear();
                m_ObjQueue.Clear();
                m_IdxQueue.Clear();
                // Touches exactly MaxLine + 1 lines of slots, the whole pool in vertical mode; slots
                // past the last item are hidden.
                for (int i = 0; i != visibleCount + MaxRow; ++i)
                {
                    // Takes each slot's x from the slot in the same column among the first MaxRow.
                    slotPos.x = m_ObjList[i % MaxRow].transform.localPosition.x;
                    int dataIdx = (curLine - 1) * MaxRow + i;

                    m_ObjList[i].SetActive(dataIdx < iconCount);
                    Debug.LogError(slotPos.y);
                    m_ObjList[i].transform.localPosition = slotPos;
                    if (0 == (i + 1) % MaxRow)
                    {
                        slotPos.y = slotPos.y + (-1 * CellHeight);
                    }

                    if (dataIdx >= iconCount)
                        continue;
                    RefreshIconCallback(m_ObjList[i], dataIdx);
                    m_dataIdx2GoDic.Add(dataIdx, m_ObjList[i]);
                }

                // Head data index is the first item of curLine; head slot 0 and tail slot pool
                // size - 1 match the layout just made.
                int listHead = (curLine - 1) < 0 ? 0 : (curLine - 1) * MaxRow;
                // The lines were laid out from slot 0, so slot 0 is the head slot.
                int listObjHead = 0;
                int listObjTail = (listObjHead - 1 < 0) ? (MaxRow * (MaxLine + 1) - 1) : listObjHead - 1;
                m_IsAdjusted = false;
                m_IconListHeadIdx = listHead;

                m_ObjListHeadIdx = listObjHead;
                m_ObjListTailIdx = listObjTail;
                RefreshScrollBar();
            }
    }

    public void RefreshIconList(int newCount)
    {
        // Vertical only. After the item count changes, moves the camera back toward the start by
        // whole lines of the change, in either direction, never past the start.
        int refNum = Mathf.Abs(m_IconCount - newCount);
        Vector3 pos = UICam.transform.localPosition;
        // Example: 40 to 28 items, 6 per line: 12 / 6 = 2 lines, so y rises by 400 and the head
        // index drops by 12, floored at 0.
        pos.y += refNum / MaxRow * CellHeight;
        if (pos.y > m_OriginalCam)
            pos.y = m_OriginalCam;
        UICam.transform.localPosition = pos;

        m_IconListHeadIdx -= refNum / MaxRow * MaxRow;
        m_IconCount = newCount;
        if (m_IconListHeadIdx < 0)
            m_IconListHeadIdx = 0;

        // Rebuilds the pool from the head index, with positions taken from each absolute data
        // index.
        int indexCount = (MaxLine + 1) * MaxRow;
        m_dataIdx2GoDic.Clear();
        m_ObjQueue.Clear();
        m_IdxQueue.Clear();
        for (int i = 0; i < indexCount; i++)
        {
            m_ObjList[i].SetActive(true);
            Vector3 position = Vector3.zero;

            // Example: head 12, slot 3, 6 per line, cells of 200: x = 15 % 6 × 200 = 600 and y =
            // -(15 / 6) × 200 = -400.
            position.x = (m_IconListHeadIdx + i) % MaxRow * CellWidth;
            position.y = (m_IconListHeadIdx + i) / MaxRow * CellHeight * -1;

            m_ObjList[i].transform.localPosition = position;

            if (m_IconCount > m_IconListHeadIdx + i)
            {
                RefreshIconCallback(m_ObjList[i], m_IconListHeadIdx + i);
                m_dataIdx2GoDic.Add(m_IconListHeadIdx + i, m_ObjList[i]);
            }
            else
                m_ObjList[i].SetActive(false);
        }

        //物体的相对位置,所以不用修改
        m_ObjListHeadIdx = 0;
        // Slot 0 holds the head line again after this layout.
        m_ObjListTailIdx = indexCount - 1;

        RefreshScrollBar();
    }
    /// <summary>
    /// Returns the pool list field itself.
    /// </summary>
    public List<GameObject> GetObjList()
    {
        return m_ObjList;
    }

    //计算位置
    Vector3 CalculatePos(int idx)
    {
        // Grid position of pool index idx. Vertical, 6 per line, cells of 200: index 8 gives (400,
        // -200). Horizontal fills each column top to bottom, MaxLine items per column.
        Vector3 position = Vector3.zero;
        if (MoveDir == Movement.Horizontal)
        {
            position.x = idx / MaxLine * CellWidth;
            position.y = idx % MaxLine * CellHeight * -1;
        }
        else
        {
            position.x = idx % MaxRow * CellWidth;
            position.y = idx / MaxRow * CellHeight * -1;
        }
        return position;
    }

    //置换vec2的x，y
    void SwapVec2(ref Vector2 vec2)
    {
        // Only horizontal mode swaps; vertical vectors pass through unchanged.
        if (MoveDir == Movement.Horizontal)
        {
            float tmp = vec2.x;
            vec2.x = vec2.y;
            vec2.y = tmp;
        }
    }

    /// <summary>
    /// Both queues must be pushed together to stay paired.
    /// </summary>
    void Enqueue(GameObject obj, int idx)
    {
        m_ObjQueue.Enqueue(obj);
        m_IdxQueue.Enqueue(idx);
    }

    float m_dequeueTimeLen = 0f;
    /// <summary>
    /// Reveals one queued item each time more than 0.1 s has built up, so 18 queued items take
    /// close to 2 s. The timer builds only while the queue holds items.
    /// </summary>
    void Dequeue()
    {
        if (m_IdxQueue.Count > 0)
        {
            m_dequeueTimeLen += Time.deltaTime;
            if (m_dequeueTimeLen > 0.1)
            {
                m_dequeueTimeLen = 0;
                GameObject obj = m_ObjQueue.Dequeue();
                int idx = m_IdxQueue.Dequeue();
                obj.SetActive(true);
                if (RefreshIconCallback != null)
                    RefreshIconCallback(obj, idx);
            }
        }
    }
    // Use this for initialization
    void Start()
    {
        // Test mode fills 15 items with a callback that does nothing, puts the prefab on layer 26,
        // then runs Init and Refresh in the required order.
        if(Test)
        {
            RefreshIconCallback = RefreshTestIcon;
            this.m_IconCount = 15;
            NGUITools.SetLayer(ItemIcon, 26);
            Init(ItemIcon);

            Refresh(m_IconCount);
        }
    }
    void RefreshTestIcon(GameObject icon, int index)
    {

    }
    /// <summary>
    /// Creates a copy of ItemIcon.
    /// </summary>
    GameObject Instance() 
    {
        return Instantiate(ItemIcon) as GameObject;
    }
}
