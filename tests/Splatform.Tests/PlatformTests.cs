/*
 * Exercises the Splatform library: the PlatformManager lifecycle with a fake platform and
 * main-thread callbacks, and the logger. It also covers PlatformConfiguration's case-insensitive
 * typed values, PlatformUserID parsing, the rate limiter and its ring queue, modal UI close events
 * and the result helpers. Parallel runs are turned off because PlatformManager is reached through
 * static members. Each manager test removes the SplatformManager object and clears the platform in
 * Dispose.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Splatform;
using UnityEngine;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A fake platform that counts Update and InitializeAsync calls and records Dispose. Initialization
/// completes at once, using the config's "ok" flag, which defaults to true.
/// </summary>
class TestPlatform : IDistributionPlatform
{
    public int Updates, Initializations;
    public bool Disposed;
    public Platform Platform => new Platform("Test");
    public ILocalUser LocalUser { get; } = new DummyUser(new PlatformUserID("Test_1"));
    public IUIProvider UIProvider { get; } = new NoUI();
    public IPrivilegeProvider PrivilegeProvider { get; } = new AllPrivilegesGranted();
    public void InitializeAsync(PlatformConfiguration configuration, InitializeCompletedHandler completedHandler)
    {
        Initializations++;
        completedHandler(configuration.GetBool("ok", true));
    }
    public void Update() => Updates++;
    public void Dispose() => Disposed = true;
}

public class PlatformManagerTests : IDisposable
{
    public void Dispose()
    {
        var manager = GameObject.Find("SplatformManager");
        if (manager) UnityEngine.Object.DestroyImmediate(manager);
        PlatformManager.SetDistributionPlatform(null);
    }

    [Fact]
    public void LifecycleRunsThePlatformAndMainThreadCallbacks()
    {
        var platform = new TestPlatform();
        PlatformManager.SetDistributionPlatform(platform);
        bool? result = null;
        PlatformManager.InitializeAsync(new PlatformConfiguration(), ok => result = ok);
        // The fake completes synchronously, so the result is already set when InitializeAsync
        // returns.
        Assert.True(result);
        Assert.Same(platform, PlatformManager.DistributionPlatform);

        int ranOn = 0;
        // A callback queued from another thread doesn't run until the next frame. It then runs on
        // the test's own thread, the same frame that calls the platform's Update once.
        var worker = new Thread(() => CallbackManager.InvokeOnMainThread(() => ranOn = Environment.CurrentManagedThreadId));
        worker.Start();
        worker.Join();
        Assert.Equal(0, ranOn);
        EngineLoop.Frame();
        Assert.Equal(Environment.CurrentManagedThreadId, ranOn);
        Assert.Equal(1, platform.Updates);

        // Destroying the manager object disposes the platform and clears DistributionPlatform.
        UnityEngine.Object.Destroy(GameObject.Find("SplatformManager"));
        EngineLoop.Frame();
        Assert.True(platform.Disposed);
        Assert.Null(PlatformManager.DistributionPlatform);
    }

    [Fact]
    public void SecondInitializeAndMissingPlatformReportFalse()
    {
        bool? result = null;
        // With no platform set, initialization reports false. A later call after a platform is set
        // also reports false and never calls the platform's InitializeAsync.
        PlatformManager.InitializeAsync(new PlatformConfiguration(), ok => result = ok);
        Assert.False(result);

        var platform = new TestPlatform();
        PlatformManager.SetDistributionPlatform(platform);
        PlatformManager.InitializeAsync(new PlatformConfiguration(), ok => result = ok);
        Assert.False(result);
        Assert.Equal(0, platform.Initializations);
    }

    [Fact]
    public void LoggerStampsAndRoutesMessages()
    {
        var seen = new List<(LogType, string)>();
        Splatform.Logger.SetLogHandler((type, message) => seen.Add((type, message)));
        Splatform.Logger.LogWarning("careful");
        // The handler is reset so later log calls don't write into this list.
        Splatform.Logger.SetLogHandler(null);
        Assert.Equal(LogType.Warning, seen[0].Item1);
        // The message is prefixed with a timestamp in year-month-day
        // hour:minute:second:millisecond form.
        Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d:\d{3}: careful$", seen[0].Item2);
    }
}

public class PlatformValueTests
{
    [Fact]
    public void ConfigurationStoresTypedValues()
    {
        var config = new PlatformConfiguration();
        config.SetInt("Volume", -5);
        config.SetBool("fullscreen", true);
        config.SetUIntArray("Sizes", new uint[] { 32, 64 });
        config.SetString("name", "x");
        // Keys ignore case: "NAME" removes "name", and "VOLUME", "FullScreen" and "sizes" read the
        // differently cased entries.
        config.UnsetEntry("NAME");
        Assert.Equal(-5, config.GetInt("VOLUME", 0));
        Assert.True(config.GetBool("FullScreen", false));
        Assert.Equal(new uint[] { 32, 64 }, config.GetUIntArray("sizes", null));
        Assert.False(config.ContainsEntry("name"));
        Assert.Equal("d", config.GetString("name", "d"));
    }

    [Fact]
    public void ConfigurationValuesThatDoNotParseGiveTheDefault()
    {
        var config = new PlatformConfiguration();
        config.SetString("n", "1.5");
        config.SetString("arr", "1,x,3");
        config.SetString("b", "-1");
        config.SetString("empty", "");
        // "1.5" isn't an int, "1,x,3" has a bad element and "-1" isn't read as a bool, so each
        // getter returns its default. An empty string yields no array.
        Assert.Equal(7, config.GetInt("n", 7));
        Assert.Null(config.GetUIntArray("arr", null));
        Assert.True(config.GetBool("b", true));
        Assert.False(config.TryGetUIntArray("empty", out _));
    }

    [Fact]
    public void PlatformUserIdParsesPrintsAndCompares()
    {
        // The text splits at the underscore into platform "Steam" and user "123", and it equals
        // the ID built from the numeric form.
        var id = new PlatformUserID("Steam_123");
        Assert.True(id.IsValid);
        Assert.Equal("Steam_123", id.ToString());
        Assert.Equal(new PlatformUserID(new Platform("Steam"), 123UL), id);
        Assert.Equal(new PlatformUserID("Steam", "123").GetHashCode(), id.GetHashCode());
        Assert.True(id.TryParseAsUInt64(out var number) && number == 123);
        Assert.NotEqual(new PlatformUserID("Epic_123"), id);
    }

    /// <summary>
    /// Null, no underscore, an empty platform part or an empty user part all give an invalid ID
    /// that prints as "".
    /// </summary>
    [Theory]
    [InlineData(null)]
    [InlineData("nounderscore")]
    [InlineData("_123")]
    [InlineData("Steam_")]
    public void PlatformUserIdRejectsMalformedText(string text)
    {
        Assert.False(PlatformUserID.TryParse(text, out var id));
        Assert.False(id.IsValid);
        Assert.Equal("", new PlatformUserID(text).ToString());
    }

    [Fact]
    public void PlatformUserIdEdgeCases()
    {
        // Only the first underscore splits, so "ab_c_" gives platform "ab" and user "c_".
        Assert.True(PlatformUserID.TryParse("ab_c_", out var id));
        Assert.Equal("c_", id.m_userID);
        // A numeric user 0 is invalid unless zeroIsInvalid is false.
        Assert.False(new PlatformUserID(new Platform("Steam"), 0UL).IsValid);
        Assert.True(new PlatformUserID(new Platform("Steam"), 0UL, zeroIsInvalid: false).IsValid);
        Assert.Equal(Platform.Unknown, new Platform(""));
        Assert.Equal(new PlatformUserID("x"), PlatformUserID.None);
    }
}

public class RateLimiterTests
{
    [Fact]
    public void QueuesBeyondTheLimitInOrderAndReleasesOnePerUpdate()
    {
        // One call per 0.2 s. The first request runs at once, and the other two queue in request
        // order.
        var limiter = new FineGrainedRateLimiter(new[] { new RateLimit(1, 0.2f) });
        var ran = new List<int>();
        for (int i = 0; i < 3; i++)
        {
            int n = i;
            limiter.RequestTimeSlot(() => ran.Add(n));
        }
        Assert.Equal(new[] { 0 }, ran);
        limiter.Update();
        Assert.Single(ran);

        // After the 0.2 s window has passed, a new request still waits behind the queued ones. The
        // first Update runs request 1, and the second finds the window used again.
        Thread.Sleep(300);
        limiter.RequestTimeSlot(() => ran.Add(3));
        Assert.Equal(new[] { 0 }, ran);
        limiter.Update();
        limiter.Update();
        Assert.Equal(new[] { 0, 1 }, ran);

        // Dispose runs every request still queued, in order.
        limiter.Dispose();
        Assert.Equal(new[] { 0, 1, 2, 3 }, ran);
    }

    [Fact]
    public void LimitsMustBeOrderedAndPositive()
    {
        Assert.Throws<ArgumentNullException>(() => new FineGrainedRateLimiter(null));
        Assert.Throws<ArgumentException>(() => new FineGrainedRateLimiter(new RateLimit[0]));
        // Either order of this pair throws; the larger count has the shorter window.
        Assert.Throws<ArgumentException>(() => new FineGrainedRateLimiter(new[] { new RateLimit(5, 60), new RateLimit(20, 1) }));
        Assert.Throws<ArgumentException>(() => new FineGrainedRateLimiter(new[] { new RateLimit(20, 1), new RateLimit(5, 60) }));
        // A zero count or a zero-length window is rejected.
        Assert.Throws<ArgumentException>(() => new FineGrainedRateLimiter(new[] { new RateLimit(0, 1) }));
        Assert.Throws<ArgumentException>(() => new FineGrainedRateLimiter(new[] { new RateLimit(1, 0) }));
    }

    [Fact]
    public void QueueGrowsAndWrapsAround()
    {
        var queue = new QueueIndexable<int>(2);
        queue.Enqueue(1);
        queue.Enqueue(2);
        Assert.Equal(1, queue.Dequeue());
        // 3 goes into the slot freed by the dequeue, so capacity stays 2. Enqueuing 4 then doubles
        // it to 4, and the indexer counts from the head: 2, 3, 4.
        queue.Enqueue(3);
        Assert.Equal(2, queue.Capacity);
        queue.Enqueue(4);
        Assert.Equal(4, queue.Capacity);
        Assert.Equal(new[] { 2, 3, 4 }, new[] { queue[0], queue[1], queue[2] });
        Assert.Throws<IndexOutOfRangeException>(() => queue[3]);

        // A queue created with capacity 0 still grows when an item is added.
        var empty = new QueueIndexable<int>(0);
        empty.Enqueue(9);
        Assert.Equal(9, empty.Peek());
    }
}

/// <summary>
/// A minimal keyboard dialog: Open only marks it open, and Close passes the shown flag to
/// SetClosed.
/// </summary>
class TestDialog : VirtualKeyboardUI
{
    public override void Open(string existingText, string title, string description, VirtualKeyboardType keyboardType, ulong maxLength, VirtualKeyboardTextSubmittedHandler textSubmittedHandler) => SetOpen();
    public void Close(bool shown) => SetClosed(shown);
    public override bool IsKeyboardTypeSupported(VirtualKeyboardType keyboardType) => true;
    public override VirtualKeyboardType GetClosestSupportedCounterpart(VirtualKeyboardType keyboardType) => keyboardType;
}

public class ModalUITests
{
    [Fact]
    public void ClosedFiresOnceForHandlersAddedWhileOpen()
    {
        var dialog = new TestDialog();
        var results = new List<bool>();
        // A handler added while the dialog is closed runs at once with false and isn't kept.
        // Closing therefore adds a single true, and a second Close adds nothing.
        dialog.Closed += results.Add;
        Assert.Equal(new[] { false }, results);

        dialog.Open("", "", "", default, 10, null);
        dialog.Closed += results.Add;
        dialog.Close(true);
        dialog.Close(true);
        Assert.Equal(new[] { false, true }, results);
        Assert.False(dialog.IsOpen);
    }

    [Fact]
    public void ResultHelpersAndDefaults()
    {
        // BlockedByTarget falls in the Denied category. NotImplemented counts as granted, and
        // Restricted is neither an error nor granted.
        Assert.Equal(PermissionResult.Denied, PermissionResult.BlockedByTarget.GetCategory());
        Assert.True((PermissionResult.Denied | PermissionResult.UserFromDifferentPlatform).IsError());
        Assert.True(PrivilegeResult.NotImplemented.IsGranted());
        Assert.False(PrivilegeResult.Restricted.IsError() || PrivilegeResult.Restricted.IsGranted());
        Assert.True(new AllPrivilegesGranted().CheckPrivilege(default).IsGranted());
        Assert.Null(((IUIProvider)new NoUI()).VirtualKeyboard);
        // Picks the smallest size at least as large as requested, and the largest when none is: 40
        // gives 64, 500 gives 184.
        Assert.Equal(64u, ProfilePictureUtils.GetAppropriateResolution(40, new uint[] { 32, 64, 184 }));
        Assert.Equal(184u, ProfilePictureUtils.GetAppropriateResolution(500, new uint[] { 32, 64, 184 }));
        Assert.True("abcdef".EqualsAt("cd", 2));
        // Only "c" remains at index 2 of "abc", so it can't match "cd".
        Assert.False("abc".EqualsAt("cd", 2));
        bool signedIn = false;
        // A dummy user raises SignedIn as soon as a handler is added.
        new DummyUser(PlatformUserID.None).SignedIn += () => signedIn = true;
        Assert.True(signedIn);
    }
}
