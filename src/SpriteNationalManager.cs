/*
 * Adjusts a UISprite's local position and size to the current language. Start finds the first
 * Version entry equal to Localization.language after trimming, then applies the TransInfo entry at
 * the same index: x and y set the position, z and w the width and height. A context-menu command
 * copies the object's current position into TransInfo and logs when Version holds duplicates.
 */
using UnityEngine;

public class SpriteNationalManager : MonoBehaviour
{
	[SerializeField]
	string[] Version = new string[]
		{"Chinese"};

	[SerializeField]
	Vector4[] TransInfo = new Vector4[]
		{new Vector4(0,0,100,100)};


	void Start()
	{
		int index = -1;
		for (int i = 0; i != Version.Length; ++i)
		{
			if (0 == Version[i].Trim().CompareTo(Localization.language))
			{
				index = i;
				break;
			}
		}
		
		if (-1 != index && TransInfo.Length > index)
		{
			UISprite sprite = GetComponent<UISprite>();
			if (null != sprite)
			{
				sprite.transform.localPosition = new Vector2(TransInfo[index].x, TransInfo[index].y);
				sprite.SetDimensions((int)TransInfo[index].z, (int)TransInfo[index].w);
			}
		}
	}

	[ContextMenu("ReAdjustPosition")]
	void ReTranstorm()
	{
		int i;
		if (null != transform)
		{
			if (0 == TransInfo.Length && 0 == Version.Length)
			{
				Version = new string[]{"Chinese"};
				TransInfo = new Vector4[]{new Vector4(transform.localPosition.x, transform.localPosition.y, 100, 100)};
			}
			else if (Version.Length != TransInfo.Length)
			{
				// When the arrays differ in length, TransInfo is rebuilt to match Version, and
				// every size is reset to 100x100.
				TransInfo = new Vector4[Version.Length];
				for (i = 0; i != Version.Length; ++i)
				{
					TransInfo[i] = new Vector4(transform.localPosition.x, transform.localPosition.y, 100, 100);
				}
			}
			else
			{
				for (i = 0; i != TransInfo.Length; ++i)
				{
					TransInfo[i].x = transform.localPosition.x;
					TransInfo[i].y = transform.localPosition.y;
				}
			}
		}

		for (i = 0; i != Version.Length; ++i)
		{
			for (int j = i + 1; j != Version.Length; ++j)
			{
				if (0 == Version[i].CompareTo(Version[j]))
				{
					Debug.LogError("Same Version has existed!!!\n" + Version[i]);
					return;
				}
			}
		}
	}
}
