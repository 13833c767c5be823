/*
 * Stores one font name string on a component, editable in the inspector.
 */
using UnityEngine;

public class NGUIRefFont : MonoBehaviour {

    public string FontName;
}
