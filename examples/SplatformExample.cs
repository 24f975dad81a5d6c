/*
 * Sets up a minimal desktop distribution platform and exercises Splatform's manager,
 * configuration, main-thread dispatch, user-ID parsing and rate limiting, printing each result.
 * The platform is given to PlatformManager before InitializeAsync is called. Destroying the
 * SplatformManager object at the end shows what the manager reports afterwards.
 */
using System;
using System.Threading;
using Splatform;
using UnityEngine;

/// <summary>The game's side: a desktop platform built from Splatform's plain parts.</summary>
class DesktopPlatform : IDistributionPlatform
{
    /// <summary>
    /// Builds a new Platform on every read instead of keeping one.
    /// </summary>
    public Platform Platform => new Platform("Desktop");
    public ILocalUser LocalUser { get; } = new DummyUser(new PlatformUserID("Desktop_42"));
    public IUIProvider UIProvider { get; } = new NoUI();
    public IPrivilegeProvider PrivilegeProvider { get; } = new AllPrivilegesGranted();
    /// <summary>
    /// Reports success immediately, before returning, and does not use the configuration.
    /// </summary>
    public void InitializeAsync(PlatformConfiguration configuration, InitializeCompletedHandler completedHandler) => completedHandler(true);
    public void Dispose() => Console.WriteLine("platform disposed");
}

static class SplatformExample
{
    public static void Run()
    {
        var config = new PlatformConfiguration();
        config.SetUIntArray("AvatarSizes", new uint[] { 32, 64, 184 });
        config.SetBool("Offline", false);
        PlatformManager.SetDistributionPlatform(new DesktopPlatform());
        PlatformManager.InitializeAsync(config, ok => Console.WriteLine($"initialized: {ok}"));
        Console.WriteLine($"platform: {PlatformManager.DistributionPlatform.Platform}, user: {PlatformManager.DistributionPlatform.LocalUser.PlatformUserID}");
        // Keys are read back in a different letter case from the one they were set with, using
        // null and true as fallbacks, so the printout shows whether lookups ignore case.
        Console.WriteLine($"config AvatarSizes: {string.Join(",", config.GetUIntArray("avatarsizes", null))}, offline: {config.GetBool("OFFLINE", true)}");

        var mainThread = Environment.CurrentManagedThreadId;
        // The work is posted from a second thread. After that thread is joined, a frame runs, and
        // the printout compares the thread that ran the work with the main thread's ID.
        var worker = new Thread(() => CallbackManager.InvokeOnMainThread(() => Console.WriteLine($"posted work ran on the main thread: {Environment.CurrentManagedThreadId == mainThread}")));
        worker.Start();
        worker.Join();
        EngineLoop.Frame();

        // Compares an ID that has a value after the underscore with one that has nothing after it.
        Console.WriteLine($"parsed \"Steam_123\": valid {new PlatformUserID("Steam_123").IsValid}; \"Steam_\": valid {new PlatformUserID("Steam_").IsValid}");

        var limiter = new FineGrainedRateLimiter(new[] { new RateLimit(1, 0.5f) });
        limiter.RequestTimeSlot(() => Console.WriteLine("request 1 granted at once"));
        limiter.RequestTimeSlot(() => Console.WriteLine("request 2 released later"));
        Console.WriteLine("request 2 queued");
        // The second request waits in the limiter. After the 600 ms sleep, Update is called to see
        // whether the request is released.
        Thread.Sleep(600);
        limiter.Update();

        UnityEngine.Object.Destroy(GameObject.Find("SplatformManager"));
        EngineLoop.Frame();
        Console.WriteLine($"after destroy, platform: {PlatformManager.DistributionPlatform?.ToString() ?? "none"}");
    }
}
