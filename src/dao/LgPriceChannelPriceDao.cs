using System.Linq;
using com.daltario.util;
using LordaVio.entity;

namespace LordaVio.dao
{
    class LgPriceChannelPriceDao
    {
        /// <summary>
        /// Returns the channel price of that id, or null when the id is empty or there is none.
        /// </summary>
        public static LgPriceChannelPrice selectByPriceId(string priceId)
        {
            return EntityUtil.selectList<LgPriceChannelPrice>("SELECT * FROM LG_PRICE_CHANNEL_PRICE WHERE PRICE_ID = @priceId", "@priceId", priceId).FirstOrDefault();
        }
    }
}
