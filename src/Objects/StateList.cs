using System;
using System.Collections;
using STM.Enums;
using STM.Objects;

namespace STM
{
    /// <summary>
    /// A state: its type (name), value, operation and flags, and its child states.
    /// A list whose type is Names._Root is the root of an item's states.
    /// </summary>
    [Serializable]
    internal class StateList : IStateList, IOwnableData
    {
        private object m_Type;
        private object m_Value;
        private StateOperation m_Operation = StateOperation.None;
        private bool m_bInherit = true;
        private bool m_bOnlyInherited;
        private bool m_bSessionsInherit;
        private bool m_bOwned;
        private bool m_bLockOperation;
        private bool m_bOverrideLockOperation;
        private bool m_bVisibleToAll;
        private bool m_bMachineLevel;
        private bool m_bWeakState;
        private bool m_bModified;
        private IUser m_pCreator;
        [NonSerialized]
        private IItem m_pOwner;
        private ArrayList m_pList = new ArrayList();

        public StateList(object a_Type)
        {
            m_Type = a_Type;
        }

        /// <summary>
        /// Copies the node, without its children.
        /// </summary>
        public StateList(StateList a_pCopy)
        {
            m_Type = a_pCopy.m_Type;
            m_Value = a_pCopy.m_Value;
            m_Operation = a_pCopy.m_Operation;
            m_bInherit = a_pCopy.m_bInherit;
            m_bOnlyInherited = a_pCopy.m_bOnlyInherited;
            m_bSessionsInherit = a_pCopy.m_bSessionsInherit;
            m_bOwned = a_pCopy.m_bOwned;
            m_bLockOperation = a_pCopy.m_bLockOperation;
            m_bOverrideLockOperation = a_pCopy.m_bOverrideLockOperation;
            m_bVisibleToAll = a_pCopy.m_bVisibleToAll;
            m_bMachineLevel = a_pCopy.m_bMachineLevel;
            m_bWeakState = a_pCopy.m_bWeakState;
            m_bModified = a_pCopy.m_bModified;
            m_pCreator = a_pCopy.m_pCreator;
            m_pOwner = a_pCopy.m_pOwner;
        }

        #region Properties
        public object Type { get { return m_Type; } set { m_Type = value; } }
        public object Value { get { return m_Value; } set { m_Value = value; } }

        /// <summary>
        /// The operation; it cannot change while LockOperation is set.
        /// </summary>
        public StateOperation Operation
        {
            get { return m_Operation; }
            set
            {
                if (!m_bLockOperation)
                    m_Operation = value;
            }
        }

        public bool Inherit { get { return m_bInherit; } set { m_bInherit = value; } }
        public bool OnlyInherited { get { return m_bOnlyInherited; } set { m_bOnlyInherited = value; } }
        public bool SessionsInherit { get { return m_bSessionsInherit; } set { m_bSessionsInherit = value; } }
        public bool Owned { get { return m_bOwned; } set { m_bOwned = value; } }
        public bool LockOperation { get { return m_bLockOperation; } set { m_bLockOperation = value; } }
        public bool OverrideLockOperation { get { return m_bOverrideLockOperation; } set { m_bOverrideLockOperation = value; } }
        public bool VisibleToAll { get { return m_bVisibleToAll; } set { m_bVisibleToAll = value; } }
        public bool MachineLevel { get { return m_bMachineLevel; } set { m_bMachineLevel = value; } }
        public bool WeakState { get { return m_bWeakState; } set { m_bWeakState = value; } }
        public bool Modified { get { return m_bModified; } set { m_bModified = value; } }

        /// <summary>
        /// The user that made the state; kept without its own states.
        /// </summary>
        public IUser Creator
        {
            get { return m_pCreator; }
            set { m_pCreator = value == null ? null : value.Simple; }
        }

        public IItem Owner { get { return m_pOwner; } set { m_pOwner = value; } }
        object IOwnableData.Owner { get { return m_pOwner; } }

        public bool Root
        {
            get { return Names._Root.Equals(m_Type); }
        }

        public ArrayList List
        {
            get { return m_pList; }
        }

        public int Count
        {
            get { return m_pList.Count; }
        }
        #endregion

        #region Children
        public bool GetStateList(int a_iIndex, ref StateList a_pState)
        {
            a_pState = (a_iIndex >= 0 && a_iIndex < m_pList.Count) ? (StateList)m_pList[a_iIndex] : null;
            return a_pState != null;
        }

        public bool GetStateList(object a_Type, ref StateList a_pState)
        {
            a_pState = null;
            foreach (StateList pChild in m_pList)
            {
                if (pChild.m_Type != null && pChild.m_Type.Equals(a_Type))
                {
                    a_pState = pChild;
                    break;
                }
            }
            return a_pState != null;
        }

        /// <summary>
        /// Finds the child of the same type as the given state.
        /// </summary>
        public bool GetStateList(StateList a_pLike, ref StateList a_pState)
        {
            return GetStateList(a_pLike.m_Type, ref a_pState);
        }

        public StateList GetState(string a_strName)
        {
            StateList pState = null;
            GetStateList(a_strName, ref pState);
            return pState;
        }

        public IStateList GetStateInterface(string a_strName)
        {
            return GetState(a_strName);
        }

        public IStateList GetStateListInterface(int a_iIndex)
        {
            StateList pState = null;
            GetStateList(a_iIndex, ref pState);
            return pState;
        }

        public IStateList GetStateListInterface(object a_Type)
        {
            StateList pState = null;
            GetStateList(a_Type, ref pState);
            return pState;
        }

        public IStateList GetStateListInterfaceByValue(object a_Value)
        {
            foreach (StateList pChild in m_pList)
            {
                if (pChild.m_Value != null && pChild.m_Value.Equals(a_Value))
                    return pChild;
            }
            return null;
        }

        public object GetProperty(string a_strName)
        {
            StateList pState = GetState(a_strName);
            return pState == null ? null : pState.m_Value;
        }

        public bool GetProperty(string a_strName, ref object a_Value)
        {
            StateList pState = GetState(a_strName);
            if (pState == null)
                return false;
            a_Value = pState.m_Value;
            return true;
        }

        /// <summary>
        /// Adds one state for each property of the bag. With CreateParent a name that is a path
        /// makes its parent states too.
        /// </summary>
        public void AddPropertyBag(IPropertyBag a_pProperties)
        {
            string strName = null;
            object value = null;
            for (int i = 0; i < a_pProperties.Count; i++)
            {
                a_pProperties.Get(i, ref strName, ref value);
                StateList pParent = this;
                if (a_pProperties.CreateParent)
                {
                    int iSlash;
                    while ((iSlash = strName.IndexOf(Names._Separator)) > 0)
                    {
                        StateList pNext = pParent.GetState(strName.Substring(0, iSlash));
                        if (pNext == null)
                        {
                            pNext = new StateList(strName.Substring(0, iSlash));
                            pNext.Inherit = a_pProperties.Inherit;
                            pParent.List.Add(pNext);
                        }
                        pParent = pNext;
                        strName = strName.Substring(iSlash + 1);
                    }
                }
                StateList pState = new StateList(strName);
                pState.Value = value;
                pState.Inherit = a_pProperties.Inherit;
                pParent.List.Add(pState);
            }
        }
        #endregion

        public override string ToString()
        {
            return StateModify.GetStringRepresentation(this);
        }
    }
}
