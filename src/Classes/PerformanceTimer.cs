/*
 * Measures elapsed time between two readings of a high-resolution counter, in seconds,
 * milliseconds or a default of a million units per second. A timer can be driven directly through
 * Start, Stop and Duration, or through static pairs (EventStart/EventEnd, StartSend/SendEnded,
 * StartProcessPacket/StopProcessPacket) that write the elapsed milliseconds to the log. Those
 * pairs depend on one static switch, PerformanceLog: while it is off the start methods return null
 * and the end methods do nothing, so callers can hand the returned value straight to the end
 * method without checking it.
 */
using System;

namespace STM
{
    class PerformanceTimer: IDisposable
    {
        /// <summary>
        /// Static, so one setting turns timing on or off for every caller at once; it starts off.
        /// </summary>
        static bool m_blPerformanceLog = false;

        /**
         * Instance data
         */
        private Int64 m_iStart;
        private Int64 m_iStop;
        /// <summary>
        /// Counter ticks per second, read once in the constructor and used as the divisor in
        /// Duration.
        /// </summary>
        private Int64 m_iFrequency;

        private void ReleaseResources() {
            
        }

        public PerformanceTimer()
        {
            // Get the frequency of the timer
            m_iFrequency = 0;
            Imports.QueryPerformanceFrequency(ref m_iFrequency);
            m_iStart = 0;
            m_iStop = 0;
        }

        public void Start()
        {
            // Get the starting position of the timer
            Imports.QueryPerformanceCounter(ref m_iStart);
        }

        public void Stop()
        {
            // Get the ending position of timer
            Imports.QueryPerformanceCounter(ref m_iStop);
        }

        /// <summary>
        /// Converts the tick difference to the chosen unit: ticks divided by ticks per second gives
        /// seconds, which are then scaled. For example start 1000, stop 4000 and a rate of
        /// 1,000,000 give 0.003 seconds, so ms returns 3, s returns 0.003 and any other format
        /// returns 3000. Stop must be read after Start, or the result is negative or left from an
        /// earlier run.
        /// </summary>
        public double Duration(TimeFormat a_TimeFormat)
        {
            double	iMultiplier = 1000000;

            switch (a_TimeFormat)
            {
                case TimeFormat.ms:
                    iMultiplier = 1000;
                    break;
                case TimeFormat.s:
                    iMultiplier = 1;
                    break;
            }

            return (double)(m_iStop - m_iStart) / (double)m_iFrequency * iMultiplier;
        }

        public double Duration()
        {
            return this.Duration(TimeFormat.ms);
        }
        
        //////////////////////////Performance log/////////////////////////////
        public static PerformanceTimer EventStart()
        {
            // With logging off no timer is created and no counter is read; the matching end method
            // accepts the null returned here.
            if (m_blPerformanceLog == false)
                return null;
            else
            {
                Int64		iTime		= 0;
                PerformanceTimer	pTimer;
                
                pTimer = new PerformanceTimer();

                Imports.QueryPerformanceCounter(ref iTime);
                pTimer.m_iStart						= iTime;

                return pTimer;
            }
        }

        public static void EventEnd(Object a_oClass, PerformanceTimer a_pTimer)
        {
            Int64	iTime		= 0;
            
            // All three conditions must hold before anything is logged, so a timer started while
            // logging was on is dropped silently if logging is turned off before this call.
            if (m_blPerformanceLog == true && a_oClass != null && a_pTimer != null)
            {
                Imports.QueryPerformanceCounter(ref iTime);
                // For accurate results the stop and start should be executed first
                a_pTimer.m_iStop						= iTime;

                // write to log
                Logger.LoggerClient.Log.LogInformation("STM",String.Format("Event handled in {0} m", a_pTimer.Duration(TimeFormat.ms)));
            }
        }

        public static PerformanceTimer StartSend()
        {
            if (m_blPerformanceLog == false)
                return null;
            else
            {
                Int64		iTime		= 0;
                PerformanceTimer	pTimer;
                
                pTimer = new PerformanceTimer();

                Imports.QueryPerformanceCounter(ref iTime);
                pTimer.m_iStart						= iTime;

                return pTimer;
            }
        }

        public static void SendEnded(Object a_oClass, PerformanceTimer a_pTimer)
        {
            Int64	iTime		= 0;
            
            if(m_blPerformanceLog == true && a_pTimer != null && a_oClass != null)
            {
                Imports.QueryPerformanceCounter(ref iTime);
                // For accurate results the stop and start should be executed first
                a_pTimer.m_iStop						= iTime;

                // write to log
                Logger.LoggerClient.Log.LogInformation("STM", String.Format("Packet constructed and sent in {0} m", a_pTimer.Duration(TimeFormat.ms)));
            }
        }

        public static PerformanceTimer StartProcessPacket()
        {
            if (m_blPerformanceLog == false)
                return null;
            else
            {
                Int64		iTime		= 0;
                PerformanceTimer	pTimer;
                
                pTimer = new PerformanceTimer();

                Imports.QueryPerformanceCounter(ref iTime);
                pTimer.m_iStart						= iTime;

                return pTimer;
            }
        }

        public static void StopProcessPacket(Object a_oClass, PerformanceTimer a_pTimer, Packet a_pPacket)
        {
            Int64	iTime		= 0;
            
            if(m_blPerformanceLog == true && a_pTimer != null && a_oClass != null)
            {
                Imports.QueryPerformanceCounter(ref iTime);
                // For accurate results the stop and start should be executed first
                a_pTimer.m_iStop						= iTime;
                
                // write to log
                Logger.LoggerClient.Log.LogInformation("STM", String.Format("Packet processed in {0} m", a_pTimer.Duration(TimeFormat.ms), a_pPacket));
            }
        }
        public static bool PerformanceLog
        {
            get
            {
                return m_blPerformanceLog;
            }
            set
            {
                m_blPerformanceLog = value;
            }
        }

        /// <summary>
        /// Dispose() calls this with true, which runs ReleaseResources; the timer's other state is
        /// plain counter values with nothing to release.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.ReleaseResources();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
