/*
 * Looks up garment details by an identifier through the shared connection Program.conn and copies
 * one result row into a Garment. GetInfo runs req_GetInfo with the identifier bound to :id and
 * maps eight columns by position. A NULL column becomes "Undefined", and an absent row leaves the
 * properties null. Query or read errors are rethrown to the caller.
 */
using PelneDor.Class;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Data;

namespace PelneDor.Model
{
    public class dataModel
    {

        /// <summary>
        /// Returns each active customer's items in business unit code 10 whose primary or secondary
        /// id is 24 characters long. It shows the secondary id when one exists. lastoutnote is the
        /// highest delivery note number from out-scans in the last seven days, and id_qty counts
        /// the lines on that note. The :id filter compares the raw primary id, not the coalesced
        /// one. The secondary-id and description subqueries must yield at most one row, or Oracle
        /// raises an error.
        /// </summary>
        public static string req_GetInfo_old = @"select coalesce(v.secondaryid, v.primaryid) primaryid, v.customernumber, v.customername,v.clientnumber, v.clientname, v.lastoutnote, v.prod_desc, (select count(cdn.clientdeliverynotenumber)
   from clientdeliverynote cdn
   join clientdeliverynoteline cdl
   on cdn.clientdeliverynote_id = cdl.clientdeliverinote_id
   where cdn.clientdeliverynotenumber = v.lastoutnote) 
   id_qty
from(select 
   u.uniqueresidentialitem_id,
   b.code bucode,
   c.customernumber customernumber,
   c.name customername,
   k.clientnumber clientnumber,
   k.name clientname,
   u.primaryid primaryid,
   (SELECT su.secondaryid from  secondaryidresidentialitem su
   where su.uniqueresidentialitem_id = u.uniqueresidentialitem_id) secondaryid,
   (select max(cdn.clientdeliverynotenumber)
   from clientdeliverynote cdn
   join clientdeliverynoteline cdl
   on cdn.clientdeliverynote_id = cdl.clientdeliverinote_id
   join clientdelnotelinescan s
   on cdl.clientdeliverynoteline_id = s.outscanclientdelnoteline_id
   where s.uniqueresidentialitem_link_id = u.uniqueresidentialitem_id and s.outscantimestamp > sysdate - 7) lastoutnote,
   (select pd.description
   from product_desc pd
   join uniqueresidentialitemproduct up
   on up.product_id = pd.product_id
   where pd.language_id = 1 and up.uniqueresidentialitem_id = u.uniqueresidentialitem_id) prod_desc
from businessunit b
join customer c on c.DEFAULTBUSINESSUNIT_ID = b.BUSINESSUNIT_ID
join client k on k.CUSTOMER_ID = c.CUSTOMER_ID
join uniqueresidentialitem u
   on u.businessunit_id = b.BUSINESSUNIT_ID and u.client_id = k.CLIENT_ID
where c.active = 'Y' and b.code = 10 and (length(u.primaryid) = 24 OR (SELECT length(su.secondaryid) from  secondaryidresidentialitem su
   where su.uniqueresidentialitem_id = u.uniqueresidentialitem_id)=24) ) v
WHERE v.PRIMARYID = :id ";


        /// <summary>
        /// The column order must stay the same as the positional reads in GetInfo, 0 through 7.
        /// Reordering the view's select list would put values into the wrong properties or make
        /// GetInt32 throw. The query has one placeholder, so ODP.NET's default positional binding
        /// matches the single parameter added below.
        /// </summary>
        public static string req_GetInfo = @"select primaryid, customernumber, customername,clientnumber, clientname, lastoutnote, prod_desc, id_qty from v_cdn_stackcheck where primaryid = :id ";

        /// <summary>
        /// If no row matches, every property stays null; a failed query or read throws, so it is not
        /// taken for no match. If several rows match, the last one read wins.
        /// </summary>
        public static PelneDor.Class.Garment GetInfo(string epc)
        {
            PelneDor.Class.Garment garment = new PelneDor.Class.Garment();

            try
            {

                OracleCommand command = new OracleCommand();
                // Relies on the shared connection already being open. A closed one makes
                // ExecuteReader throw.
                command.Connection = Program.conn;
                command.CommandText = req_GetInfo;
                // The parameter name matches :id. The epc value is sent as a bind variable and is
                // never spliced into the SQL text.
                command.Parameters.Add(new OracleParameter("id", epc));

                using (OracleDataReader reader = command.ExecuteReader())
                {
                    if (reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            // Database NULL becomes "Undefined", so callers can tell a missing
                            // value from no match at all. Numeric columns must fit in Int32,
                            // or the read throws.
                            garment.Primaryid = reader.IsDBNull(0)
                                    ? "Undefined"
                                    : reader.GetString(0);
                            // Numeric columns are read as Int32 and turned back into text, so a
                            // value such as 1042 is stored as "1042".
                            garment.CustomerNumber = reader.IsDBNull(1)
                                    ? "Undefined"
                                    : reader.GetInt32(1).ToString();
                            garment.Customer = reader.IsDBNull(2)
                                    ? "Undefined"
                                    : reader.GetString(2);
                            garment.ClientNumber = reader.IsDBNull(3)
                                    ? "Undefined"
                                    : reader.GetInt32(3).ToString();
                            garment.Client = reader.IsDBNull(4)
                                    ? "Undefined"
                                    : reader.GetString(4);
                            // Notenumber takes the lastoutnote column; NULL there means no note
                            // was found and becomes "Undefined".
                            garment.Notenumber = reader.IsDBNull(5)
                                    ? "Undefined"
                                    : reader.GetInt32(5).ToString();
                            garment.Product_desc = reader.IsDBNull(6)
                                    ? "Undefined"
                                    : reader.GetString(6);
                            // Column 7 is id_qty, the line count, and it lands in Itemonnote even
                            // though the description sits before it at index 6.
                            garment.Itemonnote = reader.IsDBNull(7)
                                    ? "Undefined"
                                    : reader.GetInt32(7).ToString();
                        }
                    }
                    reader.Dispose();
                }
                command.Dispose();
            }
            catch (Exception)
            {
                // A bare throw keeps the original Oracle stack trace, so the caller sees the
                // failure as if it had not been caught here.
                throw;
            }



            return garment;
        }


    }
}
