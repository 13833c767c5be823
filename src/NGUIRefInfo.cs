/*
 * Tags a GameObject with a reference name and several flags. It also offers paired properties that
 * report whether the object carries a Camera or a given NGUI component, and that fetch that
 * component. The name comes either from the GameObject's own name or from a serialized field,
 * chosen by UseObjName. Every component property runs GetComponent on each access and caches
 * nothing, so an IsRef check followed by its matching getter performs two lookups.
 */
using UnityEngine;

[AddComponentMenu("NGUI_EX/NGUI Ref Tag")]
public class NGUIRefInfo : MonoBehaviour
{
    
	/// <summary>
	/// Private but serialized so the inspector can edit and save it; it is only read when
	/// UseObjName is false.
	/// </summary>
	[SerializeField]
	private string refName = string.Empty;
    public string RefName{
        get{ return UseObjName ? this.gameObject.name : refName; }
        // Writes refName even when UseObjName is true, so an assigned value stays hidden until
        // UseObjName is cleared: after setting RefName to "Confirm" on an object named Btn, it
        // still reads back Btn.
        set{ refName = value; }
    }

    public string RefScript = string.Empty;
    public bool isNode = false;
	/// <summary>
	/// Defaults to true, so a newly added tag reports the GameObject's name as RefName until this
	/// is turned off.
	/// </summary>
	public bool UseObjName = true;
	public bool RefGameObject = false;
	public int refArrayIndex =-1;   //默认值是-1

    #region Ref Camera 相机属性的属性
    public bool IsRefCamera
    {
        // Unity's overloaded null comparison treats a destroyed component as missing, so this
        // becomes false once the Camera is destroyed.
        get { return this.gameObject.GetComponent<Camera>() != null; }
    }

    public Camera RefCamera
    {
        get { return this.gameObject.GetComponent<Camera>(); }
    }
    #endregion

    #region Ref UIEventListener UIEventListener属性的属性

    public bool IsRefUIEventListener
    {
        get { return this.gameObject.GetComponent<UIEventListener>() != null; }
    }

    public UIEventListener RefUIEventListener
    {
        get { return this.gameObject.GetComponent<UIEventListener>(); }
    }

    #endregion

    #region Ref UILabel属性的属性
    public bool IsRefUILabel
    {
        get { return this.gameObject.GetComponent<UILabel>() != null; }
    }

    public UILabel RefUILabel
    {
        get { return this.gameObject.GetComponent<UILabel>(); }
    }
    #endregion

    #region Ref UIInput属性的属性
    public bool IsRefUIInput
    {
        get { return this.gameObject.GetComponent<UIInput>() != null; }
    }

    public UIInput RefUIInput
    {
        get { return this.gameObject.GetComponent<UIInput>(); }
    }
    #endregion

    #region Ref UISprite属性的属性
    public bool IsRefUISprite
    {
        get { return this.gameObject.GetComponent<UISprite>() != null; }
    }

    public UISprite RefUISprite
    {
        get { return this.gameObject.GetComponent<UISprite>(); }
    }
    #endregion

    #region Ref UITexture属性的属性
    public bool IsRefUITexture
    {
        get { return this.gameObject.GetComponent<UITexture>() != null; }
    }

    public UITexture RefUITexture
    {
        get { return this.gameObject.GetComponent<UITexture>(); }
    }
    #endregion

    #region Ref UISlider属性的属性
    public bool IsRefUISlider
    {
        get { return this.gameObject.GetComponent<UISlider>() != null; }
    }

    public UISlider RefUISlider
    {
        get { return this.gameObject.GetComponent<UISlider>(); }
    }
    #endregion

    #region Ref UIGrid属性的属性
    public bool IsRefUIGrid
    {
        get { return this.gameObject.GetComponent<UIGrid>() != null; }
    }

    public UIGrid RefUIGrid
    {
        get { return this.gameObject.GetComponent<UIGrid>(); }
    }
    #endregion

    #region Ref UIGridSort属性的属性
    public bool IsRefUIGridSort
    {
        get { return this.gameObject.GetComponent<UIGridSort>() != null; }
    }

    public UIGridSort RefUIGridSort
    {
        get { return this.gameObject.GetComponent<UIGridSort>(); }
    }
    #endregion

    #region Ref UITable属性的属性
    public bool IsRefUITable
    {
        get { return this.gameObject.GetComponent<UITable>() != null; }
    }

    public UITable RefUITable
    {
        get { return this.gameObject.GetComponent<UITable>(); }
    }
    #endregion

    #region Ref UIPopupList属性的属性
    public bool IsRefUIPopupList
    {
        get { return this.gameObject.GetComponent<UIPopupList>() != null; }
    }

    public UIPopupList RefUIPopupList
    {
        get { return this.gameObject.GetComponent<UIPopupList>(); }
    }
    #endregion
}
