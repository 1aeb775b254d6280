/*
 * Holds one bill line for an order as plain settable properties. init gives every field a starting
 * value before the line is filled in.
 */
namespace LordaVio.entity
{
    internal class LgBillDetail
    {
        public string seq
        {get; set;}

        public string userId
        {get; set;}

        public string bankerId
        {get; set;}

        public string billId
        {get; set;}

        public string orderId
        {get; set;}

        public string billItemType
        {get; set;}

        public double billCurrencyAmount
        {get; set;}

        public double currencyAmount
        {get; set;}

        public string currencyType
        {get; set;}

        public double confirmCurrencyAmount
        {get; set;}

        public string confirmUserId
        {get; set;}

        public string confirmTime
        {get; set;}

        public string payStatus
        {get; set;}

        public string payChannel
        {get; set;}

        public double payCurrencyAmount
        {get; set;}

        public string payCurrencyType
        {get; set;}

        public string payTime
        {get; set;}

        public string remark1
        {get; set;}

        public string remark2
        {get; set;}

        public string remarkLog
        {get; set;}

        public string billOutFlg
        {get; set;}

        public string priceId
        {set;get;}

        /// <summary>
        /// Resets every field. Text fields become a single space, amounts become 0, currencyType
        /// becomes "CNY", payStatus becomes "C00", and seq and billOutFlg become "0". Only
        /// confirmTime and payTime are set to null. Call it on a new line before setting values, so
        /// that no other field is left null.
        /// </summary>
        public void init()
        {
            seq = "0";
            userId = " ";
            bankerId = " ";
            billId = " ";
            orderId = " ";
            billItemType = " ";
            billCurrencyAmount = 0;
            currencyAmount = 0;
            currencyType = "CNY";
            confirmCurrencyAmount = 0;
            confirmUserId = " ";
            confirmTime = null;
            payStatus = "C00";
            payChannel = " ";
            payCurrencyAmount = 0;
            payCurrencyType = " ";
            payTime = null;
            remark1 = " ";
            remark2 = " ";
            remarkLog = " ";
            billOutFlg = "0";
            priceId = " ";
        }
    }
}
