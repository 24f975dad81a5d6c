using System;
using System.Collections.Generic;

namespace Splatform
{
    /// <summary>
    /// This class is used to track a set of rate limits and provide the caller with information about the
    /// rate at which an action is being performed. Note that this class does not actually limit the action.
    /// Instead, the caller is expected to call RequestTimeSlot to request to consume a time slot for an action
    /// to be performed.
    /// 
    /// There are a couple important caveats:
    /// 1) This limiter only suggests when actions should be performed to stay within the limits. It is still
    ///    the caller's responsibility to avoid trying to perform actions too frequently.
    /// 2) The polling for suggested time slots is left up to the caller. Note that the caller may want to
    ///    further reduce the rate of certain actions instead of performing them as close to the limit as possible.
    /// 3) It is important to take the cool-down or back-off into consideration when the caller receives an
    ///    error when performing actions, even if RequestTimeSlot resolves immediately.
    /// </summary>
    public class FineGrainedRateLimiter : IDisposable
    {
        /// <summary>
        /// Construct a rate limiter with the list of rate limits provided.
        /// </summary>
        /// <param name="rateLimits">Array of rate limit structs indicating both the threshold of actions and the amount of time they are required to be spaced apart.</param>
        /// <exception cref="ArgumentNullException">Thrown if rate limit is null</exception>
        /// <exception cref="ArgumentException">Thrown if rate limit does not follow rules of smallest actions/time to largest action/time </exception>
        public FineGrainedRateLimiter(RateLimit[] rateLimits)
        {
            // Limits must be ordered by actions and by period, both non-decreasing, with counts
            // and periods above zero. For example, {5 per 1 s, 20 per 60 s} is valid.
            if (rateLimits == null)
            {
                throw new ArgumentNullException("Rate limits array can't be null!");
            }

            if (rateLimits.Length == 0)
            {
                throw new ArgumentException("Must have at least one rate limit!");
            }

            for (int i = 0; i < rateLimits.Length; i++)
            {
                // validate ordering of time gaps and time periods
                if (i != 0)
                {
                    if (rateLimits[i - 1].m_actions > rateLimits[i].m_actions ||
                        rateLimits[i - 1].m_period > rateLimits[i].m_period)
                    {
                        throw new ArgumentException(
                            "Rate limits must be specified in order from lowest number of actions and shortest time period to highest number of actions and longest time period!");
                    }
                }

                // rule out divisions by 0
                if (rateLimits[i].m_actions <= 0)
                {
                    throw new ArgumentException(
                        "Number of actions cannot be less than or equal to zero!");
                }

                if (rateLimits[i].m_period <= 0)
                {
                    throw new ArgumentException(
                        "Time period cannot be less than or equal to zero!");
                }
            }

            // make a copy of the rate limits
            m_rateLimits = new RateLimit[rateLimits.Length];
            Array.Copy(rateLimits, m_rateLimits, rateLimits.Length);

            m_tempFutureActionsTimesUtc = new Queue<float>();
            m_performedActionsTimestampsUtc = new QueueIndexable<DateTime>();
            m_timeSlotRequestQueue = new Queue<Action>();
        }

        /// <summary>
        /// Processes queued requests. This will check if a request is queued, and if a time slot is available.
        /// If there are no requests or no time slot is available this will no-op.
        /// </summary>
        public void Update()
        {
            // Releases at most one queued request per call. A backlog of n requests needs at least
            // n calls to Update.
            if (m_timeSlotRequestQueue.Count <= 0)
            {
                return;
            }

            if (!IsTimeSlotAvailableNow())
            {
                return;
            }

            ConsumeTimeSlot();
            m_timeSlotRequestQueue.Dequeue()();
        }

        /// <summary>
        /// Request to be notified immediately when it is the right time to consume a time slot for an action.
        /// Note that usually, the callback will be called immediately if a time slot is currently available, but not always.
        /// Callers should not rely on the synchronous behavior as multiple parts of the code may request time slots at
        /// the same time.
        /// Callers should not use RequestTimeSlot to implement a polling loop to wait for time slots.
        /// </summary>
        /// <param name="consumeTimeSlotCallback">A callback function that will be called when it is apropriate to perform an action / consume a time slot.</param>
        /// <exception cref="ArgumentNullException"></exception>
        public void RequestTimeSlot(Action consumeTimeSlotCallback)
        {
            if (consumeTimeSlotCallback == null)
            {
                throw new ArgumentNullException("Consume time slot callback cannot be null!");
            }

            // A request is run synchronously only when a slot is free and no earlier request is
            // queued; otherwise it waits behind them.
            if (m_timeSlotRequestQueue.Count == 0 && IsTimeSlotAvailableNow())
            {
                ConsumeTimeSlot();
                consumeTimeSlotCallback();
            }
            else
            {
                m_timeSlotRequestQueue.Enqueue(consumeTimeSlotCallback);
            }
        }

        /// <summary>
        ///     Indicate that an action has been performed and update the rate limiter.
        /// </summary>
        public void ConsumeTimeSlot()
        {
            m_performedActionsTimestampsUtc.Enqueue(DateTime.UtcNow);
        }

        /// <summary>
        /// Checks if a time slot is available right now.
        /// This function returns true if all rate limits are still in effect after hypothetically consuming
        /// a time slot for an action now.
        /// </summary>
        /// <returns>Whether a time slot is available right now to perform an action or not.</returns>
        public bool IsTimeSlotAvailableNow()
        {
            Flush();

            // A single moment in time is used for every limit in this check.
            DateTime currentTimeUtc = DateTime.UtcNow;

            if (m_performedActionsTimestampsUtc.Count <= 0)
            {
                return true;
            }

            // A slot is free only if every limit passes. Each limit simulates spacing future
            // actions evenly across its period and counts the recorded actions that would still
            // fall inside the window at each simulated time.
            for (int rateLimitsIndex = 0; rateLimitsIndex < m_rateLimits.Length; rateLimitsIndex++)
            {
                // set the gap between each action based on the amount of actions within the rate (time period)
                float gapSize;
                // Later limits space only the extra actions over the extra time. For example, 5
                // actions in 1 s followed by 20 actions in 60 s gives a gap of (60-1)/(20-5),
                // about 3.93 s. When two consecutive limits share their action count or their
                // period, the limit's own spacing below is used instead.
                if (rateLimitsIndex > 0 &&
                    m_rateLimits[rateLimitsIndex].m_period > m_rateLimits[rateLimitsIndex - 1].m_period &&
                    m_rateLimits[rateLimitsIndex].m_actions > m_rateLimits[rateLimitsIndex - 1].m_actions)
                {
                    gapSize =
                        (m_rateLimits[rateLimitsIndex].m_period -
                         m_rateLimits[rateLimitsIndex - 1].m_period) /
                        (m_rateLimits[rateLimitsIndex].m_actions -
                         m_rateLimits[rateLimitsIndex - 1].m_actions);
                }
                else
                {
                    // For the first limit, 5 actions in 1 s gives a gap of 0.2 s.
                    gapSize = m_rateLimits[rateLimitsIndex].m_period /
                              m_rateLimits[rateLimitsIndex].m_actions;
                }

                m_tempFutureActionsTimesUtc.Clear();

                float time = 0;
                int futureActionsCounter = 0;
                do
                {
                    int actionCount = 0;

                    m_tempFutureActionsTimesUtc.Enqueue(time);
                    // Simulated actions that have aged out of the window starting at time are
                    // dropped.
                    while (time - m_tempFutureActionsTimesUtc.Peek() >=
                           m_rateLimits[rateLimitsIndex].m_period)
                    {
                        m_tempFutureActionsTimesUtc.Dequeue();
                    }

                    actionCount += m_tempFutureActionsTimesUtc.Count;

                    // Recorded actions are scanned newest first. The scan stops at the first one
                    // that would be outside the period at the simulated time.
                    for (int actionTimestampIndex =
                             m_performedActionsTimestampsUtc.Count - 1;
                         actionTimestampIndex >= 0;
                         actionTimestampIndex--)
                    {
                        DateTime actionTimestampUtc =
                            m_performedActionsTimestampsUtc[actionTimestampIndex];

                        if ((currentTimeUtc - actionTimestampUtc).TotalSeconds + time >
                            m_rateLimits[rateLimitsIndex].m_period)
                        {
                            break;
                        }

                        actionCount += 1;
                    }

                    if (actionCount > m_rateLimits[rateLimitsIndex].m_actions)
                    {
                        return false;
                    }

                    futureActionsCounter += 1;
                    // The last simulated step lands exactly on the period so the whole window is
                    // covered. After that, time goes past the period and the loop ends.
                    if (futureActionsCounter == m_rateLimits[rateLimitsIndex].m_actions)
                    {
                        time = m_rateLimits[rateLimitsIndex].m_period;
                    }
                    else
                    {
                        time = futureActionsCounter * gapSize;
                    }
                } while (time <= m_rateLimits[rateLimitsIndex].m_period);
            }

            return true;
        }

        /// <summary>
        /// Remove actions from the rate limiter that no longer count towards the tracked metrics.
        /// </summary>
        private void Flush()
        {
            DateTime currentTimeUtc = DateTime.UtcNow;
            // Timestamps are kept only as long as the longest period, which is the last one
            // because of the enforced ordering.
            float longestRatePeriod = m_rateLimits[m_rateLimits.Length - 1].m_period;

            while (m_performedActionsTimestampsUtc.Count > 0 &&
                   (float) (currentTimeUtc - m_performedActionsTimestampsUtc.Peek()).TotalSeconds >
                   longestRatePeriod)
            {
                m_performedActionsTimestampsUtc.Dequeue();
            }
        }

        /// <summary>
        /// Queued requests are all run immediately, whatever the limits say, so no callback is left
        /// waiting after disposal.
        /// </summary>
        public void Dispose()
        {
            while (m_timeSlotRequestQueue.Count > 0)
            {
                ConsumeTimeSlot();
                m_timeSlotRequestQueue.Dequeue()();
            }

            Flush();
        }

        private readonly RateLimit[] m_rateLimits;
        private readonly QueueIndexable<DateTime> m_performedActionsTimestampsUtc;

        private readonly Queue<Action> m_timeSlotRequestQueue;

        /// <summary>
        /// A temporary queue of simulated future action times, used when checking whether a rate limit would be exceeded.
        /// </summary>
        private readonly Queue<float> m_tempFutureActionsTimesUtc;

    }
}
