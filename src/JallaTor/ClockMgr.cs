using System;
using PureMVC.Patterns;

namespace JallaTor
{
    /// <summary>
    /// Use DateTime use long record time
    /// </summary> 
    public class ClockMgr
    {
        /// <summary>
        /// Milliseconds between syncs; NeedSync turns true once this much unscaled time has passed
        /// since the last reset.
        /// </summary>
        const long SYNC_MS = 10000;

        long _localSysTick = 0;
        long _localUtcMs = 0;

        int _timeZone = 8;       
        long _syncMs = SYNC_MS;

        // time reset
        float _lastResetTime = 0;
        long _lastResetUtcMs = 0;
        long _lastResetLocalTick = 0;

        /// <summary>
        /// Starts from the device UTC clock shifted to the zone, as ResetSysTimeByUTC keeps it.
        /// </summary>
        public ClockMgr()
        {
            _lastResetLocalTick = DateTime.UtcNow.Ticks + ZoneOffset;
            _localSysTick = _lastResetLocalTick;
            _lastResetUtcMs = GetUtcMsByDateTime(new DateTime(_localSysTick, DateTimeKind.Utc));
            _localUtcMs = _lastResetUtcMs;
            _lastResetTime = UnityEngine.Time.unscaledTime;
        }

        public void Shutdown()
        {

        }

        /// <summary>
        /// Set timezone, use china utc : 8
        /// </summary>
        public void SetTimeZone(int timeZone)
        {
            _timeZone = timeZone;
        }

        /// <summary>
        /// get system local dataTime
        /// </summary>
        public DateTime LocalTime { get { return new DateTime(_localSysTick, DateTimeKind.Utc);
        } }

        /// <summary>
        /// Returns system local tick
        /// </summary>
        public long LocalSysTick { get { return _localSysTick; } }

        /// <summary>
        /// Returns from last frame to this frame cost of milliseconds
        /// </summary>
        public long DeltaMillis { get { return (long)(UnityEngine.Time.unscaledDeltaTime * 1000); } }

        /// <summary>
        /// Returns from last frame to this frame cost of ticks ( 1 ticks = 0.1 microseconds)
        /// </summary>
        public long DeltaTick { get { return (long)(UnityEngine.Time.unscaledDeltaTime * TimeSpan.TicksPerSecond); } }

        /// <summary>
        /// Returns system need sync
        /// </summary>
        public bool NeedSync { get { return _syncMs < 0; } }

        /// <summary>
        /// Returns local UTC milliseconds
        /// </summary>
        public long LocalUTCMillis { get { return _localUtcMs; } }

        /// <summary>
        /// Returns local timezone offset tick
        /// </summary>
        private long ZoneOffset { get { return _timeZone * 60L * 60L * TimeSpan.TicksPerSecond; } }
        
        /// <summary>
        /// Update Clock Mgr
        /// </summary>
        public void Update()
        {
            // Time is measured from the last reset rather than summed per frame, so per-frame
            // rounding does not build up.
            float diffTime = UnityEngine.Time.unscaledTime - _lastResetTime;
            // Float seconds lose precision as the session grows: after about 36 hours the step
            // between floats is about 8 ms.
            _localSysTick = (long)(diffTime * TimeSpan.TicksPerSecond) + _lastResetLocalTick;
            _localUtcMs = (long)(diffTime * 1000) + _lastResetUtcMs;
            // Keeps falling below zero until the next reset; nothing here resets it.
            _syncMs -= DeltaMillis;
        }

        /// <summary>
        /// Reset system time by tick
        /// </summary>
        public void ResetSysTimeByTick(long tick)
        {
            // The tick is treated as time already shifted to the zone, and the UTC milliseconds
            // are derived from it.
            _lastResetLocalTick = _localSysTick = tick;
            _lastResetUtcMs = _localUtcMs = GetUtcMsByDateTime(new DateTime(tick, DateTimeKind.Utc));
            JallaTor.Common.Logger.LogMsg("Reset System Time: " + LocalTime.ToLongDateString());
            _syncMs = SYNC_MS;
            _lastResetTime = UnityEngine.Time.unscaledTime;
        }

        /// <summary>
        /// Reset system time by network UTC millis
        /// </summary>
        public void ResetSysTimeByUTC(long utcMillis)
        {
            // Server UTC milliseconds are turned into zone-shifted ticks; the raw UTC value is
            // stored as is.
            DateTime date = GetDateTimeByUTC(utcMillis);
            _lastResetLocalTick = _localSysTick = date.Ticks;
            _lastResetUtcMs = _localUtcMs = utcMillis;
            JallaTor.Common.Logger.LogMsg("Reset System Time: " + LocalTime.ToLongDateString());
            _syncMs = SYNC_MS;
            _lastResetTime = UnityEngine.Time.unscaledTime;
        }

        /// <summary>
        /// Get date from UTC millisconds
        /// </summary>
        public DateTime GetDateTimeByUTC(long utcMillis)
        {
            // UTC plus the zone offset, labeled Utc. Example with zone 8: utcMillis 0 gives
            // 1970-01-01 08:00.
            return new DateTime((utcMillis) * TimeSpan.TicksPerMillisecond + ZoneOffset + new DateTime(1970, 1, 1).Ticks, DateTimeKind.Utc);
        }

        /// <summary>
        /// Get utc millis from datetime
        /// </summary>
        public long GetUtcMsByDateTime(DateTime date)
        {
            // The inverse of GetDateTimeByUTC; integer division drops sub-millisecond ticks.
            long baseTicks = new DateTime(1970, 1, 1).Ticks;
            return (date.Ticks - baseTicks - ZoneOffset) / TimeSpan.TicksPerMillisecond;
        }

        /// <summary>
        /// Check 2 time in same day
        /// </summary>
        public bool IsSameDay(long utcMillis1, long utcMillis2)
        {
            // Days are compared in the configured zone, so with zone 8 the day boundary falls at
            // 16:00 UTC.
            DateTime date1 = GetDateTimeByUTC(utcMillis1);
            DateTime date2 = GetDateTimeByUTC(utcMillis2);
            return date1.Date == date2.Date;
        }
    }
}
