/*
 * Plays the reader for the tests. It listens on a loopback port chosen by the system and puts that
 * port in Program.reader_port. A test can then accept the program's connection, read the lines it
 * writes and send tag reports or keepalives. The constructor saves every public field of Program
 * and Dispose writes them back, so settings a test changes don't reach the next test. Parallel
 * runs are turned off because these fields, the console and SWR's static reader are shared.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Impinj.OctaneSdk;
using Mono.Data.Sqlite;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PelneDor.Tests
{
    /// <summary>
    /// Plays the reader on an ephemeral port of 127.0.0.1, set in Program.reader_port. Each test
    /// starts as the program does, with a new reader and Program's settings from App.config, and
    /// reads what the program writes to the console.
    /// </summary>
    public class Peer : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system pick a free port; the constructor reads it back after Start.
        /// </summary>
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        /// <summary>
        /// Without binding flags this returns only public fields; all of Program's are static, so
        /// GetValue(null) works for each.
        /// </summary>
        private readonly FieldInfo[] _settings = typeof(Program).GetFields();
        private readonly object[] _saved;
        private readonly StringWriter _console = new StringWriter();
        private readonly TextWriter _output;
        private TcpClient _client;
        private StreamReader _lines;

        public Peer()
        {
            _saved = _settings.Select(f => f.GetValue(null)).ToArray();
            // Gives every test a fresh reader in SWR's non-public static field "reader"; if SWR
            // had no such field, GetField would return null and SetValue would throw.
            typeof(SWR).GetField("reader", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, new ImpinjReader());
            _listener.Start();
            Program.reader_port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            // Writes come from the stub's listener thread as well as the test thread; Output locks
            // the same wrapper, so it reads a consistent text.
            _output = TextWriter.Synchronized(_console);
            Console.SetOut(_output);
            // An empty reader makes Console.ReadLine return null at once instead of blocking;
            // ProgramTests replaces it when it needs Enter.
            Console.SetIn(new StringReader(""));
        }

        public string Output
        {
            get
            {
                lock (_output)
                {
                    return _console.ToString();
                }
            }
        }

        public void Accept()
        {
            var accepted = _listener.AcceptTcpClientAsync();
            Assert.True(accepted.Wait(10000), "the program did not connect");
            _client = accepted.Result;
            // A ReadLine that gets no line within 10 s throws IOException instead of hanging the
            // test.
            _client.ReceiveTimeout = 10000;
            _lines = new StreamReader(_client.GetStream());
        }

        public string ReadLine()
        {
            return _lines.ReadLine();
        }

        public void Send(string line)
        {
            byte[] bytes = System.Text.Encoding.ASCII.GetBytes(line + "\n");
            _client.GetStream().Write(bytes, 0, bytes.Length);
        }

        public void Drop()
        {
            _client.Close();
        }

        /// <summary>
        /// Polls up to 100 times at 100 ms, about 10 s, then asserts once more so a timeout fails
        /// the test.
        /// </summary>
        public static void WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++)
            {
                Thread.Sleep(100);
            }
            Assert.True(condition());
        }

        /// <summary>
        /// Makes the stand-in's database from sql/schema.sql and the given rows.
        /// </summary>
        public static void Database(string rows)
        {
            // GetTempFileName creates an empty file, which SQLite opens as a new database; schema
            // and rows run as one batch.
            string file = Path.GetTempFileName();
            using (SqliteConnection db = new SqliteConnection("Data Source=" + file))
            {
                db.Open();
                SqliteCommand command = db.CreateCommand();
                command.CommandText = File.ReadAllText("schema.sql") + rows;
                command.ExecuteNonQuery();
            }
            // Set only after the file is filled, because the stub reads this variable on every
            // Open.
            Environment.SetEnvironmentVariable("ORACLE_STANDIN_DB", file);
        }

        public void Dispose()
        {
            new SWR().ReaderClose();
            if (_client != null)
            {
                _client.Close();
            }
            _listener.Stop();
            // Restores reader_port and conn along with the other settings.
            for (int i = 0; i < _settings.Length; i++)
            {
                _settings[i].SetValue(null, _saved[i]);
            }
        }
    }
}
