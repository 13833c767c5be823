using System;

namespace JallaTor.Common
{
    public class VersionCode
	{
		private uint m_vi0 = 0;
		private uint m_vi1 = 0;
		private uint m_vi2 = 0;
		private uint m_revisionCode = 0;

		private string m_orgStr = string.Empty;

		public VersionCode(string version)
		{
			m_orgStr = version;
			string[] items = version.Split('.');
			// Exactly four parts are required; 1.2.3 or an empty string throws.
			if(items.Length != 4) {
                Logger.LogError("Invalid parameters:" + version);
				throw new System.Exception("Invalid version:" + version);
			}
			try {
				// uint.Parse rejects negative numbers, letters and values above 4294967295; such
				// errors are logged and rethrown as a plain Exception.
				m_vi0 = uint.Parse(items[0]);
				m_vi1 = uint.Parse(items[1]);
				m_vi2 = uint.Parse(items[2]);
				m_revisionCode = uint.Parse(items[3]);
			}
			catch(System.Exception e) {
				Logger.LogError(e.ToString());
				throw new System.Exception("Invalid version:" + version);
			}
		}

		public override string ToString ()
		{
			return m_orgStr;
		}

		public string GetString()
		{
			return m_orgStr;
		}

		public static bool operator > (VersionCode v1, VersionCode v2)
		{
			if(v1.m_vi0 > v2.m_vi0) {
				return true;
			}
			else if(v1.m_vi0 < v2.m_vi0){
				return false;
			}

			if(v1.m_vi1 > v2.m_vi1) {
				return true;
			}
			else if(v1.m_vi1 < v2.m_vi1) {
				return false;
			}

			if(v1.m_vi2 > v2.m_vi2) {
				return true;
			}
			else if(v1.m_vi2 < v2.m_vi2) {
				return false;
			}

			if(v1.m_revisionCode > v2.m_revisionCode) {
				return true;
			}
			else if(v1.m_revisionCode < v2.m_revisionCode) {
				return false;
			}

			return false;
		}

		public static bool operator == (VersionCode v1, VersionCode v2)
		{
			// Fields are read directly, so both operands must be non-null, including in
			// comparisons against null.
			return v1.m_vi0 == v2.m_vi0
				&& v1.m_vi1 == v2.m_vi1
				&& v1.m_vi2 == v2.m_vi2
				&& v1.m_revisionCode == v2.m_revisionCode;
		}

		public static bool operator != (VersionCode v1, VersionCode v2)
		{
			return !(v1 == v2);
		}

		public static bool operator < (VersionCode v1, VersionCode v2)
		{
			return !(v1 > v2) && !(v1 == v2);
		}

		public static bool operator <= (VersionCode v1, VersionCode v2)
		{
			return !(v1 > v2);
		}

		public static bool operator >= (VersionCode v1, VersionCode v2)
		{
			return v1 > v2 || v1 == v2;
		}
	}
}
