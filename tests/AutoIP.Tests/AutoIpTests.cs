// The AutoIP jobs through the service (010) running in a namespace of its own, its client library
// (009) and AutoIpConsole (001), run by the probe in the same namespace. Agent states in "info":
// 0 LinkDown, 1 Doing, 2 AUTOIP_DONE, 3 Moratorium, 4 AdapterLost, 5 Suspend.
using System;
using System.IO;
using System.Linq;
using Xunit;

/// <summary>
/// The tests share one AutoIpLab fixture, so the service and the aip0 agent carry over from one
/// test to the next. Most tests first wait for state 2 through WaitDone, and any test that suspends
/// the agent, downs the link, deletes the adapter or stops the service brings it back and waits
/// again, so the next test starts from a finished agent. Assertions read "info" fields by index: 1
/// state, 2 address, 3 mask, 4 error, 5 active.
/// </summary>
public class AutoIpTests : IClassFixture<AutoIpLab>
{
    private readonly AutoIpLab mLab;

    public AutoIpTests(AutoIpLab lab)
    {
        mLab = lab;
    }

    private string[] WaitDone()
    {
        // WaitInfo returns the last line seen when the timeout ends, so the assertion below shows
        // the state that was actually reached; if aip0 never appeared, info is null and the
        // indexing throws.
        string[] info = mLab.WaitInfo(f => f[1] == "2");
        Assert.Equal("2", info[1]);
        return info;
    }

    [Fact]
    public void LinkUpGetsProbedLinkLocalAddress()
    {
        string[] info = WaitDone();
        Assert.StartsWith("169.254.", info[2]);
        Assert.Equal("255.255.0.0", info[3]);
        // The address must be both on the adapter in the namespace and saved in the interface's
        // registry values.
        Assert.Contains(info[2], mLab.AdapterAddresses());
        Assert.Contains(info[2], mLab.ReadValues("parameters/interfaces/aip0"));
    }

    [Fact]
    public void AddressHeldByPeerIsNotTaken()
    {
        string[] info = WaitDone();
        // The peer holds PeerAddress on the other end of the veth pair, so a probe for that
        // address meets a conflict and another one must be chosen.
        Assert.NotEqual(AutoIpLab.PeerAddress, info[2]);
        Assert.DoesNotContain(AutoIpLab.PeerAddress, mLab.AdapterAddresses());
    }

    [Fact]
    public void InactivateMasksAgentAndActivateRestartsIt()
    {
        WaitDone();
        Assert.Equal(new[] { "ok" }, mLab.Probe("call inactivate aip0"));
        string[] info = mLab.WaitInfo(f => f[1] == "5");
        // Skip(1) drops the adapter id, so the fields compared are state, address, mask, error and
        // active.
        Assert.Equal(new[] { "5", "0.0.0.0", "0.0.0.0", "MaskedIPAddress", "False" }, info.Skip(1));
        Assert.Empty(mLab.AdapterAddresses());
        Assert.Contains("<value name=\"Active\"\ntype=\"int\">0</value>", mLab.ReadValues("parameters/interfaces/aip0"));
        // While inactive, a resume is refused with an AutoIpAgentException whose detail is 4.
        Assert.Equal(new[] { "error AutoIpAgentException 4" }, mLab.Probe("call resume aip0"));

        Assert.Equal(new[] { "ok" }, mLab.Probe("call activate aip0"));
        Assert.Equal("True", WaitDone()[5]);
    }

    [Fact]
    public void SuspendRemovesAddressAndResumeGetsOne()
    {
        WaitDone();
        Assert.Equal(new[] { "ok" }, mLab.Probe("call suspend aip0"));
        // Info is read once with no wait, so the suspend call must already have reached state 5
        // when it returns; unlike inactivate, the error stays NoError and Active stays True.
        Assert.Equal(new[] { "5", "0.0.0.0", "0.0.0.0", "NoError", "True" }, mLab.Probe("info")[0].Split(' ').Skip(1));
        Assert.Empty(mLab.AdapterAddresses());
        Assert.Equal(new[] { "ok" }, mLab.Probe("call resume aip0"));
        WaitDone();
    }

    [Fact]
    public void SubscriberGetsStateChanges()
    {
        WaitDone();
        string[] changes = mLab.Probe("subscribe aip0");
        // The probe suspends and resumes the agent itself, which gives done→suspend,
        // suspend→doing, doing→done; the filter drops the probe's own "state" line.
        Assert.Equal(new[] { "aip0 2 5", "aip0 5 1", "aip0 1 2" }, changes.Where(l => l.StartsWith("aip0 ")));
    }

    [Fact]
    public void LinkDownKeepsAddressThroughMoratoriumThenRemovesIt()
    {
        string address = WaitDone()[2];
        mLab.Shell("ip -n " + mLab.PeerNs + " link set aip0p down");
        // The lab's moratorium is 3000 ms, so state 3 must show within 2500 ms, while the address
        // is still on the adapter.
        Assert.Equal("3", mLab.WaitInfo(f => f[1] == "3", 2500)[1]);
        Assert.Contains(address, mLab.AdapterAddresses());
        Assert.Equal("0", mLab.WaitInfo(f => f[1] == "0")[1]);
        Assert.Empty(mLab.AdapterAddresses());
        mLab.Shell("ip -n " + mLab.PeerNs + " link set aip0p up");
        WaitDone();
    }

    [Fact]
    public void AdapterLostThenBackGetsAddress()
    {
        WaitDone();
        // Deleting one end of a veth pair also removes aip0p, so AddAdapter recreates both ends
        // and the peer's address.
        mLab.Shell("ip -n " + mLab.Ns + " link del aip0");
        Assert.Equal("4", mLab.WaitInfo(f => f[1] == "4")[1]);
        mLab.AddAdapter();
        Assert.Contains(WaitDone()[2], mLab.AdapterAddresses());
    }

    [Fact]
    public void AddressDroppedByOsIsAddedAgain()
    {
        string address = WaitDone()[2];
        mLab.Shell("ip -n " + mLab.Ns + " addr del " + address + "/16 dev aip0");
        // Polls up to 50 times at 200 ms, about 10 s, for the service to put the address back.
        for (int i = 0; i < 50 && !mLab.AdapterAddresses().Contains(address); i++)
        {
            System.Threading.Thread.Sleep(200);
        }
        Assert.Contains(address, mLab.AdapterAddresses());
    }

    [Fact]
    public void ServiceStandsBackWhileSystemAutoconfigurationIsOn()
    {
        WaitDone();
        mLab.StopService();
        // The service checks this flag when it starts, so it is stopped first; the finally block
        // turns the flag off and restarts the service even when an assertion fails.
        mLab.SetSystemAutoconfiguration(true);
        try
        {
            mLab.StartService();
            Assert.Equal(new[] { "error AutoIpServiceException ApipaEnabled" }, mLab.Probe("info"));
            Assert.Empty(mLab.AdapterAddresses());
        }
        finally
        {
            mLab.StopService();
            mLab.SetSystemAutoconfiguration(false);
            mLab.StartService();
        }
        WaitDone();
    }

    [Fact]
    public void UnknownAgentIsReportedNotFound()
    {
        Assert.Equal(new[] { "error AutoIpNetworkException NotFound" }, mLab.Probe("call suspend eth9"));
    }

    [Fact]
    public void StopRemovesAddresses()
    {
        WaitDone();
        mLab.StopService();
        Assert.Empty(mLab.AdapterAddresses());
        Assert.Equal(new[] { "error AutoIpServiceException NotRunning" }, mLab.Probe("info"));
        mLab.StartService();
        WaitDone();
    }

    [Fact]
    public void ConsoleStartsUnderXvfb()
    {
        // timeout ends the console after 6 s with exit code 124, which shows it was still running
        // rather than having exited on its own; 2>&1 lets any exception text be checked.
        string[] lines = mLab.Shell("ip netns exec " + mLab.Ns + " xvfb-run -a timeout 6 mono " + Path.Combine(AutoIpLab.Bin, "AutoIpConsole.exe")
            + " /noenabler /nolink 2>&1; echo rc=$?", 60000);
        Assert.Equal("rc=124", lines.Last());
        Assert.DoesNotContain(lines, l => l.Contains("Exception"));
    }

    [Fact]
    public void ConsoleListsAdapterAndOkSavesSettingAndRestartsService()
    {
        WaitDone();
        // The lock file holds the service's pid, so a different content after OK shows the service
        // was restarted.
        string before = File.ReadAllText(mLab.LockFile);
        string[] lines = mLab.Probe("console /nolink", true);
        Assert.Contains("adapter aip0", lines);
        Assert.Contains("Cable: Connected", lines);
        Assert.Contains("Status: Connected", lines);
        Assert.Contains("link False", lines);
        Assert.DoesNotContain(lines, l => l.StartsWith("error"));
        Assert.NotEqual(before, File.ReadAllText(mLab.LockFile));
        Assert.Contains("<value name=\"AutoIPEnabled\"\ntype=\"int\">1</value>", mLab.ReadValues("parameters"));
        Assert.Contains("<value name=\"Active\"\ntype=\"int\">1</value>", mLab.ReadValues("parameters/interfaces/aip0"));
        // Waits for the restarted service to finish its agent for the tests that follow.
        WaitDone();
    }
}
