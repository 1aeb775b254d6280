using System.Data.SqlClient;
using System.Linq;
using com.daltario.util;
using LordaVio.entity;

namespace LordaVio.dao
{
    class LgPriceDao
    {
        /// <summary>
        /// Returns the price of that id, or null when there is none.
        /// </summary>
        public static LgPrice selectByPriceId(string priceId)
        {
            return EntityUtil.selectList<LgPrice>("SELECT * FROM LG_PRICE WHERE PRICE_ID = @priceId", "@priceId", priceId).FirstOrDefault();
        }
    }
}
