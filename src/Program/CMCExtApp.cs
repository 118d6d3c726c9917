/*
 * Turns ExternalApp state lists into start, stop and property calls on Utils.Camelot.ExtApp.
 * ProcessCommand walks two levels, utility then destination, and calls Start once per destination
 * with the utility Type converted to an integer. Start decides between starting and stopping, then
 * gathers the destination's set properties into one table for a single properties call.
 */
using System;
using System.Collections;

namespace STM
{
    /// <summary>
    /// Summary description for CMCExtApp.
    /// </summary>
    internal class CMCExtApp : IDisposable
    {
        private object m_oLogger = null;

        public CMCExtApp(object a_oLogger)
        {
            m_oLogger = a_oLogger;
        }

        /// <summary>
        /// Applies ExternalApp/(utility)/(destination) states: start, stop and properties.
        /// </summary>
        public bool ProcessCommand(STM.Objects.IClassRoom a_ClassRoom, STM.Objects.IStateList a_StateList)
        {
            // The outer Type must convert to an integer; if Convert.ToInt32 throws, the remaining
            // destinations are skipped and the exception goes to the caller.
            for (int i = 0; i < a_StateList.Count; i++)
            {
                STM.Objects.IStateList pUtil = a_StateList.GetStateListInterface(i);
                for (int j = 0; j < pUtil.Count; j++)
                {
                    STM.Objects.IStateList pDestination = pUtil.GetStateListInterface(j);
                    Start(Convert.ToInt32(pUtil.Type), a_ClassRoom, pDestination.Type, pDestination.Operation, pDestination);
                }
            }
            // Returns true once the loops finish, even when no destination was found.
            return true;
        }

        private void Start(int a_Util, STM.Objects.IClassRoom a_ClassRoom, object a_Destination, Enums.StateOperation a_Operation, STM.Objects.IStateList a_Properties)
        {
            // _StartTime State가 온 경우
            if (a_Properties.Count != 0 &&
                a_Properties.GetStateInterface(Names.ExternalApp._StartTime) != null &&
                a_Properties.GetStateInterface(Names.ExternalApp._StartTime).Operation == Enums.StateOperation._Set || a_Operation == Enums.StateOperation._Set)
            {
                // Reached when a _StartTime state with operation _Set is present or the
                // destination's own operation is _Set, because || binds looser than the && chain.
                // A start therefore wins over _Stop.
                Utils.Camelot.ExtApp.ExternalAppStart(a_Util, a_ClassRoom, a_Destination);
            }
            else if (a_Operation == Enums.StateOperation._Stop)
            {
                Utils.Camelot.ExtApp.ExternalAppStop(a_Util, a_ClassRoom, a_Destination);
            }

            if (a_Properties.Count != 0)
            {
                bool bRet = false;

                // Collects each _Set child except _StartTime, keyed by its Type; a later child
                // with the same Type overwrites the earlier value.
                Hashtable ht = new Hashtable();
                for (int i = 0; i < a_Properties.Count; i++)
                {
                    if (a_Properties.GetStateListInterface(i).Operation == Enums.StateOperation._Set && a_Properties.GetStateListInterface(i).Type.Equals(Names.ExternalApp._StartTime) != true)
                    {
                        ht[a_Properties.GetStateListInterface(i).Type] = a_Properties.GetStateListInterface(i).Value;
                        bRet = true;
                    }
                }
                // ExternalAppProperties is called only when at least one property was collected.
                if (bRet == true)
                {
                    Utils.Camelot.ExtApp.ExternalAppProperties(a_Util, a_ClassRoom, a_Destination, ht);
                }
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
