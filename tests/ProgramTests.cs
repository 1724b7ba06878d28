/*
 * Runs Program end to end against the Peer and a SQLite database built from Rows, and checks
 * dataModel.GetInfo directly. The first test starts Main on its own thread, waits for the prompt,
 * and sends one report of five EPCs, including Known twice. It then releases a fake Enter and
 * checks the console lines. The second test opens Program.conn itself and queries items that Rows
 * sets up to match or to be filtered out.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using PelneDor.Model;
using Xunit;

namespace PelneDor.Tests
{
    public class ProgramTests
    {
        /// <summary>
        /// Item 1, with product Bath towel and two note lines.
        /// </summary>
        private const string Known = "E28011606000020A1B2C3D4E";
        /// <summary>
        /// Item 2, which has no uniqueresidentialitemproduct row.
        /// </summary>
        private const string NoProduct = "E28011606000020A1B2C3D4F";
        /// <summary>
        /// Item 7, whose customer number 3000000000 is too large for Int32, so the stub's GetInt32
        /// throws.
        /// </summary>
        private const string TooBig = "E28011606000020A1B2C3D50";

        /// <summary>
        /// Item 1 was out-scanned on note 9001 (two lines) a day ago and on the higher note 9002
        /// ten days ago. Item 3 has a short primary id and a secondary id. Items 4, 5 and 6 belong
        /// to an inactive customer, to business unit code 20, and have an id not 24 long. Item 7's
        /// customer number does not fit in Int32.
        /// </summary>
        private const string Rows = @"
insert into businessunit values (1, 10), (2, 20);
insert into customer values (1, 501, 'Hotel Nord', 1, 'Y'), (2, 502, 'Closed Inn', 1, 'N'), (3, 503, 'South', 2, 'Y'), (4, 3000000000, 'Big', 1, 'Y');
insert into client values (1, 1, 7001, 'Floor 1'), (2, 2, 7002, 'Floor 2'), (3, 3, 7003, 'Floor 3'), (4, 4, 7004, 'Floor 4');
insert into uniqueresidentialitem values (1, 'E28011606000020A1B2C3D4E', 1, 1), (2, 'E28011606000020A1B2C3D4F', 1, 1),
    (3, 'SHORT3', 1, 1), (4, '300833B2DDD9014000000004', 1, 2), (5, '300833B2DDD9014000000005', 2, 3), (6, 'E2801160', 1, 1),
    (7, 'E28011606000020A1B2C3D50', 1, 4);
insert into secondaryidresidentialitem values (3, '300833B2DDD9014000000003');
insert into product_desc values (1, 1, 'Bath towel'), (1, 2, 'Serviette');
insert into uniqueresidentialitemproduct values (1, 1);
insert into clientdeliverynote values (1, 9001), (2, 9002);
insert into clientdeliverynoteline values (1, 1), (2, 1), (3, 2);
insert into clientdelnotelinescan values (1, 1, datetime('now', '-1 days')), (3, 1, datetime('now', '-10 days'));
insert into flag values (3), (5);";

        /// <summary>
        /// Stands in for the keyboard: ReadLine blocks until Pressed is set, then returns "", so a
        /// wait on Console.ReadLine ends only when the test says so.
        /// </summary>
        private class Enter : TextReader
        {
            public readonly ManualResetEventSlim Pressed = new ManualResetEventSlim();

            public override string ReadLine()
            {
                Pressed.Wait();
                return "";
            }
        }

        [Fact]
        public void MainPrintsTheFlagIdsThenTheGarmentOfEachTagUntilEnter()
        {
            Peer.Database(Rows);
            using (Peer peer = new Peer())
            {
                Enter enter = new Enter();
                Console.SetIn(enter);
                Thread main = new Thread(Program.Main);
                main.Start();
                peer.Accept();
                // The report is sent only once the prompt is on the console.
                Peer.WaitFor(() => peer.Output.Contains("Press enter to exit."));
                // ABCDEF matches no row and serves as the marker to wait for; Known appears twice,
                // and Assert.Single below expects it printed once.
                peer.Send(Known + " " + NoProduct + " " + TooBig + " ABCDEF " + Known);
                Peer.WaitFor(() => peer.Output.Contains("ABCDEF : no item matches"));
                enter.Pressed.Set();
                Assert.True(main.Join(10000));

                string[] lines = peer.Output.Split('\n');
                // The first two lines are expected to be 3 and 5, the ids in the flag table.
                Assert.Equal(new[] { "3", "5" }, lines.Take(2));
                Assert.Single(lines, Known + " : id " + Known + ", customer 501 Hotel Nord, client 7001 Floor 1, last note 9001 with 2 items, product Bath towel");
                // Item 2 is expected to show Undefined for note and product and 0 items.
                Assert.Contains(NoProduct + " : id " + NoProduct + ", customer 501 Hotel Nord, client 7001 Floor 1, last note Undefined with 0 items, product Undefined", lines);
                Assert.Contains(lines, line => line.StartsWith(TooBig + " : look-up failed, "));
            }
        }

        [Fact]
        public void TheViewShowsActiveItemsOfUnit10WithTheirLastOutNoteOfTheWeek()
        {
            Peer.Database(Rows);
            // Main is not run here, so the connection that GetInfo is expected to use is opened by
            // hand.
            Program.conn.Open();
            try
            {
                // Item 3 is found by its secondary id, which comes back as Primaryid, while its
                // short primary id SHORT3 matches nothing.
                Assert.Equal("300833B2DDD9014000000003", dataModel.GetInfo("300833B2DDD9014000000003").Primaryid);
                Assert.Null(dataModel.GetInfo("SHORT3").Primaryid);
                // Item 1 is on note 9001, scanned a day ago, and on the higher note 9002, scanned
                // ten days ago; 9001 is expected because 9002 falls outside the week.
                Assert.Equal("9001", dataModel.GetInfo(Known).Notenumber);
                Assert.Equal("2", dataModel.GetInfo(Known).Itemonnote);
                // Items 4, 5 and 6 are filtered out: inactive customer, business unit code 20, and
                // an id not 24 characters long.
                Assert.Null(dataModel.GetInfo("300833B2DDD9014000000004").Primaryid);
                Assert.Null(dataModel.GetInfo("300833B2DDD9014000000005").Primaryid);
                Assert.Null(dataModel.GetInfo("E2801160").Primaryid);
            }
            finally
            {
                Program.conn.Close();
            }
        }
    }
}
