/*
 * Applies whiteboard state lists through Utils.Camelot.Whiteboard. ProcessCommand treats each
 * child whose Type is an item as a destination to start or stop, then applies that child's own
 * children as properties. Any other child is applied as a property with no destination.
 * SetProperty maps _Set to setting a value and _Remove to removing it.
 */
using System;

namespace STM
{
    /// <summary>
    /// Summary description for CMCWhiteboard.
    /// </summary>
    internal class CMCWhiteboard : IDisposable
    {
        private object m_oLogger = null;

        public CMCWhiteboard(object a_oLogger)
        {
            m_oLogger = a_oLogger;
        }

        /// <summary>
        /// Always returns false, so whiteboard lists by themselves never count as handled in
        /// ProcessUserStateChanged.
        /// </summary>
        public bool ProcessCommand(STM.Objects.IClassRoom a_ClassRoom, STM.Objects.IStateList a_StateList)
        {
            // When Utils.DuplicateInstance is true, nothing is applied.
            if (Utils.DuplicateInstance == true)
                return false;

            STM.Objects.IItem pDest;
            STM.Objects.IStateList pSubList;

            for (int i=0; i<a_StateList.Count; i++)
            {
                // Start, Stop.. Set.., Remove..
                pSubList = a_StateList.GetStateListInterface(i);
                pDest = pSubList.Type as STM.Objects.IItem;
                // A Type that is not an item marks a property child rather than a destination, and
                // it is applied with a null destination.
                if (pDest != null)
                {
                    // Operations other than _Set and _Stop neither start nor stop the whiteboard,
                    // but the child's properties are still applied.
                    switch (pSubList.Operation)
                    {
                        case Enums.StateOperation._Set:
                            Utils.Camelot.Whiteboard.WhiteboardStart(a_ClassRoom, pDest);
                            break;
                        case Enums.StateOperation._Stop:
                            Utils.Camelot.Whiteboard.WhiteboardStop(a_ClassRoom, pDest);
                            break;
                    }

                    // Example: item D with operation _Set and one child (color, _Set, red) gives
                    // WhiteboardStart(D), then WhiteboardSetProperty(D, color, red).
                    if (pSubList.Count > 0)
                        SetProperties(a_ClassRoom, pDest, pSubList);
                }
                else
                    SetProperty(a_ClassRoom, null, pSubList);
            }

            return false;
        }

        private void SetProperties(STM.Objects.IClassRoom a_ClassRoom, STM.Objects.IItem a_Dest, STM.Objects.IStateList a_StateList)
        {
            for (int i = 0; i < a_StateList.Count; i++)
            {
                STM.Objects.IStateList pSubList = a_StateList.GetStateListInterface(i);
                SetProperty(a_ClassRoom, a_Dest, pSubList);
            }
        }

        private void SetProperty(STM.Objects.IClassRoom a_ClassRoom, STM.Objects.IItem a_Dest, STM.Objects.IStateList a_StateList)
        {
            // Any operation besides _Set and _Remove is ignored.
            switch (a_StateList.Operation)
            {
                case Enums.StateOperation._Set:
                    Utils.Camelot.Whiteboard.WhiteboardSetProperty(a_ClassRoom, a_Dest, a_StateList.Type, a_StateList.Value);
                    break;
                case Enums.StateOperation._Remove:
                    Utils.Camelot.Whiteboard.WhiteboardRemoveProperty(a_ClassRoom, a_Dest, a_StateList.Type);
                    break;
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
                return;
        }
        public void Dispose()
        {

            this.Dispose(true);
            GC.SuppressFinalize(this);
        }


    }
}
