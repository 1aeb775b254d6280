/*
 * Reads all parcel rows of one order by its id alone, passing the id as a named SQL parameter
 * rather than splicing it into the text.
 */
using System.Collections.Generic;
using com.daltario.util;
using LordaVio.entity;

namespace LordaVio.dao
{
    class LgOrderPackageDao
    {
        /// <summary>
        /// Returns the parcels of the order.
        /// </summary>
        public static List<LgOrderPackage> selectByOrderId(string orderId)
        {
            return EntityUtil.selectList<LgOrderPackage>("SELECT * FROM LG_ORDER_PACKAGE WHERE ORDER_ID = @orderId", "@orderId", orderId);
        }
    }
}
