using System;

namespace Messaging.Tests
{
    /// <summary>Runs code in a new application domain, so per-process statics (licence notice, registry settings) start afresh.</summary>
    static class Fresh
    {
        public static string Run(Func<string> body)
        {
            AppDomain domain = AppDomain.CreateDomain("fresh", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                var runner = (Runner)domain.CreateInstanceAndUnwrap(typeof(Runner).Assembly.FullName, typeof(Runner).FullName);
                return runner.Run(body);
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        sealed class Runner : MarshalByRefObject
        {
            public string Run(Func<string> body)
            {
                return body();
            }
        }
    }
}
