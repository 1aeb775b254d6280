using System.Data.SqlClient;
using com.daltario.util;
using LordaVio.entity;

namespace LordaVio.dao
{
    class LgPriceDao
    {
        /// <summary>
        /// Returns null for every priceId, so callers must handle a null price.
        /// </summary>
        public static LgPrice selectByPriceId(string priceId)
        {
            return null;
        }
    }
}
