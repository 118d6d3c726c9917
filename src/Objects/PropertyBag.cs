using System;
using System.Collections.Generic;
using STM.Events;

namespace STM.Objects
{
    /// <summary>
    /// Named values, in the order they were added.
    /// </summary>
    [Serializable]
    public class PropertyBag : IPropertyBag
    {
        private List<string> m_Names = new List<string>();
        private List<object> m_Values = new List<object>();
        private bool m_bInherit;
        private bool m_bCreateParent;

        public int Count { get { return m_Names.Count; } }
        public bool Inherit { get { return m_bInherit; } set { m_bInherit = value; } }

        /// <summary>
        /// True when names are paths whose parent states are made too.
        /// </summary>
        public bool CreateParent { get { return m_bCreateParent; } set { m_bCreateParent = value; } }

        public bool Get(int a_iIndex, ref string a_strName, ref object a_Value)
        {
            if (a_iIndex < 0 || a_iIndex >= m_Names.Count)
                return false;
            a_strName = m_Names[a_iIndex];
            a_Value = m_Values[a_iIndex];
            return true;
        }

        public void SetProperty(string a_strName, object a_Value)
        {
            int iIndex = m_Names.IndexOf(a_strName);
            if (iIndex < 0)
            {
                m_Names.Add(a_strName);
                m_Values.Add(a_Value);
            }
            else
                m_Values[iIndex] = a_Value;
        }

        public void Add(string a_strName, object a_Value)
        {
            SetProperty(a_strName, a_Value);
        }

        public void Add(IPropertyBag a_pProperties)
        {
            string strName = null;
            object value = null;
            for (int i = 0; a_pProperties != null && a_pProperties.Get(i, ref strName, ref value); i++)
                SetProperty(strName, value);
        }
    }
}

namespace STM
{
    using STM.Events;

    /// <summary>
    /// The local user's own properties, published as its states in every classroom.
    /// </summary>
    public interface ISTMUserPropertyBag
    {
        void Set(string a_strName, object a_Value, bool a_bHidden);
        void Remove(string a_strName);
    }

    internal class UserPropertyBag : ISTMUserPropertyBag
    {
        private List<string> m_Names = new List<string>();
        private List<object> m_Values = new List<object>();
        private List<bool> m_Hidden = new List<bool>();

        public event STMOwnPropertyChanged eventPropertyChanged;

        public int Count { get { return m_Names.Count; } }

        public bool Get(int a_iIndex, ref string a_strName, ref object a_Value)
        {
            if (a_iIndex < 0 || a_iIndex >= m_Names.Count)
                return false;
            a_strName = m_Names[a_iIndex];
            a_Value = m_Values[a_iIndex];
            return true;
        }

        public bool GetHidden(string a_strName, ref bool a_bHidden)
        {
            int iIndex = m_Names.IndexOf(a_strName);
            if (iIndex < 0)
                return false;
            a_bHidden = m_Hidden[iIndex];
            return true;
        }

        public void Set(string a_strName, object a_Value, bool a_bHidden)
        {
            int iIndex = m_Names.IndexOf(a_strName);
            if (iIndex < 0)
            {
                m_Names.Add(a_strName);
                m_Values.Add(a_Value);
                m_Hidden.Add(a_bHidden);
            }
            else
            {
                m_Values[iIndex] = a_Value;
                m_Hidden[iIndex] = a_bHidden;
            }
            if (eventPropertyChanged != null)
                eventPropertyChanged(a_strName, a_Value, a_bHidden, false);
        }

        public void Remove(string a_strName)
        {
            int iIndex = m_Names.IndexOf(a_strName);
            if (iIndex < 0)
                return;
            object value = m_Values[iIndex];
            bool bHidden = m_Hidden[iIndex];
            m_Names.RemoveAt(iIndex);
            m_Values.RemoveAt(iIndex);
            m_Hidden.RemoveAt(iIndex);
            if (eventPropertyChanged != null)
                eventPropertyChanged(a_strName, value, bHidden, true);
        }
    }
}
