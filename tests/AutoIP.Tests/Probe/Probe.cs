// Test helper: one AutoIP client job per run, its results on stdout, one item a line.
//   info                      every agent: id state address mask error active
//   call OP ID                OP = activate, inactivate, suspend or resume on the agent ID: "ok" or the error
//   subscribe ID              subscribes, suspends and resumes the agent, prints the state changes seen
//   console [SWITCHES]        builds AutoIpConsole's form, prints its adapters and details, presses OK
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Omron.Alranor.Modules.AutoIP;

/// <summary>
/// Main runs one job chosen by args[0], writes its results to stdout and returns 0. Any exception
/// becomes a single "error TYPE DETAIL" line with exit code 1, and the tests compare against
/// exactly that line. "call" and "console" work through reflection, so the method name comes from
/// the command line, and the console form's private fields and OK handler are reached directly.
/// Reflection wraps thrown exceptions in TargetInvocationException, which the handler unwraps.
/// </summary>
internal static class Probe
{
    private static int Main(string[] args)
    {
        try
        {
            switch (args[0])
            {
                case "info":
                    foreach (AutoIpInfo info in AutoIpInfo.GetAllInfo())
                    {
                        // State is cast to int, so the tests compare numbers 0 to 5.
                        Console.WriteLine("{0} {1} {2} {3} {4} {5}", info.AdapterId, (int)info.State, info.IPAddress, info.SubnetMask, info.ErrorCode, info.Active);
                    }
                    break;
                case "call":
                    AutoIpInfo agent = new AutoIpInfo(args[2]);
                    // "suspend" becomes "Suspend" and is invoked with no arguments; an unknown
                    // operation leaves GetMethod null, and the resulting exception becomes an
                    // error line.
                    typeof(AutoIpInfo).GetMethod(char.ToUpper(args[1][0]) + args[1].Substring(1)).Invoke(agent, null);
                    Console.WriteLine("ok");
                    break;
                case "subscribe":
                    List<string> changes = new List<string>();
                    // The handler may run on another thread than Main, so changes is locked both
                    // here and when printing.
                    WcfTest.AutoIPNotification.StateChange += (s, e) => { lock (changes) changes.Add(e.Id + " " + (int)e.Before + " " + (int)e.After); };
                    WcfTest.AutoIPNotification.Subscribe();
                    AutoIpInfo subscribed = new AutoIpInfo(args[1]);
                    subscribed.Suspend();
                    subscribed.Resume();
                    // i == 0 forces at least one sleep and refresh, even if State still reads done
                    // from before the resume; at most 200 × 100 ms, about 20 s.
                    for (int i = 0; i < 200 && (i == 0 || subscribed.State != AutoIPState.AUTOIP_DONE); i++)
                    {
                        Thread.Sleep(100);
                        subscribed.Refresh();
                    }
                    // The extra second lets late notifications arrive before the list is printed.
                    Thread.Sleep(1000);
                    Console.WriteLine("state " + (int)subscribed.State);
                    lock (changes) changes.ForEach(Console.WriteLine);
                    break;
                case "console":
                    Form form = (Form)Activator.CreateInstance(Type.GetType("AutoIpConsole.Form1, AutoIpConsole"));
                    ComboBox nics = (ComboBox)Field(form, "nicComboBox");
                    foreach (object item in nics.Items)
                    {
                        Console.WriteLine("adapter " + item);
                    }
                    // Tabs are removed, so detail lines such as "Cable: Connected" can be matched
                    // exactly.
                    Console.WriteLine(((TextBox)Field(form, "adapterTextBox")).Text.Replace("\t", ""));
                    Console.WriteLine("link " + ((Control)Field(form, "launchBrowserLinkLabel")).Visible);
                    // Calls the private click handler directly, with the form as the sender.
                    form.GetType().GetMethod("okButton_Click", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, new object[] { form, EventArgs.Empty });
                    break;
            }
            return 0;
        }
        catch (Exception ex)
        {
            // Only one level of wrapping is removed.
            Exception inner = ex is TargetInvocationException ? ex.InnerException : ex;
            AutoIpServiceException service = inner as AutoIpServiceException;
            AutoIpNetworkException network = inner as AutoIpNetworkException;
            AutoIpAgentException agentError = inner as AutoIpAgentException;
            // The detail is ErrorStatus for service and network errors, Detail for agent errors,
            // and the message otherwise.
            Console.WriteLine("error {0} {1}", inner.GetType().Name,
                service != null ? service.ErrorStatus.ToString() : network != null ? network.ErrorStatus.ToString() : agentError != null ? agentError.Detail.ToString() : inner.Message);
            return 1;
        }
    }

    private static object Field(object target, string name)
    {
        // Only private instance fields are searched; a wrong name gives a null field and an
        // exception.
        return target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
    }
}
