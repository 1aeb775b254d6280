using System.Linq;
using com.daltario.util;
using LordaVio.entity;

namespace LordaVio.dao
{
    class LgOrderChargeDao
    {
        /// <summary>
        /// Returns the charges of the banker's order, or null when there are none.
        /// </summary>
        public static LgOrderCharge selectByOrderId(string bankerId, string orderId)
        {
            return EntityUtil.selectList<LgOrderCharge>("SELECT * FROM LG_ORDER_CHARGE WHERE BANKER_ID = @bankerId AND ORDER_ID = @orderId", "@bankerId", bankerId, "@orderId", orderId).FirstOrDefault();
        }
    }
}
