namespace Splatform
{
    /// <summary>
    ///     Rate limit struct
    ///     This rate must specify at least the amount of actions that can be taken given and the time period.
    /// </summary>
    public struct RateLimit
    {
        /// <summary>
        /// The maximum number of actions that can be taken in a given time period
        /// </summary>
        public readonly uint m_actions;
        
        /// <summary>
        /// The minimum amount of time for that current rate limit
        /// </summary>
        public readonly float m_period;

        /// <summary>
        /// Ctor for the rate limit
        /// </summary>
        /// <param name="numberOfActions">The maximum number of actions that can be taken in a given time period</param>
        /// <param name="timePeriod">The minimum amount of time for that current rate limit</param>
        public RateLimit(uint numberOfActions, float timePeriod)
        {
            // The values are not validated here. FineGrainedRateLimiter rejects zero or negative
            // values.
            m_actions = numberOfActions;
            m_period = timePeriod;
        }

        /// <summary>
        /// Simple string representation of the rate limit ctor to <c>"{m_actions} actions/{m_period} seconds"</c>.
        /// </summary>
        /// <returns>A string representation of the rate limit ctor</returns>
        public override string ToString()
        {
            return $"{m_actions} actions/{m_period} seconds";
        }
    }
}
