// Stand-in for WMI's scripting objects (WbemScripting: SWbemLocator, SWbemServices, SWbemSink), which
// an elevated out-of-browser Silverlight 4 application reaches through COM automation. WMI can't be had
// here: the one query MACAddressManager asks, the IP-enabled network adapters, is answered from this
// machine's adapters (System.Net.NetworkInformation).
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows.Threading;

namespace WbemScripting
{
    /// <summary>The WMI objects AutomationFactory.CreateObject makes, by ProgID.</summary>
    internal static class WbemObjects
    {
        internal static object Create(string progID)
        {
            switch (progID)
            {
                case "WbemScripting.SWbemLocator": return new SWbemLocator();
                case "WbemScripting.SWbemSink": return new SWbemSink();
                default: throw new NotSupportedException("COM automation has no " + progID + " here.");
            }
        }
    }

    public class SWbemLocator
    {
        public SWbemServices ConnectServer(string server) { return new SWbemServices(); }
    }

    public class SWbemServices
    {
        public SWbemSecurity Security_ { get; } = new SWbemSecurity();

        /// <summary>Raises the sink's OnObjectReady on the UI thread, after this returns, once per adapter that is up, not the loopback and has an IP address.</summary>
        public void ExecQueryAsync(SWbemSink sink, string query)
        {
            if (query != "SELECT * FROM Win32_NetworkAdapterConfiguration WHERE IPEnabled = True") throw new NotSupportedException("WMI can't answer " + query + " here.");
            foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (adapter.OperationalStatus != OperationalStatus.Up || adapter.NetworkInterfaceType == NetworkInterfaceType.Loopback || adapter.GetIPProperties().UnicastAddresses.Count == 0) continue;
                Win32_NetworkAdapterConfiguration configuration = new Win32_NetworkAdapterConfiguration
                {
                    MACAddress = string.Join(":", adapter.GetPhysicalAddress().GetAddressBytes().Select(b => b.ToString("X2")))
                };
                Dispatcher.Main.BeginInvoke(() => sink.RaiseObjectReady(configuration));
            }
        }
    }

    public class SWbemSecurity
    {
        public int ImpersonationLevel { get; set; }
    }

    public class SWbemSink
    {
        public event EventHandler OnObjectReady;

        internal void RaiseObjectReady(object wbemObject) { OnObjectReady?.Invoke(wbemObject, EventArgs.Empty); }
    }

    public class Win32_NetworkAdapterConfiguration
    {
        /// <summary>In WMI's form: 00:1A:2B:3C:4D:5E.</summary>
        public string MACAddress { get; internal set; }
    }
}
