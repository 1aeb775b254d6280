/*
 * Runs the weigh command on SampleOrder fixtures and reads back the rows it leaves: charges, bill
 * items, track state and details, station operations, and the user and bill queues. Every expected
 * amount is traced from the fixture's group and channel prices. Tests vary the pay way, the price
 * API flag, email1, the user's charge type setting, the declared weight and the number of parcels.
 */
using System;
using Xunit;

namespace LordaVio.Tests
{
    /// <summary>
    /// The weigh command: WL0105Service on the entities the start loads.
    /// </summary>
    [Collection("database")]
    public class WeighTests
    {
        private static double number(object value)
        {
            return Convert.ToDouble(value);
        }

        [Fact]
        public void weighingTheOnlyParcelPricesAndBillsTheOrder()
        {
            SampleOrder order = new SampleOrder(payWay: "0", priceApiFlag: "2");
            Assert.Equal(0, order.weigh(0, 4));

            // 4 kg: freight 10 x 4 = 40, fuel 10% = 4, handling 2 x 4 = 8.
            Assert.Equal(4, number(order.value("LG_ORDER_CHARGE", "CHARGE_WEIGHT_INSTOCK")));
            // The total 52 is 40 + 4 + 8. With charge type "0", the confirmed charges equal the
            // computed ones.
            Assert.Equal(52, number(order.value("LG_ORDER_CHARGE", "CHARGE_TOTAL_INSTOCK")));
            Assert.Equal(40, number(order.value("LG_ORDER_CHARGE", "CHARGE_FREIGHT_INSTOCK_CONFIRM")));
            Assert.Equal(52, number(order.value("LG_ORDER_CHARGE", "CHARGE_TOTAL_INSTOCK_CONFIRM")));
            Assert.Equal(4, number(order.value("LG_ORDER_CHARGE", "CHARGE_WEIGHT_OUTSTOCK_SALE")));
            // Charge type "0" comes from the user's ORDER_FREIGHT_CAL_TYPE default.
            Assert.Equal("0", order.value("LG_BANKER_ORDER", "CHARGE_TYPE"));
            // F01, F02 and F03 bill the freight, fuel and handling amounts.
            Assert.Equal(40, number(order.value("LG_BILL_DETAIL", "CURRENCY_AMOUNT", "BILL_ITEM_TYPE = 'F01'")));
            Assert.Equal(4, number(order.value("LG_BILL_DETAIL", "CURRENCY_AMOUNT", "BILL_ITEM_TYPE = 'F02'")));
            Assert.Equal(8, number(order.value("LG_BILL_DETAIL", "CURRENCY_AMOUNT", "BILL_ITEM_TYPE = 'F03'")));
            // ups at level 1: 4 x 3.5 is under the minimum 167, plus the fuel rate 10%.
            Assert.Equal(183.7, number(order.value("LG_BILL_DETAIL", "CURRENCY_AMOUNT", "BILL_ITEM_TYPE = 'F07'")), 6);
            // Weighing leaves one B05 and one B09 operation and track detail each. B09 stays in
            // the cache and TS114 becomes the state.
            Assert.Equal(1, order.count("LG_STATION_ORDER_OPERATION", "OPERATION_TYPE = 'B05'"));
            Assert.Equal(1, order.count("LG_STATION_ORDER_OPERATION", "OPERATION_TYPE = 'B09'"));
            Assert.Equal(1, order.count("LG_ORDER_TRACK_DETAIL_NEW", "OPERATION_TYPE = 'B05'"));
            Assert.Equal(1, order.count("LG_ORDER_TRACK_DETAIL_NEW", "OPERATION_TYPE = 'B09'"));
            Assert.Equal("B09", order.value("LG_STATION_ORDER_OPERATION_CACHE", "OPERATION_TYPE"));
            Assert.Equal("TS114", order.value("LG_ORDER_TRACK", "TRACK_STATE"));
            Assert.Equal(4, number(order.value("LG_ORDER_PACKAGE_CHARGE", "WEIGHT_INSTOCK")));
            // With PRICE_API_FLAG "2" there is one LG_ORDER_TURN row with API_FLAG "2"; the
            // channel order with "3" has none.
            Assert.Equal(1, order.count("LG_ORDER_TURN", "API_FLAG = '2'"));
            Assert.Equal("1", order.value("LG_ORDER_UPLOAD_WEIGHT", "API_FLAG"));

            // A second order of the same user queues the user only once.
            new SampleOrder(priceApiFlag: "2", sameUser: order).weigh(0, 4);
            Assert.Equal(1, Db.count("LG_BANKER_USER_CACHE_QUEUE", "USER_ID = @p0", order.userId));
            // Pay way "0" puts the user into the bill send cache; the pay way "1" order below does
            // not.
            Assert.Equal(1, Db.count("LG_BILL_SEND_CACHE", "USER_ID = @p0 AND PAY_WAY = '0'", order.userId));
        }

        [Fact]
        public void aChannelOrderIsPricedAtTheChannelOnOutstock()
        {
            SampleOrder order = new SampleOrder(payWay: "1", priceApiFlag: "3");
            order.weigh(0, 4);

            // 8 a whole kg = 32, fuel 20% = 6.4, handling 5.
            Assert.Equal(4, number(order.value("LG_ORDER_CHARGE", "CHARGE_WEIGHT_OUTSTOCK")));
            Assert.Equal(32, number(order.value("LG_ORDER_CHARGE", "CHARGE_FREIGHT_OUTSTOCK")));
            // 43.4 is 32 + 6.4 + 5.
            Assert.Equal(43.4, number(order.value("LG_ORDER_CHARGE", "CHARGE_TOTAL_OUTSTOCK")), 6);
            Assert.Equal(0, order.count("LG_ORDER_TURN"));
            Assert.Equal(0, Db.count("LG_BILL_SEND_CACHE", "USER_ID = @p0", order.userId));
            // The freight still reaches the bill.
            Assert.Equal(1, order.count("LG_BILL_DETAIL", "BILL_ITEM_TYPE = 'F01'"));
        }

        [Fact]
        public void anOrderOfTwoParcelsIsPricedOnceBothAreWeighedAndNotHeldWhenTheyMakeItsWeight()
        {
            SampleOrder order = new SampleOrder(email1: "Y", declaredWeight: 5, parcels: 2);
            order.weigh(0, 2);
            // With one of two parcels weighed there is no instock weight and no bill, though the
            // track state is already TS114.
            Assert.Equal(0, number(order.value("LG_ORDER_CHARGE", "CHARGE_WEIGHT_INSTOCK")));
            Assert.Equal("TS114", order.value("LG_ORDER_TRACK", "TRACK_STATE"));
            Assert.Equal(0, order.count("LG_BILL_DETAIL"));

            order.weigh(1, 3);
            // 2 + 3 = 5 kg, which at 10 a kg is 50.
            Assert.Equal(5, number(order.value("LG_ORDER_CHARGE", "CHARGE_WEIGHT_INSTOCK")));
            Assert.Equal(50, number(order.value("LG_ORDER_CHARGE", "CHARGE_FREIGHT_INSTOCK")));
            Assert.Equal(2, order.count("LG_STATION_ORDER_OPERATION", "OPERATION_TYPE = 'B05'"));
            // 5 kg equals the declared 5 kg, so there is no hold even with email1 "Y".
            Assert.Equal(0, order.count("LG_ORDER_HOLD"));
            Assert.Equal("TS114", order.value("LG_ORDER_TRACK", "TRACK_STATE"));
        }

        [Fact]
        public void aWeightDifferenceHoldsTheOrderOnlyForUsersWhoAskedForIt()
        {
            SampleOrder held = new SampleOrder(email1: "Y", declaredWeight: 4);
            // 6 kg weighed against 4 declared, with email1 "Y".
            held.weigh(0, 6);
            // The state becomes TSA01, with a hold row and a matching detail.
            Assert.Equal("TSA01", held.value("LG_ORDER_TRACK", "TRACK_STATE"));
            Assert.Equal(1, held.count("LG_ORDER_HOLD"));
            Assert.Equal(1, held.count("LG_ORDER_TRACK_DETAIL_NEW", "OPERATION_TYPE = 'TSA01'"));

            SampleOrder notHeld = new SampleOrder(email1: "N", declaredWeight: 4);
            // The same difference with email1 "N" gives no hold and state TS114.
            notHeld.weigh(0, 6);
            Assert.Equal("TS114", notHeld.value("LG_ORDER_TRACK", "TRACK_STATE"));
            Assert.Equal(0, notHeld.count("LG_ORDER_HOLD"));
        }

        [Fact]
        public void theChargeTypeAndTheDeclaredWeightDecideTheConfirmedCharges()
        {
            // The user's setting for the price comes before the user's default "0": no confirm, no bill.
            SampleOrder separate = new SampleOrder();
            Db.insert("LG_USER_SYSTEM_CONF", "USER_ID", separate.userId, "PRICE_ID", separate.priceId, "ORDER_FREIGHT_CAL_TYPE", "1");
            separate.weigh(0, 4);
            Assert.Equal("1", separate.value("LG_BANKER_ORDER", "CHARGE_TYPE"));
            // Charge type "1" still computes the total of 52 but leaves the confirmed total null
            // and bills nothing.
            Assert.Equal(52, number(separate.value("LG_ORDER_CHARGE", "CHARGE_TOTAL_INSTOCK")));
            Assert.Null(separate.value("LG_ORDER_CHARGE", "CHARGE_TOTAL_INSTOCK_CONFIRM"));
            Assert.Equal(0, separate.count("LG_BILL_DETAIL"));

            // A setting row with no charge type leaves the user's default "0".
            SampleOrder unset = new SampleOrder();
            // This row sets no ORDER_FREIGHT_CAL_TYPE.
            Db.insert("LG_USER_SYSTEM_CONF", "USER_ID", unset.userId, "PRICE_ID", unset.priceId);
            unset.weigh(0, 4);
            Assert.Equal("0", unset.value("LG_BANKER_ORDER", "CHARGE_TYPE"));
            Assert.Equal(1, unset.count("LG_BILL_DETAIL", "BILL_ITEM_TYPE = 'F01'"));

            // A declared 6 kg above the weighed 4 kg is what is confirmed and billed.
            SampleOrder declared = new SampleOrder(declaredWeight: 6);
            declared.weigh(0, 4);
            Assert.Equal(4, number(declared.value("LG_ORDER_CHARGE", "CHARGE_WEIGHT_INSTOCK")));
            Assert.Equal(6, number(declared.value("LG_ORDER_CHARGE", "CHARGE_WEIGHT_INSTOCK_CONFIRM")));
            // Confirmed at 6 kg: freight 60, fuel 6, handling 12, total 78.
            Assert.Equal(78, number(declared.value("LG_ORDER_CHARGE", "CHARGE_TOTAL_INSTOCK_CONFIRM")));
            Assert.Equal(60, number(declared.value("LG_BILL_DETAIL", "CURRENCY_AMOUNT", "BILL_ITEM_TYPE = 'F01'")));
        }

        [Fact]
        public void anOrderAlreadyInstockedOrOutstockedIsRefusedWithNothingWritten()
        {
            SampleOrder instocked = new SampleOrder();
            instocked.set("LG_ORDER_CHARGE", "CHARGE_WEIGHT_INSTOCK = 4");
            // A preset instock weight is refused; the track state stays TS110 and the parcel's
            // WEIGHT_INSTOCK stays null.
            Exception e = Assert.Throws<Exception>(() => instocked.weigh(0, 4));
            Assert.Contains("已入荷", e.Message);
            Assert.Equal("TS110", instocked.value("LG_ORDER_TRACK", "TRACK_STATE"));
            Assert.Null(instocked.value("LG_ORDER_PACKAGE_CHARGE", "WEIGHT_INSTOCK"));

            SampleOrder outstocked = new SampleOrder();
            outstocked.set("LG_ORDER_CHARGE", "CHARGE_WEIGHT_OUTSTOCK_SALE = 4");
            // A preset outstock sale weight is refused the same way.
            e = Assert.Throws<Exception>(() => outstocked.weigh(0, 4));
            Assert.Contains("已出荷", e.Message);
            Assert.Equal("TS110", outstocked.value("LG_ORDER_TRACK", "TRACK_STATE"));
        }
    }
}
