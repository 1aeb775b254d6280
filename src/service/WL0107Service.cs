/*
 * Moves scanned parcels out of a station warehouse in named batches and closes those batches.
 * stockOrderFromService first rejects a parcel that has no route, no check-in, zero weights, an
 * existing outbound time, a route outside the chosen list, or a hold from LgOrderTrackBMC. It then
 * reads the batch and merges the batch's stored route ids into the caller's list. In one
 * transaction it creates or updates the batch, checks the customer's credit, moves the order track
 * through TS119 to TS120, upserts the batch detail and history rows, and stamps the outbound time
 * on the package and the banker order. closeBatch marks a batch ended and clears its detail rows,
 * after which outbound calls on that batch are refused.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

using System.Windows.Forms;
using LordaVio.bmc;
using LordaVio.entity;

namespace LordaVio.service
{
    class WL0107Service
    {
        /// <summary>
        /// Scratch fields used by stockOrderFromService. dt holds the first batch read and sql
        /// holds each query text in turn, so they carry state between steps of a call and across
        /// calls on the same instance. closeBatch uses its own local sql.
        /// </summary>
        DataTable dt = null;
        string sql = string.Empty;

        private static string sqlText(object value)
        {
            return value == null ? string.Empty : value.ToString();
        }

        //出库
        public void stockOrderFromService(string batchId, List<string> outWarehousePrices, LgBankerUser bankerUser, LgBankerOrder bankerOrder, LgOrder order, LgOrderCharge orderCharge, LgPriceChannelPrice channelPrice)
        {
            // Each check below throws with a message for the operator. This method issues no
            // writes of its own before the transaction further down opens.
            Console.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")+ " 出库开始===>>>");
            DateTime start, end;
            // Captured once as text, so every row this call writes carries the same timestamp,
            // passed as a string parameter.
            string now = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            try
            {
                // Either a channel route or referenceNumber2 must be set. When only
                // referenceNumber2 is set, the route-list check below still looks up the null or
                // empty priceIdChannel, and it passes only if the list holds that same value.
                if (string.IsNullOrEmpty(bankerOrder.priceIdChannel) && string.IsNullOrEmpty(order.referenceNumber2))
                {
                    throw new Exception("快运通信息：该订单未选定渠道路线！");
                    
                }
                if (string.IsNullOrEmpty(bankerOrder.timeIn))
                {
                    throw new Exception("快运通信息：该包裹未入库，请先入库！");
                }

                // A zero check-in or outbound charge weight stops the parcel. The checks run in
                // this order, so an order missing both reports the check-in message.
                if (orderCharge.chargeWeightInstock == 0)
                {
                    throw new Exception("快运通信息：该订单未入荷！");
                }

                if (orderCharge.chargeWeightOutstockSale == 0)
                {
                    throw new Exception("快运通信息：该订单未出荷！");
                }

                // TIME_OUT is written to LG_BANKER_ORDER at the end of this method, so a later
                // call whose bankerOrder carries that time is refused here.
                if (!string.IsNullOrEmpty(bankerOrder.timeOut))
                {
                    throw new Exception("快运通信息：该货件已出库！");
                }

                // Runs before the batch's stored routes are merged in, so a route known only to
                // the batch does not pass. A list that passes holds at least this route, which the
                // join further down relies on.
                if (!outWarehousePrices.Contains(bankerOrder.priceIdChannel))
                {
                    throw new Exception("快运通信息：该订单不在选择的渠道路线内，请确认！");
                }

                start = DateTime.Now;
                Console.WriteLine(start.ToString("yyyy-MM-dd HH:mm:ss") + " 验证异常状况===>>>");
                //验证异常状况
                LgOrderTrackBMC orderTrackBMC = new LgOrderTrackBMC();
                // A non-empty message from errorCheck is thrown as it is and blocks the outbound.
                string holdMessage = orderTrackBMC.errorCheck(bankerOrder.orderId, bankerOrder.bankerId);
                if (!string.IsNullOrEmpty(holdMessage))
                {
                    throw new Exception(holdMessage);
                }
                end = DateTime.Now;
                Console.WriteLine("验证异常状况耗时："+(end-start));

                start = DateTime.Now;
                Console.WriteLine(start.ToString("yyyy-MM-dd HH:mm:ss") + " 查询批次===>>>");
                string priceIds = string.Empty;
                //获取批次数据
                using (var con = new SqlConnection(AppConfig.connectionString))
                {
                    con.Open();
                    // Read on its own connection outside the transaction and with NOLOCK, so it
                    // may see uncommitted data. No rows leaves priceIds empty, and the batch is
                    // then treated as new.
                    sql = "SELECT STATE, DELIVERY_FILE_SEQ, REMARK, STATION_ID, PRICE_ID FROM LG_ORDER_OUT_BATCH WITH(NOLOCK) WHERE BATCH_ID = @batchId";
                    using (var da = new SqlDataAdapter(sql, con))
                    {
                        da.SelectCommand.Parameters.AddWithValue("@batchId", sqlText(batchId));
                        dt = new DataTable();
                        da.Fill(dt);
                    }
                    if (dt.Rows.Count > 0)
                    {
                        string state = dt.Rows[0][0].ToString();
                        // State "1" is what closeBatch writes, so an ended batch is refused before
                        // any write.
                        if("1".Equals(state))
                        {
                            throw new Exception("该批次已结束，请使用其他批次号！");
                        }

                        // A NULL column arrives as DBNull rather than null, and its ToString is
                        // empty, so priceIds stays empty and no merge happens.
                        if (dt.Rows[0][4] != null)
                        {
                            priceIds = dt.Rows[0][4].ToString().Trim();
                            if (!string.IsNullOrEmpty(priceIds))
                            {
                                // Ids are split on commas without trimming and appended to the
                                // caller's own list, so the caller sees the merged routes
                                // afterwards. For example, batch "A,B" with list [B] leaves the
                                // list as [B, A].
                                string[] pids = priceIds.Split(',');
                                foreach (var pid in pids)
                                {
                                    if (!outWarehousePrices.Contains(pid))
                                    {
                                        outWarehousePrices.Add(pid);
                                    }
                                }
                            }
                        }
                    }
                }

                end = DateTime.Now;
                Console.WriteLine("查询批次耗时：" + (end - start));

                // Joins the list with a leading comma and then drops it: [B, A] gives ",B,A" and
                // then "B,A". The list holds at least the checked route, so Substring(1) always
                // has a character to remove.
                string mergedPriceIds = string.Empty;
                foreach (var item in outWarehousePrices)
                {
                    mergedPriceIds = mergedPriceIds + ","+item;
                }
                mergedPriceIds = mergedPriceIds.Substring(1);

                // Opens a second connection for all the writes. Every parameter is added once here
                // and reused by each command text below; @trackInfo is added later, once its text
                // is known.
                using (var con = new SqlConnection(AppConfig.connectionString)){
                con.Open();
                SqlTransaction tran = con.BeginTransaction();
                SqlCommand cmd = con.CreateCommand();
                cmd.Transaction = tran;
                cmd.Parameters.AddWithValue("@batchId", sqlText(batchId));
                // @bankerId is the station's configured banker and keys the batch, track, package
                // and banker-order writes. @orderBankerId and @orderUserId carry the order's own
                // owner for the credit queries.
                cmd.Parameters.AddWithValue("@bankerId", sqlText(AppConfig.bankerId));
                cmd.Parameters.AddWithValue("@stationId", sqlText(AppConfig.stationId));
                cmd.Parameters.AddWithValue("@stationName", sqlText(AppConfig.stationName));
                cmd.Parameters.AddWithValue("@now", now);
                cmd.Parameters.AddWithValue("@userId", sqlText(AppConfig.userId));
                cmd.Parameters.AddWithValue("@priceIds", mergedPriceIds);
                cmd.Parameters.AddWithValue("@orderId", sqlText(bankerOrder.orderId));
                cmd.Parameters.AddWithValue("@orderBankerId", sqlText(bankerOrder.bankerId));
                cmd.Parameters.AddWithValue("@orderUserId", sqlText(bankerOrder.userId));
                cmd.Parameters.AddWithValue("@trackingNumber", sqlText(order.trackingNumber));
                int cnt = 0;
                try
                {
                    start = DateTime.Now;
                    Console.WriteLine(start.ToString("yyyy-MM-dd HH:mm:ss") + " 查询批次是否存在===>>>");
                    // Re-read inside the transaction and filtered by station, so a batch id held
                    // only by another station counts as missing here and an insert is attempted.
                    sql = "SELECT STATE FROM LG_ORDER_OUT_BATCH WITH(NOLOCK) WHERE BATCH_ID = @batchId AND STATION_ID = @stationId";
                    cmd.CommandText = sql;
                    object oState = cmd.ExecuteScalar();
                    end = DateTime.Now;
                    Console.WriteLine("查询批次是否存在耗时：" + (end - start));
                    if (oState == null || string.IsNullOrEmpty(oState.ToString().Trim()))
                    {
                        start = DateTime.Now;
                    // A new batch starts open, with STATE '0', VERSION 0 and the merged route ids.
                    sql = "INSERT INTO LG_ORDER_OUT_BATCH (BATCH_ID ,BANKER_ID ,STATE ,STATION_ID ,INSERT_DATE ,INSERT_USER ,UPDATE_DATE ,UPDATE_USER ,VERSION ,PRICE_ID)"
                    + "VALUES("
                    + "@batchId "
                    + ",@bankerId "
                    + ",'0' "
                    + ",@stationId "
                    + ",@now "
                    + ",@userId "
                    + ",@now "
                    + ",@userId "
                    + ",0"
                    + ",@priceIds"
                    + ")";

                        cmd.CommandText = sql;
                        cnt = cmd.ExecuteNonQuery();
                        end = DateTime.Now;
                        Console.WriteLine("批次不存在，插入批次耗时：" + (end - start));
                    }
                    else
                    {
                        // oState is a boxed string, and string.Equals(object) compares it with "1"
                        // by value. This repeats the earlier state check against a read taken
                        // inside the transaction.
                        if ("1".Equals(oState))
                        {
                            throw new Exception("该批次已结束，请使用其他批次号！");
                        }

                        // Rewrites PRICE_ID only when the merged text differs from what was read.
                        // The text follows list order, so batch "A,B" with list [B] yields "B,A"
                        // and triggers an update even though the set of ids is the same.
                        if (!mergedPriceIds.Equals(priceIds))
                        {
                            start = DateTime.Now;
                            sql = "UPDATE LG_ORDER_OUT_BATCH SET "
                            + "UPDATE_DATE = @now "
                            + ",UPDATE_USER = @userId "
                            + ",VERSION = VERSION + 1 "
                            + ",PRICE_ID = @priceIds "
                            + "WHERE BATCH_ID = @batchId";

                            cmd.CommandText = sql;
                            cnt = cmd.ExecuteNonQuery();
                            end = DateTime.Now;
                            Console.WriteLine("批次存在，更新批次耗时：" + (end - start));
                        }

                    }

                    string credit = null;
                    // For pay ways other than "0", asks whether the user's oldest bill with
                    // INCOME_STATE other than 'Y' is still within BILL_END_PARAM days. The result
                    // is '1' when there is no such bill or it is inside the window, and '0' when
                    // it is overdue.
                    if (!"0".Equals(bankerUser.payWay))
                    {
                        start = DateTime.Now;                        
                        sql = "SELECT CASE WHEN T11.BILL_DATE_MIN IS NULL THEN '1' ELSE CASE WHEN DateAdd(dd ,T11.BILL_END_PARAM ,T11.BILL_DATE_MIN) > GETDATE() THEN '1' ELSE '0' "
                            +
                            "END END RESULT FROM (SELECT T1.BILL_END_PARAM ,(SELECT MIN(INSERT_DATE) FROM LG_BILL T2 WHERE T1.BANKER_ID = T2.BANKER_ID AND T1.USER_ID = T2.USER_ID "+
                            " AND T2.INCOME_STATE <> 'Y' AND T2.INSERT_DATE > '2017-12-01') BILL_DATE_MIN FROM LG_BANKER_USER T1 "+
                            " WHERE T1.BANKER_ID = @orderBankerId AND T1.USER_ID = @orderUserId) T11";

                        cmd.CommandText = sql;
                        // A user row that is not found makes ExecuteScalar return null, so credit
                        // stays null and the credit-limit check below is skipped.
                        credit = (string)cmd.ExecuteScalar();
                        end = DateTime.Now;
                        Console.WriteLine("非现金结算时，查询信用点耗时：" + (end - start));
                    }

                    // Pay way "0" always gets the credit-limit check. Other pay ways get it only
                    // when the bill query returned '0'; a result of '1' or null skips it.
                    if ("0".Equals(bankerUser.payWay) || (!"0".Equals(bankerUser.payWay) && "0".Equals(credit)))
                    {
                        start = DateTime.Now;
                        // Available credit is CREDIT_LIMIT + CREDIT_LIMIT_MIN - UNPAID_PRE -
                        // UNPAID. For example, 1000 + 200 - 300 - 1000 gives -100, which is below
                        // zero, so the parcel is held. A result of exactly 0 still passes.
                        sql = "SELECT CREDIT_LIMIT + CREDIT_LIMIT_MIN - UNPAID_PRE - UNPAID FROM LG_VIEW_BANKER_USER_CACHE WITH(NOLOCK) WHERE USER_ID = @orderUserId AND BANKER_ID = @orderBankerId";
                        cmd.CommandText = sql;
                        object creditValue = cmd.ExecuteScalar();

                        // A missing cache row makes creditValue null and this throws.
                        credit = creditValue.ToString();
                        end = DateTime.Now;
                        Console.WriteLine("查询信用额度耗时：" + (end - start));

                        // Rolls back the outbound writes, then writes the TS118 arrears track
                        // outside the transaction, so it is kept when this throws.
                        if (Convert.ToDouble(credit) < 0)
                        {
                            tran.Rollback();
                            string arrearsTrackDetailSql = "INSERT INTO LG_ORDER_TRACK_DETAIL_NEW (BANKER_ID ,ORDER_ID ,OPERATION_TYPE ,TRACK_INFO ,TRACK_TIME ,INSERT_DATE ,INSERT_USER ,UPDATE_DATE ,UPDATE_USER ,VERSION)VALUES( ";
                            arrearsTrackDetailSql += "@bankerId ";
                            arrearsTrackDetailSql += ",@orderId ";
                            arrearsTrackDetailSql += ",'TS118' ";
                            arrearsTrackDetailSql += ",'欠费' ";
                            arrearsTrackDetailSql += ",@now ";
                            arrearsTrackDetailSql += ",@now ";
                            arrearsTrackDetailSql += ",@userId ";
                            arrearsTrackDetailSql += ",@now ";
                            arrearsTrackDetailSql += ",@userId ";
                            arrearsTrackDetailSql += ",0 )";

                            cmd.CommandText = arrearsTrackDetailSql;
                            cmd.ExecuteNonQuery();

                            string arrearsTrackSql = "UPDATE LG_ORDER_TRACK SET UPDATE_DATE = @now ,UPDATE_USER = @userId ,VERSION = VERSION + 1 ";
                            arrearsTrackSql += ",TRACK_INFO = '欠费' ";
                            arrearsTrackSql += ",TRACK_STATE = 'TS118' ";
                            arrearsTrackSql += "WHERE ORDER_ID = @orderId AND BANKER_ID = @bankerId";
                            cmd.CommandText = arrearsTrackSql;
                            cmd.ExecuteNonQuery();
                            throw new Exception("快运通信息：账单欠款金额大于账号信用点，不予放行！");
                        }
                    }

                    // The track moves to TS119 here and is overwritten with TS120 further down in
                    // the same transaction, so after commit only the detail table keeps the TS119
                    // step.
                    start = DateTime.Now;
                    string trackDetailSql = "INSERT INTO LG_ORDER_TRACK_DETAIL_NEW (BANKER_ID ,ORDER_ID ,OPERATION_TYPE ,TRACK_INFO ,TRACK_TIME ,INSERT_DATE ,INSERT_USER ,UPDATE_DATE ,UPDATE_USER ,VERSION)VALUES( ";
                    trackDetailSql += "@bankerId ";
                    trackDetailSql += ",@orderId ";
                    trackDetailSql += ",'TS119' ";
                    trackDetailSql += ",'待出库' ";
                    trackDetailSql += ",@now ";
                    trackDetailSql += ",@now ";
                    trackDetailSql += ",@userId ";
                    trackDetailSql += ",@now ";
                    trackDetailSql += ",@userId ";
                    trackDetailSql += ",0 )";

                    cmd.CommandText = trackDetailSql;
                    cmd.ExecuteNonQuery();
                    end = DateTime.Now;
                    Console.WriteLine("更新订单轨迹明细待出库，耗时：" + (end - start));
                    start = DateTime.Now;
                    string trackSql = "UPDATE LG_ORDER_TRACK SET UPDATE_DATE = @now ,UPDATE_USER = @userId ,VERSION = VERSION + 1 ";
                    trackSql += ",TRACK_INFO = '待出库' ";
                    trackSql += ",TRACK_STATE = 'TS119' ";
                    trackSql += "WHERE ORDER_ID = @orderId AND BANKER_ID = @bankerId";
                    cmd.CommandText = trackSql;
                    cmd.ExecuteNonQuery();

                    end = DateTime.Now;
                    Console.WriteLine("更新订单轨迹待出库，耗时：" + (end - start));

                    string detailSql = "INSERT INTO LG_ORDER_OUT_BATCH_DETAIL(BATCH_ID ,PACAKGE_TRACKING_NUM ,ORDER_ID ,INSERT_DATE ,INSERT_USER ,UPDATE_DATE ,UPDATE_USER ,VERSION) VALUES(@batchId ,@trackingNumber ,@orderId ,@now ,@userId ,@now ,@userId ,0)";
                    string hisSql = "INSERT INTO LG_ORDER_OUT_BATCH_DETAIL_HISTORY(BATCH_ID ,PACAKGE_TRACKING_NUM ,ORDER_ID ,INSERT_DATE ,INSERT_USER ,UPDATE_DATE ,UPDATE_USER ,VERSION) VALUES(@batchId ,@trackingNumber ,@orderId ,@now ,@userId ,@now ,@userId ,0)";

                    start = DateTime.Now;
                    // Upserts on batch and tracking number: scanning the same package into this
                    // batch again updates ORDER_ID and VERSION instead of adding a second row.
                    // COUNT(1) returns an int, so the cast holds.
                    sql = "SELECT COUNT(1) FROM LG_ORDER_OUT_BATCH_DETAIL WITH(NOLOCK) WHERE BATCH_ID = @batchId AND PACAKGE_TRACKING_NUM = @trackingNumber";
                    cmd.CommandText = sql;
                    cnt = (int)cmd.ExecuteScalar();

                    if (cnt > 0)
                    {
                        detailSql = "UPDATE LG_ORDER_OUT_BATCH_DETAIL SET UPDATE_DATE = @now ,UPDATE_USER = @userId ,VERSION = VERSION + 1 ,ORDER_ID = @orderId WHERE BATCH_ID = @batchId AND PACAKGE_TRACKING_NUM = @trackingNumber";
                    }

                    cmd.CommandText = detailSql;
                    cmd.ExecuteNonQuery();
                    end = DateTime.Now;
                    Console.WriteLine("插入批次明细，耗时：" + (end - start));

                    start = DateTime.Now;
                    // Same upsert on the history table. closeBatch deletes only the live detail
                    // rows, so history keeps each package after the batch ends.
                    sql = "SELECT COUNT(1) FROM LG_ORDER_OUT_BATCH_DETAIL_HISTORY WITH(NOLOCK) WHERE BATCH_ID = @batchId AND PACAKGE_TRACKING_NUM = @trackingNumber";
                    cmd.CommandText = sql;
                    cnt = (int)cmd.ExecuteScalar();

                    if (cnt > 0)
                    {
                        hisSql = "UPDATE LG_ORDER_OUT_BATCH_DETAIL_HISTORY SET UPDATE_DATE = @now ,UPDATE_USER = @userId ,VERSION = VERSION + 1 ,ORDER_ID = @orderId WHERE BATCH_ID = @batchId AND PACAKGE_TRACKING_NUM = @trackingNumber";
                    }

                    cmd.CommandText = hisSql;
                    cmd.ExecuteNonQuery();
                    end = DateTime.Now;
                    Console.WriteLine("插入批次历史明细，耗时：" + (end - start));

                    // The destination text defaults to the order's channelId. With a channel route
                    // and a non-empty com3, it becomes the last two characters of com3; for
                    // example, "ABCD" gives "CD". A one-character com3 makes Substring throw,
                    // which rolls back the whole transaction.
                    string waybillType = order.channelId;
                    if (!string.IsNullOrEmpty(bankerOrder.priceIdChannel))
                    {
                        if (!string.IsNullOrEmpty(channelPrice.com3))
                        {
                            waybillType = channelPrice.com3;
                            waybillType = waybillType.Substring(waybillType.Length - 2);
                        }
                    }
                    // Added only now because its text depends on waybillType. The operation row,
                    // the track update and the track detail below all use it.
                    cmd.Parameters.AddWithValue("@trackInfo", "快件在" + AppConfig.stationName + "装车，准备发往" + waybillType + "仓库");

                    // Built here but run after the track update, so the writes happen in this
                    // order: package time, track, operation row, track detail, banker order.
                    string operationSql = "INSERT INTO LG_STATION_ORDER_OPERATION(STATION_ID ,ORDER_ID ,SUB_ORDER_ID ,BATCH_NUM ,WORKER_ID ,OPERATION_TYPE ,REMARK ,COM1 ,BANKER_ID ,INSERT_DATE ,INSERT_USER ,UPDATE_DATE ,UPDATE_USER ,VERSION )VALUES( ";
                    operationSql += "@stationId ,@orderId ,@trackingNumber ,' ' ,@userId ,'B06' ";
                    operationSql += ",@trackInfo ,' ' ,@bankerId ";
                    operationSql += ",@now ,@userId ,@now ,@userId ,0 )";

                    start = DateTime.Now;
                    // Stamps the outbound time, with a row-lock hint, on the package rows that
                    // match the tracking number and the station's banker.
                    string packageTimeOutSql = "UPDATE LG_ORDER_PACKAGE_CHARGE WITH (ROWLOCK) SET TIME_OUT = @now WHERE TRACKING_NUMBER = @trackingNumber AND BANKER_ID = @bankerId";
                    trackDetailSql = "INSERT INTO LG_ORDER_TRACK_DETAIL_NEW(BANKER_ID ,ORDER_ID ,OPERATION_TYPE ,TRACK_INFO ,TRACK_TIME ,TRACK_PLACE ,STATION_ID ,INSERT_DATE ,INSERT_USER ,UPDATE_DATE ,UPDATE_USER ,VERSION )VALUES( ";
                    trackDetailSql += "@bankerId ,@orderId ,'B06' ";
                    trackDetailSql += ",@trackInfo ,@now ,@stationName ,@stationId ";
                    trackDetailSql += ",@now ,@userId ,@now ,@userId ,0 )";

                    cmd.CommandText = packageTimeOutSql;
                    cmd.ExecuteNonQuery();
                    end = DateTime.Now;
                    Console.WriteLine("更新包裹出库时间，耗时：" + (end - start));

                    start = DateTime.Now;
                    // Sets the final track state TS120 with TRACK_FLAG '1', the loading text, the
                    // time and the station name.
                    sql = "UPDATE LG_ORDER_TRACK SET UPDATE_DATE = @now ,UPDATE_USER = @userId ,VERSION = VERSION + 1";
                    sql = sql + ",TRACK_FLAG = '1' ,TRACK_INFO = @trackInfo ";
                    sql = sql + ",TRACK_TIME = @now ,TRACK_PLACE = @stationName ,TRACK_STATE = 'TS120' ";
                    sql = sql + "WHERE ORDER_ID = @orderId AND BANKER_ID = @bankerId";

                    cmd.CommandText = sql;
                    cmd.ExecuteNonQuery();

                    end = DateTime.Now;
                    Console.WriteLine("更新订单路由，耗时：" + (end - start));
                    start = DateTime.Now;
                    cmd.CommandText = operationSql;
                    cmd.ExecuteNonQuery();

                    end = DateTime.Now;
                    Console.WriteLine("插入 LgStationOrderOperation 操作记录，耗时：" + (end - start));
                    start = DateTime.Now;
                    cmd.CommandText = trackDetailSql;
                    cmd.ExecuteNonQuery();
                    end = DateTime.Now;
                    Console.WriteLine("插入 LgOrderTrackDetail 路由明细，耗时：" + (end - start));
                    start = DateTime.Now;
                    // Writing TIME_OUT here is what the timeOut check at the start of this method
                    // later sees on repeat scans of the order.
                    sql = "UPDATE LG_BANKER_ORDER SET UPDATE_DATE = @now ,UPDATE_USER = @userId ,VERSION = VERSION + 1 ,TIME_OUT = @now "
                        + "WHERE BANKER_ID = @bankerId AND ORDER_ID = @orderId";

                    cmd.CommandText = sql;
                    cmd.ExecuteNonQuery();
                    end = DateTime.Now;
                    Console.WriteLine("更新 LgBankerOrder 出库时间，耗时：" + (end - start));

                    // Commits every write, from the batch row to the banker order, together. Any
                    // throw before this point reaches the catch and undoes them.
                    tran.Commit();
                }
                catch (Exception e)
                {
                    // Already rolled back when the arrears track was written.
                    if (tran.Connection != null) tran.Rollback();
                    throw e;
                }
              }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            


        }


        //关闭批次
        public void closeBatch(string batchId)
        {
            // Ends a batch in one transaction. It refuses a batch with no detail rows, then sets
            // STATE '1' and deletes the detail rows, leaving the history rows in place. Because
            // the details are gone, closing the same batch again fails the count check with the
            // no-data message.
            using (var con = new SqlConnection(AppConfig.connectionString))
            {
                con.Open();
                SqlTransaction tran = con.BeginTransaction();
                SqlCommand cmd = con.CreateCommand();
                cmd.Transaction = tran;
                try
                {
                    string now = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    cmd.Parameters.AddWithValue("@batchId", sqlText(batchId));
                    cmd.Parameters.AddWithValue("@now", now);
                    cmd.Parameters.AddWithValue("@userId", sqlText(AppConfig.userId));
                    string sql = "SELECT COUNT(1) FROM LG_ORDER_OUT_BATCH_DETAIL WITH(NOLOCK) WHERE BATCH_ID = @batchId";
                    cmd.CommandText = sql;
                    // Convert.ToInt32 unboxes the COUNT result. Zero detail rows, which includes
                    // an unknown batch id, throws before any write.
                    if(Convert.ToInt32(cmd.ExecuteScalar()) == 0)
                    {
                        throw new Exception("快运通信息：没有数据无法出库！");
                    }

                    // STATE '1' makes stockOrderFromService refuse this batch id from then on.
                    sql = "UPDATE LG_ORDER_OUT_BATCH SET UPDATE_DATE = @now ,UPDATE_USER = @userId ,VERSION = VERSION + 1 ,STATE = '1' WHERE BATCH_ID = @batchId";
                    cmd.CommandText = sql;
                    cmd.ExecuteNonQuery();

                    sql = "DELETE FROM LG_ORDER_OUT_BATCH_DETAIL WHERE BATCH_ID = @batchId";
                    cmd.CommandText = sql;
                    cmd.ExecuteNonQuery();

                    tran.Commit();
                }
                catch (Exception e)
                {
                    // Any failure, including the no-data check, undoes the state change and the
                    // deletion together.
                    tran.Rollback();
                    throw e;
                }
            }
        }
    }
}
