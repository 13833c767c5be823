/*
 * Exposes an inspector-editable GameObject array on a component; it has no behaviour.
 */
using UnityEngine;

public class NGUIGameObjectReference : MonoBehaviour {

    public GameObject[] objs;
}
