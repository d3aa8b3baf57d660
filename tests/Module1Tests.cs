/*
 * Drives the engine's functions through raw pointers, as a native caller would, with helpers that
 * pin test strings for SetCredentials and run init and then the login URL against a zeroed engine.
 * The facts check the URL's parts, that earlier credentials survive a refused call, that null
 * engines give false, and that the auto-lock blocks another thread.
 */
using System.Threading;
using Xunit;

// The credentials are static: these tests stay in one class, so they never run at once, and each
// sets the credentials it reads.
public unsafe class Module1Tests
{
    private static bool SetCredentials(string clientID)
    {
        fixed (char* id = clientID, secret = "secret", key = "key")
            return Module1.SetCredentials(id, secret, key);
    }

    private static string LoginUrl()
    {
        YouTubeEngine engine = default;
        char* url = stackalloc char[1024];
        fixed (char* lasUrl = "")
            Assert.True(Module1.YTInitApi(&engine, lasUrl));
        Assert.True(Module1.YTCalLoginUrl(&engine, url));
        return new string(url);
    }

    [Fact]
    public void LoginUrlCarriesClientIdCallbackAndScope()
    {
        Assert.True(SetCredentials("given-id"));

        string url = LoginUrl();

        Assert.StartsWith("https://accounts.google.com/o/oauth2/auth?", url);
        Assert.Contains("response_type=code", url);
        Assert.Contains("client_id=given-id", url);
        // Uri.EscapeDataString turns the callback's colon and slashes into %3A and %2F, so the
        // test looks for the escaped form.
        Assert.Contains("redirect_uri=http%3A%2F%2Flocalhost%2Foauth2callback", url);
        Assert.Contains("scope=https%3A%2F%2Fgdata.youtube.com", url);
    }

    [Fact]
    public void SetCredentialsWithNullKeepsEarlierOnes()
    {
        Assert.True(SetCredentials("earlier-id"));

        // Pinning a null string gives a null pointer, so SetCredentials receives a null client id
        // here.
        Assert.False(SetCredentials(null));

        Assert.Contains("client_id=earlier-id", LoginUrl());
    }

    [Fact]
    public void NullHandlesGiveFalse()
    {
        char* url = stackalloc char[1024];
        Assert.False(Module1.YTInitApi(null, null));
        Assert.False(Module1.YTCalLoginUrl(null, url));
    }

    [Fact]
    public void AutoLockHoldsOffAnotherThreadUntilDestroyed()
    {
        CSocialCritSec section;
        CSocialCritSec* plock = Module1.CritSecCreate(&section);
        CSocialAutoLock autoLock;
        Module1.AutoLockCreate(&autoLock, plock);
        var entered = new ManualResetEventSlim();
        var other = new Thread(() =>
        {
            Module1.CritSecLock(plock);
            entered.Set();
            Module1.CritSecUnlock(plock);
        });
        other.Start();

        // No signal within 300 ms is taken to show that the other thread is still blocked in
        // CritSecLock while the auto-lock holds the section.
        Assert.False(entered.Wait(300));
        Module1.AutoLockDestroy(&autoLock);
        // Destroying the auto-lock has to let the other thread in; the ten-second wait only bounds
        // a hang.
        Assert.True(entered.Wait(10000));

        other.Join();
        Module1.CritSecDestroy(plock);
    }
}
