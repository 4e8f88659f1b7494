using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Runtime.InteropServices.Automation;

namespace ArtHistoryFlashcards
{
    public class MACAddressManager
    {
        public string MACAddress { get; private set; }

        dynamic _wmiService;
        dynamic _wmiSink;

        public event EventHandler OnGetMACAddressCompleted;

        /// <summary>
        /// Does nothing unless running out of browser with elevated permissions and automation
        /// available; then the event never fires and MACAddress stays null.
        /// </summary>
        public void BeginGetMACAddress()
        {
            //Get MAC address of adapter(s) with IP enabled
            //indicates that adapter is (likely) in use
            if (System.Windows.Application.Current.IsRunningOutOfBrowser)
            {
                if (System.Windows.Application.Current.HasElevatedPermissions)
                {
                    if (AutomationFactory.IsAvailable)
                    {
                        dynamic locator = AutomationFactory.CreateObject("WbemScripting.SWbemLocator");

                        // Connect to CIM (common interface model)...the umbrella for WMI
                        // on the local machine
                        _wmiService = locator.ConnectServer(".");
                        // 3 is the WMI impersonate level.
                        _wmiService.Security_.ImpersonationLevel = 3;

                        // Held in a field so the sink stays referenced until results arrive.
                        _wmiSink = AutomationFactory.CreateObject("WbemScripting.SWbemSink");
                        dynamic sink = _wmiSink;
                        EventHandler objectReadyHandler = new EventHandler(OnGetMACAddress);
                        sink.OnObjectReady += objectReadyHandler;

                        // IPEnabled=True means the adapter is (likely) in use
                        string query = "SELECT * FROM Win32_NetworkAdapterConfiguration WHERE IPEnabled = True";
                        _wmiService.ExecQueryAsync(_wmiSink, query);
                    }
                }
            }
        }

        /// <summary>
        /// Runs once for each adapter the query returns, so MACAddress ends up as the last adapter
        /// reported and OnGetMACAddressCompleted can fire several times.
        /// </summary>
        void OnGetMACAddress(object sender, EventArgs e)
        {
            dynamic networkConfiguration = sender;
            // Get the network adapter's MAC (will be physical address yielded)
            MACAddress = networkConfiguration.MACAddress;
            if (OnGetMACAddressCompleted != null)
            {
                this.OnGetMACAddressCompleted(this, EventArgs.Empty);
            }
        }
    }
}
