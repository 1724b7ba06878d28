// Plain stand-in for the networked RFID reader and its SDK, which cannot be had here: only the
// members that SWR calls. The reader is whatever listens on TCP at the address and port given to
// Connect. Each line it sends is a tag report, its EPCs in hex separated by spaces; an empty line
// is a keepalive. Applied settings and GPO changes are sent back to it as one line each.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;

namespace Impinj.OctaneSdk
{
    public delegate void ReaderEventHandler(ImpinjReader reader);
    public delegate void TagsReportedHandler(ImpinjReader reader, TagReport report);

    public enum ReaderMode { MaxThroughput, DenseReaderM4, DenseReaderM8, AutoSetDenseReader, Hybrid, MaxMiller }
    public enum SearchMode { DualTarget, ReaderSelected, SingleTarget, TagFocus }
    public enum AutoStartMode { Immediate }
    public enum AutoStopMode { None }
    public enum GpoMode { Normal }

    public class OctaneSdkException : Exception
    {
        public OctaneSdkException(string message) : base(message)
        {
        }
    }

    public class ImpinjReader
    {
        private TcpClient _client;
        private StreamWriter _peer;

        public event ReaderEventHandler KeepaliveReceived;
        public event ReaderEventHandler ConnectionLost;
        public event TagsReportedHandler TagsReported;

        public string Name { get; set; }

        public string Address { get; private set; }

        public int ConnectTimeout { get; set; }

        /// <summary>
        /// Opens the link within ConnectTimeout ms, then reads the reader's lines on a thread of its own.
        /// </summary>
        public void Connect(string address, int port)
        {
            TcpClient client = new TcpClient();
            try
            {
                if (!client.ConnectAsync(address, port).Wait(ConnectTimeout))
                {
                    throw new TimeoutException("no answer within " + ConnectTimeout + " ms");
                }
            }
            catch (Exception e)
            {
                client.Close();
                throw new OctaneSdkException("Cannot connect to " + address + ":" + port + ": " + (e.InnerException ?? e).Message);
            }
            Address = address;
            _client = client;
            _peer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\n" };
            StreamReader lines = new StreamReader(client.GetStream());
            new Thread(() => Listen(client, lines)) { IsBackground = true }.Start();
        }

        private void Listen(TcpClient client, StreamReader lines)
        {
            try
            {
                string line;
                while ((line = lines.ReadLine()) != null)
                {
                    if (line.Length == 0)
                    {
                        KeepaliveReceived?.Invoke(this);
                    }
                    else
                    {
                        TagsReported?.Invoke(this, new TagReport(line));
                    }
                }
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            // A link that the program closed itself is not lost.
            if (client == _client)
            {
                ConnectionLost?.Invoke(this);
            }
        }

        private StreamWriter Link()
        {
            if (_client == null)
            {
                throw new OctaneSdkException("Not connected to a reader.");
            }
            return _peer;
        }

        public void Disconnect()
        {
            TcpClient client = _client;
            _client = null;
            if (client != null)
            {
                client.Close();
            }
        }

        /// <summary>
        /// This stub only checks for a link; the SDK also asks the reader to send the events and
        /// reports it held while disconnected.
        /// </summary>
        public void ResumeEventsAndReports()
        {
            Link();
        }

        /// <summary>
        /// Returns fixed local defaults without asking the reader, whereas the SDK queries the
        /// connected reader for them.
        /// </summary>
        public Settings QueryDefaultSettings()
        {
            Link();
            return new Settings();
        }

        public void ApplySettings(Settings settings)
        {
            Link().WriteLine("settings mode {0} search {1} session {2} antennas {3} ldc {4} {5} {6}",
                settings.ReaderMode, settings.SearchMode, settings.Session,
                string.Join(",", settings.Antennas.Enabled.Select(a => a.Port + ":" + a.TxPowerInDbm)),
                settings.LowDutyCycle.IsEnabled ? "on" : "off",
                settings.LowDutyCycle.EmptyFieldTimeoutInMs, settings.LowDutyCycle.FieldPingIntervalInMs);
        }

        /// <summary>
        /// The settings already live on the peer since ApplySettings; this only needs the link.
        /// </summary>
        public void SaveSettings()
        {
            // The SDK also has the reader store the applied settings so they survive a reboot; the
            // stub stores nothing.
            Link();
        }

        public void SetGpo(ushort port, bool value)
        {
            Link().WriteLine("gpo {0} {1}", port, value);
        }
    }

    /// <summary>
    /// A reader's defaults: four antennas, all enabled.
    /// </summary>
    public class Settings
    {
        public ReaderMode ReaderMode { get; set; } = ReaderMode.AutoSetDenseReader;
        public SearchMode SearchMode { get; set; } = SearchMode.DualTarget;
        public ushort Session { get; set; } = 2;
        public Antennas Antennas { get; } = new Antennas(4);
        public LowDutyCycle LowDutyCycle { get; } = new LowDutyCycle();
        public ModeSetting<AutoStartMode> AutoStart { get; } = new ModeSetting<AutoStartMode>();
        public ModeSetting<AutoStopMode> AutoStop { get; } = new ModeSetting<AutoStopMode>();
        public Gpos Gpos { get; } = new Gpos();
        public Report Report { get; } = new Report();
        public bool HoldReportsOnDisconnect { get; set; }
        public Keepalives Keepalives { get; } = new Keepalives();
    }

    public class ModeSetting<T>
    {
        public T Mode { get; set; }
    }

    public class Antenna
    {
        public ushort Port { get; set; }
        public bool IsEnabled { get; set; } = true;
        public int TxPowerInDbm { get; set; } = 30;
    }

    public class Antennas
    {
        private readonly List<Antenna> _antennas = new List<Antenna>();

        public Antennas(int count)
        {
            for (ushort port = 1; port <= count; port++)
            {
                _antennas.Add(new Antenna { Port = port });
            }
        }

        public int Length
        {
            get
            {
                return _antennas.Count;
            }
        }

        public IEnumerable<Antenna> Enabled
        {
            get
            {
                return _antennas.Where(a => a.IsEnabled);
            }
        }

        public Antenna GetAntenna(ushort port)
        {
            return _antennas[port - 1];
        }

        public void DisableAll()
        {
            _antennas.ForEach(a => a.IsEnabled = false);
        }
    }

    public class LowDutyCycle
    {
        public bool IsEnabled { get; set; }
        public ushort EmptyFieldTimeoutInMs { get; set; }
        public ushort FieldPingIntervalInMs { get; set; }
    }

    public class Gpos
    {
        private readonly Dictionary<ushort, ModeSetting<GpoMode>> _gpos = new Dictionary<ushort, ModeSetting<GpoMode>>();

        public ModeSetting<GpoMode> GetGpo(ushort port)
        {
            if (!_gpos.ContainsKey(port))
            {
                _gpos[port] = new ModeSetting<GpoMode>();
            }
            return _gpos[port];
        }
    }

    public class Report
    {
        public bool IncludeFirstSeenTime { get; set; }
        public bool IncludeLastSeenTime { get; set; }
        public bool IncludeSeenCount { get; set; }
    }

    public class Keepalives
    {
        public bool Enabled { get; set; }
        public int PeriodInMs { get; set; }
        public bool EnableLinkMonitorMode { get; set; }
        public int LinkDownThreshold { get; set; }
    }

    public class TagData
    {
        private readonly string _hex;

        public TagData(string hex)
        {
            _hex = hex.ToUpperInvariant();
        }

        public string ToHexString()
        {
            return _hex;
        }
    }

    /// <summary>
    /// Two tags are equal when their EPCs are.
    /// </summary>
    public class Tag
    {
        public TagData Epc { get; set; }

        public override bool Equals(object other)
        {
            return other is Tag && ((Tag)other).Epc.ToHexString() == Epc.ToHexString();
        }

        public override int GetHashCode()
        {
            return Epc.ToHexString().GetHashCode();
        }
    }

    public class TagReport
    {
        public TagReport(string line)
        {
            Tags = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(epc => new Tag { Epc = new TagData(epc) }).ToList();
        }

        public List<Tag> Tags { get; private set; }
    }
}
