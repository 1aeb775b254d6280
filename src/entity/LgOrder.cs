/*
 * Holds one shipment order as plain settable properties: ids, parties by sequence, charges and
 * rates, package and reference data, custom fields, insurance, pickup and channel data. Of these,
 * the outbound service reads only trackingNumber, referenceNumber2 and channelId.
 */
namespace LordaVio.entity
{
    internal class LgOrder
    {       
        
        public string orderId{set;get;}

        public string batchNum{set;get;}

        /// <summary>
        /// Supplies the default destination text for the loading track message. It is used unless
        /// the banker order has a channel route and the channel price has a non-empty com3.
        /// </summary>
        public string channelId{set;get;}

        /// <summary>
        /// Keys the batch detail rows, the batch history rows and the package TIME_OUT update. A
        /// null value is passed to those queries as an empty string.
        /// </summary>
        public string trackingNumber{set;get;}

        public string turningNumber{set;get;}

        public string userId{set;get;}

        public string sendUserSeq{set;get;}

        public string receiveUserSeq{set;get;}

        public string collecttionUserSeq{set;get;}

        public double realFuelRate{set;get;}

        public double realBaseCharge{set;get;}

        public double realBankerFuelRate{set;get;}

        public double realBankerBaseCharge{set;get;}

        public string packageType{set;get;}

        public double packageCount{set;get;}

        public string serviceType{set;get;}

        public string description{set;get;}

        public string referenceNumber1{set;get;}

        /// <summary>
        /// A non-empty value lets an order without priceIdChannel through the first route check.
        /// The route-list check that follows still looks up priceIdChannel.
        /// </summary>
        public string referenceNumber2{set;get;}

        public string referenceNumber3{set;get;}

        public string taxdutyChargerType{set;get;}

        public string fredutyChargerType{set;get;}

        public string taxdutyChargerUserSeq{set;get;}

        public string orderStatusType{set;get;}

        public string payStatus{set;get;}

        public string remark{set;get;}

        public string custom1{set;get;}

        public string custom2{set;get;}

        public string custom3{set;get;}

        public string custom4{set;get;}

        public string custom5{set;get;}

        public string custom6{set;get;}

        public string custom7{set;get;}

        public string custom8{set;get;}

        public string custom9{set;get;}

        public string custom10{set;get;}

        public string tntOrderNum{set;get;}

        public string issuranceOption{set;get;}

        public double issuranceValue{set;get;}

        public string hgSeq{set;get;}

        public string pickupFlag{set;get;}

        public string pickupDate{set;get;}

        public string pickupDateUtil{set;get;}

        public string pickupRefNum{set;get;}

        public string paypalTransactionId{set;get;}

        public string surchargeLevel{set;get;}

        public string priceApiFlag{set;get;}

        public string channelOrderId{set;get;}

        public string channelServiceType{set;get;}

        public string labelChannelId{set;get;}

        public string signature{set;get;}

        public double invoiceCount{set;get;}

        public double invoiceChargeDeclare{set;get;}

        public string productionUserSeq{set;get;}

        public string importUserSeq{set;get;}

        public string hsType{set;get;}
    }
}
