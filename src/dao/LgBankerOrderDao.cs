using System.Linq;
using com.daltario.util;
using LordaVio.entity;

namespace LordaVio.dao
{
    class LgBankerOrderDao
    {
        /// <summary>
        /// Returns the banker's order of that id, or null when there is none.
        /// </summary>
        public static LgBankerOrder selectByOrderId(string bankerId, string orderId)
        {
            return EntityUtil.selectList<LgBankerOrder>("SELECT * FROM LG_BANKER_ORDER WHERE BANKER_ID = @bankerId AND ORDER_ID = @orderId", "@bankerId", bankerId, "@orderId", orderId).FirstOrDefault();
        }
    }
}
