/*
 * Keeps one shared registry of loaded fonts, keyed by asset name, and a second registry of
 * per-font "rolling" materials that can be put onto labels. Init loads a built-in common font at
 * once, stores the completion callback, then requests the listed fonts asynchronously. Each loaded
 * asset is registered and counted, and the callback fires when the count reaches the number
 * requested. GetFont and SetFontScrolling read the registries, so they see only fonts whose loads
 * have finished.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using JallaTor;
using UnityFramework.Resource;
using JallaTor.Common;

using Object = UnityEngine.Object;

public class FontMgr
{
    private static FontMgr s_instance;
    public static FontMgr Instance
    {
        get
        {
            // Created lazily on first access and reused afterwards.
            if (s_instance == null)
                s_instance = new FontMgr();
            return s_instance;
        }
    }

    public static Material GunEffectMat;

    /// <summary>
    /// Values are either a Font or a UIFont component, and the rolling-material methods tell them
    /// apart by type.
    /// </summary>
    private Dictionary<string, Object> m_fontDic = new Dictionary<string, Object>();
    private Dictionary<string, Material> m_rollingFontMatDic = new Dictionary<string, Material>();

    private int m_toDoCount = 0;
    private int m_loadedCount = 0;

    private Font m_commonFont = null;

    private Action m_callback;
    public void Init(List<string> fonts, Action initCallback)
    {
        var fontPath = "CommonUI/Font/CommonFont";
        m_commonFont = Resources.Load<Font>(fontPath);
        // A missing common font is only logged, and Init still goes on to load the listed fonts.
        if (m_commonFont)
            m_fontDic.Add(m_commonFont.name, m_commonFont);
        else
            Debug.LogError("####### cannot load commonFont, path=" + fontPath);

        m_callback = initCallback;
        LoadFont(fonts);
    }

    public Object GetFont(string name)
    {
        if (m_fontDic.ContainsKey(name))
            return m_fontDic[name];
        return null;
    }

    public void SetFontScrolling(UILabel label, bool scrolling)
    {
        if (scrolling)
        {
            // Rolling materials are keyed by font name, so a font without one leaves the label's
            // material unchanged.
            var name = label.ambigiousFont.name;
            if(!m_rollingFontMatDic.ContainsKey(name))
                return;
            label.material = m_rollingFontMatDic[name];
        }
        else
        {
            label.material = null;
        }
    }

    private void LoadFont(List<string> fonts)
    {
        OnReqObjectCallback onFontLoaded = null;
        JallaTor.Common.Logger.LogMsg("start load font!");
        // With an empty list the callback never runs, since the count check happens only inside a
        // completed load.
        m_toDoCount = fonts.Count;
        foreach (var font in fonts)
        {
            var resName = ResPathManager.GetResPath("font/", font);
            // One delegate is built on the first iteration and shared by every request, so all
            // loads update the same counters.
            if (onFontLoaded == null)
                onFontLoaded = delegate(Object obj)
                {
                    UFResource.AddResourceObjRef(obj);
                    var name = obj.name;
                    // A name already registered, such as the common font, is not replaced, but the
                    // load still counts toward completion.
                    if (!m_fontDic.ContainsKey(name))
                    {
                        if (obj is Font)
                            m_fontDic.Add(name, obj as Font);
                        else
                            m_fontDic.Add(name, (obj as GameObject).GetComponent<UIFont>());
                    }

                    m_loadedCount ++ ;
                    // Example: with three fonts requested, the callback runs on the third
                    // completed load, in whatever order they arrive.
                    if (m_loadedCount == m_toDoCount && m_callback != null)
                    {
                        m_callback();
                    }
                };
            UFResource.ReqObject(resName, onFontLoaded);
        }
    }

    private void CreateRollingFontMat(Material mat, Texture maskTex)
    {
        foreach (var obj in m_fontDic.Values)
        {
            if (obj is Font)
            {
                // Each font gets its own copy of the template, so setting textures changes neither
                // the template nor other fonts' materials.
                var new_mat = UnityEngine.Object.Instantiate(mat) as Material;
                new_mat.mainTexture = (obj as Font).material.mainTexture;
                new_mat.SetTexture("_MaskTex", maskTex);
                // Dictionary.Add throws if a material with that name is already present, for
                // example when this runs a second time.
                m_rollingFontMatDic.Add(obj.name, new_mat);
            }
        }
    }

    private void CreateRollingNGUIFontMat(Material mat, Texture maskTex)
    {
        foreach (var obj in m_fontDic.Values)
        {
            if (obj is Font == false)
            {
                var new_mat = UnityEngine.Object.Instantiate(mat) as Material;
                // Every non-Font entry in the registry is a UIFont, as stored by LoadFont.
                var uifont = obj as UIFont;
                new_mat.mainTexture = uifont.material.mainTexture;
                new_mat.SetTexture("_MaskTex", maskTex);
                m_rollingFontMatDic.Add(obj.name, new_mat);
            }
        }
    }

}
