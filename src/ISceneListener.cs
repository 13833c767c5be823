/*
 * Forwards Unity's mouse callbacks on this object's collider to optional delegates, passing the
 * object and, for hover and press, an on/off flag. Each delegate is skipped when unset. The
 * press-down report is delayed to the end of the frame, but release, drag, enter, exit and over
 * are reported at once.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class ISceneListener : MonoBehaviour
{
	public delegate void BoolDelegate(GameObject go, bool state);
	public delegate void VoidDelegate(GameObject go);

	public BoolDelegate onHover = null;   // 鼠标悬停 bool 是否启动
	public VoidDelegate onOver = null;    // 持续悬停
	public BoolDelegate onPress = null;   // bool 是否按下 鼠标进入  
	public VoidDelegate onDrag = null;    // 拥有 OnPress 则可以拖拽出去

  IEnumerator OnMouseDown()
	{
		yield return new WaitForEndOfFrame();

		if (this.onPress != null)
			this.onPress(gameObject, true);
	}
	
	void OnMouseUp()
	{
		if (this.onPress != null)
			this.onPress(gameObject, false);
	}

	void OnMouseDrag()
	{
		if (this.onDrag != null)
			this.onDrag(gameObject);
	}

	void OnMouseEnter()
	{
		if (this.onHover != null)
			this.onHover(gameObject, true);
	}

	void OnMouseExit()
	{
		if (this.onHover != null)
			this.onHover(gameObject, false);
	}

	void OnMouseOver()
	{
		if (this.onOver != null)
			this.onOver(gameObject);
	}


}
