/*
 * Drives SWR against the Peer and checks four things: the settings line the stub writes, the
 * keepalive log, reconnection after a dropped link, and the GPO line. Each using block gets a new
 * Peer, so Program fields changed inside it are restored on Dispose.
 */
using System.Collections.Generic;
using Xunit;

namespace PelneDor.Tests
{
    public class SWRTests
    {
        [Fact]
        public void InitialisationReaderAppliesProgramsSettingsOrReturnsFalse()
        {
            using (Peer peer = new Peer())
            {
                // These values override App.config's; the expected line below shows "Hybrid" sent
                // as TagFocus, antenna 2 left out and antenna 3 added at 25 dBm.
                Program.reader_mode = "MaxThroughput";
                Program.reader_search_mode = "Hybrid";
                Program.reader_session = 3;
                Program.antenna1_power = 20;
                Program.antenna2_activate = 0;
                Program.antenna3_activate = 1;
                Program.antenna3_power = 25;
                Program.reader_ldc = 0;
                Assert.True(new SWR().InitialisationReader());
                peer.Accept();
                Assert.Equal("settings mode MaxThroughput search TagFocus session 3 antennas 1:20,3:25 ldc off 500 200", peer.ReadLine());
            }
            using (Peer peer = new Peer())
            {
                // An unknown mode name is expected to leave the stub's default AutoSetDenseReader
                // in place.
                Program.reader_mode = "Turbo";
                Assert.True(new SWR().InitialisationReader());
                peer.Accept();
                Assert.StartsWith("settings mode AutoSetDenseReader ", peer.ReadLine());
            }
            using (Peer peer = new Peer())
            {
                // A negative session is expected to make InitialisationReader return false.
                Program.reader_session = -1;
                Assert.False(new SWR().InitialisationReader());
            }
            using (Peer peer = new Peer())
            {
                // Nothing listens on loopback port 1, so the connection is refused and the failure
                // message is expected on the console.
                Program.reader_port = 1;
                Assert.False(new SWR().InitialisationReader());
                Assert.Contains("Failed to connect.", peer.Output);
            }
        }

        [Fact]
        public void AKeepaliveIsLoggedWithTheReadersName()
        {
            using (Peer peer = new Peer())
            {
                Program.reader_name = "Dock 2";
                new SWR().InitialisationReader();
                peer.Accept();
                // An empty line is a keepalive to the stub; the log is expected to show the
                // reader's name and its loopback address.
                peer.Send("");
                Peer.WaitFor(() => peer.Output.Contains("Keepalive received from Dock 2 (127.0.0.1)"));
            }
        }

        [Fact]
        public void SWRReconnectsWhenThePeerDropsAndTagsStillArrive()
        {
            using (Peer peer = new Peer())
            {
                SWR swr = new SWR();
                List<string> epcs = new List<string>();
                swr.AfficheMessage += tag => epcs.Add(tag.Epc.ToHexString());
                swr.InitialisationReader();
                peer.Accept();
                // Closing the socket ends the stub's read loop, which raises ConnectionLost
                // because the link was not closed by the program; the second Accept expects SWR to
                // connect again on the same port.
                peer.Drop();
                peer.Accept();
                // Sent in lower case; the stub's TagData upper-cases it, hence ABC123.
                peer.Send("abc123");
                Peer.WaitFor(() => epcs.Contains("ABC123"));
            }
        }

        [Fact]
        public void ChangeGPOSendsItsPortAndValue()
        {
            using (Peer peer = new Peer())
            {
                SWR swr = new SWR();
                swr.InitialisationReader();
                peer.Accept();
                // Discards the settings line written during InitialisationReader.
                peer.ReadLine();
                swr.changeGPO(3, false);
                // bool formats as "False", so the value arrives capitalized.
                Assert.Equal("gpo 3 False", peer.ReadLine());
            }
        }
    }
}
