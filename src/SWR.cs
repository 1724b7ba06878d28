/*
 * Wraps one networked RFID reader through the Octane SDK and pushes each tag it reads to
 * subscribers of an event. InitialisationReader is the entry point: it connects through
 * ConnectToReader, builds settings from the static values on Program, applies and saves them, then
 * attaches the keepalive, connection-lost and tag handlers. Tag reports flow through
 * OnTagsReported into AfficheMessage, and a lost connection is answered by disconnecting and
 * calling ConnectToReader again. All instances share one static reader object, so connect,
 * disconnect and GPO calls from any instance act on the same device.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Impinj.OctaneSdk;
using System.Windows.Forms;

namespace PelneDor
{
    public class SWR
    {
        public delegate void onReading(Tag t);
        /// <summary>
        /// Raised once for each distinct tag in every report the reader sends, from the SDK's
        /// callback in OnTagsReported.
        /// </summary>
        public event onReading AfficheMessage;
        private const string READER_HOSTNAME = "192.168.0.105";
        /// <summary>
        /// Static, so every SWR instance drives the same reader connection.
        /// </summary>
        private static ImpinjReader reader = new ImpinjReader();
        private List<string> _puces = new List<string>();
        private int port = 5089;
        
        public SWR()
        {
            try
            {

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Connection settings come from Program at call time, so changes there take effect on the
        /// next connect or reconnect.
        /// </summary>
        public void ConnectToReader()

        {

            String readerName = Program.reader_name;
            String readerIP = Program.reader_ip;
            int readerPort = Program.reader_port;
            int readerTimeout = Program.reader_timeout;

            // Failure is only written to the console and not returned, so callers such as
            // InitialisationReader carry on either way; an InvalidOperationException is absorbed
            // without any message.
            try
            {
                Console.WriteLine("Attempting to connect to {0} ({1}).", readerName, readerIP);

                // The timeout is set before Connect because it governs that connection attempt.
                reader.ConnectTimeout = readerTimeout;
                reader.Connect(readerIP, readerPort);
                Console.WriteLine("Successfully connected.");
                // Releases events and reports the reader held, which matters after a reconnect
                // since reports are held while disconnected.
                reader.ResumeEventsAndReports();
            }
            catch (OctaneSdkException)
            {
                Console.WriteLine("Failed to connect.");
            }
            catch (InvalidOperationException)
            {
            }
        }

        /// <summary>
        /// Returns true only when every step succeeds and the console line is confirmed; any
        /// exception is printed and yields false.
        /// </summary>
        public bool InitialisationReader()
        {
            bool returnValue = false;

            int readerLDC = Program.reader_ldc;
            string readerMode = Program.reader_mode;
            string readerSearchMode = Program.reader_search_mode;

            int antenna1_activate = Program.antenna1_activate;
            int antenna1_power = Program.antenna1_power;

            int antenna2_activate = Program.antenna2_activate;
            int antenna2_power = Program.antenna2_power;

            int antenna3_activate = Program.antenna3_activate;
            int antenna3_power = Program.antenna3_power;

            int antenna4_activate = Program.antenna4_activate;
            int antenna4_power = Program.antenna4_power;

            int readerSession = Program.reader_session;
            int readerLDCDelay = Program.reader_ldc_delay;
            int readerLDCInterval = Program.reader_ldc_interval;

            try
            {
                reader.Name = Program.reader_name;
                //on envoi le nom du lecteur

                ConnectToReader();
                Settings settings = reader.QueryDefaultSettings();
                // Convert.ToBoolean on an int gives true for any nonzero value, so 0 disables low
                // duty cycle and 1 or 5 enables it.
                settings.LowDutyCycle.IsEnabled = Convert.ToBoolean(readerLDC);

                // A mode string that matches no case leaves the reader's default mode in place.
                switch (readerMode)
                {
                    case "MaxThroughput": settings.ReaderMode = ReaderMode.MaxThroughput; break;
                    case "DenseReaderM4": settings.ReaderMode = ReaderMode.DenseReaderM4; break;
                    case "DenseReaderM8": settings.ReaderMode = ReaderMode.DenseReaderM8; break;
                    case "AutoSetDenseReader": settings.ReaderMode = ReaderMode.AutoSetDenseReader; break;
                    case "Hybrid": settings.ReaderMode = ReaderMode.Hybrid; break;
                    case "MaxMiller": settings.ReaderMode = ReaderMode.MaxMiller; break;
                }

                switch (readerSearchMode)
                {
                    case "DualTarget": settings.SearchMode = SearchMode.DualTarget; break;
                    case "ReaderSelected": settings.SearchMode = SearchMode.ReaderSelected; break;
                    case "SingleTarget": settings.SearchMode = SearchMode.SingleTarget; break;
                    // The configuration value "Hybrid" selects the TagFocus search mode.
                    case "Hybrid": settings.SearchMode = SearchMode.TagFocus; break;
                }

                // Everything is disabled first, so any antenna numbered above 4 stays off, since
                // the loop only sets antennas 1 to 4.
                settings.Antennas.DisableAll();
                for (int i = 1; i <= settings.Antennas.Length; i++)
                {
                    switch (i)
                    {
                        case 1:
                            settings.Antennas.GetAntenna(Convert.ToUInt16(i)).IsEnabled = Convert.ToBoolean(antenna1_activate);
                            settings.Antennas.GetAntenna(Convert.ToUInt16(i)).TxPowerInDbm = antenna1_power;
                            break;
                        case 2:
                            settings.Antennas.GetAntenna(Convert.ToUInt16(i)).IsEnabled = Convert.ToBoolean(antenna2_activate);
                            settings.Antennas.GetAntenna(Convert.ToUInt16(i)).TxPowerInDbm = antenna2_power;
                            break;
                        case 3:
                            settings.Antennas.GetAntenna(Convert.ToUInt16(i)).IsEnabled = Convert.ToBoolean(antenna3_activate);
                            settings.Antennas.GetAntenna(Convert.ToUInt16(i)).TxPowerInDbm = antenna3_power;
                            break;
                        case 4:
                            settings.Antennas.GetAntenna(Convert.ToUInt16(i)).IsEnabled = Convert.ToBoolean(antenna4_activate);
                            settings.Antennas.GetAntenna(Convert.ToUInt16(i)).TxPowerInDbm = antenna4_power;
                            break;
                    }   
                }

                // Convert.ToUInt16 throws an OverflowException for negative values or values above
                // 65535; the general catch below turns that into a false return.
                settings.Session = Convert.ToUInt16(readerSession);
                settings.LowDutyCycle.EmptyFieldTimeoutInMs = Convert.ToUInt16(readerLDCDelay);
                settings.LowDutyCycle.FieldPingIntervalInMs = Convert.ToUInt16(readerLDCInterval);

                settings.AutoStart.Mode = AutoStartMode.Immediate;
                settings.AutoStop.Mode = AutoStopMode.None;
                settings.Gpos.GetGpo(1).Mode = GpoMode.Normal;
                settings.Report.IncludeFirstSeenTime = true;
                settings.Report.IncludeLastSeenTime = true;
                settings.Report.IncludeSeenCount = true;
                settings.HoldReportsOnDisconnect = true;
                settings.Keepalives.Enabled = true;
                // With a 5000 ms period and a threshold of 5, the link counts as down after about
                // five missed keepalives, roughly 25 seconds, which raises ConnectionLost.
                settings.Keepalives.PeriodInMs = 5000;
                settings.Keepalives.EnableLinkMonitorMode = true;
                settings.Keepalives.LinkDownThreshold = 5;

                // Each call to this method adds another subscription, so calling it twice makes
                // every handler run twice per event.
                reader.KeepaliveReceived += OnKeepaliveReceived;
                reader.ConnectionLost += OnConnectionLost;

                //### on applique ###
                reader.ApplySettings(settings);
                reader.SaveSettings();
                // The tag handler is attached only after the settings are applied and saved.
                reader.TagsReported += OnTagsReported;

                Console.WriteLine("Press enter to exit.");
                // Blocks the calling thread until Enter is pressed on the console, and only then
                // is success returned.
                Console.ReadLine();
                returnValue = true;
            }
            catch (OctaneSdkException e)
            {
                Console.WriteLine("Octane SDK exception: {0}", e.Message);
            }
            catch (InvalidCastException e)
            {
                Console.WriteLine("Exception : {0}", e.Message);
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception : {0}", e.Message);
            }

            return returnValue;
        }

        public static void Reader_TagsReported(ImpinjReader reader, TagReport report)
        {
        }

        /// <summary>
        /// Reconnection au lecteur en cas de déconnexion inopinée.
        /// </summary>
        /// <param name="reader">The reader.</param>
        public void OnConnectionLost(ImpinjReader reader)
        {
            Console.WriteLine("Connection lost : {0} ({1})", reader.Name, reader.Address);
            // Disconnecting first clears the broken session before ConnectToReader opens a new one
            // with the current Program values.
            reader.Disconnect();
            ConnectToReader();
            
        }

        /// <summary>
        /// Close connection SWR
        /// </summary>
        public void ReaderClose()
        {
            reader.Disconnect();
        }

        /// <summary>
        /// Handle the keepalive(s).
        /// </summary>
        /// <param name="reader">The reader.</param>
        public void OnKeepaliveReceived(ImpinjReader reader)
        {
            Console.WriteLine("Keepalive received from {0} ({1})", reader.Name, reader.Address);
        }

        public void OnTagsReported(ImpinjReader sender, TagReport report)
        {
            try
            {
                // Distinct removes repeats according to Tag's own equality before subscribers are
                // notified.
                foreach (Tag tag in report.Tags.Distinct())
                {
                    // With no subscriber attached, invoking the event throws, and that exception,
                    // like any a subscriber throws, is absorbed by the empty catch, so the rest of
                    // the report is skipped.
                    AfficheMessage(tag);
                }
            }

            catch (Exception)
            {
            }

        }

        /// <summary>
        /// The parameter port hides the class field of the same name; only SDK errors are shown in
        /// a message box, and any other exception reaches the caller.
        /// </summary>
        public void changeGPO(ushort port, bool value)
        {
            try
            {
                reader.SetGpo(port, value);

            }
            catch (OctaneSdkException e)
            {
                MessageBox.Show(e.Message);
            }
        }
    }
}
