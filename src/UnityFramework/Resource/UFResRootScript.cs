/*
 * Each frame Unity calls Update here, which passes Time.time to UFResource.Update.
 */
using UnityEngine;

namespace UnityFramework.Resource
{
    internal class UFResRootScript : MonoBehaviour
    {
        void Update()
        {
            UFResource.Update(Time.time);
        }
    }
}
