/*
 * Holds one current VersionCode, null until assigned, through a plain get and set property.
 */
using JallaTor.Common;

namespace JallaTor.Data
{
	/// <summary>
	/// app版本信息
	/// </summary>
	public class AppVersionInfo
	{
		private VersionCode m_currentVersion = null;
		
		public VersionCode CurrentVersion 
		{
			get {
				return m_currentVersion;
			}
			set {
				m_currentVersion = value;
			}
		}
	}
}
