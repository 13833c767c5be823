/*
 * Shows the health bar for a set time: Show reports the percentage through ScaleTo, resets both
 * sprites to white, activates the object and starts a countdown. Update hides the object when the
 * countdown ends. A length of zero or less leaves the bar shown with no auto-hide.
 */
using System;
using UnityEngine;

public class LifeBar: MonoBehaviour
{
	public tk2dTiledSprite Red;
	public tk2dSlicedSprite Green;

	// 血量百分比变化
	public Action<float> ScaleTo;

	private float m_HideTime = 0.0f;
	private Color m_RedColor = Color.white;
	private Color m_GreenColor = Color.white;

	// 先直接设上 仅仅是实现竞技场逻辑的时候需要
	// 参赛奖也得演示战斗 不做弄虚作假
	public void Show(float percent, float showTimeLen)
	{
		if (ScaleTo != null)
			ScaleTo(percent);

		this.m_RedColor 		= Color.white;
		this.m_GreenColor 	= Color.white;
		
		Red.color 	= Color.white;
		Green.color	= Color.white;

		gameObject.SetActive(true);
		this.m_HideTime = showTimeLen;
	}

	public void Update()
	{
		if (this.m_HideTime <= 0)
			return;

		this.m_HideTime = this.m_HideTime - Time.deltaTime;
		if (this.m_HideTime <= 0)
			gameObject.SetActive(false);
	}
}
