/*
 * Child window that activates the app's license and checks it on later runs. A device id is formed
 * by summing the GPU device ids. isValidLicense compares that id, and a SHA-1 checksum, against
 * license fields saved in isolated storage settings. Clicking OK sends the entered serial and the
 * device id as a framed SOAP envelope in an asynchronous POST. GetRequestStreamCallback writes the
 * body, GetResponse decodes the reply, and ProcessLicenseResponse verifies the reply's checksum
 * and replaces the stored fields. All of these steps share the RequestState held in
 * myRequestState, which carries the request, the body parts, the decoded reply and any failure
 * text.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Text;
using System.IO;
using System.Net;
using System.Threading;
using System.Security.Cryptography;
using System.IO.IsolatedStorage;
using System.Xml;
namespace ArtHistoryFlashcards
{
    public partial class LicenseCode : ChildWindow
    {
        /// <summary>
        /// Source of the requestNumber sent with each activation request, in the range 0 to
        /// 9,999,999.
        /// </summary>
        private Random random;

        /// <summary>
        /// Shared by AuthorizeLicense and the asynchronous callbacks, which get this same object
        /// back through AsyncState. The request, body bytes, reply text and failure text all pass
        /// through it.
        /// </summary>
        private RequestState myRequestState;
        /// <summary>
        /// Set by GetResponse when the reply does not start with the "00 " marker.
        /// </summary>
        public bool ContainsError;
        public bool IsSuccess;
        public bool IsStarted;

        internal CardSet CardSet { get; set; }

        public LicenseCode()
        {
            random = new Random();
            myRequestState = new RequestState();
            InitializeComponent();
        }

        /// <summary>
        /// The device id is the sum of all GPU DeviceId values as a decimal string, the same value
        /// OKButton_Click sends to the server. A license stored for one set of GPUs therefore fails
        /// the parameter comparison in CheckHash on another. For example, GPUs with ids 4 and 7
        /// give "11", and no GPUs give "0".
        /// </summary>
        public bool isValidLicense()
        {
            bool returnValue;
            IsolatedStorageSettings oAppSettings = IsolatedStorageSettings.ApplicationSettings;

            Analytics analytics = new Analytics();
            string dataString = string.Empty;
            int i = 0;
            foreach (GpuInformation g in analytics.GpuCollection)
            {
                i += g.DeviceId;
            }

            string osversion = Environment.OSVersion.Platform.ToString();
            if (osversion.ToUpper().StartsWith("MACINTEL"))
            {
                dataString = i.ToString();
            }
            else
            {
                dataString = i.ToString();
            }


            returnValue = CheckHash(oAppSettings, dataString);

            return returnValue;
        }
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            string licenseId = txtSerialNumber.Text.Trim();
            IsStarted = true;
            Analytics analytics = new Analytics();
            int i = 0;
            foreach (GpuInformation g in analytics.GpuCollection)
            {
                i += g.DeviceId;
            }

            // AuthorizeLicense only starts the request and closes the dialog; the reply is handled
            // later on the callback path.
            AuthorizeLicense(licenseId, i.ToString());
        }
        private void WaitForResponse()
        {
            int i = 50;
            int counter = 0;
            while (i != counter && !myRequestState.IsSuccess)
            {
                Thread.Sleep(100);
                counter++;
            }
        }


        /// <summary>
        /// Builds the checksum that CheckHash and ProcessLicenseResponse compare against. The five
        /// fields go into a fixed template in the order timestampe, licenseId, chagedDate,
        /// expireDate, parameter, which is encoded as UTF-16, hashed with SHA-1 and Base64-encoded.
        /// The 20-byte hash gives a 28-character string. Changing the template or the field order
        /// makes every stored checksum stop matching.
        /// </summary>
        private string GetEncriptString(string licenseId, string timestampe, string chagedDate, string expireDate, string parameter)
        {
            string s = string.Format("D6lz7Ga2Il7@2xXxx6{0}11a{1}75vWjZ{2}223erA{3}$h{4}", timestampe, licenseId, chagedDate, expireDate, parameter);
            UnicodeEncoding ByteConverter = new UnicodeEncoding();
            byte[] DataToEncrypt = ByteConverter.GetBytes(s);
            SHA1Managed sha1 = new SHA1Managed();
            byte[] result = sha1.ComputeHash(DataToEncrypt);
            string verifier = Convert.ToBase64String(result);
            return verifier;
        }

        /// <summary>
        /// Each of the six keys must be present: license, timestampe, chagedDate, expireDate,
        /// parameter and checksum. A missing key makes the result false and leaves that field
        /// empty. The checksum is recomputed only when all six are present. Key names must match
        /// the ones ProcessLicenseResponse writes, spelling included.
        /// </summary>
        public bool CheckHash(IsolatedStorageSettings userSettings, string deviceId)
        {
            bool isValidLicense = true;
            string licenseId = "";
            string timestampe = "";
            string chagedDate = "";
            string expireDate = "";
            string parameter = "";
            string checksum = "";
            if (userSettings.Contains("license") == false)
            {
                isValidLicense = false;
            }
            else
            {
                licenseId = userSettings["license"] as string;
            }

            if (userSettings.Contains("timestampe") == false)
            {
                isValidLicense = false;
            }
            else
            {
                timestampe = userSettings["timestampe"] as string;
            }

            if (userSettings.Contains("chagedDate") == false)
            {
                isValidLicense = false;
            }
            else
            {
                chagedDate = userSettings["chagedDate"] as string;
            }

            if (userSettings.Contains("expireDate") == false)
            {
                isValidLicense = false;
            }
            else
            {
                expireDate = userSettings["expireDate"] as string;
            }

            if (userSettings.Contains("parameter") == false)
            {
                isValidLicense = false;
            }
            else
            {
                parameter = userSettings["parameter"] as string;
            }

            // The stored parameter is the device id the license was issued for, so a different GPU
            // sum rejects it.
            if (parameter != deviceId && deviceId != "")
            {
                isValidLicense = false;
            }

            if (userSettings.Contains("checksum") == false)
            {
                isValidLicense = false;
            }
            else
            {
                checksum = userSettings["checksum"] as string;
            }

            if (isValidLicense)
            {
                string trueChecksum;
                trueChecksum = GetEncriptString(licenseId, timestampe, chagedDate, expireDate, parameter);

                if (checksum == trueChecksum)
                {
                    isValidLicense = true;
                }
                else
                {
                    isValidLicense = false;
                }

                if (deviceId == "")
                {
                    isValidLicense = true;
                }
            }


            return isValidLicense;
        }

        public void AuthorizeLicense(string licenseId, string deviceId)
        {

            StringBuilder soapRequest = new StringBuilder(1000);
            UnicodeEncoding encoding = new UnicodeEncoding();
            int requestNumber = random.Next(10000000);

            soapRequest.Append("<?xml version='1.0' encoding='utf-8'?><s:Envelope xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' xmlns:xsd='http://www.w3.org/2001/XMLSchema' xmlns:s='http://schemas.xmlsoap.org/soap/envelope/'><s:Body><AuthorizeDevice xmlns='urn:devicesecurecom'><licenseId>");
            soapRequest.Append(licenseId);
            soapRequest.Append("</licenseId><requestNumber>");
            soapRequest.Append(requestNumber.ToString());
            soapRequest.Append("</requestNumber>");
            soapRequest.Append("<deviceId>");
            soapRequest.Append(deviceId);
            soapRequest.Append("</deviceId>");
            soapRequest.Append("</AuthorizeDevice></s:Body></s:Envelope>");



            // The envelope is turned into bytes by UnicodeEncoding, so data2 holds two bytes per
            // character.
            string request = soapRequest.ToString();

            // The body is framed as data1, then the 4-byte length of data2 from BitConverter, then
            // data2, and GetRequestStreamCallback writes them in that order. ContentLength counts
            // all three parts. A 300-character envelope gives 600 bytes in data2 and a
            // ContentLength of 6 + 600 + 4 = 610.
            byte[] data1 = new byte[] { (byte)'<', (byte)'V', (byte)'9', (byte)'.', (byte)'9', (byte)'>' };
            byte[] data2 = encoding.GetBytes(request);

            string address;
            // A value saved under activationService overrides the built-in service address.
            if (!IsolatedStorageSettings.ApplicationSettings.TryGetValue("activationService", out address))
            {
                address = "https://secure.devicesecure.com/Services/ActivationService.asmx";
            }
            HttpWebRequest webrequest = (HttpWebRequest)WebRequest.Create(address);
            webrequest.Method = "POST";
            webrequest.ContentLength = data1.Length + data2.Length + 4;
            webrequest.ContentType = "text/xml; charset=\"utf-8\"";
            myRequestState.Request = webrequest;
            myRequestState.data1 = data1;
            myRequestState.data2 = data2;
            // Only starts the asynchronous chain; everything after this runs in
            // GetRequestStreamCallback and then GetResponse.
            webrequest.BeginGetRequestStream(new AsyncCallback(GetRequestStreamCallback), myRequestState);
            // Closes the dialog at once, before any reply has arrived.
            this.DialogResult = true;

        }

        /// <summary>
        /// Called at the end of GetResponse on the callback path. The failure path is handed to the
        /// Dispatcher, so its message box and the closing of the main window run through the
        /// window's dispatcher.
        /// </summary>
        private void ProcessLicenseResponse()
        {
            if (!myRequestState.IsSuccess)
            {
                Dispatcher.BeginInvoke(new Action(OpenLicenseFile));
            }
            else
            {
                XmlReaderSettings settings = new XmlReaderSettings();
                settings.IgnoreWhitespace = true;
                XmlReader reader = null;
                string responseString = myRequestState.ResponseString;
                // XML 1.0 does not allow control character 31, so each occurrence is turned into a
                // space before XmlReader parses the text.
                responseString = responseString.Replace(Convert.ToChar(31), Convert.ToChar(32));
                StringReader stringReader = new StringReader(responseString);
                reader = XmlReader.Create(stringReader, settings);
                string timestampe = "";
                string licenseId = "";
                string chagedDate = "";
                string expireDate = "";
                string parameter = "";
                string checksum = "";

                // Reads the License attributes and the text of the Parameter and Checksum
                // elements. Fields the reply lacks keep their empty start value or become null,
                // and the checksum comparison below then decides whether anything is stored.
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element && reader.LocalName == "License")
                    {
                        timestampe = reader.GetAttribute("timestamp");
                        licenseId = reader.GetAttribute("licenseId");
                        chagedDate = reader.GetAttribute("changedDate");
                        expireDate = reader.GetAttribute("expireDate");
                    }
                    else if (reader.NodeType == XmlNodeType.Element && reader.LocalName == "Parameter")
                    {
                        parameter = reader.ReadElementContentAsString();
                    }
                    else if (reader.NodeType == XmlNodeType.Element && reader.LocalName == "Checksum")
                    {
                        checksum = reader.ReadElementContentAsString();
                    }
                }

                string trueChecksum = GetEncriptString(licenseId, timestampe, chagedDate, expireDate, parameter);
                // Fields are stored only when the reply's checksum matches the one recomputed
                // here, so the next CheckHash sees a consistent set.
                if (checksum == trueChecksum)
                {
                    // Each key is removed before Add because IsolatedStorageSettings.Add throws
                    // when the key already exists.
                    IsolatedStorageSettings userSettings = IsolatedStorageSettings.ApplicationSettings;
                    if (userSettings.Contains("license"))
                    {
                        userSettings.Remove("license");
                    }
                    if (userSettings.Contains("timestampe"))
                    {
                        userSettings.Remove("timestampe");
                    }
                    if (userSettings.Contains("chagedDate"))
                    {
                        userSettings.Remove("chagedDate");
                    }
                    if (userSettings.Contains("expireDate"))
                    {
                        userSettings.Remove("expireDate");
                    }
                    if (userSettings.Contains("parameter"))
                    {
                        userSettings.Remove("parameter");
                    }
                    if (userSettings.Contains("checksum"))
                    {
                        userSettings.Remove("checksum");
                    }

                    userSettings.Add("license", licenseId);
                    userSettings.Add("timestampe", timestampe);
                    userSettings.Add("expireDate", expireDate);
                    userSettings.Add("chagedDate", chagedDate);
                    userSettings.Add("parameter", parameter);
                    userSettings.Add("checksum", checksum);
                }
            }

            // Set after either branch, so it records that a reply was handled, not that the
            // license was accepted.
            IsSuccess = true;
            this.DialogResult = true;
        }

        /// <summary>
        /// Shows one message, which is FailureString if GetResponse set one or a generic network
        /// message otherwise. It then closes the application's main window.
        /// </summary>
        private void OpenLicenseFile()
        {
            while (true)
            {
                if (string.IsNullOrEmpty(myRequestState.FailureString))
                {
                    break;
                }
                else
                {
                    MessageBox.Show(myRequestState.FailureString);
                    break;
                }
            }


            while (string.IsNullOrEmpty(myRequestState.FailureString))
            {
                MessageBox.Show("Sorry,we cannt valid your licence,please check your network!");
                break;
            }

            Application.Current.MainWindow.Close();
        }
        /// <summary>
        /// Runs when the server replies. A reply starting with the three bytes '0', '0', space
        /// carries an encoded payload; any other reply is read as UTF-8 text.
        /// </summary>
        private void GetResponse(IAsyncResult ar)
        {
            RequestState myRequestState = (RequestState)ar.AsyncState;
            myRequestState.progress = "-GetResponse";
            HttpWebRequest myHttpWebRequest = myRequestState.Request;
            myRequestState.Response = (HttpWebResponse)myHttpWebRequest.EndGetResponse(ar);
            //processing response information specific to need
            myRequestState.progress = "-EndGetResponse";
            Stream streamResponse = myRequestState.Response.GetResponseStream();
            byte[] b = new byte[3];
            streamResponse.Read(b, 0, 3);
            if (b[0] == (byte)'0' && b[1] == (byte)'0' && b[2] == (byte)' ') // Normal response   
            {
                // Reads into a fixed 1 MB buffer, whose first four bytes hold the payload length
                // in bytes.
                byte[] b1 = new byte[1024 * 1024]; // if we receive a plaintext version longer than 1MB, we need to increase it.                
                streamResponse.Read(b1, 0, 1024 * 1024);
                int l = BitConverter.ToInt32(b1, 0);
                byte[] response = new byte[b1.Length];
                // Decodes by swapping the two nibbles of each byte, inverting all its bits and
                // filling response in reverse order. For example, 0x3A becomes 0xA3 after the swap
                // and 0x5C after the inversion.
                for (int i = 0; i < b1.Length; i++)
                {
                    byte ch = (byte)(b1[i] & 0xF0);
                    ch >>= 4;
                    ch &= 0x0F;
                    byte cl = (byte)(b1[i] & 0x0F);
                    cl <<= 4;
                    cl &= 0xF0;
                    ch |= cl;

                    response[b1.Length - 1 - i] = (byte)~ch;
                }

                // After the reversal the length bytes sit at the very end of response, so the
                // payload is the l bytes just before the last four. With l = 200 it starts at
                // 1,048,576 - 204 = 1,048,372 and decodes as 100 UTF-16 characters.
                myRequestState.ResponseString = Encoding.Unicode.GetString(response, b1.Length - l - 4, l);
                myRequestState.IsSuccess = true;
            }
            else
            {
                // Error response
                try
                {
                    StreamReader sr = new StreamReader(streamResponse, Encoding.UTF8);
                    while (true)
                    {
                        myRequestState.ResponseString = sr.ReadToEnd();
                        // A reply containing DATA ERROR, in any letter case, sets a FailureString
                        // that OpenLicenseFile shows instead of the generic message.
                        if (myRequestState.ResponseString.ToUpper().Contains("DATA ERROR"))
                        {
                            myRequestState.FailureString = "Your network configure is wrong!";
                            break;
                        }
                        break;
                    }
                }

                catch
                {
                }
                ContainsError = true;
            }

            // ProcessLicenseResponse runs after both branches, and IsSuccess on the shared state
            // picks its path.
            myRequestState.Response.Close();
            myRequestState.progress = "-CloseResponse";
            ProcessLicenseResponse();
        }

        /// <summary>
        /// Writes the framed body built by AuthorizeLicense, then starts waiting for the response.
        /// The three writes must keep the order and sizes that ContentLength counts.
        /// </summary>
        private void GetRequestStreamCallback(IAsyncResult ar)
        {
            RequestState myRequestState = (RequestState)ar.AsyncState;
            myRequestState.progress = "-GetRequestStreamCallback";
            HttpWebRequest myHttpWebRequest = myRequestState.Request;
            myRequestState.progress = "-GetRequestStream";

            try
            {
                myRequestState.RequestStream = myHttpWebRequest.EndGetRequestStream(ar);
            }
            catch (Exception e)
            {
                myRequestState.progress = e.Message;
            }
            myRequestState.progress = "-EndGetRequestStream";
            myRequestState.RequestStream.Write(myRequestState.data1, 0, myRequestState.data1.Length);
            myRequestState.RequestStream.Write(BitConverter.GetBytes(myRequestState.data2.Length), 0, 4);
            myRequestState.RequestStream.Write(myRequestState.data2, 0, myRequestState.data2.Length);
            myRequestState.RequestStream.Close();
            myRequestState.progress = "-BeginGetResponse";
            myRequestState.Request.BeginGetResponse(new AsyncCallback(GetResponse), myRequestState);
        }

        private void WaitForAuthorization()
        {
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Cancelling closes the dialog and also shuts the application down.
            this.DialogResult = false;
            App.Instance.Shutdown();
        }

        private void txtSerialNumber_TextChanged(object sender, TextChangedEventArgs e)
        {
            // OK becomes enabled once the serial has 36 or more characters; this handler never
            // disables it again.
            if (txtSerialNumber.Text.Length > 35)
            {
                OKButton.IsEnabled = true;
            }
        }
    }
}
