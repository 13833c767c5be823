using System;
using UnityEngine;

namespace UnityFramework.Resource
{
    // 配置文件
    internal class UFResourceConfig
    {
        // 是否打印debug
        public bool IsDebugLog = true;

        // 资源存储基础地址
        protected string m_resBasePath = string.Empty;

		// des密钥
		public string DESKey = "test";

        // 资源存储类型
        public ResourceStreamType StreamType;

		// 自动清理资源池
		public bool AutoClearResourcePool;
		// 自动清理资源池的时间阈
		public float ClearResourcePoolTimePeriod = 300f;
		// 资源池中的资源超时时间阈如果是持有资源，那么引用的资源一定是有效的
		public float ResourceObjectToBeClearedThreshholdTime = 300f;

		// 资源的主版本号
		public string Version = "0.0.1";
		// 资源的分版本号，精确到时分秒-》就可以精确到分
		public int VersionCode = 1;
    }
}
