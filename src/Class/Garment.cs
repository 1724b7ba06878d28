/*
 * Holds one garment's lookup result as eight strings: identifiers, customer and client names and
 * numbers, a note number, an item value and a product description. Each property is a plain
 * get/set over its own private field with no validation, so null or any text is stored as given.
 * dataModel.GetInfo creates an instance with the empty constructor and fills it from query
 * columns. Properties it never sets stay null, which is how a lookup with no matching row shows up
 * to callers.
 */
namespace PelneDor.Class
{
    public class Garment
    {
        /// <summary>
        /// Every backing field starts null and changes only through its matching property setter.
        /// </summary>
        private string _primaryid;
        private string _customer;
        private string _customernumber;
        private string _client;
        private string _clientnumber;
        private string _notenumber;
        private string _itemonnote;
        private string _product_desc;



        public string Customer
        {
            set
            {
                _customer = value;
            }
            get
            {
                return _customer;
            }
        }

        public string Client
        {
            set
            {
                _client = value;
            }
            get
            {
                return _client;
            }
        }

        /// <summary>
        /// GetInfo fills this with the text of the lastoutnote column, or "Undefined" when that
        /// column is NULL.
        /// </summary>
        public string Notenumber
        {
            set
            {
                _notenumber = value;
            }
            get
            {
                return _notenumber;
            }
        }

        /// <summary>
        /// GetInfo fills this from the id_qty column, a count, and not from any item position.
        /// </summary>
        public string Itemonnote
        {
            set
            {
                _itemonnote = value;
            }
            get
            {
                return _itemonnote;
            }
        }

        public string Primaryid
        {
            set
            {
                _primaryid = value;
            }
            get
            {
                return _primaryid;
            }
        }

        public string Product_desc
        {
            set
            {
                _product_desc = value;
            }
            get
            {
                return _product_desc;
            }
        }

        public string CustomerNumber
        {
            set
            {
                _customernumber = value;
            }
            get
            {
                return _customernumber;
            }
        }

        public string ClientNumber
        {
            set
            {
                _clientnumber = value;
            }
            get
            {
                return _clientnumber;
            }
        }

        /// <summary>
        /// Leaves all eight fields null; GetInfo depends on this so an unmatched lookup returns
        /// all-null properties.
        /// </summary>
        public Garment()
        {
        }

        /// <summary>
        /// Parameter order differs from assignment order: customernumber comes before customer and
        /// clientnumber before client. Callers must follow the parameter list, or the names and
        /// numbers end up swapped.
        /// </summary>
        public Garment(string primaryid, string customernumber, string customer, string clientnumber, string client, string notenumber, string itemonnote, string productdesc)
        {
            Primaryid = primaryid;
            Customer = customer;
            CustomerNumber = customernumber;
            ClientNumber = clientnumber;
            Client = client;
            Notenumber = notenumber;
            Itemonnote = itemonnote;
            Product_desc = productdesc;
        }

    }
}
