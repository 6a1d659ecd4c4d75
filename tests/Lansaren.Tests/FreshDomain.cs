using System;

namespace Lansaren.Tests
{
    /// <summary>
    /// Runs a static method in an application domain of its own that reads the given
    /// configuration file (the test's own by default): under Mono, once System.Web has been
    /// used, a domain reads its configuration file no more.
    /// </summary>
    internal static class FreshDomain
    {
        private static readonly object m_Lock = new object();

        public static object Run(CrossAppDomainDelegate callback, string configFile = null)
        {
            lock (m_Lock)
                return RunAlone(callback, configFile);
        }

        private static object RunAlone(CrossAppDomainDelegate callback, string configFile)
        {
            AppDomain domain = AppDomain.CreateDomain("Fresh", null, new AppDomainSetup
            {
                ApplicationBase = AppDomain.CurrentDomain.BaseDirectory,
                ConfigurationFile = configFile ?? AppDomain.CurrentDomain.SetupInformation.ConfigurationFile
            });
            try
            {
                domain.DoCallBack(callback);
                return domain.GetData("Result");
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }
    }
}
