/*
 * Carries the price settings that LgPriceBMC reads.
 */
namespace LordaVio.entity
{
    class LgPrice
    {
        public string priceId { get; set; }
        public string priceName { get; set; }
        public string priceVersion { get; set; }
        public string freightPayTypeCustomer { get; set; }
        public string taxdutyPayTypeCustomer { get; set; }
        public string com1 { get; set; }
        /// <summary>
        /// LgPriceBMC parses com2 as a double share applied to the excess of volume weight over
        /// actual weight.
        /// </summary>
        public string com2 { get; set; }
        public string chargeWeightCalType { get; set; }
        public double volumeBase { get; set; }
        public string channelId { get; set; }
    }
}
