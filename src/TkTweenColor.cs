/*
 * Fades the alpha of this object's text mesh from From to To over TimeLen seconds after waiting
 * Delay seconds. Each enable restarts the timer and resets the text to opaque white, and updates
 * stop once the delay and fade have both elapsed.
 */
using UnityEngine;

public class TkTweenColor : MonoBehaviour
{
	public float Delay;
	public float TimeLen;
	
	public float From;
	public float To;

	private float ElapseTimeLen;
	private tk2dTextMesh tk2dText;

	void OnEnable()
	{
		ElapseTimeLen = 0;
		tk2dText = gameObject.GetComponent<tk2dTextMesh>();
		tk2dText.color = Color.white;
		tk2dText.Commit();
	}

	// Update is called once per frame
	void Update () 
	{
		if (this.ElapseTimeLen > this.TimeLen + this.Delay)
			return;

		this.ElapseTimeLen += Time.deltaTime;

		if (this.ElapseTimeLen < this.Delay)
			return;

		// With From 1, To 0, Delay 0.5 and TimeLen 1, an elapsed time of 1.0 gives progress 0.5
		// and alpha 0.5, and the clamp holds alpha at To after the fade ends.
		float alpha 	= this.From + (this.To - this.From) * Mathf.Clamp01((this.ElapseTimeLen - this.Delay) / this.TimeLen);

		tk2dText.color = new Color(1, 1, 1, alpha);
		tk2dText.Commit();
	}
}
