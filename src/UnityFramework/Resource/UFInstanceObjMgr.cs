/*
 * Internal class with no members.
 */
using UnityEngine;

namespace UnityFramework.Resource
{
	internal class UFInstanceObjMgr
	{
	}
}
