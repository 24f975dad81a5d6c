namespace Splatform
{
    /// <summary>
    ///     Represents a modal UI. These methods and properties may be called from any thread.
    /// </summary>
    public abstract class UIController
    {
        /// <summary>
        ///     Indicates if the user interface is currently open.
        /// </summary>
        public bool IsOpen { get; private set; }

        /// <summary>
        /// Handlers are stored only while the UI is open. They are cleared when SetClosed fires
        /// them.
        /// </summary>
        UIClosedHandler m_closed;
        readonly object m_closedLock = new object();

        /// <summary>
        ///     This event is triggered when a user interface closes. If the user interface is not open when a handler is
        ///     added, the handler is called immediately with <c>false</c>.
        ///     <param name="shownSuccessfully">
        ///         Indicates whether the user interface was shown successfully to the user.
        ///         A user interface can be unsuccessfully shown to the user because of several reasons, such as the user not being
        ///         logged in yet or the user interface service not being available.
        ///     </param>
        /// </summary>
        public event UIClosedHandler Closed
        {
            // A late subscriber still gets a result. Adding a handler while the UI is closed calls
            // it at once with false, because the UI is not shown.
            add
            {
                lock (m_closedLock)
                {
                    if (!IsOpen)
                    {
                        value?.Invoke(false);
                    }
                    else
                    {
                        m_closed += value;
                    }
                }
            }
            remove
            {
                lock (m_closedLock)
                {
                    m_closed -= value;
                }
            }
        }

        /// <summary>
        /// Call this function to flag your IUIController as open
        /// </summary>
        protected void SetOpen()
        {
            IsOpen = true;
        }

        /// <summary>
        /// Call this function to flag your IUIController as closed
        /// </summary>
        /// <param name="shownSuccessfully">
        ///     Indicates whether the user interface was shown successfully to the user.
        ///     The UIProvider can also pass false into this parameter if the UIController failed to show to the user because of
        ///     several reasons, such as the user not being logged in yet or the user interface service not being available.
        /// </param>
        protected void SetClosed(bool shownSuccessfully)
        {
            // Calling SetClosed twice is harmless. Only the first call after SetOpen notifies
            // anyone.
            UIClosedHandler copiedHandler;
            lock (m_closedLock)
            {
                if (!IsOpen)
                {
                    return;
                }

                IsOpen = false;
                // The handler list is detached before it is invoked. A handler that re-opens the UI
                // and subscribes again therefore is not fired by this same close.
                copiedHandler = m_closed;
                m_closed = null;
            }
            copiedHandler?.Invoke(shownSuccessfully);
        }
    }
}
