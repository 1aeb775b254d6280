using System.Linq;
using com.daltario.util;
using LordaVio.entity;

namespace LordaVio.dao
{
    class SendReceiveUserDao
    {
        /// <summary>
        /// Returns the sender or receiver of that sequence, or null when there is none.
        /// </summary>
        public static SendReceiveUser selectByUserSeq(string userSeq)
        {
            return EntityUtil.selectList<SendReceiveUser>("SELECT * FROM LG_SEND_RECEIVE_USER WHERE USER_SEQ = @userSeq", "@userSeq", userSeq).FirstOrDefault();
        }
    }
}
