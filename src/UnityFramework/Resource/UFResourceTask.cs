/*
 * Base for resource tasks: it holds the resource object and root script that Init binds and DeInit
 * clears. UFDeCompressTask extends DeInit and calls this base version last.
 */
namespace UnityFramework.Resource
{
    internal class UFResourceTask
    {
        protected UFResourceObject m_resObj;
        protected UFResRootScript m_script;

        internal virtual void Init(UFResourceObject resObj, UFResRootScript script)
        {
            m_resObj = resObj;
            m_script = script;
        }

        internal virtual void DeInit()
        {
            m_resObj = null;
            m_script = null;
        }

        internal UFResourceObject ResObj
        {
            get { return m_resObj; }
        }
    }
}
