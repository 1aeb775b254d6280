using System.Linq;
using com.daltario.util;
using LordaVio.entity;

namespace LordaVio.dao
{
    class LgBankerUserDao
    {
        /// <summary>
        /// Returns the banker's user of that id, or null when there is none.
        /// </summary>
        public static LgBankerUser selectByUserId(string bankerId, string userId)
        {
            return EntityUtil.selectList<LgBankerUser>("SELECT * FROM LG_BANKER_USER WHERE BANKER_ID = @bankerId AND USER_ID = @userId", "@bankerId", bankerId, "@userId", userId).FirstOrDefault();
        }
    }
}
