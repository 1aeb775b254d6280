/*
 * Runs the stockout and closebatch commands on SampleOrder fixtures. A shipped order joins the
 * batch with detail and history rows, gets a TIME_OUT and ends in track state TS120. Each refusal
 * leaves TIME_OUT null and adds no track detail. Credit refusals are the exception: they still
 * leave state TS118 and one TS118 detail behind. closebatch is checked for emptying the batch and
 * for refusing later orders.
 */
using System;
using Xunit;

namespace LordaVio.Tests
{
    /// <summary>
    /// The stockout and closebatch commands: WL0107Service on the entities the start loads.
    /// </summary>
    [Collection("database")]
    public class StockoutTests
    {
        /// <summary>
        /// weighed sets both the instock and the outstock sale weights to 4, which stockout
        /// requires.
        /// </summary>
        private static SampleOrder weighedOrder(string payWay = "0")
        {
            SampleOrder order = new SampleOrder(payWay: payWay);
            order.weighed();
            return order;
        }

        /// <summary>
        /// Asserts the message and that nothing of the shipment happened: no TIME_OUT and no track
        /// detail row.
        /// </summary>
        private static void refused(SampleOrder order, string batchId, string message, string priceIds = null)
        {
            Exception e = Assert.Throws<Exception>(() => order.stockout(batchId, priceIds));
            Assert.Contains(message, e.Message);
            Assert.Null(order.value("LG_BANKER_ORDER", "TIME_OUT"));
            Assert.Equal(0, order.count("LG_ORDER_TRACK_DETAIL_NEW"));
        }

        /// <summary>
        /// Unlike refused, a credit refusal leaves exactly one TS118 detail row and TS118 as the
        /// track state.
        /// </summary>
        private static void refusedInArrears(SampleOrder order, string batchId)
        {
            Exception e = Assert.Throws<Exception>(() => order.stockout(batchId));
            Assert.Contains("信用点", e.Message);
            Assert.Null(order.value("LG_BANKER_ORDER", "TIME_OUT"));
            Assert.Equal("TS118", order.value("LG_ORDER_TRACK", "TRACK_STATE"));
            Assert.Equal(1, order.count("LG_ORDER_TRACK_DETAIL_NEW", "OPERATION_TYPE = 'TS118'"));
            Assert.Equal(0, order.count("LG_ORDER_TRACK_DETAIL_NEW", "OPERATION_TYPE <> 'TS118'"));
        }

        [Fact]
        public void anOrderJoinsTheBatchAndIsShipped()
        {
            string batchId = Db.id("BAT");
            SampleOrder order = weighedOrder();
            // The first order opens the batch in state "0", with its own channel price as the
            // batch's PRICE_ID.
            Assert.Equal(0, order.stockout(batchId));
            Assert.Equal(order.channelPriceId, Db.scalar("SELECT PRICE_ID FROM LG_ORDER_OUT_BATCH WHERE BATCH_ID = @p0 AND STATE = '0'", batchId));
            // PACAKGE_TRACKING_NUM is the column's name as it stands.
            Assert.Equal(1, order.count("LG_ORDER_OUT_BATCH_DETAIL", "PACAKGE_TRACKING_NUM = '" + order.trackingNumbers[0] + "'"));
            Assert.Equal(1, order.count("LG_ORDER_OUT_BATCH_DETAIL_HISTORY"));
            Assert.NotNull(order.value("LG_BANKER_ORDER", "TIME_OUT"));
            Assert.NotNull(order.value("LG_ORDER_PACKAGE_CHARGE", "TIME_OUT"));
            // After stockout the track state is TS120, and the station operation recorded is B06.
            Assert.Equal("TS120", order.value("LG_ORDER_TRACK", "TRACK_STATE"));
            // The destination is the last two characters of the channel price's com3, LHR-GB.
            Assert.Equal("快件在" + AppConfig.stationName + "装车，准备发往GB仓库", order.value("LG_ORDER_TRACK", "TRACK_INFO"));
            Assert.Equal(1, order.count("LG_STATION_ORDER_OPERATION", "OPERATION_TYPE = 'B06'"));

            // The next order's selected routes are merged with the batch's; without com3 the
            // destination is the order's channel.
            SampleOrder other = weighedOrder();
            Db.scalar("UPDATE LG_PRICE_CHANNEL_PRICE SET COM3 = NULL WHERE PRICE_ID = @p0", other.channelPriceId);
            other.stockout(batchId, other.channelPriceId);
            // The new order's route comes first and the batch's earlier route after it, joined by
            // a comma.
            Assert.Equal(other.channelPriceId + "," + order.channelPriceId, Db.scalar("SELECT PRICE_ID FROM LG_ORDER_OUT_BATCH WHERE BATCH_ID = @p0", batchId));
            Assert.Equal("快件在" + AppConfig.stationName + "装车，准备发往ups仓库", other.value("LG_ORDER_TRACK", "TRACK_INFO"));
        }

        [Fact]
        public void anOrderThatIsNotReadyIsRefused()
        {
            SampleOrder order = new SampleOrder();
            string batchId = Db.id("BAT");
            // The checks go in this order: instock weight, outstock weight, selected route,
            // TIME_IN, channel price. Each step clears the previous cause so that the next one
            // shows.
            refused(order, batchId, "未入荷");
            order.set("LG_ORDER_CHARGE", "CHARGE_WEIGHT_INSTOCK = 4");
            refused(order, batchId, "未出荷");
            order.weighed();
            // "OTHER" is not the order's channel price id, so the route check fails.
            refused(order, batchId, "不在选择的渠道路线内", "OTHER");
            order.set("LG_BANKER_ORDER", "TIME_IN = NULL");
            refused(order, batchId, "未入库");
            order.set("LG_BANKER_ORDER", "TIME_IN = '2026-12-01 09:00:00', PRICE_ID_CHANNEL = NULL");
            refused(order, batchId, "未选定渠道路线");
            // None of these refusals created the batch.
            Assert.Equal(0, Db.count("LG_ORDER_OUT_BATCH", "BATCH_ID = @p0", batchId));

            SampleOrder held = weighedOrder();
            // TSA01 in the older detail table still counts as a hold.
            Db.insert("LG_ORDER_TRACK_DETAIL", "BANKER_ID", AppConfig.bankerId, "ORDER_ID", held.orderId, "OPERATION_TYPE", "TSA01");
            refused(held, batchId, "扣货");

            SampleOrder shipped = weighedOrder();
            shipped.set("LG_BANKER_ORDER", "TIME_OUT = '2026-12-02 09:00:00'");
            // refused is not used here, since it expects TIME_OUT to be null.
            Exception e = Assert.Throws<Exception>(() => shipped.stockout(batchId));
            Assert.Contains("已出库", e.Message);
        }

        [Fact]
        public void creditIsCheckedAtOnceForUnifiedPaymentAndOtherwiseOnlyOnceABillIsOverdue()
        {
            string batchId = Db.id("BAT");
            SampleOrder unified = weighedOrder("0");
            // UNPAID of 1200 is over the credit limit of 1000, and pay way "0" is checked at once.
            Db.scalar("UPDATE LG_VIEW_BANKER_USER_CACHE SET UNPAID = 1200 WHERE USER_ID = @p0", unified.userId);
            refusedInArrears(unified, batchId);
            Assert.Equal(0, Db.count("LG_ORDER_OUT_BATCH", "BATCH_ID = @p0", batchId));

            // Pay way "1" over its credit: a bill 5 days old is within BILL_END_PARAM (30 days).
            SampleOrder separate = weighedOrder("1");
            Db.scalar("UPDATE LG_VIEW_BANKER_USER_CACHE SET UNPAID = 1200 WHERE USER_ID = @p0", separate.userId);
            Db.insert("LG_BILL", "BANKER_ID", AppConfig.bankerId, "USER_ID", separate.userId, "INCOME_STATE", "N",
                "INSERT_DATE", DateTime.Now.AddDays(-5).ToString("yyyy-MM-dd HH:mm:ss"));
            Assert.Equal(0, separate.stockout(batchId));

            // A bill 40 days old is past the 30 days, so the same arrears now make the stockout
            // fail.
            SampleOrder overdue = weighedOrder("1");
            Db.scalar("UPDATE LG_VIEW_BANKER_USER_CACHE SET UNPAID = 1200 WHERE USER_ID = @p0", overdue.userId);
            Db.insert("LG_BILL", "BANKER_ID", AppConfig.bankerId, "USER_ID", overdue.userId, "INCOME_STATE", "N",
                "INSERT_DATE", DateTime.Now.AddDays(-40).ToString("yyyy-MM-dd HH:mm:ss"));
            refusedInArrears(overdue, batchId);
        }

        [Fact]
        public void aClosedBatchIsEmptiedAndTakesNoMoreOrders()
        {
            string batchId = Db.id("BAT");
            weighedOrder().stockout(batchId);
            // Closing sets STATE to "1" and moves the details to history, leaving none in the
            // batch.
            Assert.Equal(0, Program.run(new[] { "closebatch", batchId }));
            Assert.Equal("1", Db.scalar("SELECT STATE FROM LG_ORDER_OUT_BATCH WHERE BATCH_ID = @p0", batchId));
            Assert.Equal(0, Db.count("LG_ORDER_OUT_BATCH_DETAIL", "BATCH_ID = @p0", batchId));
            Assert.Equal(1, Db.count("LG_ORDER_OUT_BATCH_DETAIL_HISTORY", "BATCH_ID = @p0", batchId));
            // A later order is refused because the batch is closed.
            refused(weighedOrder(), batchId, "该批次已结束");

            // Closing a batch id that has no batch rows throws.
            Exception e = Assert.Throws<Exception>(() => Program.run(new[] { "closebatch", Db.id("BAT") }));
            Assert.Contains("没有数据无法出库", e.Message);
        }
    }
}
