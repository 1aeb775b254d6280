/*
 * Holds a banker's customer account as plain settable properties, including its pay way, credit
 * and bill fields.
 */
namespace LordaVio.entity
{
    internal class LgBankerUser
    {
        public string bankerId
        {set;get;}

        public string userId
        {set;get;}

        /// <summary>
        /// "0" sends outbound straight to the credit-limit check. Any other value first checks how
        /// long the oldest unpaid bill has been open.
        /// </summary>
        public string payWay
        {set;get;}

        public double creditLimit
        {set;get;}

        public double creditLimitMin
        {set;get;}

        public string csId
        {set;get;}

        public string labelPrintType
        {set;get;}

        public string orderShipperType
        {set;get;}

        public string orderFreightCalType
        {set;get;}

        public string orderWeightConfirmType
        {set;get;}

        public string email
        {set;get;}

        public string email1
        {set;get;}

        public string state1
        {set;get;}

        public double billEndParam
        {set;get;}

        public string roleId
        {set;get;}

        public string wechatOpenId
        {set;get;}

        public string loginLock
        {set;get;}

        public string deleteFlag
        {set;get;}

        public string billerId
        {set;get;}

        public string serverId
        {set;get;}

        public string remark
        {set;get;}
    }
}
