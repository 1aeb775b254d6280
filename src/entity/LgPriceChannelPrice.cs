/*
 * Holds one channel price's configuration as auto-properties, with no methods.
 */
namespace LordaVio.entity
{
    class LgPriceChannelPrice
    {
        public string priceId { get; set; }

        public string priceName { get; set; }

        public string priceVersion { get; set; }

        public string priceVersionBase { get; set; }

        public string bankerId { get; set; }

        public string priceNum { get; set; }

        public string channelId { get; set; }

        public string serviceType { get; set; }

        /// <summary>
        /// volumeBase and baseWeight are the only double properties, and every other property is a
        /// string, including flags, sequences and status values.
        /// </summary>
        public double volumeBase { get; set; }

        public double baseWeight { get; set; }

        public string senderType { get; set; }

        public string paperless { get; set; }

        public string accessUserSeq { get; set; }

        public string channelUserId { get; set; }

        public string channelPassword { get; set; }

        public string channelAccessLicenseNum { get; set; }

        public string freightPayType { get; set; }

        public string freightAcount { get; set; }

        public string taxdutyPayType { get; set; }

        public string taxdutyAcount { get; set; }

        public string remark { get; set; }

        public string extendsType { get; set; }

        public string extendsPriceId { get; set; }

        public string deleteFlag { get; set; }

        public string apiFlag { get; set; }

        public string declarationFlag { get; set; }

        public string trackingType { get; set; }

        public string sendStation { get; set; }

        public string returnGoodsAddress { get; set; }

        public string status { get; set; }

        public string packageType { get; set; }

        public string packageTypeChannel { get; set; }

        public string bgMode { get; set; }

        public string priceType { get; set; }

        public string agreementFlag { get; set; }

        public string dgmType { get; set; }

        public string channelApiType { get; set; }

        public string tntArea { get; set; }

        public string sendChannelSeq { get; set; }

        /// <summary>
        /// Shares the names chargeWeightCalType and volumeBase with LgPrice, whose copies
        /// LgPriceBMC reads for the weight rule and the volume base.
        /// </summary>
        public string chargeWeightCalType { get; set; }

        /// <summary>
        /// Private, so only code inside this class can read or set it; it is also the only double
        /// apart from volumeBase and baseWeight.
        /// </summary>
        private double deliveryReportSeq { get; set; }

        public string deliveryPriceName { get; set; }

        public string constantSurcharge { get; set; }

        public string channelLabelType { get; set; }

        public string packageWeightMeasuremen { get; set; }

        public string packageDimensionMeasuremen { get; set; }

        public string com1 { get; set; }

        public string com2 { get; set; }

        public string com3 { get; set; }

        public string com4 { get; set; }

        public string com5 { get; set; }

        public string sendtrackchannelseq { get; set; }

        public string battryFlag { get; set; }

    }
}
