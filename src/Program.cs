/*
 * Reads the reader, antenna and database settings from App.config into public static fields when
 * Program is first used. Main opens the Oracle connection, creates a DataReader, attaches
 * PrintGarment to SWR's AfficheMessage event and calls InitialisationReader, then closes the
 * reader and the connection. PrintGarment looks up each reported EPC through dataModel.GetInfo and
 * writes one console line per tag. The fields are public and writable, so the tests overwrite them
 * before each run.
 */
using System;
using System.Configuration;
using Impinj.OctaneSdk;
using Oracle.ManagedDataAccess.Client;
using PelneDor.Class;
using PelneDor.Model;

namespace PelneDor
{
    /// <summary>
    /// Start of the program. Each setting is read from App.config under the field's own name.
    /// </summary>
    public class Program
    {
        /// <summary>
        /// Static initializers run in this order on first use of Program; a missing string key
        /// leaves its field null.
        /// </summary>
        public static string reader_name = ConfigurationManager.AppSettings["reader_name"];
        public static string reader_ip = ConfigurationManager.AppSettings["reader_ip"];
        public static int reader_port = Setting("reader_port");
        public static int reader_timeout = Setting("reader_timeout");
        public static int reader_ldc = Setting("reader_ldc");
        public static string reader_mode = ConfigurationManager.AppSettings["reader_mode"];
        public static string reader_search_mode = ConfigurationManager.AppSettings["reader_search_mode"];
        public static int antenna1_activate = Setting("antenna1_activate");
        public static int antenna1_power = Setting("antenna1_power");
        public static int antenna2_activate = Setting("antenna2_activate");
        public static int antenna2_power = Setting("antenna2_power");
        public static int antenna3_activate = Setting("antenna3_activate");
        public static int antenna3_power = Setting("antenna3_power");
        public static int antenna4_activate = Setting("antenna4_activate");
        public static int antenna4_power = Setting("antenna4_power");
        public static int reader_session = Setting("reader_session");
        public static int reader_ldc_delay = Setting("reader_ldc_delay");
        public static int reader_ldc_interval = Setting("reader_ldc_interval");
        /// <summary>
        /// Created here but opened only in Main; ProgramTests opens and closes it directly to call
        /// GetInfo without Main.
        /// </summary>
        public static OracleConnection conn = new OracleConnection(ConfigurationManager.AppSettings["conn"]);

        /// <summary>
        /// A missing key gives 0, because Convert.ToInt32 of a null string returns 0; a non-numeric
        /// value throws FormatException, which surfaces as a TypeInitializationException on first
        /// use of Program.
        /// </summary>
        private static int Setting(string key)
        {
            return Convert.ToInt32(ConfigurationManager.AppSettings[key]);
        }

        public static void Main()
        {
            // Opened before the reader starts, so it is already open when the first tag arrives.
            conn.Open();
            new DataReader();

            SWR swr = new SWR();
            // Attached before InitialisationReader, so the first report already has a handler.
            swr.AfficheMessage += PrintGarment;
            // Tags are printed as they come until Enter is pressed.
            swr.InitialisationReader();
            swr.ReaderClose();
            conn.Close();
        }

        private static void PrintGarment(Tag tag)
        {
            string epc = tag.Epc.ToHexString();
            Garment garment;
            try
            {
                // Any exception is printed and the tag skipped, so one bad row does not escape the
                // handler; ProgramTests' TooBig item, whose customer number 3000000000 exceeds
                // Int32, takes this path.
                garment = dataModel.GetInfo(epc);
            }
            catch (Exception e)
            {
                Console.WriteLine("{0} : look-up failed, {1}", epc, e.Message);
                return;
            }
            // GetInfo leaves every field null when no row matches.
            if (garment.Primaryid == null)
            {
                Console.WriteLine("{0} : no item matches", epc);
            }
            else
            {
                // Placeholders 1 to 8 follow the argument order; ProgramTests matches this exact
                // text.
                Console.WriteLine("{0} : id {1}, customer {2} {3}, client {4} {5}, last note {6} with {7} items, product {8}",
                    epc, garment.Primaryid, garment.CustomerNumber, garment.Customer, garment.ClientNumber,
                    garment.Client, garment.Notenumber, garment.Itemonnote, garment.Product_desc);
            }
        }
    }
}
