/*
 * Declares an unload manager class that has no members.
 */
using UnityEngine;

namespace UnityFramework.Resource
{
    class UFUnloadMgr
    {
    }
}
