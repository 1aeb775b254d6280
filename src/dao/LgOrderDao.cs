using System.Linq;
using com.daltario.util;
using LordaVio.entity;

namespace LordaVio.dao
{
    class LgOrderDao
    {
        /// <summary>
        /// Returns the order of that id, or null when there is none.
        /// </summary>
        public static LgOrder selectByOrderId(string orderId)
        {
            return EntityUtil.selectList<LgOrder>("SELECT * FROM LG_ORDER WHERE ORDER_ID = @orderId", "@orderId", orderId).FirstOrDefault();
        }
    }
}
