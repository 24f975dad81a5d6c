using System;
using UnityEngine;

namespace Splatform
{
    /// <summary>
    ///     Manager class that can initalize types in a very platform specific way.
    /// </summary>
    public class PlatformManager : MonoBehaviour, ILateDestroyComponent
    {
        private const string c_logHeader = "PlatformManager -";

        private static PlatformManager s_instance;
        private CallbackManager m_callbackManager;

        /// <summary>
        ///     Gets the currently active DistributionPlatform for this platform. This value is null until InitializeAsync is called
        /// </summary>
        public static IDistributionPlatform DistributionPlatform
        {
            get
            {
                // Before InitializeAsync, or after the manager is destroyed, this returns null
                // without logging.
                if (s_instance == null)
                {
                    return null;
                }

                if (s_instance.m_distributionPlatform == null)
                {
                    //This could occur if no distribution platform was set before PlatformManager.InitializeAsync.
                    Logger.LogError($"{c_logHeader} DistributionPlatform was null!");
                }

                return s_instance.m_distributionPlatform;
            }
        }

        /// <summary>
        ///     Call this to set a distribution platform before initializing.
        /// </summary>
        /// <param name="distributionPlatform">Distribution platform of choice.</param>
        public static void SetDistributionPlatform(IDistributionPlatform distributionPlatform)
        {
            // The platform must be set before InitializeAsync. Initialization copies it into the
            // instance field once.
            s_distributionPlatform = distributionPlatform;
        }

        /// <summary>
        ///     Initializes the Splatform. This function may not function as expected if called more than once.
        /// </summary>
        /// <param name="platformConfiguration"></param>
        /// <param name="completedHandler">
        ///     Completion callback.
        ///     <para>
        ///         <b>Parameter bool initResult:</b>
        ///     </para>
        ///     <para>true if platform runtime could be initialized successfully.</para>
        /// </param>
        public static void InitializeAsync(PlatformConfiguration platformConfiguration,
            InitializeCompletedHandler completedHandler)
        {
            // Only one manager may exist. A repeated call reports failure through the handler
            // rather than throwing.
            if (s_instance != null)
            {
                Logger.LogError($"{c_logHeader} Runtime can't be initialized more than one time!");

                completedHandler?.Invoke(false);
                return;
            }

            // Both components are added in the constructor, so Awake has already run and
            // registered s_instance and the CallbackManager. That happens before
            // InitializeInternalAsync is called.
            GameObject platformManagerGameObject = new GameObject("SplatformManager",
                new Type[] { typeof(PlatformManager), typeof(LateDestroyComponent) });
            PlatformManager platformManager =
                platformManagerGameObject.GetComponent<PlatformManager>();
            LateDestroyComponent lateDestroyComponent =
                platformManagerGameObject.GetComponent<LateDestroyComponent>();
            // Teardown runs through LateDestroyComponent.OnDestroy, which calls OnLateDestroy.
            lateDestroyComponent.SetComponent(platformManager);
            platformManager.InitializeInternalAsync(platformConfiguration, completedHandler);
        }

        void Awake()
        {
            if (s_instance != null)
            {
                Logger.LogError($"{c_logHeader} Runtime can't be initialized more than one time!");
                return;
            }

            s_instance = this;
            // The manager survives scene loads. It is torn down only when its object is destroyed
            // explicitly or the application quits.
            DontDestroyOnLoad(gameObject);

            // CallbackManager is used internally for queuing callbacks...
            m_callbackManager = new CallbackManager();
        }

        /// <summary>
        ///     Called when the manager's game object is destroyed.
        /// </summary>
        public void OnLateDestroy()
        {
            // A duplicate that failed in Awake never became the instance, so destroying it leaves
            // the live platform and callbacks alone.
            if (s_instance != this)
            {
                Logger.LogError($"{c_logHeader} Instance mismatch when destroying!");
                return;
            }

            // The platform is disposed first. Callbacks it posts while shutting down are then
            // still run when the CallbackManager drains.
            m_distributionPlatform?.Dispose();
            m_callbackManager.Dispose();
            s_instance = null;
        }

        /// <summary>
        ///     Initializes the distribution platform.
        /// </summary>
        void InitializeInternalAsync(PlatformConfiguration platformConfiguration,
            InitializeCompletedHandler completedHandler)
        {
            // If we weren't initialized with a platform, use the one set via SetDistributionPlatform.
            if (m_distributionPlatform == null)
            {
                if (s_distributionPlatform != null)
                {
                    m_distributionPlatform = s_distributionPlatform;
                }
                else
                {
                    Logger.LogError($"{c_logHeader} No platform to initialize!");
                    completedHandler?.Invoke(false);
                    return;
                }
            }

            m_distributionPlatform.InitializeAsync(platformConfiguration, completedHandler);
        }

        /// <summary>
        /// The platform updates first, so callbacks it posts this frame are drained in the same
        /// frame.
        /// </summary>
        private void Update()
        {
            m_distributionPlatform?.Update();
            m_callbackManager?.Update();
        }

        #region Private Data

        /// This is the distribution platform that contains platform specific functionality.
        private IDistributionPlatform m_distributionPlatform;
        private static IDistributionPlatform s_distributionPlatform;

        #endregion
    }
}
