/*
 * Turns "#code#" tokens in an NGUI label's text into animated sprites. Each known code is replaced
 * by enough spaces to cover the sprite's width. Newlines are added so the line has room for the
 * sprite's height, and a child sprite object is placed over the spaces. The text is parsed left to
 * right by recursion. After each replacement the label text is laid out again through NGUIText to
 * read back glyph positions, so each step sees the positions made by earlier steps. Per-emoji
 * results collect in m_spriteList, and the helpers write into its last entry.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIEmotionLabel : UILabel
    {
    /// <summary>
    /// One entry per recognized code, in order of appearance.
    /// </summary>
    public class EmotionData
        {
        /// <summary>
        /// The index of the opening '#'.
        /// </summary>
        public int start_index;
        /// <summary>
        /// The index one past the closing '#', so Substring(0, end_index) ends with the whole
        /// token.
        /// </summary>
        public int end_index;
        public string anim_name;
        public float sprite_width;
        public int line_index;
        public Vector3 pos;
        public GameObject go;
        }

    public static UIAtlas emotionAtlas;

    /// <summary>
    /// Maps the text between the two '#' signs to a sprite-name prefix. It is static and shared by
    /// all labels, so it must be filled before ShowEmotionLabel runs.
    /// </summary>
    public static Dictionary<string, string> s_code2resDic = new Dictionary<string, string>();

    /// <summary>
    /// Holds the rebuilt text: tokens become spaces and newlines, and the unparsed remainder is
    /// appended.
    /// </summary>
    private string m_newEmotionText = "";

    private List<EmotionData> m_spriteList = new List<EmotionData>();

    /// <summary>
    /// The number of extra newlines already opened above the current emoji's line. A later emoji on
    /// the same line adds only what exceeds this.
    /// </summary>
    private int lastScale = 1;

    /// <summary>
    /// The string index of the previous emoji, moved forward by each newline inserted, and used to
    /// tell whether the next emoji shares its line.
    /// </summary>
    private int lastIndex = 0;

    /// <summary>
    /// Reads text and replaces it with the rebuilt string. The codes become spaces, so calling this
    /// again finds no codes and only removes the existing sprites.
    /// </summary>
    public void ShowEmotionLabel()
        {
        // 清除已有的动画
        ClearAllSprite();
        // 重置文本
        m_newEmotionText = "";
        lastScale = 1;
        lastIndex = 0;

        string labelText = text;

        // 裁剪并摆放表情
        CutAndShowEmotionLabel(labelText, 0);
        text = m_newEmotionText;
        // 更新 文本
        UpdateNGUIText();

        // Runs last, because the sprites on one line can be aligned only after every newline has
        // been inserted.
        SortAllSprite();

        }



    /// <summary>
    /// Each pass finds one token from startIndex and recurses on the rebuilt text. Every '#' in the
    /// text adds one level of recursion.
    /// </summary>
    private void CutAndShowEmotionLabel(string str, int startIndex)
        {
        int nextIndex;
        bool bFinish;
        var data = GetEmotionData(str, startIndex, out nextIndex, out bFinish);
        if (data != null)
            {
            m_spriteList.Add(data);

            // headText runs up to and including the token, which becomes spaces. append is the
            // untouched rest, and it is added back after GenEmotionLabel has rewritten
            // m_newEmotionText.
            string headText = str.Substring(0, data.end_index);
            string append = str.Substring(data.end_index);

            GenEmotionLabel(data, headText);

            m_newEmotionText += append;

            // nextIndex equals the old startIndex here, and the token has already become spaces,
            // so the search goes on to the next '#'.
            CutAndShowEmotionLabel(m_newEmotionText, nextIndex);
            }
        else
            {
            // An unknown code or an unpaired '#' is skipped by one character. For "#ab#cd#" with
            // "ab" unknown, the search restarts at 1, so the '#' at index 3 opens "cd".
            if (!bFinish)
                {
                CutAndShowEmotionLabel(str, nextIndex);
                return;
                }
            // With no '#' left, str is the finished text.
            m_newEmotionText = str;
            }

        }



    /// <summary>
    /// The sprite entry must already be in m_spriteList, because the position and placement steps
    /// write into the last entry.
    /// </summary>
    private void GenEmotionLabel(EmotionData emoData, string headText)
        {
        float width = 32, height = 32;
        var go = CreateEmotionSprite(emoData, out width, out height);

        Vector3 position = CalcuEmotionSpritePosition(headText, emoData.start_index, width, height);

        PlaceEmotionSprite(go, position);

        m_spriteList[m_spriteList.Count - 1].go = go;
        }

    /// <summary>
    /// Opens vertical room for a sprite taller than a text line and returns how many newlines it
    /// inserted.
    /// </summary>
    private int GenCarriageReturn(BetterList<Vector3> vectList, BetterList<int> indexList, ref string str, int startIndex, float spriteHeight, bool isWrap)
        {
        float charHeight = fontSize * gameObject.transform.localScale.x;
        // The extra lines needed: fontSize 20, scale 1 and sprite height 50 give ceil(2.5) - 1 =
        // 2.
        int count = Math.Max(0, Mathf.CeilToInt(spriteHeight / charHeight) - 1);

        // On the same line as the previous emoji, only the excess is added. If lastScale is 2 and
        // 3 lines are needed, 1 newline is added and lastScale becomes 3. If 2 or fewer are
        // needed, nothing is added.
        if (CheckIfSameLine(vectList, indexList, startIndex, lastIndex))
            {
            if (lastScale < count)
                {
                count -= lastScale;
                lastScale += count;
                }
            else
                {
                count = 0;
                }
            }
        else
            {
            lastScale = count;
            }

        lastIndex = startIndex;

        string addLine = "";
        for (int i = 0; i < count; i++)
            {
            addLine += '\n';
            lastIndex++;
            }
        // Without a wrap, one more newline is added and counted in every tally.
        if (!isWrap && count > 0)
            {
            addLine += '\n';
            count++;
            lastIndex++;
            lastScale++;
            }

        // The newlines go in one position before the first character of the emoji's line, so that
        // line moves down and the blank lines sit above it.
        str = str.Insert(FindLineFirstIndex(vectList, indexList, startIndex) - 1, addLine);
        return count;
        }

    private Vector3 CalcuEmotionSpritePosition(string str, int startIndex, float spriteWidth, float spriteHeight)
        {
        // 生成并摆放空白字符
        return GenBlankString(str, startIndex, spriteWidth, spriteHeight);
        }

    /// <summary>
    /// 生成空白字符
    /// </summary>
    /// <param name="str">要生成空白字符的字符串</param>
    /// <param name="startIndex">开始生成的下标位置</param>
    /// <returns>表情贴图的中心位置</returns>
    private Vector3 GenBlankString(string str, int startIndex, float spriteWidth, float spriteHeight)
        {
        // Tracks the string index of the emoji's first space as newlines are inserted in front of
        // it.
        int carriageCount = startIndex;
        BetterList<Vector3> vectList = new BetterList<Vector3>();
        BetterList<int> indicList = new BetterList<int>();

        // 因为字符具有宽度（英文<汉字），根据贴图宽度生成与之对应数目的字符
        // 而因为字符个数和贴图尺寸对不上，可能需要进行换行
        string blankString = str.Substring(startIndex);
        // One space per 5 units of sprite width, rounded up; a width of 32 gives 7 spaces.
        int blankCount = CaculateBlankNeed(spriteWidth);

        // String.Replace changes every copy of the token in headText, not only the one at
        // startIndex.
        str = str.Replace(blankString, GenBlank(blankCount));

        UpdateCharacterPosition(str, out vectList, out indicList);

        // Compares the first space with the character just after the last one. A different y means
        // the spaces would be split across two lines, so they move to a new line.
        bool needWrap = NeedWrap(vectList, indicList, startIndex, startIndex + blankCount);

        if (needWrap)
            {
            str = str.Insert(startIndex, "\n");
            carriageCount++;
            UpdateCharacterPosition(str, out vectList, out indicList);
            }

        // The returned count shifts carriageCount, so the position lookup below finds the spaces
        // after the newlines were inserted.
        int lineDif = GenCarriageReturn(vectList, indicList, ref str, carriageCount, spriteHeight, needWrap);
        carriageCount += lineDif;

        m_newEmotionText = str;

        // 最后一次更新坐标字符坐标信息
        UpdateCharacterPosition(str, out vectList, out indicList);

        // str ends with this emoji's spaces, so the line count is the emoji's line. Subtracting
        // lastScale lets emojis whose line was pushed down by different amounts still compare as
        // equal.
        m_spriteList[m_spriteList.Count - 1].line_index = CalcuLineIndex(vectList, indicList, startIndex) - lastScale;

        Vector3 pos = new Vector3();
        // On a wrap, x comes from the first printed character, that is the left edge, and y comes
        // from the spaces' new line.
        if (needWrap)
            {
            pos = new Vector3(vectList[0].x, vectList[GetIndexFormIndices(carriageCount, indicList)].y, vectList[0].z);
            }
        else
            {
            pos = vectList[GetIndexFormIndices(carriageCount, indicList)];
            }


        return pos;
        }

    /// <summary>
    /// Builds the animated sprite as a child of the label, sized from the atlas's first frame. If
    /// that frame is missing, the size is 0 and no space is reserved.
    /// </summary>
    private GameObject CreateEmotionSprite(EmotionData data, out float width, out float height)
        {

        GameObject go = new GameObject("(clone)emotion_sprite");
        go.layer = gameObject.layer;
        // 添加 UISprite 动画，从此次贴图
        go.transform.parent = gameObject.transform;
        UISprite newSprite = go.AddComponent<UISprite>();
        // UISpriteAnimation cycles the atlas sprites whose names start with anim_name, at 5 frames
        // per second.
        UISpriteAnimation anim = go.AddComponent<UISpriteAnimation>();
        anim.namePrefix = data.anim_name;
        anim.framesPerSecond = 5;

        // 第一帧贴图的名称
        newSprite.atlas = AtlasMgr.Instance.GetAtlas("EmotionAtlas");
        string firstFrameName = data.anim_name + "01";
        newSprite.spriteName = firstFrameName;
        UISpriteData spriteData = newSprite.atlas.GetSprite(firstFrameName);
        if (spriteData != null)
        {
            newSprite.width = spriteData.width;
            newSprite.height = spriteData.height;
            width = spriteData.width;
            height = spriteData.height;
        }
        else
        {
            width = 0;
            height = 0;
        }


        // With a bottom-left pivot, the position taken from the spaces is the sprite's lower-left
        // corner.
        newSprite.pivot = UIWidget.Pivot.BottomLeft;
        newSprite.depth = 5;

        // 计算缩放
        float scale = 1 / gameObject.transform.localScale.x;

        // This cancels the label's scale so the sprite keeps its atlas size; a label scale of 2
        // gives 0.5 here.
        go.transform.localScale = new Vector3(scale, scale, scale);
        // Parks the sprite off-screen until PlaceEmotionSprite moves it.
        go.transform.localPosition = new Vector3(5000, 5000, 0);
        return go;
        }

    private void PlaceEmotionSprite(GameObject go, Vector3 position)
        {
        float charHeight = fontSize * gameObject.transform.localScale.x;
        // The child's scale cancels the label's scale, so this is half the font size; fontSize 20
        // moves the sprite down 10 units.
        float spHeightDif = charHeight * go.transform.localScale.x / 2;

        Vector3 offsetPos = new Vector3(position.x, position.y - spHeightDif, position.z);
        go.transform.localPosition = offsetPos;
        m_spriteList[m_spriteList.Count - 1].pos = offsetPos;
        }


    /// <summary>
    /// Finds the first '#' at or after startIndex. It returns data only for a paired token whose
    /// code is in s_code2resDic, and bFinish is true only when no '#' remains.
    /// </summary>
    private EmotionData GetEmotionData(string text, int startIndex, out int nextIndex, out bool bFinish)
        {
        EmotionData data = null;

        int start_index = text.IndexOf("#", startIndex);
        // nextIndex stays at startIndex on success. The caller relies on this because the token is
        // then replaced.
        nextIndex = startIndex;

        if (start_index != -1)
            {
            bFinish = false;
            int end_index = text.IndexOf("#", start_index + 1);
            if (end_index < 0)
                {
                nextIndex = start_index + 1;
                return null;
                }

            // The code excludes both '#' signs; "#smile#" gives "smile".
            string code = text.Substring(start_index + 1, end_index - (start_index + 1));
            if (s_code2resDic.ContainsKey(code))
                {
                data = new EmotionData();
                data.anim_name = s_code2resDic[code];
                data.start_index = start_index;
                data.end_index = end_index + 1;
                return data;
                }
            else
                {
                nextIndex = start_index + 1;
                return null;
                }
            }
        else
            {
            bFinish = true;
            return null;
            }

        }


    #region for wrap helper
    /// <summary>
    /// 获得字符在 list 中相应 index 中的位置
    /// </summary>
    /// <param name="index">所查找的 位置</param>
    /// <param name="list">所查找的 集合</param>
    private int GetIndexFormIndices(int index, BetterList<int> list)
        {
        // Maps a string index to its slot in the position list, or to slot 0 when the index has no
        // entry. Lookups then fall back to the first printed character.
        for (int i = 0; i < list.size; i++)
            {
            if (list[i] == index)
                {
                return i;
                }
            }

        return 0;
        }

    /// <summary>
    /// 计算需要生成多少个空白字符
    /// </summary>
    private int CaculateBlankNeed(float spriteWidth)
        {
        return Mathf.CeilToInt(spriteWidth / 5);
        }
    /// <summary>
    /// 生成指定个数的空白字符
    /// </summary>
    private string GenBlank(int count)
        {
        string str = "";
        for (int i = 0; i < count; i++)
            {
            str += " ";
            }
        return str;
        }

    /// <summary>
    /// 根据坐标列表<seealso cref="BetterList{Vector3}"/>，判断两个字符是否处于不同行
    /// </summary>
    /// <param name="vecList">坐标列表</param>
    /// <param name="indicList">坐标对应的位置索引列表</param>
    /// <param name="startIndex">开始对比的位置</param>
    /// <param name="endIndex">结束对比的位置</param>
    private bool NeedWrap(BetterList<Vector3> vecList, BetterList<int> indicList, int startIndex, int endIndex)
        {
        // The existing check assumes top alignment, which means text in one row shares a single y.
        int start = GetIndexFormIndices(startIndex, indicList);
        int end = GetIndexFormIndices(endIndex, indicList);
        // 如果 y 坐标不同的话，那么就说明不处于同一行（这个是基于对齐方式为上对齐的）
        if (vecList[start].y == vecList[end].y)
            {
            return false;
            }
        else
            {
            return true;
            }
        }

    /// <summary>
    /// Used with lastIndex to detect a second emoji on the line already expanded for a taller one.
    /// </summary>
    private bool CheckIfSameLine(BetterList<Vector3> vecList, BetterList<int> indicList, int firstIndex, int SecondIndex)
        {
        int start = GetIndexFormIndices(firstIndex, indicList);
        int end = GetIndexFormIndices(SecondIndex, indicList);

        if (vecList[start].y == vecList[end].y)
            {
            return true;
            }
        else
            {
            return false;
            }
        }
    /// <summary>
    /// Walks back one string index at a time while the previous printed character has the same y.
    /// It returns the first index of that line, or 1 when the lookup lands on slot 0 or 1.
    /// </summary>
    private int FindLineFirstIndex(BetterList<Vector3> vecList, BetterList<int> indicList, int index)
        {
        int currentIndex = GetIndexFormIndices(index, indicList);

        if (currentIndex > 1)
            {
            if (vecList[currentIndex].y == vecList[currentIndex - 1].y)
                {
                index = FindLineFirstIndex(vecList, indicList, index - 1);
                }
            else
                {
                return index;
                }

            }
        else
            {
            return 1;
            }

        return index;
        }

    /// <summary>
    /// Counts how often y changes across all printed characters. lastY starts at 0, so a first line
    /// at y 0 is not counted.
    /// </summary>
    private int CalcuLineIndex(BetterList<Vector3> vecList, BetterList<int> indicList, int index)
        {
        int currentIndex = GetIndexFormIndices(index, indicList);

        int lineNum = 0;

        float lastY = 0;
        for (int i = 0; i < vecList.size; i++)
            {
            if (lastY != vecList[i].y)
                {
                lineNum += 1;
                lastY = vecList[i].y;
                }
            }
        return lineNum;
        }

    private bool CheckIfIsLineFirstCharacter(BetterList<Vector3> vecList, BetterList<int> indicList, int index)
        {
        int currentIndex = GetIndexFormIndices(index, indicList);
        if (currentIndex > 1)
            {
            if (vecList[currentIndex].y == vecList[currentIndex - 1].y)
                {
                return false;
                }
            else
                {
                return true;
                }
            }
        else
            {
            return false;
            }
        }

    /// <summary>
    /// Goes from the last sprite to the first. Adjacent sprites with equal line_index take the
    /// later one's y, so a run of three on one line all end at the y of the last one.
    /// </summary>
    private void SortAllSprite()
        {
        for (int i = m_spriteList.Count - 1; i > 0; i--)
            {
            if (m_spriteList[i].line_index == m_spriteList[i - 1].line_index)
                {
                m_spriteList[i - 1].pos.y = m_spriteList[i].pos.y;
                m_spriteList[i - 1].go.transform.localPosition = m_spriteList[i - 1].pos;
                }

            }
        }


    #endregion


    private void ClearAllSprite()
        {
        // The Unity object check skips entries whose GameObject is already destroyed. Destroy
        // takes effect at the end of the frame.
        for (int i = m_spriteList.Count - 1; i >= 0; i--)
            {
            // 当游戏物体在确实不为 NULL 的时，才 销毁
            if (m_spriteList[i].go)
                {
                Destroy(m_spriteList[i].go);
                }
            }

        m_spriteList.Clear();
        }



    // 设置文本, 更新顶点, 并把顶点、索引对列表传出去
    private void UpdateCharacterPosition(string str, out BetterList<Vector3> verts, out BetterList<int> indices)
        {
        // Assigning text and calling UpdateNGUIText load this label's font and size settings into
        // NGUIText before the layout call.
        text = str;  // 这句代码保证了NGUIText.PrintCharacterPositions 不出错，直接调用会报错
        UpdateNGUIText();
        BetterList<Vector3> vecList = new BetterList<Vector3>();
        BetterList<int> indicList = new BetterList<int>();
        // This fills vecList with glyph positions in the label's local space and indicList with
        // the matching string indices, which every helper above uses for lookups.
        NGUIText.PrintCharacterPositions(str, vecList, indicList);
        verts = vecList;
        indices = indicList;
        }

    }
