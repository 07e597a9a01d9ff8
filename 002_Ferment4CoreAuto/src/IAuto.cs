/*
 * Base for automatic procedures that advance through repeated Work calls, holding step flags,
 * weight and time targets, and a stall alarm. StartAlarm takes a time and weight snapshot from the
 * Weight returned by DeviceManager.GetWw(From.ScaleId). IsAlarm is polled later and sets
 * IsAlarmError and ToSuspend when that weight moved too little within the given seconds.
 */
using Ferment4Data.Models;
using System;

namespace Ferment4Core.Auto
{
    public abstract class IAuto
    {
        public bool IsStart { get; set; }

        public bool IsEnd { get; set; }

        public double NextWeight { get; set; }

        public DateTime NextTime { get; set; }

        public bool ToSuspend { get; set; }

        public FermentModel From { get; set; }

        public FermentTask Task { get; set; }

        public bool IsAlarmError { get; set; }

        private DateTime mAlarmTime;

        private double mAlarmWeight;

        public abstract void Work();

        public abstract void Stop();

        public abstract void End();

        public abstract bool CanSkip();

        public abstract void Skip();

        public void StartAlarm()
        {
            IsAlarmError = false;
            mAlarmTime = DateTime.Now;
            mAlarmWeight = DeviceManager.GetWw(From.ScaleId).Weight;
        }

        /// <summary>
        /// Example: snapshot 100.0, seconds 60, alarmWeight 0.5. A reading of 100.3 after 60 s
        /// flags a stall, while 101.0 refreshes the snapshot and starts a new window. The band
        /// bounds are exclusive, so a change of exactly ±0.5 does not alarm.
        /// </summary>
        public void IsAlarm(int seconds, double alarmWeight)
        {
            // Before the window has elapsed nothing is read or changed.
            if (mAlarmTime.AddSeconds(seconds) < DateTime.Now)
            {
                var currWeight = DeviceManager.GetWw(From.ScaleId).Weight;
                var weightDiff = currWeight - mAlarmWeight;
                if (weightDiff < alarmWeight && weightDiff > -alarmWeight)
                {
                    IsAlarmError = true;
                    ToSuspend = true;
                }
                else
                {
                    mAlarmTime = DateTime.Now;
                    mAlarmWeight = currWeight;
                }
            }
        }
    }
}
