/*
 * Turns a list of audio state entries into calls on the Audio API, and looks up the audio
 * addresses between pairs of items. ProcessCommand passes each child list of its input, other than
 * those typed "SoundCard", to ApplyAudioState. ApplyAudioState uses the child's Type as the stream
 * address, pushes inherited properties to that address, and then starts the stream, applies the
 * properties, or stops the stream, depending on the child's Operation. The static GetAddress and
 * GetAddresses read an item's _Audio sub-list, where each entry's Type holds an address. Dispose
 * calls ReleaseResources, whose body is empty.
 */
using STM.Objects;
using System.Collections.Generic;
using STM.Enums;
using System;
using static STM.Utils.Camelot;
using Logger;

namespace STM
{
    /// <summary>
    /// The main Audio object of the SYNEVEL ScreenTransferManager
    /// </summary>
    class CMCAudio : IDisposable
    {
        /// <summary>
        /// Sets the reference to the central logger
        /// </summary>
        /// <param name="a_oLogger">The central logger object</param>
        public CMCAudio(object a_oLogger)
        {
            m_oLogger = a_oLogger;
        }

        private object m_oLogger;

        private void ReleaseResources()
        {}

        /// <summary>
        /// Processes the STM commands
        /// </summary>
        /// <param name="a_pStateList">Full StateList for this owner object</param>
        public bool ProcessCommand(IStateList a_pStateList )
        {
            // Children are visited by index; the if guard around the do-while means a Count of
            // zero runs no iteration.
            int i = 0,
                Count = a_pStateList.Count;

            if (i < Count)
            {
                do
                {
                    IStateList l_pStateList = a_pStateList.GetStateListInterface(i);
                    // Type is compared with object.Equals, so a child whose Type is null throws
                    // here instead of being skipped.
                    if (!l_pStateList.Type.Equals("SoundCard"))
                    {
                        ApplyAudioState(l_pStateList);
                    }
                    ++i;
                }
                while (i < Count);
            }
            return false;
        }

        /// <summary>
        /// Determines the incoming/outgoing audio addresses of the provided pair
        /// </summary>
        /// <param name="a_pFrom">From item (Output device)</param>
        /// <param name="a_pTo">To item (Input device)</param>
        /// <param name="a_strAddressFrom">Outgoing address</param>
        /// <param name="a_strAddressTo">Incoming address</param>
        /// <param name="a_Operation">The operation (start/end/apply)</param>
        /// <param name="a_AudioMode">MC/SIP operation?</param>
        /// <returns>True on success</returns>
        public static bool GetAddress(IItem a_pFrom, IItem a_pTo, ref string a_strAddressFrom, ref string a_strAddressTo, StateOperation a_Operation, AudioMode a_AudioMode)
        {
            // Each lookup step that finds nothing returns false; on success the addresses come
            // from the Type of the matching entry.
            IStateList l_pStateList;
            IStateList l_pStateList2;

            if (a_pFrom.StateListInterface == null)
            {
                return false;
            }

            l_pStateList2 = a_pFrom.StateListInterface.GetStateListInterface(Names._Audio);

            if (l_pStateList2 == null)
            {
                return false;
            }

            // Selects the entry in the sender's _Audio list whose value matches the receiver item.
            l_pStateList = l_pStateList2.GetStateListInterfaceByValue(a_pTo);
            if (l_pStateList == null)
            {
                return false;
            }

            object l_oType;
            l_oType = l_pStateList.Type;
            if (l_oType == null)
            {
                return false;
            }

            // Any AudioMode value not handled below falls through to return true with both ref
            // strings unchanged.
            switch (a_AudioMode)
            {
                case AudioMode.Multicast:
                    {
                        // With "as", a Type that is not a string gives null addresses while the
                        // method still returns true.
                        string l_strTmp = l_oType as string;
                        a_strAddressFrom = l_strTmp;
                        a_strAddressTo = l_strTmp;

                        break;
                    }
                case AudioMode.Unicast:
                    {
                        // a_strAddressTo is assigned before the reverse lookup, so a later false
                        // return leaves it already overwritten.
                        a_strAddressTo = l_oType as string;

                        if (a_pTo.StateListInterface == null)
                        {
                            return false;
                        }

                        // Unicast needs the reverse direction: the receiver's _Audio entry that
                        // refers back to the sender supplies the sending address.
                        l_pStateList2 = a_pTo.StateListInterface.GetStateListInterface(Names._Audio);
                        if (l_pStateList2 == null)
                        {
                            return false;
                        }

                        l_pStateList = l_pStateList2.GetStateListInterfaceByValue(a_pFrom);
                        if (l_pStateList == null)
                        {
                            return false;
                        }

                        l_oType = l_pStateList.Type;
                        if (l_oType == null)
                        {
                            return false;
                        }

                        a_strAddressFrom = l_oType as string;

                        break;
                    }
                case AudioMode.SIP:
                        {
                            string l_strTmp = l_oType as string;
                            a_strAddressFrom = l_strTmp;
                            a_strAddressTo = l_strTmp;
                            break;
                        }
            };

            return true;
        }

        /// <summary>
        /// In case of audio, each IStateObject can have multiple addresses.
        /// For instance: a Master can have additional IP addresses for extra audio streams.
        /// </summary>
        /// <param name="a_pFrom">Outgoing</param>
        /// <param name="a_pTo">Incoming</param>
        public static List<string> GetAddresses(IItem a_pFrom, IItem a_pTo)
        {

            // Null means the item has no state list or no _Audio sub-list, while an empty list
            // means no entry matched.
            var b = true;

            if (a_pFrom.StateListInterface == null)
            {
                return null;
            }

            IStateList l_pStateList;
            l_pStateList = a_pFrom.StateListInterface.GetStateListInterface(Names._Audio);

            if (l_pStateList == null)
            {
                return null;
            }

            string l_strType;
            List<string> l_pList = new List<string>();

            var l_oCount = l_pStateList.Count;

            var i = 0;
            if (i < l_oCount)
            {
                do
                {
                    // ToString throws if an entry's Type is null, which stops the whole scan.
                    l_strType = l_pStateList.GetStateListInterface(i).Type.ToString();

                    // Check if this is an IP address
                    if (l_strType.Contains(".") == b)
                    {
                        l_pList.Add(l_strType);
                    }

                    ++i;
                }
                while (i < l_oCount);
            }

            return l_pList;
        }

        /// <summary>
        /// Processes this audio stateList
        /// </summary>
        /// <param name="a_pStateList">The statelist in this instance contains audio commands (e.g. a SYNEVEL recorder list)</param>
        /// <returns>True on success</returns>
        bool ApplyAudioState(IStateList a_pStateList)
        {
            // The explicit cast throws InvalidCastException for a Type that is not a string, while
            // a null Type gives a null address.
            string l_strAddress = (string)(a_pStateList.Type);

            var l_oCount = a_pStateList.Count;
            var k = 0;

            if (k < l_oCount)
            {
                do
                {
                    IStateList l_iState = a_pStateList.GetStateListInterface(k);
                    // Only child entries flagged Inherit are forwarded, and those whose own
                    // Operation is End are skipped.
                    if (l_iState.Inherit)
                    {
                        if (l_iState.Operation != StateOperation.End)
                        {
                            if (l_iState.Value != null)
                            {
                                Logger.LoggerClient.Log.LogInformation("STM", "SetAudioProperty" + l_iState.Type.ToString() + l_iState.Value.ToString());
                            }
                            else
                            {
                                Logger.LoggerClient.Log.LogInformation("STM", "SetAudioProperty" + l_iState.Type.ToString());
                            }

                            // Properties are set before the switch below, so StartAudio and
                            // ApplyAudioProperties run after every forwarded property for this
                            // address has been set.
                            Audio.SetAudioProperty(l_strAddress, l_iState.Type, l_iState.Value);
                        }
                    }
                    ++k;
                }
                while (k < l_oCount);
            }

            // Start and Apply are handled here, End is handled separately below, and any other
            // operation leaves the stream untouched after the properties are set.
            switch (a_pStateList.Operation)
            {
                case StateOperation.Start:
                    Logger.LoggerClient.Log.LogInformation("STM", "Start audio" + l_strAddress);
                    Audio.StartAudio(l_strAddress);
                    break;

                case StateOperation.Apply:
                    // Unlike StartAudio and StopAudio, this call takes no address.
                    Audio.ApplyAudioProperties();
                    break;
            }

            if (a_pStateList.Operation == StateOperation.End)
            {
                Logger.LoggerClient.Log.LogInformation("STM", "End audio" + l_strAddress);
                // The stream is stopped by the same address string that was used to start it.
                Audio.StopAudio(l_strAddress);
            }

            return false;
        }

        /// <summary>
        /// When a_bDisposing is true the call came from Dispose(), and only then is
        /// ReleaseResources called.
        /// </summary>
        protected virtual void Dispose(bool a_bDisposing)
        {
            if (a_bDisposing)
            {
                ReleaseResources();
            }

        }

        /// <summary>
        /// Runs the disposing path and then tells the garbage collector not to finalize this
        /// object.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

    }
}
