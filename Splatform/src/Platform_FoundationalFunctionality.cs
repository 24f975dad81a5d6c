/*
 * Declares lifecycle callbacks and the IPLMProvider interface, whose events report suspend, resume
 * and background-state changes along with which suspend events are supported.
 */
using System;
using UnityEngine;

namespace Splatform
{
    public delegate void LeavingSuspendHandler();
    public delegate void EnteringSuspendHandler(DateTime deadlineUtc);
    public delegate void ResumedFromSuspendHandler();
    public delegate void RelationsChangedHandler();
    public delegate void LogHandler(LogType logType, string message);
    public delegate void IsRunningInBackgroundChangedHandler(bool isRunningInBackground);

    [Flags]
    public enum SuspendEvents
    {
        None = 0,

        LeavingSuspend = (1 << 0),
        /// <summary>
        /// ResumedFromSuspend shares its bit with LeavingSuspend, so as flags the two cannot be
        /// told apart and All covers both.
        /// </summary>
        ResumedFromSuspend = (1 << 0),
        EnteringSuspend = (1 << 1),
        All = LeavingSuspend | EnteringSuspend,
    }

    public interface IPLMProvider
    {
        SuspendEvents SupportedSuspendEvents { get; }
        event EnteringSuspendHandler EnteringSuspend;
        event LeavingSuspendHandler LeavingSuspend;
        event ResumedFromSuspendHandler ResumedFromSuspend;

        event IsRunningInBackgroundChangedHandler IsRunningInBackgroundChanged;
    }
}
