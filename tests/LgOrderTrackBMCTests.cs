/*
 * Checks that errorCheck reports an order's open holds. The codes TSA01, TSA03 and TSA05 open a
 * hold, and TSA02, TSA04 and TSA06 close them, from either detail table. Only rows of the asked
 * banker count, and an empty string means no hold is open.
 */
using LordaVio.bmc;
using Xunit;

namespace LordaVio.Tests
{
    [Collection("database")]
    public class LgOrderTrackBMCTests
    {
        /// <summary>
        /// Passes the table, the station's banker id, the order and the code to Db.insert.
        /// </summary>
        private static void track(string table, string orderId, string code)
        {
            Db.insert(table, "BANKER_ID", AppConfig.bankerId, "ORDER_ID", orderId, "OPERATION_TYPE", code);
        }

        [Fact]
        public void errorCheckGivesTheFirstOpenHoldInPriorityOrder()
        {
            string orderId = Db.id("TRK");
            LgOrderTrackBMC bmc = new LgOrderTrackBMC();
            // B05 is not a hold code, so the result stays empty.
            track("LG_ORDER_TRACK_DETAIL_NEW", orderId, "B05");
            Assert.Equal("", bmc.errorCheck(orderId, AppConfig.bankerId));

            // Whatever order the holds are added in, the message follows the priority TSA01, then
            // TSA03, then TSA05.
            track("LG_ORDER_TRACK_DETAIL_NEW", orderId, "TSA05");
            Assert.Contains("仓库异常", bmc.errorCheck(orderId, AppConfig.bankerId));
            track("LG_ORDER_TRACK_DETAIL_NEW", orderId, "TSA03");
            Assert.Contains("重量差异", bmc.errorCheck(orderId, AppConfig.bankerId));
            track("LG_ORDER_TRACK_DETAIL_NEW", orderId, "TSA01");
            Assert.Contains("扣货", bmc.errorCheck(orderId, AppConfig.bankerId));
            // Another banker's order of the same id sees none of these.
            Assert.Equal("", bmc.errorCheck(orderId, "OTHER"));
        }

        [Fact]
        public void eachHoldIsClearedByItsPairFromEitherDetailTable()
        {
            string orderId = Db.id("TRK");
            LgOrderTrackBMC bmc = new LgOrderTrackBMC();
            track("LG_ORDER_TRACK_DETAIL", orderId, "TSA01");
            track("LG_ORDER_TRACK_DETAIL_NEW", orderId, "TSA03");
            track("LG_ORDER_TRACK_DETAIL", orderId, "TSA05");
            track("LG_ORDER_TRACK_DETAIL_NEW", orderId, "TSA02");
            // TSA01 is closed by TSA02 from the other table, so TSA03 is the first hold still
            // open.
            Assert.Contains("重量差异", bmc.errorCheck(orderId, AppConfig.bankerId));
            track("LG_ORDER_TRACK_DETAIL", orderId, "TSA04");
            Assert.Contains("仓库异常", bmc.errorCheck(orderId, AppConfig.bankerId));
            track("LG_ORDER_TRACK_DETAIL_NEW", orderId, "TSA06");
            Assert.Equal("", bmc.errorCheck(orderId, AppConfig.bankerId));
        }
    }
}
