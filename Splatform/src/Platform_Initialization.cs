using UnityEngine;

namespace Splatform
{
    /// <summary>
    /// Invoked when signing in is completed, regardless of whether it succeeded.
    /// </summary>
    public delegate void SignedInHandler();

    /// <summary>
    /// Invoked when initializing the platform SDK is completed, regardless of whether it succeeded.
    /// </summary>
    /// <param name="succeeded"> If true, platform integration is ready to use. </param>
    public delegate void InitializeCompletedHandler(bool succeeded);

    /// <summary>
    /// Invoked when initializing save data is completed, regardless of whether it succeeded.
    /// </summary>
    /// <param name="succeeded"> If true, save data is ready to use. </param>
    public delegate void InitializeSaveDataCompletedHandler(bool succeeded);

    /// <summary>
    /// Invoked when the overlay is opened or closed.
    /// </summary>
    /// <param name="isDisplayed"> If true, the overlay (UI) is currently displayed. </param>
    public delegate void UIDisplayedHandler(bool isDisplayed);

    public delegate void UIClosedHandler(bool shownSuccessfully);
}
