/*
 * Keeps NGUI atlases and their runtime textures loaded according to which UI frames are open. Init
 * loads the AtlasRoot bundle, which fills a name-to-atlas dictionary and a reference count per
 * atlas, and then runs the init callback. LoadRequiredAtlas reads a frame's FrameAtlasInfo list,
 * raises each listed atlas's count and requests its colour and alpha textures. It calls back once
 * every listed atlas has both textures. UnloadRequiredAtlas lowers the counts and strips the
 * textures from atlases that reach zero. The localization atlas is handled apart:
 * SetLocalizationAtlas swaps it whole by language, and GetAtlas returns it for any name containing
 * its base name.
 */
using UnityEngine;
using System.Collections.Generic;
using JallaTor;
using JallaTor.Common;
using UnityFramework.Resource;
using System;

/// <summary>
/// NGUI atlas和texture管理类
/// </summary>
public class AtlasMgr
{
	#region fields
	/// <summary>
	/// Created lazily on the first use of Instance.
	/// </summary>
	private static AtlasMgr s_instance;

    // 已经加载的图集字典
    Dictionary<string, UIAtlas> m_atlasDic = new Dictionary<string, UIAtlas>();
    // 已经加载图集的引用数
    Dictionary<string, int> m_atlasRefCount = new Dictionary<string, int>();

    /// <summary>
    /// Init callback, run once AtlasRoot has filled both atlas dictionaries.
    /// </summary>
    private Action m_callback;

    /// <summary>
    /// Atlas for the current language; null until the first SetLocalizationAtlas load completes, so
    /// GetAtlas returns null for localization names until then.
    /// </summary>
    private UIAtlas m_localizationAtlas;

    // frame加载情况记录
    Dictionary<string, bool> m_frameReqStatusDic = new Dictionary<string, bool>();

    /// <summary>
    /// Language whose atlas was last requested; it is set before the load finishes, so a repeat
    /// request for the same language calls back at once even while that load is still pending.
    /// </summary>
    private string m_curLang = string.Empty;
    /// <summary>
    /// Base name matched by substring: any atlas name containing it is treated as the localization
    /// atlas and is skipped by frame loading.
    /// </summary>
    private string m_localizationAtlasName = "Localization1";

	#endregion

	#region properties
	public static AtlasMgr Instance
	{
		get 
		{
			if (s_instance == null)
			{
				s_instance = new AtlasMgr();
			}
			return s_instance;
		}
	}
	#endregion

    public void Init(Action initCallback)
    {
        m_callback = initCallback;

        // 加载图集配置
        LoadAtlasRoot();
    }

    public UIAtlas GetLocalizationAtlas()
    {
        return GetAtlas(m_localizationAtlasName);
    }

    public void SetLang(string lang, Action callback)
    {
        Localization.language = lang;
        AtlasMgr.Instance.SetLocalizationAtlas(Localization.language, callback);
    }

    public void SetLocalizationAtlas(string lang, Action callback)
    {
        // Repeated calls for the same language invoke the callback at once.
        if (m_curLang == lang )
        {
            if (null != callback)
            {
                callback();
            }
            return;
        }

        // Clearing the frame status below makes the next LoadRequiredAtlas for each frame run its
        // full load again instead of calling back at once.
        m_curLang = lang;

        // 清理已经加载的frame资源
        m_frameReqStatusDic.Clear();

        // The bundle name is built from the language, e.g. lang "English" requests
        // Localization1_English.bundle under ngui/.
        UFResource.ReqObject(ResPathManager.GetResPath("ngui/", "Localization1_" + lang + ".bundle"), (atlas) =>
            {
                // The new object is referenced first, then the previous atlas's object is
                // released, and only then does the field switch to the new atlas.
                UFResource.AddResourceObjRef(atlas);
                if (null != m_localizationAtlas)
                {
                    UFResource.ReleaseResourceObjRef(m_localizationAtlas.gameObject);
                }
                m_localizationAtlas = (atlas as GameObject).GetComponent<UIAtlas>();

                if (null != callback)
                {
                    callback();
                }
            });
    }

    public UIAtlas GetAtlas(string atlasName)
    {
        // This is a substring test, so names such as "Localization1" or "Localization1_xx" all
        // return the current language's atlas rather than a dictionary entry.
        if (atlasName.IndexOf(m_localizationAtlasName) >= 0)
        {
            return m_localizationAtlas;
        }
        else if (m_atlasDic.ContainsKey(atlasName))
        {
            return m_atlasDic[atlasName];
        }

        // Unknown names, and any non-localization name asked for before AtlasRoot has loaded, give
        // null.
        return null;
    }

    
    public void SetRollingAtlas(UISprite sp, bool flag)
    {
    }

    /**
    * @brief   检查指定的Frame是否已经加载
    * @param   frameName  指定的frame名字
    * @return  true      已加载
    *          false     未加载
    */
    public bool CheckFrameReqStatus(string frameName)
    {
        // True means a load was requested and not yet undone by UnloadRequiredAtlas; it does not
        // mean the textures have arrived.
        return m_frameReqStatusDic.ContainsKey(frameName) ? m_frameReqStatusDic[frameName] : false;
    }

    /**
     * @brief   加载该Frame由atlasLoadList记录的所有资源
     * @param   frameRoot   指定的frame
     * @param   callback    资源加载完成的回调
     */
    public void LoadRequiredAtlas(GameObject frameRoot, Action callback)
    {
        // Frames are keyed by GameObject name, so two frames with the same name share one status
        // entry.
        string frameName = frameRoot.name;

        // A first request marks the frame before any texture arrives.
        if (!m_frameReqStatusDic.ContainsKey(frameName))
        {
            // 该Frame第一次加载，在改Frame尚未加载完成前，再次申请该Frame
            // 根据加载记录字典的机制，会为该Frame多次加载引用，所以这里先记录一下
            m_frameReqStatusDic.Add(frameName, true);
        }
        else
        {
            // 当前为该Frame被第n次申请加载，0<n<refcount
            if (m_frameReqStatusDic[frameName])
            {
                // 资源已加载
                callback();
                // The status was already true here, so the callback runs without waiting for any
                // texture loads still pending.
                return;
            }

            // 资源尚未加载完成
            m_frameReqStatusDic[frameName] = true;
        }

        // 获取frame用到的atlas
        FrameAtlasInfo frameAtlasCfg = frameRoot.GetComponent<FrameAtlasInfo>();
        // Without FrameAtlasInfo the error is logged and the callback is not invoked, while the
        // status stays true.
        if (frameAtlasCfg == null)
        {
            Logger.LogError("FrameAtlasInfo is null, Please reExport the frame:" + frameRoot.name);
            return;
        }
        else if(frameAtlasCfg.AtlasList.Count == 0)
        {
            // 当前frame不需要任何图集
            callback();
            return;
        }


        // 加载记录，过滤重复
        Dictionary<string, int> loadDic = new Dictionary<string, int>();
        // The first pass builds loadDic with a zero counter for each atlas that will get textures.
        // Localization and unknown atlases are left out, so CheckCallback waits only on these. A
        // name listed twice makes Dictionary.Add throw.
        for (int count = 0; count < frameAtlasCfg.AtlasList.Count; count++)
        {
            string atlasName = frameAtlasCfg.AtlasList[count];
            if (atlasName.IndexOf(m_localizationAtlasName) >= 0)
            {
                continue;
            }

            if (!m_atlasDic.ContainsKey(atlasName))
            {
                Logger.LogError("Missing atlas : " + atlasName + ",please check AtlasRoot.bundle!!!");
                continue;
            }
            loadDic.Add(atlasName, 0);
        }

        // When every entry was skipped, nothing will arrive to trigger CheckCallback, so the
        // callback runs here.
        if (loadDic.Count == 0)
        {
            // 没有需要加载贴图的图集
            callback();
            return;
        }

        // 加载frame需要的图集
        for (int count = 0; count < frameAtlasCfg.AtlasList.Count; count++)
        {
            // 查询是否有指定图集
            string atlasName = frameAtlasCfg.AtlasList[count];
            if (atlasName.IndexOf(m_localizationAtlasName) >= 0)
            {
                continue;
            }

            if (!m_atlasDic.ContainsKey(atlasName))
            {
                Logger.LogError("Missing atlas : " + atlasName + ",please check AtlasRoot.bundle!!!");
                continue;
            }
            UIAtlas atlas = m_atlasDic[atlasName];

            // The count rises on each request, even when the textures are already bound;
            // UnloadRequiredAtlas lowers it once per list entry, which keeps the pair balanced
            // across repeat loads.
            ++m_atlasRefCount[atlasName];

            // 加载一张图集的贴图
            LoadAtlasTextures(atlas, frameAtlasCfg.AtlasList, loadDic, callback);
        }
    }

    /**
     * @brief   一张图集包含两张贴图(lightmask图和Alpha图),loadatlas tex(一张图集对应的两张贴图都存在，才会执行回调)
     * @param   atlas  要加载贴图的图集
     * @param   atlasList  当前frame使用到的图集列表
     * @param   loadDic  图集加载记录
     * @param   callback  回调
     */
    void LoadAtlasTextures(UIAtlas atlas, List<string> atlasList, Dictionary<string, int> loadDic, Action callback)
    {
        // Atlases without a material get one built on the two-texture shader, and the _MainTex and
        // _AlphaTex slots below are bound into it.
        if (atlas.spriteMaterial == null)
        {
            atlas.spriteMaterial = new Material(Shader.Find("Unlit/Transparent Colored Two Texture"));
        }
        
        string atlasName = atlas.name;
		// For the localization atlas the colour bundle name gets the current language appended,
		// e.g. tex_Localization1_English.bundle; the alpha bundle name below uses the bare atlas
		// name.
		if(atlasName == m_localizationAtlasName)
		{    
			atlasName = atlasName + "_" + m_curLang;
		}

        // Set when the colour handler has already fired the callback, so that the alpha handler
        // then skips CheckCallback.
        bool bCallback = false;
        UFResource.ReqTexture(ResPathManager.GetResPath("ngui/", "tex_" + atlasName + ".bundle"), (tex) =>
            {
                // The material holds one reference per bound texture, which ClearAtlas releases.
                if (atlas.spriteMaterial.GetTexture("_MainTex") != tex)
                    UFResource.AddResourceObjRef(tex);
                atlas.spriteMaterial.SetTexture("_MainTex", tex);
                // Each handler adds one to the atlas's counter; CheckCallback treats exactly 2 as
                // both textures present.
                loadDic[atlasName]++;
                bCallback = CheckCallback(atlasList, loadDic, callback);
            });

        UFResource.ReqTexture(ResPathManager.GetResPath("ngui/", "tex_" + atlas.name + "_Alpha.bundle"), (tex) => 
            {
                // Same rule as for the colour texture: a reference is added only when a different
                // texture is being bound.
                if (atlas.spriteMaterial.GetTexture("_AlphaTex") != tex)
                    UFResource.AddResourceObjRef(tex);
                loadDic[atlasName]++;
                atlas.spriteMaterial.SetTexture("_AlphaTex", tex); 
                if (!bCallback)
                    CheckCallback(atlasList, loadDic, callback);
            });
    }

    // 检查每张图集的贴图都已经加载完毕，则可以执行回调了
    bool CheckCallback(List<string> atlasList, Dictionary<string, int> loadDic, Action callback)
    {
        // The scan walks the frame's full list rather than loadDic, skipping localization and
        // unknown names as LoadRequiredAtlas did. For example, list A, B with loadDic {A:2, B:1}
        // returns false at B; when B's second texture raises it to 2, the scan passes and the
        // callback runs.
        for (int count = 0; count < atlasList.Count; count++)
        {
            string atlasName = atlasList[count];
            if (atlasName.IndexOf(m_localizationAtlasName) >= 0)
            {
                continue;
            }

            if (!m_atlasDic.ContainsKey(atlasName))
            {
                Logger.LogError("Missing atlas : " + atlasName + ",please check AtlasRoot.bundle!!!");
                continue;
            }

            if (loadDic.ContainsKey(atlasName))
            {
                // 引一张图集比如CommonAtlas,使用到两张贴图tex_CommonAtlas.bundle 和 tex_CommonAtlas_Alpha.bundle
                // 两张图集贴图均已加载，该atlas才能用
                if (loadDic[atlasName] != 2)
                {
                    return false;
                }
            }
            else
            {
                Logger.LogError("Missing atlas : " + atlasName + ",loadDic!!!");
            }
                
        }

        // True is returned only when a callback was supplied and invoked.
        if (null != callback)
        {
            callback();
            return true;
        }
        return false;
    }

    /**
    * @brief   卸载该Frame由atlasLoadList记录的所有资源
    * @param   frameRoot  指定的frame
    */
    public void UnloadRequiredAtlas(GameObject frameRoot)
    {
        // Nothing happens unless the frame's status is true, so a second unload without a reload
        // cannot lower the counts again.
        string frameName = frameRoot.name;
        if (!m_frameReqStatusDic.ContainsKey(frameName))
            return;

        if (!m_frameReqStatusDic[frameName])
            return;

        // Cleared before the counts change, so the next LoadRequiredAtlas does a full load.
        m_frameReqStatusDic[frameName] = false;

        // 获取frame用到的atlas
        FrameAtlasInfo frameAtlasCfg = frameRoot.GetComponent<FrameAtlasInfo>();
        if (frameAtlasCfg == null)
            return;

        // Each listed name that has a count entry is lowered by one.
        for (int count = 0; count < frameAtlasCfg.AtlasList.Count; count++)
        {
            string atlasName = frameAtlasCfg.AtlasList[count];

            // 查询是否有指定图集
            if (m_atlasRefCount.ContainsKey(atlasName))
            {
                --m_atlasRefCount[atlasName];
            }
        }

        //有资源需要卸载
        ClearUnusedAtlas();
    }

    /**
     * @brief   清除图集
     */
    public void ClearUnusedAtlas()
    {
        // Iterating Keys while ClearAtlas runs works because ClearAtlas never changes
        // m_atlasRefCount. CommonAtlas, LoadingAtlas and the localization atlas are never cleared
        // here, whatever their count.
        foreach (var atlasName in m_atlasRefCount.Keys)
        {
            if (atlasName == "CommonAtlas")
            {
                continue;
            }
            else if (atlasName == "LoadingAtlas")
            {
                continue;
            }
		    else if (atlasName == m_localizationAtlasName)
            {
                continue;
            }
            // Only an exact zero clears. The UIAtlas stays in m_atlasDic, so a later
            // LoadRequiredAtlas requests its textures again.
            if (m_atlasRefCount[atlasName] == 0)
            {
                ClearAtlas(atlasName);
            }
        }
    }

    /**
    * @brief   清除图集
    * @param   atlasName  图集名称
    */
    public void ClearAtlas(string atlasName)
    {
        // Releases the references taken when LoadAtlasTextures bound the textures, then unbinds
        // them, so the next load sees a different texture and takes a fresh reference.
        if (!m_atlasDic.ContainsKey(atlasName))
            return;
        UIAtlas atlas = m_atlasDic[atlasName];
        if (atlas.spriteMaterial == null)
            return;

        // 当资源被释放后，清空贴图的引用防止资源引用再次产生作用
        Texture color = atlas.spriteMaterial.GetTexture("_MainTex");
        Texture alpha = atlas.spriteMaterial.GetTexture("_AlphaTex");

        UFResource.ReleaseResourceObjRef(color);
        UFResource.ReleaseResourceObjRef(alpha);

        atlas.spriteMaterial.SetTexture("_MainTex", null);
        atlas.spriteMaterial.SetTexture("_AlphaTex", null);
    }


	#region private methods

	/**
	 * @brief   读取图集配置
	 */
	void LoadAtlasRoot()
	{
        // Each atlas in the AtlasRoot bundle is registered with count 0 before m_callback runs. A
        // repeated atlas name, or a second Init, makes Dictionary.Add throw on the existing key.
        string path = ResPathManager.GetResPath("ngui/", "AtlasRoot.bundle");
        UFResource.ReqObject(path, delegate(UnityEngine.Object obj)
        {
            AtlasRoot atlasRoot = obj as AtlasRoot;
            for (int count = 0; count < atlasRoot.AtlasList.Length; count++)
            {
                UIAtlas atlas = atlasRoot.AtlasList[count];
                m_atlasDic.Add(atlas.name, atlas);
                m_atlasRefCount.Add(atlas.name, 0);
            }

            if (m_callback != null)
            {
				m_callback();
            }
        });
	}


	public void ActivePanel(GameObject panel)
	{
		panel.SetActive(true);
	}
	
	public void DeActivePanel(GameObject panel)
	{
		panel.SetActive(false);
	}

	#endregion
}
