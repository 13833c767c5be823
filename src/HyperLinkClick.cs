/*
 * Turns a click on an NGUI label into a callback that carries the URL of the link under the
 * pointer.
 */
using System;
using UnityEngine;

public class HyperLinkClick : MonoBehaviour
    {

    public System.Action<string> onClick;

    /// <summary>
    /// NGUI's UICamera sends OnClick to the object whose collider was clicked. The UILabel must be
    /// on this same GameObject.
    /// </summary>
    private void OnClick()
    {
        UILabel lab = base.GetComponent<UILabel>();
        // UICamera.lastWorldPosition is the world-space hit point of that click, so the lookup
        // finds the link text actually touched.
        string url = lab.GetUrlAtPosition((UICamera.lastWorldPosition));

        // Clicks on plain text give no URL and are ignored, so neither the callback nor the log
        // runs.
        if (!string.IsNullOrEmpty(url)) 
        {
            if (onClick != null)
                onClick(url);

            Debug.Log("Clicked on: " + url);
        }
    }

}
