/*
 * Holds an order's API flag, result and remark as strings.
 */
namespace LordaVio.entity
{
    class LgOrderTurn
    {
        public string orderId { get; set; }
        public string bankerId { get; set; }
        public string apiFlag { get; set; }
        public string result { get; set; }
        public string remark { get; set; }

        /// <summary>
        /// Sets every property to a single space, not to null or an empty string.
        /// </summary>
        public void init()
        {
            this.orderId = " ";
            this.bankerId = " ";
            this.apiFlag = " ";
            this.result = " ";
            this.remark = " ";
        }
    }
}
