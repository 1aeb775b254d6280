/*
 * Holds one saved sender or receiver contact, with every property a string.
 */
namespace LordaVio.entity
{
    class SendReceiveUser
    {
        public string userSeq { get; set; }
        public string belongUserId { get; set; }
        public string type { get; set; }
        public string designation { get; set; }
        public string name { get; set; }
        public string company { get; set; }
        /// <summary>
        /// An address is split into three free-text lines, which sit beside separate country,
        /// province, city and zip code values.
        /// </summary>
        public string address1 { get; set; }
        public string address2 { get; set; }
        public string address3 { get; set; }
        public string country { get; set; }
        public string province { get; set; }

        public string city { get; set; }

        public string zipCode { get; set; }

        public string email { get; set; }

        public string phone { get; set; }

        public string saveflag { get; set; }

        public string belongChannel { get; set; }

        public string belongChannelAccount { get; set; }

        public string taxNumber { get; set; }
    }
}
