/*
 * Sets up one order's fixture and drives the commands on it. The constructor passes the user,
 * price and order rows to Db.insert. weigh and stockout call Program.run with the order's ids.
 * set, value and count build SQL keyed by the order's ORDER_ID. Passing another SampleOrder as
 * sameUser reuses its user and prices.
 */
using System.Collections.Generic;
using System.Globalization;

namespace LordaVio.Tests
{
    /// <summary>
    /// Writes the rows of one received order under new keys: a user of the station's banker in a
    /// price group of its own, its group price (10 a kg in steps of 0.5, fuel 10%, handling 2 a kg,
    /// fuel rate 10%), a channel price (8 a whole kg, fuel 20%, handling 5), and the order going to
    /// GB with its parcels. An order of the same user shares the user and the prices.
    /// </summary>
    class SampleOrder
    {
        /// <summary>
        /// Ids of this order's rows. userId, priceId and channelPriceId are shared with any order
        /// built with this one as sameUser.
        /// </summary>
        public string orderId, userId, priceId, channelPriceId;
        /// <summary>
        /// Holds orderId-1 to orderId-N in parcel order; weigh's parcel argument indexes this list
        /// from 0.
        /// </summary>
        public List<string> trackingNumbers = new List<string>();

        /// <summary>
        /// payWay and email1 go to the user row, priceApiFlag to the banker order, and
        /// declaredWeight becomes CHARGE_WEIGHT_ORDER. When sameUser is given, payWay and email1
        /// are ignored.
        /// </summary>
        public SampleOrder(string payWay = "0", string email1 = "N", string priceApiFlag = "1", double declaredWeight = 4, int parcels = 1,
            SampleOrder sameUser = null)
        {
            string bankerId = AppConfig.bankerId;
            orderId = Db.id("O");
            if (sameUser != null)
            {
                userId = sameUser.userId;
                priceId = sameUser.priceId;
                channelPriceId = sameUser.channelPriceId;
            }
            else
            {
                // int.Parse needs Db.id with an empty prefix to give only digits; otherwise the
                // constructor throws.
                int groupSeq = int.Parse(Db.id(""));
                userId = Db.id("U");
                priceId = Db.id("P");
                channelPriceId = Db.id("C");
                // ORDER_FREIGHT_CAL_TYPE "0" is the user's default charge type. BILL_END_PARAM 30
                // is the bill age the stockout credit test compares against.
                Db.insert("LG_BANKER_USER", "BANKER_ID", bankerId, "USER_ID", userId, "PAY_WAY", payWay, "ORDER_FREIGHT_CAL_TYPE", "0",
                    "EMAIL1", email1, "BILL_END_PARAM", 30);
                // A credit limit of 1000 with nothing unpaid; StockoutTests raise UNPAID to 1200
                // to go over it.
                Db.insert("LG_VIEW_BANKER_USER_CACHE", "BANKER_ID", bankerId, "USER_ID", userId, "CREDIT_LIMIT", 1000, "CREDIT_LIMIT_MIN", 0,
                    "UNPAID_PRE", 0, "UNPAID", 0);
                Db.insert("LG_PRICE_GROUP", "BANKER_ID", bankerId, "GROUP_SEQ", groupSeq);
                Db.insert("LG_PRICE_GROUP_USER", "GROUP_SEQ", groupSeq, "USER_ID", userId);
                Db.insert("LG_PRICE", "PRICE_ID", priceId, "CHANNEL_ID", "ups", "CHARGE_WEIGHT_CAL_TYPE", "CW03", "VOLUME_BASE", 5000);
                // Version V1 matches the banker order's PRICE_VERSION and the history row below.
                Db.insert("LG_PRICE_GROUP_PRICE", "PRICE_ID", priceId, "GROUP_SEQ", groupSeq, "PRICE_VERSION", "V1");
                Db.insert("LG_VIEW_PRICE_GROUP", "PRICE_ID", priceId, "GROUP_SEQ", groupSeq, "PRICE_LEVEL", "L1", "DESTINATION_ID", "GB",
                    "PACKAGE_TYPE", "P02", "ACOUNT_MIN", 0, "ACOUNT_MAX", 30, "PRICE_TYPE", "MU", "PRICE", 10, "STEP", 0.5,
                    "CONSTANT_FUEL", "0", "FUEL_CHARGE_PROPORTION", 0.1);
                Db.insert("LG_PRICE_LEVEL_CHARGE_OTHER_GROUP", "PRICE_ID", priceId, "PRICE_LEVEL", "L1", "GROUP_SEQ", groupSeq,
                    "WEIGHT_FROM", 0, "WEIGHT_TO", 30, "CAL_TYPE", "KG", "CHARGE", 2);
                // FUEL_RATE_SEQ reuses groupSeq as the RULE_SEQ of the fuel rate detail.
                Db.insert("LG_PRICE_LEVEL_PRICE_GROUP_HISTORY", "PRICE_ID", priceId, "GROUP_SEQ", groupSeq, "PRICE_VERSION", "V1",
                    "FUEL_RATE_SEQ", groupSeq);
                Db.insert("LG_PRICE_FUEL_RATE_RULE_DETAIL", "RULE_SEQ", groupSeq, "DATE_FROM", "2020-01-01 00:00:00",
                    "DATE_UTIL", "2099-12-31 23:59:59", "RATE", 0.1);
                // COM3 feeds the destination in the stockout track text.
                Db.insert("LG_PRICE_CHANNEL_PRICE", "PRICE_ID", channelPriceId, "BANKER_ID", bankerId, "CHANNEL_ID", "ups",
                    "CHARGE_WEIGHT_CAL_TYPE", "CW03", "VOLUME_BASE", 5000, "COM3", "LHR-GB");
                Db.insert("LG_VIEW_PRICE_CHANNEL_PRICE_BASE", "PRICE_ID", channelPriceId, "PRICE_LEVEL", "L1", "DESTINATION_ID", "GB",
                    "WEIGHT_FROM", 0, "WEIGHT_UTIL", 30, "CAL_TYPE", "MU", "CHARGE", 8, "STEP", 0.5, "FUEL_CHARGE_PROPORTION", 0.2);
                Db.insert("LG_PRICE_CHANNEL_PRICE_LEVEL_CHARGE_BASE_OTHER", "PRICE_ID", channelPriceId, "PRICE_LEVEL", "L1",
                    "WEIGHT_FROM", 0, "WEIGHT_UTIL", 30, "CAL_TYPE", "DR", "CHARGE", 5);
            }
            string receiveUserSeq = Db.id("R");
            // Stockout needs TIME_IN set and PRICE_ID_CHANNEL present; StockoutTests clear each
            // one to see its refusal.
            Db.insert("LG_BANKER_ORDER", "BANKER_ID", bankerId, "ORDER_ID", orderId, "USER_ID", userId, "PRICE_ID", priceId,
                "PRICE_VERSION", "V1", "PRICE_API_FLAG", priceApiFlag, "PRICE_ID_CHANNEL", channelPriceId, "SURCHARGE_LEVEL", "1",
                "TIME_IN", "2026-12-01 09:00:00", "VERSION", 0);
            // The order's tracking number equals the first parcel's.
            Db.insert("LG_ORDER", "ORDER_ID", orderId, "TRACKING_NUMBER", orderId + "-1", "CHANNEL_ID", "ups", "PACKAGE_TYPE", "P02",
                "RECEIVE_USER_SEQ", receiveUserSeq);
            Db.insert("LG_SEND_RECEIVE_USER", "USER_SEQ", receiveUserSeq, "COUNTRY", "GB");
            // A parcels value of 0 leaves trackingNumbers empty and adds no package rows.
            for (int i = 1; i <= parcels; i++)
            {
                trackingNumbers.Add(orderId + "-" + i);
                Db.insert("LG_ORDER_PACKAGE", "ORDER_ID", orderId, "TRACKING_NUMBER", orderId + "-" + i);
                Db.insert("LG_ORDER_PACKAGE_CHARGE", "BANKER_ID", bankerId, "ORDER_ID", orderId, "TRACKING_NUMBER", orderId + "-" + i, "VERSION", 0);
            }
            // The instock and outstock weights start at 0. A nonzero value makes weigh refuse, and
            // stockout needs both of them set.
            Db.insert("LG_ORDER_CHARGE", "BANKER_ID", bankerId, "ORDER_ID", orderId, "CHARGE_WEIGHT_ORDER", declaredWeight,
                "CHARGE_WEIGHT_INSTOCK", 0, "CHARGE_WEIGHT_OUTSTOCK_SALE", 0, "VERSION", 0);
            // TS110 is the starting track state and B05 the cached operation; after weighing, the
            // tests expect TS114 and B09.
            Db.insert("LG_ORDER_TRACK", "BANKER_ID", bankerId, "ORDER_ID", orderId, "TRACK_STATE", "TS110", "VERSION", 0);
            Db.insert("LG_STATION_ORDER_OPERATION_CACHE", "BANKER_ID", bankerId, "STATION_ID", AppConfig.stationId, "ORDER_ID", orderId,
                "OPERATION_TYPE", "B05", "VERSION", 0);
            // API_FLAG starts at "0"; the first weigh test expects "1" afterwards.
            Db.insert("LG_ORDER_UPLOAD_WEIGHT", "ORDER_ID", orderId, "BANKER_ID", bankerId, "API_FLAG", "0", "VERSION", 0);
        }

        /// <summary>The start's weigh command for one parcel of 10x10x10.</summary>
        public int weigh(int parcel, double weight)
        {
            // InvariantCulture keeps the decimal point, so 2.5 is passed as "2.5" under any
            // culture.
            return Program.run(new[] { "weigh", orderId, trackingNumbers[parcel], weight.ToString(CultureInfo.InvariantCulture), "10", "10", "10" });
        }

        /// <summary>The start's stockout command; the selected routes default to the order's own.</summary>
        public int stockout(string batchId, string priceIds = null)
        {
            // The arguments follow the stockout usage order: batch, routes, order.
            return Program.run(new[] { "stockout", batchId, priceIds ?? channelPriceId, orderId });
        }

        /// <summary>Marks the order weighed, as the weigh command leaves it.</summary>
        public void weighed()
        {
            set("LG_ORDER_CHARGE", "CHARGE_WEIGHT_INSTOCK = 4, CHARGE_WEIGHT_OUTSTOCK_SALE = 4");
        }

        public void set(string table, string assignments)
        {
            // table and assignments go into the SQL text verbatim, while the order id is passed as
            // @p0.
            Db.scalar("UPDATE " + table + " SET " + assignments + " WHERE ORDER_ID = @p0", orderId);
        }

        public object value(string table, string column, string where = "1 = 1")
        {
            // The default where of "1 = 1" leaves only the ORDER_ID condition.
            return Db.scalar("SELECT " + column + " FROM " + table + " WHERE ORDER_ID = @p0 AND " + where, orderId);
        }

        public int count(string table, string where = "1 = 1")
        {
            // Same default as value, so only the ORDER_ID condition applies unless where narrows
            // it.
            return Db.count(table, "ORDER_ID = @p0 AND " + where, orderId);
        }
    }
}
