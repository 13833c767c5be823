/*
 * Holds editor-assigned GameObject references, including the life bar object, and has no behavior
 * of its own.
 */
using UnityEngine;

public class MapHpRoot : MonoBehaviour
{
	public GameObject HpAddObj;
	public GameObject HpMinObj;
	public GameObject CrtObj;
	public GameObject RctObj;
	public GameObject DdgObj;
	public GameObject HitObj;

	public GameObject LifeBarObj;
}
