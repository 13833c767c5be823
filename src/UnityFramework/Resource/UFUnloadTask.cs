/*
 * Unload task whose constructor stores neither argument, so ResObj stays null.
 */
namespace UnityFramework.Resource
{
    internal class UFUnloadTask : UFResourceTask
    {
        public UFUnloadTask(UFResourceObject resObj, UFResRootScript script)
        {
        }
    }
}
