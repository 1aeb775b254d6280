using System.Collections.Generic;
using com.daltario.util;
using LordaVio.entity;

namespace LordaVio.dao
{
    class LgOrderPackageChargeDao
    {
        /// <summary>
        /// Returns the weights of each parcel of the banker's order.
        /// </summary>
        public static List<LgOrderPackageCharge> selectByOrderId(string bankerId, string orderId)
        {
            return EntityUtil.selectList<LgOrderPackageCharge>("SELECT * FROM LG_ORDER_PACKAGE_CHARGE WHERE BANKER_ID = @bankerId AND ORDER_ID = @orderId", "@bankerId", bankerId, "@orderId", orderId);
        }
    }
}
