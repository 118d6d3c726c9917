using System;
using System.Reflection;
using STM.Events;

namespace STM
{
    [Serializable]
    class VersionInfo : IVersionInfo, IDisposable
    {
        private int m_iBuild;
        private int m_iMajor;
        private int m_iMinor;

        public VersionInfo()
        {
            Get();
        }

        virtual protected void Dispose(bool disposing)
        {
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        public override bool Equals(object a_pCompareVersion)
        {
            if (a_pCompareVersion == null)
            {
                return false;
            }
            else if (a_pCompareVersion.GetType() != typeof(VersionInfo))
            {
                return false;
            }

            VersionInfo l_pVersionInfo = a_pCompareVersion as VersionInfo;

            if (l_pVersionInfo.Build == Build
                && l_pVersionInfo.Major == Major
                && l_pVersionInfo.Minor == Minor)
            {
                return true;
            }

            return false;
        }

        public override int GetHashCode()
        {
            return Minor + (Major + Build * 10) * 10;
        }

        public void Get()
        {
            m_iBuild = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.Build;
            m_iMajor = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.Major;
            m_iMinor = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.Minor;
        }

#region IVersionInfo members
        public virtual int Build
        {
            get
            {
                return m_iBuild;
            }
        }

        public virtual int Minor
        {
            get
            {
                return m_iMinor;
            }
        }

        public virtual int Major
        {
            get
            {
                return m_iMajor;
            }
        }
#endregion IVersionInfo members

    }
}
