/*
 * Holds one order's banker-side record as plain settable properties. The outbound service reads
 * its route, check-in and outbound times, and its order, banker and user ids to decide whether the
 * parcel may leave the warehouse.
 */
namespace LordaVio.entity
{
    internal class LgBankerOrder
    {
        public string bankerId
        { get; set; }

        public string orderId
        {get; set;}

        public string userId
        {get; set;}

        public string groupSeq
        {get; set;}

        public double groupSeq2
        {get; set;}

        public string priceId
        {get; set;}

        public string priceVersion
        {get; set;}

        public string priceVersion2
        {get; set;}

        public string destinationCountry
        {get; set;}

        public string priceCountryAreaCode
        {get; set;}

        public string priceApiFlag
        {get; set;}

        public string priceIdPre
        {get; set;}

        public string priceIdExt
        {get; set;}

        public string payWay
        {get; set;}

        public string csId
        {get; set;}

        public string chargeType
        {get; set;}

        public string surchargeLevel
        {get; set;}

        public string surchargeLevelChannel
        {get; set;}

        public string remark
        {get; set;}

        /// <summary>
        /// Must appear in the caller's route list for outbound. When it is set, a non-empty
        /// channelPrice.com3 picks the destination named in the loading track text.
        /// </summary>
        public string priceIdChannel
        {get; set;}

        public string priceApiFlagChannel
        {get; set;}

        public string priceCountryAreaCodeChannel
        {get; set;}

        /// <summary>
        /// An empty value blocks outbound, because the parcel counts as not yet checked in.
        /// </summary>
        public string timeIn
        {get; set;}

        /// <summary>
        /// A non-empty value means the order has already gone out, and outbound is refused.
        /// </summary>
        public string timeOut
        {get; set;}

        public string stationIn
        { get; set; }

        public string trackState
        {get; set;}

        public string incomeState
        {get; set;}

        public string payState
        {get; set;}
    }
}
