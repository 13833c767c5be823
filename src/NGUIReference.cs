/*
 * Holds serialized Unity object arrays and links to other NGUIReference components; ArrayObjs and
 * ArrayRefs wrap inner arrays because Unity cannot serialize nested arrays directly.
 */
using UnityEngine;
using System;

[Serializable]
public class ArrayObjs{
    public UnityEngine.Object[] objs;
    
    public ArrayObjs(UnityEngine.Object[] objs){
        // Keeps the caller's array itself, not a copy.
        this.objs = objs;
    }
}

[Serializable]
public class ArrayRefs{
    public NGUIReference[] refs;

    public ArrayRefs(NGUIReference[] refs)
    {
        this.refs = refs;
    }
}

public class NGUIReference : MonoBehaviour
{
    public UnityEngine.Object[] objs;

    /// <summary>
    /// 二维数组的游戏对象
    /// </summary>
    public ArrayObjs[] arrayObjs;

	
    public NGUIReference[] refs;
	
    public ArrayRefs[] arrayRefs;

}
