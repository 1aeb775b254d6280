/*
 * Records one package weighing for an order and, once every package of the order has both weights
 * filled, prices the order and writes its billing and tracking rows. stockOrderFromService does
 * all of its writes on one connection inside one transaction, in a fixed order: guard checks, the
 * package weight update, an in-memory mirror of it, a completeness check, then the pricing helpers
 * and the inserts. The helpers instockOrder, outstockOrder and createBillDetail read on their own
 * connections. They pass their results back by setting fields on the shared bankerOrder and
 * orderCharge objects, which the later UPDATE statements write. Any failure rolls back the whole
 * transaction.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using LordaVio.vo;
using LordaVio.entity;
using LordaVio.bmc;
using System.Data.SqlClient;

namespace LordaVio.service
{
	/// <summary>
	/// Has no fields, so each call works only on its arguments, AppConfig values and the database.
	/// </summary>
	class WL0105Service
	{
		public void stockOrderFromService(string instockWeight, string instockLength, string instockWidth, string instockHeight, string calChargeWeightType, LgBankerUser bankerUser, LgBankerOrder bankerOrder, LgOrder order, LgOrderCharge orderCharge, LgPrice price, LgPriceChannelPrice channelPrice, SendReceiveUser receiver, LgOrderPackage orderPackage, List<LgOrderPackage> orderPackageList, List<LgOrderPackageCharge> orderPackageChargeList)
		{
			string sql = string.Empty;
			// Formatted once, so every row this call inserts or updates carries the same timestamp
			// text in "yyyy-MM-dd HH:mm:ss" form.
			string currentDateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
			DateTime currentTime1;
			DateTime currentTime2;
			// currentTimeTotal marks the start for the total time printed at the end. currentTime1
			// and currentTime2 bracket each step for the per-step timings written to the console.
			DateTime currentTimeTotal = DateTime.Now;
			DateTime currentTimeEnd;
			Console.WriteLine("荷重开始>>> " + currentTimeTotal.ToString("yyyy-MM-dd HH:mm:ss"));
			try
			{
				// Reused by each COUNT(1) query below: the user cache queue, the bill send cache
				// and the upload weight queue.
				int cnt = 0;
				// Every write in this method shares this connection, transaction and command. Each
				// statement resets CommandText and clears Parameters before binding its own
				// values. The hold inserts further down are the exception and reuse the bindings
				// before them.
				using (SqlConnection connection = new SqlConnection(AppConfig.connectionString))
				{
                    connection.Open();
                    using (SqlTransaction transaction = connection.BeginTransaction())
                    {
                        using (SqlCommand command = connection.CreateCommand())
                        {
                            command.Transaction = transaction;
                            try
                            {
                                // A nonzero in-stock charge weight means an earlier call already
                                // priced this order. The throw happens before any write, and the
                                // catch below rolls back and passes the message on.
                                if (orderCharge.chargeWeightInstock != 0)
                                {
                                    throw new Exception("示例物流平台信息：该订单已入荷！");
                                }

                                // Same guard for the out-stock sale weight, which outstockOrder
                                // sets during pricing. Either guard stops a second pricing of the
                                // same order.
                                if (orderCharge.chargeWeightOutstockSale != 0)
                                {
                                    throw new Exception("示例物流平台信息：该订单已出荷！");
                                }

                                //封装（自动显示的）最新重量信息 weight, length, width, height
                                WL0105OrderPackageInfoVO orderPackageInfo = new WL0105OrderPackageInfoVO();
                                // orderPackageInfo holds this weighing's values as strings. The in
                                // and out fields start from the same measurement and can differ
                                // afterwards only through the minimum-weight floors below.
                                orderPackageInfo.orderId = bankerOrder.orderId;
                                orderPackageInfo.trackingNumSysSub = orderPackage.trackingNumber;

                                orderPackageInfo.weightInstock = instockWeight;
                                orderPackageInfo.lengthInstock = instockLength;
                                orderPackageInfo.widthInstock = instockWidth;
                                orderPackageInfo.heightInstock = instockHeight;
                                orderPackageInfo.weightOutstock = instockWeight;
                                orderPackageInfo.lengthOutstock = instockLength;
                                orderPackageInfo.widthOutstock = instockWidth;
                                orderPackageInfo.heightOutstock = instockHeight;

                                // The real weights keep the raw measured value, so they do not
                                // change when a minimum weight raises weightInstock or
                                // weightOutstock.
                                orderPackageInfo.weightInReal = instockWeight;
                                orderPackageInfo.weightOutReal = instockWeight;

                                if (orderCharge.chargeWeightOrder > 0)
                                {
                                    // 使用来单重量
                                    orderPackageInfo.chargeWeight = orderCharge.chargeWeightOrder.ToString();
                                }

                                //长宽高取小数点最大值
                                orderPackageInfo.lengthInstock = Math.Ceiling(Convert.ToDouble(orderPackageInfo.lengthInstock)).ToString();
                                orderPackageInfo.widthInstock = Math.Ceiling(Convert.ToDouble(orderPackageInfo.widthInstock)).ToString();
                                orderPackageInfo.heightInstock = Math.Ceiling(Convert.ToDouble(orderPackageInfo.heightInstock)).ToString();
                                orderPackageInfo.lengthOutstock = Math.Ceiling(Convert.ToDouble(orderPackageInfo.lengthOutstock)).ToString();
                                orderPackageInfo.widthOutstock = Math.Ceiling(Convert.ToDouble(orderPackageInfo.widthOutstock)).ToString();
                                orderPackageInfo.heightOutstock = Math.Ceiling(Convert.ToDouble(orderPackageInfo.heightOutstock)).ToString();

                                // 入荷現実最低重量
                                if (!String.IsNullOrEmpty(price.com1))
                                {
                                    // When price.com1 is set, it is a floor for the in-stock
                                    // weight. A measured "0.3" with com1 "0.5" makes weightInstock
                                    // "0.5", while weightInReal stays "0.3". A measured weight at
                                    // or above com1 is kept.
                                    if (Convert.ToDouble(price.com1) > Convert.ToDouble(orderPackageInfo.weightInstock))
                                    {
                                        orderPackageInfo.weightInstock = price.com1;
                                    }
                                }
                                // The out-stock weight takes its floor from channelPrice.com4
                                // instead. The floor is skipped when there is no channel price or
                                // com4 is empty, so after this step the in and out weights can
                                // differ.
                                if (channelPrice != null && !String.IsNullOrEmpty(channelPrice.com4))
                                {
                                    if (Convert.ToDouble(channelPrice.com4) > Convert.ToDouble(orderPackageInfo.weightOutstock))
                                    {
                                        orderPackageInfo.weightOutstock = channelPrice.com4;
                                    }
                                }

                                currentTime1 = DateTime.Now;

                                //订单路由状态
                                sql = "UPDATE LG_ORDER_TRACK SET UPDATE_DATE = @dateTime " +
                                    ",UPDATE_USER = @userId " +
                                    ",VERSION = VERSION + 1 ";
                                // The order's track row is updated on every weighing, before the
                                // completeness check, so it changes even when pricing waits for a
                                // later package. The row is matched by AppConfig.bankerId and
                                // bankerOrder.orderId.
                                sql += ",TRACK_FLAG = '1' ";
                                sql += ",TRACK_TIME = @dateTime ";
                                sql += ",TRACK_PLACE = @stationName ";
                                sql += ",TRACK_INFO = '出库荷重' ";
                                sql += ",TRACK_STATE = 'TS114' ";
                                sql += "WHERE ORDER_ID = @orderId AND BANKER_ID = @bankerId";

                                command.CommandText = sql;
                                command.Parameters.Clear();
                                addParameter(command, "@dateTime", currentDateTime);
                                addParameter(command, "@userId", AppConfig.userId);
                                addParameter(command, "@stationName", AppConfig.stationName);
                                addParameter(command, "@orderId", bankerOrder.orderId);
                                addParameter(command, "@bankerId", AppConfig.bankerId);
                                command.ExecuteNonQuery();

                                currentTime2 = DateTime.Now;
                                Console.WriteLine("更新路由状态 LG_ORDER_TRACK 耗时：" + (currentTime2 - currentTime1));

                                currentTime1 = DateTime.Now;

                                // Writes both the in and out measurements only to the charge row
                                // of the weighed package, matched by BANKER_ID and tracking
                                // number. Other packages of the order keep their stored values.
                                sql = "UPDATE LG_ORDER_PACKAGE_CHARGE WITH (ROWLOCK) SET UPDATE_DATE = @dateTime " +
                                    ",UPDATE_USER = @userId " +
                                    ",VERSION = VERSION + 1 ";
                                sql += ",LENGTH_INSTOCK = @lengthInstock " +
                                        ",WIDTH_INSTOCK = @widthInstock " +
                                        ",HEIGHT_INSTOCK = @heightInstock " +
                                        ",WEIGHT_INSTOCK = @weightInstock " +
                                        ",WEIGHT_IN_REAL = @weightInReal ";
                                sql += ",LENGTH_OUTSTOCK = @lengthOutstock " +
                                        ",WIDTH_OUTSTOCK = @widthOutstock " +
                                        ",HEIGHT_OUTSTOCK = @heightOutstock " +
                                        ",WEIGHT_OUTSTOCK = @weightOutstock " +
                                        ",WEIGHT_OUT_REAL = @weightOutReal ";
                                sql += "WHERE BANKER_ID = @bankerId AND TRACKING_NUMBER = @trackingNumber ";

                                command.CommandText = sql;
                                command.Parameters.Clear();
                                addParameter(command, "@dateTime", currentDateTime);
                                addParameter(command, "@userId", AppConfig.userId);
                                addParameter(command, "@lengthInstock", orderPackageInfo.lengthInstock);
                                addParameter(command, "@widthInstock", orderPackageInfo.widthInstock);
                                addParameter(command, "@heightInstock", orderPackageInfo.heightInstock);
                                addParameter(command, "@weightInstock", orderPackageInfo.weightInstock);
                                addParameter(command, "@weightInReal", orderPackageInfo.weightInReal);
                                addParameter(command, "@lengthOutstock", orderPackageInfo.lengthOutstock);
                                addParameter(command, "@widthOutstock", orderPackageInfo.widthOutstock);
                                addParameter(command, "@heightOutstock", orderPackageInfo.heightOutstock);
                                addParameter(command, "@weightOutstock", orderPackageInfo.weightOutstock);
                                addParameter(command, "@weightOutReal", orderPackageInfo.weightOutReal);
                                addParameter(command, "@bankerId", AppConfig.bankerId);
                                addParameter(command, "@trackingNumber", orderPackageInfo.trackingNumSysSub);
                                command.ExecuteNonQuery();

                                currentTime2 = DateTime.Now;
                                Console.WriteLine("更新 LG_ORDER_PACKAGE_CHARGE 耗时：" + (currentTime2 - currentTime1));

                                // Copies the values just written into the caller's list, matched
                                // by tracking number, so the completeness check and the weight sum
                                // below see this weighing. Without it, the list would still hold
                                // this package's earlier values, which may be empty.
                                foreach (LgOrderPackageCharge tmpOrderPackageCharge in orderPackageChargeList)
                                {
                                    if (tmpOrderPackageCharge.trackingNumber.Equals(orderPackageInfo.trackingNumSysSub))
                                    {
                                        tmpOrderPackageCharge.lengthInstock = orderPackageInfo.lengthInstock;
                                        tmpOrderPackageCharge.widthInstock = orderPackageInfo.widthInstock;
                                        tmpOrderPackageCharge.heightInstock = orderPackageInfo.heightInstock;
                                        tmpOrderPackageCharge.weightInstock = orderPackageInfo.weightInstock;
                                        tmpOrderPackageCharge.weightInReal = orderPackageInfo.weightInReal;
                                        tmpOrderPackageCharge.lengthOutstock = orderPackageInfo.lengthOutstock;
                                        tmpOrderPackageCharge.widthOutstock = orderPackageInfo.widthOutstock;
                                        tmpOrderPackageCharge.heightOutstock = orderPackageInfo.heightOutstock;
                                        tmpOrderPackageCharge.weightOutstock = orderPackageInfo.weightOutstock;
                                        tmpOrderPackageCharge.weightOutReal = orderPackageInfo.weightOutReal;
                                    }
                                }

                                // isConfirm stays true only when there is one charge entry per
                                // package and every entry has both weightInstock and
                                // weightOutstock filled. For an order with three packages where
                                // only two have been weighed, the third entry's empty weights make
                                // it false. Only the track and package updates above are then
                                // committed.
                                bool isConfirm = true;

                                if (orderPackageList.Count == orderPackageChargeList.Count)
                                {
                                    foreach (LgOrderPackageCharge orderPackageCharge in orderPackageChargeList)
                                    {
                                        if (String.IsNullOrEmpty(orderPackageCharge.weightInstock)
                                             || String.IsNullOrEmpty(orderPackageCharge.weightOutstock))
                                        {
                                            isConfirm = false;
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    isConfirm = false;
                                }

                                if (isConfirm)
                                {
                                    // chargeWeightOrder sums the in-stock weights of all packages,
                                    // after the com1 floor, for the weight-difference check near
                                    // the end.
                                    double chargeWeightOrder = 0;

                                    List<WL0105OrderPackageInfoVO> packageInfoList = new List<WL0105OrderPackageInfoVO>();
                                    foreach (LgOrderPackageCharge orderPackageCharge in orderPackageChargeList)
                                    {
                                        // Every charge entry is copied into a pricing VO, so
                                        // pricing and the operation records use the stored values
                                        // of all packages, including the package just updated.
                                        WL0105OrderPackageInfoVO orderPackageInfoTmp = new WL0105OrderPackageInfoVO();
                                        orderPackageInfoTmp.orderId = orderPackageCharge.orderId;
                                        orderPackageInfoTmp.trackingNumSysSub = orderPackageCharge.trackingNumber;
                                        orderPackageInfoTmp.weightInstock = orderPackageCharge.weightInstock;
                                        orderPackageInfoTmp.lengthInstock = orderPackageCharge.lengthInstock;
                                        orderPackageInfoTmp.widthInstock = orderPackageCharge.widthInstock;
                                        orderPackageInfoTmp.heightInstock = orderPackageCharge.heightInstock;
                                        orderPackageInfoTmp.weightOutstock = orderPackageCharge.weightOutstock;
                                        orderPackageInfoTmp.lengthOutstock = orderPackageCharge.lengthOutstock;
                                        orderPackageInfoTmp.widthOutstock = orderPackageCharge.widthOutstock;
                                        orderPackageInfoTmp.heightOutstock = orderPackageCharge.heightOutstock;
                                        orderPackageInfoTmp.weightInReal = orderPackageCharge.weightInReal;
                                        orderPackageInfoTmp.weightOutReal = orderPackageCharge.weightOutReal;
                                        chargeWeightOrder += Convert.ToDouble(orderPackageCharge.weightInstock);

                                        packageInfoList.Add(orderPackageInfoTmp);
                                    }

                                    // Rounds the total up to the next multiple of 0.5. For 3.2:
                                    // 3.2 / 0.5 = 6.4, the ceiling is 7, and 7 × 0.5 = 3.5; a
                                    // total of 4.0 stays 4.0. Rounding to one decimal removes
                                    // floating-point residue, so the comparison with the declared
                                    // weight further down compares clean values.
                                    chargeWeightOrder = Math.Round(Math.Ceiling(chargeWeightOrder/0.5)*0.5,1);

                                    currentTime1 = DateTime.Now;
                                    // instockOrder must run first. It sets bankerOrder.chargeType
                                    // and, through calSaleChargeInstock, bankerOrder.groupSeq2 and
                                    // priceVersion2, which outstockOrder, createBillDetail and the
                                    // later UPDATEs read. The destination passed is
                                    // receiver.country.
                                    instockOrder(bankerUser, bankerOrder, orderCharge, packageInfoList, order.packageType, receiver.country, calChargeWeightType, price);
                                    currentTime2 = DateTime.Now;
                                    Console.WriteLine("入荷运算 耗时：" + (currentTime2 - currentTime1));

                                    currentTime1 = DateTime.Now;
                                    // Fills the out-stock fields of orderCharge, including
                                    // chargeWeightOutstockSale, which the guard at the top of this
                                    // method checks on any later call.
                                    outstockOrder(bankerOrder, orderCharge, packageInfoList, order.packageType, receiver.country, calChargeWeightType, price, channelPrice);
                                    currentTime2 = DateTime.Now;
                                    Console.WriteLine("出荷运算 耗时：" + (currentTime2 - currentTime1));

                                    currentTime1 = DateTime.Now;
                                    // The bill lines are built before any insert. The list is
                                    // empty unless chargeType is "0" and no live F01 line exists
                                    // yet. createBillDetail also stamps
                                    // orderCharge.timeInstockConfirm, which the LG_ORDER_CHARGE
                                    // update writes later.
                                    List<LgBillDetail> billDetailPackageInList = createBillDetail(bankerOrder, orderCharge, price);
                                    currentTime2 = DateTime.Now;
                                    Console.WriteLine("生成账单明细 耗时：" + (currentTime2 - currentTime1));


                                    // 倉庫操作記錄
                                    sql = "UPDATE LG_STATION_ORDER_OPERATION_CACHE SET UPDATE_DATE = @dateTime, UPDATE_USER = @userId, VERSION = VERSION + 1 ";
                                    // Sets this order's station operation cache row for
                                    // AppConfig.stationId to type 'B09'. When no row matches,
                                    // nothing is inserted.
                                    sql += ", OPERATION_TYPE = 'B09' WHERE BANKER_ID = @bankerId AND STATION_ID = @stationId AND ORDER_ID = @orderId";

                                    command.CommandText = sql;
                                    command.Parameters.Clear();
                                    addParameter(command, "@dateTime", currentDateTime);
                                    addParameter(command, "@userId", AppConfig.userId);
                                    addParameter(command, "@bankerId", AppConfig.bankerId);
                                    addParameter(command, "@stationId", AppConfig.stationId);
                                    addParameter(command, "@orderId", bankerOrder.orderId);
                                    command.ExecuteNonQuery();

                                    // Writes one 'B05' operation row per package, all with this
                                    // station, user and shared timestamp. The out-stock values
                                    // were copied from the same measurement, so this one call
                                    // records both the 'B05' and the later 'B09' operations.
                                    foreach (WL0105OrderPackageInfoVO orderPackageInfoTmp in packageInfoList)
                                    {
                                        currentTime1 = DateTime.Now;

                                        //倉庫操作記錄
                                        sql = "INSERT INTO LG_STATION_ORDER_OPERATION(STATION_ID, ORDER_ID, SUB_ORDER_ID, BATCH_NUM, WORKER_ID, OPERATION_TYPE, REMARK, COM1, BANKER_ID, INSERT_DATE, INSERT_USER, UPDATE_DATE, UPDATE_USER, VERSION) VALUES( ";
                                        sql += "@stationId, @orderId, @subOrderId, ";
                                        sql += "' ', @userId, 'B05', ' ', ' ', @bankerId, ";
                                        sql += "@dateTime, @userId, @dateTime, @userId, '0' )";

                                        command.CommandText = sql;
                                        command.Parameters.Clear();
                                        addParameter(command, "@stationId", AppConfig.stationId);
                                        addParameter(command, "@orderId", orderPackageInfoTmp.orderId);
                                        addParameter(command, "@subOrderId", orderPackageInfoTmp.trackingNumSysSub);
                                        addParameter(command, "@userId", AppConfig.userId);
                                        addParameter(command, "@bankerId", AppConfig.bankerId);
                                        addParameter(command, "@dateTime", currentDateTime);
                                        command.ExecuteNonQuery();

                                        currentTime2 = DateTime.Now;
                                        Console.WriteLine("入库荷重操作记录 耗时：" + (currentTime2 - currentTime1));
                                    }

                                    currentTime1 = DateTime.Now;

                                    // 庄家订单路由明细
                                    sql = "INSERT INTO LG_ORDER_TRACK_DETAIL_NEW(BANKER_ID ,ORDER_ID ,OPERATION_TYPE ,TRACK_INFO ,TRACK_TIME ,TRACK_PLACE ,STATION_ID ,INSERT_DATE ,INSERT_USER ,UPDATE_DATE ,UPDATE_USER ,VERSION) VALUES( ";
                                    // One order-level track detail for the in-stock weighing, with
                                    // the configured station name as the place and the shared
                                    // timestamp as the track time.
                                    sql += "@bankerId, @orderId, 'B05', '入库荷重/WAREHOUSED WEIGHT', @dateTime, @stationName, @stationId, ";
                                    sql += "@dateTime, @userId, @dateTime, @userId, '0' )";

                                    command.CommandText = sql;
                                    command.Parameters.Clear();
                                    addParameter(command, "@bankerId", AppConfig.bankerId);
                                    addParameter(command, "@orderId", bankerOrder.orderId);
                                    addParameter(command, "@dateTime", currentDateTime);
                                    addParameter(command, "@stationName", AppConfig.stationName);
                                    addParameter(command, "@stationId", AppConfig.stationId);
                                    addParameter(command, "@userId", AppConfig.userId);
                                    command.ExecuteNonQuery();

                                    currentTime2 = DateTime.Now;
                                    Console.WriteLine("入库路由明细 耗时：" + (currentTime2 - currentTime1));

                                    currentTime1 = DateTime.Now;

                                    // Count-then-insert adds at most one cache queue row per
                                    // banker and order user. The check and the insert both key on
                                    // AppConfig.bankerId, and the NOLOCK hint reads without taking
                                    // shared locks.
                                    sql = "SELECT COUNT(1) FROM LG_BANKER_USER_CACHE_QUEUE WITH(NOLOCK) WHERE BANKER_ID = @bankerId AND USER_ID = @orderUserId";
                                    command.CommandText = sql;
                                    command.Parameters.Clear();
                                    addParameter(command, "@bankerId", AppConfig.bankerId);
                                    addParameter(command, "@orderUserId", bankerOrder.userId);
                                    // COUNT(1) always returns one integer row, so the cast of
                                    // ExecuteScalar's result holds.
                                    cnt = (int)command.ExecuteScalar();
                                    if (cnt == 0)
                                    {
                                        Console.WriteLine("LG_BANKER_USER_CACHE_QUEUE 插入");
                                        sql = "INSERT INTO LG_BANKER_USER_CACHE_QUEUE( BANKER_ID ,USER_ID ,INSERT_DATE ,INSERT_USER ,UPDATE_DATE ,UPDATE_USER ,VERSION )VALUES( ";
                                        sql += "@bankerId ";
                                        sql += ",@orderUserId ";
                                        sql += ",@dateTime ";
                                        sql += ",@userId ";
                                        sql += ",@dateTime ";
                                        sql += ",@userId ";
                                        sql += ",0 ";
                                        sql += ")";

                                        command.CommandText = sql;
                                        command.Parameters.Clear();
                                        addParameter(command, "@bankerId", AppConfig.bankerId);
                                        addParameter(command, "@orderUserId", bankerOrder.userId);
                                        addParameter(command, "@dateTime", currentDateTime);
                                        addParameter(command, "@userId", AppConfig.userId);
                                        command.ExecuteNonQuery();
                                    }

                                    currentTime2 = DateTime.Now;
                                    Console.WriteLine("LG_BANKER_USER_CACHE_QUEUE 耗时：" + (currentTime2 - currentTime1));


                                    // A second pass over the same packages writes the 'B09'
                                    // operation rows, in the same shape as the 'B05' pass above.
                                    foreach (WL0105OrderPackageInfoVO orderPackageInfoTmp in packageInfoList)
                                    {
                                        currentTime1 = DateTime.Now;

                                        //倉庫操作記錄
                                        sql = "INSERT INTO LG_STATION_ORDER_OPERATION(STATION_ID, ORDER_ID, SUB_ORDER_ID, BATCH_NUM, WORKER_ID, OPERATION_TYPE, REMARK, COM1, BANKER_ID, INSERT_DATE, INSERT_USER, UPDATE_DATE, UPDATE_USER, VERSION) VALUES( ";
                                        sql += "@stationId, @orderId, @subOrderId, ";
                                        sql += "' ', @userId, 'B09', ' ', ' ', @bankerId, ";
                                        sql += "@dateTime, @userId, @dateTime, @userId, '0' )";

                                        command.CommandText = sql;
                                        command.Parameters.Clear();
                                        addParameter(command, "@stationId", AppConfig.stationId);
                                        addParameter(command, "@orderId", orderPackageInfoTmp.orderId);
                                        addParameter(command, "@subOrderId", orderPackageInfoTmp.trackingNumSysSub);
                                        addParameter(command, "@userId", AppConfig.userId);
                                        addParameter(command, "@bankerId", AppConfig.bankerId);
                                        addParameter(command, "@dateTime", currentDateTime);
                                        command.ExecuteNonQuery();

                                        currentTime2 = DateTime.Now;
                                        Console.WriteLine("出库荷重操作记录 耗时：" + (currentTime2 - currentTime1));
                                    }

                                    currentTime1 = DateTime.Now;

                                    // 庄家订单路由明细
                                    sql = "INSERT INTO LG_ORDER_TRACK_DETAIL_NEW(BANKER_ID ,ORDER_ID ,OPERATION_TYPE ,TRACK_INFO ,TRACK_TIME ,TRACK_PLACE ,STATION_ID ,INSERT_DATE ,INSERT_USER ,UPDATE_DATE ,UPDATE_USER ,VERSION) VALUES( ";
                                    // The out-stock counterpart of the track detail inserted
                                    // above. It uses the same keys, place and timestamp, with
                                    // operation type 'B09'.
                                    sql += "@bankerId, @orderId, 'B09', '出库荷重/OUT WAREHOUSE WEIGHT', @dateTime, @stationName, @stationId, ";
                                    sql += "@dateTime, @userId, @dateTime, @userId, '0' )";

                                    command.CommandText = sql;
                                    command.Parameters.Clear();
                                    addParameter(command, "@bankerId", AppConfig.bankerId);
                                    addParameter(command, "@orderId", bankerOrder.orderId);
                                    addParameter(command, "@dateTime", currentDateTime);
                                    addParameter(command, "@stationName", AppConfig.stationName);
                                    addParameter(command, "@stationId", AppConfig.stationId);
                                    addParameter(command, "@userId", AppConfig.userId);
                                    command.ExecuteNonQuery();

                                    currentTime2 = DateTime.Now;
                                    Console.WriteLine("出库路由明细 耗时：" + (currentTime2 - currentTime1));

                                    // Bill lines and the bill send cache are written only when
                                    // createBillDetail returned lines. Otherwise, pricing results
                                    // still reach the order tables below.
                                    if (billDetailPackageInList != null && billDetailPackageInList.Count > 0)
                                    {
                                        currentTime1 = DateTime.Now;

                                        foreach (LgBillDetail tmp in billDetailPackageInList)
                                        {
                                            // Each bill line is inserted with all its fields as
                                            // string parameters. VERSION starts at 0, and the
                                            // insert and update columns share the call's timestamp
                                            // and AppConfig.userId.
                                            sql = "INSERT INTO LG_BILL_DETAIL "
                                            + "( "
                                            + "USER_ID "
                                            + ",BANKER_ID "
                                            + ",BILL_ID "
                                            + ",ORDER_ID "
                                            + ",BILL_ITEM_TYPE "
                                            + ",BILL_CURRENCY_AMOUNT "
                                            + ",CURRENCY_AMOUNT "
                                            + ",CURRENCY_TYPE"
                                            + ",CONFIRM_CURRENCY_AMOUNT "
                                            + ",CONFIRM_USER_ID"
                                            + ", CONFIRM_TIME "
                                            + ",PAY_STATUS "
                                            + ",PAY_CHANNEL "
                                            + ",PAY_CURRENCY_AMOUNT "
                                            + ",PAY_CURRENCY_TYPE "
                                            + ",PAY_TIME "
                                            + ",REMARK1 "
                                            + ",REMARK2 "
                                            + ",REMARK_LOG "
                                            + ",BILL_OUT_FLG "
                                            + ",PRICE_ID "
                                            + ",INSERT_DATE "
                                            + ",INSERT_USER"
                                            + ", UPDATE_DATE "
                                            + ",UPDATE_USER "
                                            + ",VERSION "
                                            + ")"
                                            + "VALUES( "
                                            + "@billUserId "
                                            + ",@billBankerId "
                                            + ",@billId "
                                            + ",@billOrderId "
                                            + ",@billItemType "
                                            + ",@billCurrencyAmount "
                                            + ",@currencyAmount "
                                            + ",@currencyType"
                                            + ",@confirmCurrencyAmount "
                                            + ",@confirmUserId"
                                            + ",@confirmTime "
                                            + ",@payStatus "
                                            + ",@payChannel "
                                            + ",@payCurrencyAmount "
                                            + ",@payCurrencyType "
                                            + ",@payTime "
                                            + ",@remark1 "
                                            + ",@remark2 "
                                            + ",@remarkLog "
                                            + ",@billOutFlg "
                                            + ",@priceId "
                                            + ",@dateTime "
                                            + ",@userId"
                                            + ",@dateTime "
                                            + ",@userId "
                                            + ",0 "
                                            + ")";

                                            command.CommandText = sql;
                                            command.Parameters.Clear();
                                            addParameter(command, "@billUserId", tmp.userId);
                                            addParameter(command, "@billBankerId", tmp.bankerId);
                                            addParameter(command, "@billId", tmp.billId);
                                            addParameter(command, "@billOrderId", tmp.orderId);
                                            addParameter(command, "@billItemType", tmp.billItemType);
                                            addParameter(command, "@billCurrencyAmount", tmp.billCurrencyAmount);
                                            addParameter(command, "@currencyAmount", tmp.currencyAmount);
                                            addParameter(command, "@currencyType", tmp.currencyType);
                                            addParameter(command, "@confirmCurrencyAmount", tmp.confirmCurrencyAmount);
                                            addParameter(command, "@confirmUserId", tmp.confirmUserId);
                                            addParameter(command, "@confirmTime", tmp.confirmTime);
                                            addParameter(command, "@payStatus", tmp.payStatus);
                                            addParameter(command, "@payChannel", tmp.payChannel);
                                            addParameter(command, "@payCurrencyAmount", tmp.payCurrencyAmount);
                                            addParameter(command, "@payCurrencyType", tmp.payCurrencyType);
                                            addParameter(command, "@payTime", tmp.payTime);
                                            addParameter(command, "@remark1", tmp.remark1);
                                            addParameter(command, "@remark2", tmp.remark2);
                                            addParameter(command, "@remarkLog", tmp.remarkLog);
                                            addParameter(command, "@billOutFlg", tmp.billOutFlg);
                                            addParameter(command, "@priceId", tmp.priceId);
                                            addParameter(command, "@dateTime", currentDateTime);
                                            addParameter(command, "@userId", AppConfig.userId);
                                            command.ExecuteNonQuery();
                                        }

                                        currentTime2 = DateTime.Now;
                                        Console.WriteLine("插入账单明细 耗时：" + (currentTime2 - currentTime1));

                                        // 账单
                                        string payWay = bankerUser.payWay; //0-统一付款，1-分开付款
                                        // A null payWay throws and rolls back every write of this
                                        // call, including the bill lines just inserted.
                                        if (payWay == null)
                                        {
                                            throw new Exception("Error");
                                        }
                                        // Only payWay "0" registers the order user in
                                        // LG_BILL_SEND_CACHE, once per banker and user. Any other
                                        // value adds nothing here. This block keys on
                                        // bankerOrder.bankerId, not AppConfig.bankerId.
                                        if ("0".Equals(payWay))
                                        {   // 统一付款
                                            sql = "SELECT COUNT(1) FROM LG_BILL_SEND_CACHE WITH(NOLOCK) WHERE BANKER_ID = @bankerId AND USER_ID = @orderUserId";
                                            command.CommandText = sql;
                                            command.Parameters.Clear();
                                            addParameter(command, "@bankerId", bankerOrder.bankerId);
                                            addParameter(command, "@orderUserId", bankerOrder.userId);
                                            cnt = (int)command.ExecuteScalar();
                                            if (cnt == 0)
                                            {
                                                sql = "INSERT INTO LG_BILL_SEND_CACHE ( BANKER_ID ,USER_ID ,PAY_WAY ,INSERT_DATE ,INSERT_USER ,UPDATE_DATE ,UPDATE_USER ,VERSION)"
                                                    + "VALUES( @bankerId ,@orderUserId ,@payWay ,@dateTime ,@userId ,@dateTime ,@userId ,0 ) ";
                                                command.CommandText = sql;
                                                command.Parameters.Clear();
                                                addParameter(command, "@bankerId", bankerOrder.bankerId);
                                                addParameter(command, "@orderUserId", bankerOrder.userId);
                                                addParameter(command, "@payWay", payWay);
                                                addParameter(command, "@dateTime", currentDateTime);
                                                addParameter(command, "@userId", AppConfig.userId);
                                                command.ExecuteNonQuery();
                                            }
                                        }
                                    }

                                    currentTime1 = DateTime.Now;

                                    // Persists what the helpers set on bankerOrder: chargeType
                                    // from instockOrder, and priceVersion2 and groupSeq2 from the
                                    // in-stock pricing. timeIn is written as it was received.
                                    sql = "UPDATE LG_BANKER_ORDER SET UPDATE_DATE = @dateTime "
                                            + ",UPDATE_USER = @userId "
                                            + ",VERSION = VERSION + 1 "
                                            + ",TIME_IN = @timeIn "
                                            + ",CHARGE_TYPE = @chargeType "
                                            + ",PRICE_VERSION2 = @priceVersion2 "
                                            + ",GROUP_SEQ2 = @groupSeq2 "
                                            + "WHERE BANKER_ID = @bankerId AND ORDER_ID = @orderId";

                                    command.CommandText = sql;
                                    command.Parameters.Clear();
                                    addParameter(command, "@dateTime", currentDateTime);
                                    addParameter(command, "@userId", AppConfig.userId);
                                    addParameter(command, "@timeIn", bankerOrder.timeIn);
                                    addParameter(command, "@chargeType", bankerOrder.chargeType);
                                    addParameter(command, "@priceVersion2", bankerOrder.priceVersion2);
                                    addParameter(command, "@groupSeq2", bankerOrder.groupSeq2);
                                    addParameter(command, "@bankerId", bankerOrder.bankerId);
                                    addParameter(command, "@orderId", bankerOrder.orderId);
                                    command.ExecuteNonQuery();

                                    currentTime2 = DateTime.Now;
                                    Console.WriteLine("庄家订单更新 耗时：" + (currentTime2 - currentTime1));

                                    currentTime1 = DateTime.Now;

                                    // 更新庄家订单费用
                                    command.Parameters.Clear();
                                    // Parameters were cleared before this statement is built
                                    // because the confirm parameters are bound while the SQL is
                                    // assembled. Clearing just before execution would drop them.
                                    sql = "UPDATE LG_ORDER_CHARGE SET UPDATE_DATE = @dateTime "
                                            + ",UPDATE_USER = @userId "
                                            + ",VERSION = VERSION + 1 ";
                                    sql += ",CHARGE_WEIGHT_INSTOCK = @chargeWeightInstock ";
                                    sql += ",CHARGE_FREIGHT_INSTOCK = @chargeFreightInstock ";
                                    sql += ",CHARGE_HANDLING_INSTOCK = @chargeHandlingInstock ";
                                    sql += ",CHARGE_FUEL_INSTOCK = @chargeFuelInstock ";
                                    sql += ",CHARGE_TOTAL_INSTOCK = @chargeTotalInstock ";
                                    sql += ",CHARGE_TOTAL_INSTOCK2 = @chargeTotalInstock2 ";

                                    sql += ",TIME_INSTOCK = @timeInstock ";

                                    // The confirm columns are set only for chargeType "0", the
                                    // case in which instockOrder fills the confirm charges. For
                                    // other types, the stored confirm columns are left as they
                                    // are.
                                    if ("0".Equals(bankerOrder.chargeType))
                                    {
                                        sql += ",CHARGE_WEIGHT_INSTOCK_CONFIRM = @chargeWeightInstockConfirm ";
                                        sql += ",CHARGE_FREIGHT_INSTOCK_CONFIRM = @chargeFreightInstockConfirm ";
                                        sql += ",CHARGE_HANDLING_INSTOCK_CONFIRM = @chargeHandlingInstockConfirm ";
                                        sql += ",CHARGE_FUEL_INSTOCK_CONFIRM = @chargeFuelInstockConfirm ";
                                        sql += ",CHARGE_TOTAL_INSTOCK_CONFIRM = @chargeTotalInstockConfirm ";

                                        sql += ",TIME_INSTOCK_CONFIRM = @timeInstockConfirm ";

                                        addParameter(command, "@chargeWeightInstockConfirm", orderCharge.chargeWeightInstockConfirm);
                                        addParameter(command, "@chargeFreightInstockConfirm", orderCharge.chargeFreightInstockConfirm);
                                        addParameter(command, "@chargeHandlingInstockConfirm", orderCharge.chargeHandlingInstockConfirm);
                                        addParameter(command, "@chargeFuelInstockConfirm", orderCharge.chargeFuelInstockConfirm);
                                        addParameter(command, "@chargeTotalInstockConfirm", orderCharge.chargeTotalInstockConfirm);
                                        addParameter(command, "@timeInstockConfirm", orderCharge.timeInstockConfirm);
                                    }

                                    // The out-stock columns are always written. When outstockOrder
                                    // computed no channel charge, they carry whatever orderCharge
                                    // held on entry, except the sale weight and time, which
                                    // outstockOrder always sets.
                                    sql += ",CHARGE_WEIGHT_OUTSTOCK_SALE = @chargeWeightOutstockSale ";

                                    sql += ",CHARGE_WEIGHT_OUTSTOCK = @chargeWeightOutstock ";
                                    sql += ",CHARGE_FREIGHT_OUTSTOCK = @chargeFreightOutstock ";
                                    sql += ",CHARGE_HANDLING_OUTSTOCK = @chargeHandlingOutstock ";
                                    sql += ",CHARGE_FUEL_OUTSTOCK = @chargeFuelOutstock ";
                                    sql += ",CHARGE_TOTAL_OUTSTOCK = @chargeTotalOutstock ";

                                    sql += ",TIME_OUTSTOCK = @timeOutstock ";

                                    sql += "WHERE BANKER_ID = @bankerId AND ORDER_ID = @orderId";

                                    command.CommandText = sql;
                                    addParameter(command, "@dateTime", currentDateTime);
                                    addParameter(command, "@userId", AppConfig.userId);
                                    addParameter(command, "@chargeWeightInstock", orderCharge.chargeWeightInstock);
                                    addParameter(command, "@chargeFreightInstock", orderCharge.chargeFreightInstock);
                                    addParameter(command, "@chargeHandlingInstock", orderCharge.chargeHandlingInstock);
                                    addParameter(command, "@chargeFuelInstock", orderCharge.chargeFuelInstock);
                                    addParameter(command, "@chargeTotalInstock", orderCharge.chargeTotalInstock);
                                    addParameter(command, "@chargeTotalInstock2", orderCharge.chargeTotalInstock2);
                                    addParameter(command, "@timeInstock", orderCharge.timeInstock);
                                    addParameter(command, "@chargeWeightOutstockSale", orderCharge.chargeWeightOutstockSale);
                                    addParameter(command, "@chargeWeightOutstock", orderCharge.chargeWeightOutstock);
                                    addParameter(command, "@chargeFreightOutstock", orderCharge.chargeFreightOutstock);
                                    addParameter(command, "@chargeHandlingOutstock", orderCharge.chargeHandlingOutstock);
                                    addParameter(command, "@chargeFuelOutstock", orderCharge.chargeFuelOutstock);
                                    addParameter(command, "@chargeTotalOutstock", orderCharge.chargeTotalOutstock);
                                    addParameter(command, "@timeOutstock", orderCharge.timeOutstock);
                                    // This update is keyed by orderCharge's own bankerId and
                                    // orderId, not by bankerOrder.
                                    addParameter(command, "@bankerId", orderCharge.bankerId);
                                    addParameter(command, "@orderId", orderCharge.orderId);
                                    command.ExecuteNonQuery();

                                    currentTime2 = DateTime.Now;
                                    Console.WriteLine("庄家订单费用更新 耗时：" + (currentTime2 - currentTime1));

                                    // When priceApiFlag is "2", an LG_ORDER_TURN row with API_FLAG
                                    // "2" is added for this order. The object is initialised
                                    // first, and its three fields are set afterwards.
                                    if ("2".Equals(bankerOrder.priceApiFlag))
                                    {
                                        LgOrderTurn lgOrderTurn = new LgOrderTurn();
                                        lgOrderTurn.init();
                                        lgOrderTurn.orderId = bankerOrder.orderId;
                                        lgOrderTurn.bankerId = bankerOrder.bankerId;
                                        lgOrderTurn.apiFlag = "2";
                                        sql = "INSERT INTO LG_ORDER_TURN(ORDER_ID ,BANKER_ID ,API_FLAG ,INSERT_DATE ,INSERT_USER ,UPDATE_DATE ,UPDATE_USER ,VERSION) VALUES(" +
                                                "@orderId " +
                                                ",@bankerId " +
                                                ",@apiFlag " +
                                                ",@dateTime " +
                                                ",@userId " +
                                                ",@dateTime " +
                                                ",@userId " +
                                                ",0)";

                                        command.CommandText = sql;
                                        command.Parameters.Clear();
                                        addParameter(command, "@orderId", lgOrderTurn.orderId);
                                        addParameter(command, "@bankerId", lgOrderTurn.bankerId);
                                        addParameter(command, "@apiFlag", lgOrderTurn.apiFlag);
                                        addParameter(command, "@dateTime", currentDateTime);
                                        addParameter(command, "@userId", AppConfig.userId);
                                        command.ExecuteNonQuery();
                                    }

                                    // 自動下線
                                    if (orderCharge != null && chargeWeightOrder != Math.Round(orderCharge.chargeWeightOrder, 1))
                                    {
                                        if ("Y".Equals(bankerUser.email1))
                                        {
                                            // Moves the order track to state 'TSA01' with the
                                            // weight-difference text. It is keyed by
                                            // AppConfig.bankerId and the order id.
                                            sql = "UPDATE LG_ORDER_TRACK SET TRACK_INFO = '重量差异扣件' " +
                                                ",TRACK_STATE = 'TSA01'" +
                                                ",  UPDATE_DATE = @dateTime, UPDATE_USER = @userId, VERSION = VERSION + 1 WHERE ORDER_ID = @orderId AND BANKER_ID = @bankerId";

                                            command.CommandText = sql;
                                            command.Parameters.Clear();
                                            addParameter(command, "@dateTime", currentDateTime);
                                            addParameter(command, "@userId", AppConfig.userId);
                                            addParameter(command, "@orderId", bankerOrder.orderId);
                                            addParameter(command, "@bankerId", AppConfig.bankerId);
                                            command.ExecuteNonQuery();

                                            // No Parameters.Clear comes before this insert or the
                                            // next, so both reuse @bankerId, @orderId, @dateTime
                                            // and @userId as bound for the track update above. A
                                            // new parameter name in either insert would need its
                                            // own binding.
                                            sql = "INSERT INTO LG_ORDER_HOLD(BANKER_ID ,ORDER_ID ,INSERT_DATE ,INSERT_USER ,UPDATE_DATE ,UPDATE_USER ,VERSION) VALUES(@bankerId ,@orderId ,@dateTime ,@userId ,@dateTime ,@userId ,0)";

                                            command.CommandText = sql;
                                            command.ExecuteNonQuery();

                                            sql = "INSERT INTO LG_ORDER_TRACK_DETAIL_NEW(BANKER_ID, ORDER_ID ,OPERATION_TYPE ,TRACK_INFO ,TRACK_TIME ,INSERT_DATE ,INSERT_USER ,UPDATE_DATE ,UPDATE_USER ,VERSION) VALUES(@bankerId ,@orderId ,'TSA01' ,'重量差异扣件' ,@dateTime ,@dateTime ,@userId ,@dateTime ,@userId ,0)";

                                            command.CommandText = sql;
                                            command.ExecuteNonQuery();
                                        }
                                    }

                                    // 更新重量上传队列
                                    sql = "SELECT COUNT(1) FROM LG_ORDER_UPLOAD_WEIGHT WITH(NOLOCK) WHERE ORDER_ID = @orderId AND BANKER_ID = @bankerId";
                                    command.CommandText = sql;
                                    command.Parameters.Clear();
                                    addParameter(command, "@orderId", bankerOrder.orderId);
                                    addParameter(command, "@bankerId", bankerOrder.bankerId);
                                    cnt = (int)command.ExecuteScalar();
                                    if (cnt > 0)
                                    {
                                        sql = "UPDATE LG_ORDER_UPLOAD_WEIGHT SET API_FLAG = '1',  UPDATE_DATE = @dateTime, UPDATE_USER = @userId, VERSION = VERSION + 1 WHERE ORDER_ID = @orderId AND BANKER_ID = @bankerId";

                                        command.CommandText = sql;
                                        command.Parameters.Clear();
                                        addParameter(command, "@dateTime", currentDateTime);
                                        addParameter(command, "@userId", AppConfig.userId);
                                        addParameter(command, "@orderId", bankerOrder.orderId);
                                        addParameter(command, "@bankerId", AppConfig.bankerId);
                                        command.ExecuteNonQuery();
                                    }
                                }

                                // Commit is reached both when pricing ran and when it waited. In
                                // the waiting case, only the track update and the package charge
                                // update are saved.
                                transaction.Commit();
                            }
                            catch (Exception e)
                            {
                                // Rollback undoes every statement of this call. The new Exception
                                // keeps only the message, so callers get neither the original
                                // exception type nor its stack.
                                transaction.Rollback();
                                throw new Exception(e.Message);
                            }
                        }
                    }
				}

				// The timing summary is printed only after the transaction has committed and the
				// connection has been disposed.
				currentTimeEnd = DateTime.Now;
				Console.WriteLine("荷重结束>>> " + currentTimeEnd.ToString("yyyy-MM-dd HH:mm:ss"));
				Console.WriteLine("荷重耗时： " + (currentTimeEnd - currentTimeTotal));
				Console.WriteLine("======================================================");
			}
			catch (Exception e)
			{
				// The outer catch also covers failures to open the connection or start the
				// transaction. It wraps the message once more in a plain Exception.
				throw new Exception(e.Message);
			}
		}

		/// <summary>
		/// Every value goes to SQL Server as a string. Null becomes an empty string, and other
		/// values use ToString(), so a double such as 3.5 is sent as its current-culture text. The
		/// server converts it to the column type when the statement runs.
		/// </summary>
		private static void addParameter(SqlCommand command, string name, object value)
		{
			command.Parameters.AddWithValue(name, value == null ? string.Empty : value.ToString());
		}

		/// <summary>
		/// Decides the order's charge type and its in-stock charges. The type is read from
		/// LG_USER_SYSTEM_CONF for the order's price and user, and pricing then fills the in-stock
		/// fields of orderCharge. For type "0", the confirm fields are filled as well. The lookup
		/// runs on its own connection, outside the caller's transaction.
		/// </summary>
		private void instockOrder(LgBankerUser bankerUser, LgBankerOrder bankerOrder, LgOrderCharge orderCharge, List<WL0105OrderPackageInfoVO> packageInfoList, string packageType, string destination, string calChargeWeightType, LgPrice price)
		{
			string chargeType = string.Empty;
			StringBuilder sqlSB = new StringBuilder();
			sqlSB.Append("select  ");
			sqlSB.Append("  ORDER_FREIGHT_CAL_TYPE  ");
			sqlSB.Append("from  ");
			sqlSB.Append("  LG_USER_SYSTEM_CONF WITH(NOLOCK)  ");
			sqlSB.Append("where  ");
			sqlSB.Append("  PRICE_ID = @priceId  ");
			sqlSB.Append("  and USER_ID = @userId ");

			using (SqlConnection sqlConnection = new SqlConnection(AppConfig.connectionString))
			{
				sqlConnection.Open();

				using (SqlCommand sqlCommand = sqlConnection.CreateCommand())
				{
					sqlCommand.CommandText = sqlSB.ToString();
					addParameter(sqlCommand, "@priceId", bankerOrder.priceId);
					addParameter(sqlCommand, "@userId", bankerOrder.userId);
					object freightCalType = sqlCommand.ExecuteScalar();
					// A missing LG_USER_SYSTEM_CONF row, or a DB NULL value, uses
					// bankerUser.orderFreightCalType.
					chargeType = freightCalType != null && freightCalType != DBNull.Value ? freightCalType.ToString() : bankerUser.orderFreightCalType;
				}
			}

			bankerOrder.chargeType = chargeType;   // 付款方式（0 – 统一，1 – 分開）

			CalPriceChargeOutVO saleChargeResult = calSaleChargeInstock(bankerOrder, packageInfoList, packageType, destination, calChargeWeightType, price);
			// When pricing returns null, orderCharge's in-stock fields and
			// bankerOrder.priceVersion2 keep their incoming values, and no confirm charges are
			// set.
			if (saleChargeResult != null)
			{
				bankerOrder.priceVersion2 = saleChargeResult.realPriceVersion;
				double chargeWeight = saleChargeResult.chargeWeight;
				orderCharge.chargeWeightInstock = chargeWeight;
				orderCharge.chargeFreightInstock = saleChargeResult.freightCharge;
				orderCharge.chargeHandlingInstock = saleChargeResult.handlingCharge;
				orderCharge.chargeFuelInstock = saleChargeResult.fuelCharge;
				orderCharge.chargeTotalInstock = saleChargeResult.totalCharge;
				// Both in-stock totals receive the same value in this step.
				orderCharge.chargeTotalInstock2 = saleChargeResult.totalCharge;

				// For type "0", the confirm charges use the larger of the declared and the
				// measured charge weight. Declared 5.0 against a computed 4.5 reprices at 5.0 as
				// actual weight; declared 4.0 keeps the 4.5 result, as does an equal weight.
				if ("0".Equals(bankerOrder.chargeType))
				{
					// 用來單重量重新計費
					if (orderCharge.chargeWeightOrder > chargeWeight)
					{
						saleChargeResult = calSaleChargeInstockByOrderWeight(bankerOrder, orderCharge.chargeWeightOrder, packageType, destination, price);
					}
					// saleChargeResult is non-null here from the outer check.
					// calSaleChargeInstockByOrderWeight must also return non-null, or this throws.
					orderCharge.chargeWeightInstockConfirm = saleChargeResult.chargeWeight;
					orderCharge.chargeFreightInstockConfirm = saleChargeResult.freightCharge;
					orderCharge.chargeHandlingInstockConfirm = saleChargeResult.handlingCharge;
					orderCharge.chargeFuelInstockConfirm = saleChargeResult.fuelCharge;
					orderCharge.chargeTotalInstockConfirm = saleChargeResult.totalCharge;

					// This stamp is overwritten by createBillDetail when that method builds bill
					// lines, which happens after this one.
					orderCharge.timeInstockConfirm = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
				}
			}
		}

		/// <summary>
		/// Computes out-stock charges from the out-stock measurements. Channel charges are computed
		/// only for priceApiFlag "3" or "4" with a channel price id. The banker's own out-stock
		/// sale weight is computed in every case.
		/// </summary>
		private void outstockOrder(LgBankerOrder bankerOrder, LgOrderCharge orderCharge, List<WL0105OrderPackageInfoVO> packageInfoList, string packageType, string destination, string calChargeWeightType, LgPrice price, LgPriceChannelPrice channelPrice)
		{
			// 計算渠道出庫價格
			if (("3".Equals(bankerOrder.priceApiFlag) || "4".Equals(bankerOrder.priceApiFlag)) && !String.IsNullOrEmpty(bankerOrder.priceIdChannel))
			{
				CalPriceChargeOutVO channelChargeResult = null;
				// The channel pricing input uses flag "2", the channel price id and channel area
				// code, and one detail entry per package.
				CalPriceChargeInVO priceChargeInVO = new CalPriceChargeInVO();
				priceChargeInVO.calChargeWeightFlag = "2";  // 計費重量類型（1：實重，2：材積重）
				priceChargeInVO.packageType = packageType;  // 物件種類 P02
				priceChargeInVO.destination = destination;  // 目的地 US
				priceChargeInVO.priceId = bankerOrder.priceIdChannel;  // 價格ID
				priceChargeInVO.areaCode = bankerOrder.priceCountryAreaCodeChannel;    // 地區
				foreach (WL0105OrderPackageInfoVO orderPackageInfo in packageInfoList)
				{
					CalculatePriceInputDetail01VO info = new CalculatePriceInputDetail01VO();
					// Reads the out-stock values, which may carry the channelPrice.com4 floor,
					// converted back from text to double.
					info.weight = Convert.ToDouble(orderPackageInfo.weightOutstock);
					info.length = Convert.ToDouble(orderPackageInfo.lengthOutstock);
					info.width = Convert.ToDouble(orderPackageInfo.widthOutstock);
					info.height = Convert.ToDouble(orderPackageInfo.heightOutstock);
					priceChargeInVO.detail01.Add(info);
				}

				LgPriceChannelPriceBMC lgPriceChannelPriceBMC = new LgPriceChannelPriceBMC();
				channelChargeResult = lgPriceChannelPriceBMC.calChargeForBase(priceChargeInVO, channelPrice);
				// A null channel result leaves the out-stock charge fields and the out-stock time
				// unchanged.
				if (channelChargeResult != null)
				{
					orderCharge.chargeWeightOutstock = channelChargeResult.chargeWeight;
					orderCharge.chargeFreightOutstock = channelChargeResult.freightCharge;
					orderCharge.chargeHandlingOutstock = channelChargeResult.handlingCharge;
					orderCharge.chargeFuelOutstock = channelChargeResult.fuelCharge;
					orderCharge.chargeTotalOutstock = channelChargeResult.totalCharge;
					orderCharge.timeOutstock = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
				}
			}

			// 計算庄家出庫價格
			CalPriceChargeOutVO chargeResult = calSaleChargeOutstock(bankerOrder, packageInfoList, packageType, destination, calChargeWeightType, price);
			// Only the charge weight of the banker's out-stock result is kept, as
			// chargeWeightOutstockSale. timeOutstock is stamped whether or not the channel block
			// ran.
			orderCharge.chargeWeightOutstockSale = chargeResult.chargeWeight;
			orderCharge.timeOutstock = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
		}

		// 計算庄家入庫價格
		private CalPriceChargeOutVO calSaleChargeInstock(LgBankerOrder bankerOrder, List<WL0105OrderPackageInfoVO> packageInfoList, string packageType, string destination, string calChargeWeightType, LgPrice price)
		{
			// Looks up the price group the order user belongs to for this banker and stores it on
			// bankerOrder.groupSeq2 for later steps. It then prices the in-stock measurements
			// against that group.
			int groupSeq = 0;
			StringBuilder sqlSB = new StringBuilder();
			sqlSB.Append("SELECT  ");
			sqlSB.Append("  T1.GROUP_SEQ  ");
			sqlSB.Append("FROM  ");
			sqlSB.Append("  LG_PRICE_GROUP T1  ");
			sqlSB.Append("  INNER JOIN LG_PRICE_GROUP_USER T2  ");
			sqlSB.Append("  ON (T1.GROUP_SEQ = T2.GROUP_SEQ AND T1.BANKER_ID = @bankerId AND T2.USER_ID = @userId) ");

			using (SqlConnection sqlConnection = new SqlConnection(AppConfig.connectionString))
			{
				sqlConnection.Open();
				using (SqlCommand sqlCommand = sqlConnection.CreateCommand())
				{
					sqlCommand.CommandText = sqlSB.ToString();
					addParameter(sqlCommand, "@bankerId", bankerOrder.bankerId);
					addParameter(sqlCommand, "@userId", bankerOrder.userId);
					// With no matching group, ExecuteScalar returns null and groupSeq is 0.
					// Otherwise, the query runs a second time and that result is converted to an
					// int.
					groupSeq = sqlCommand.ExecuteScalar() == null ? 0 : Convert.ToInt32(sqlCommand.ExecuteScalar());
				}
			}

			// groupSeq2 is shared state. calSaleChargeOutstock, calSaleChargeInstockByOrderWeight
			// and calSurCharge read it, and the LG_BANKER_ORDER update writes it.
			bankerOrder.groupSeq2 = groupSeq;

			CalPriceChargeInVO chargeIn = new CalPriceChargeInVO();
			chargeIn.calChargeWeightFlag = "2";     // 計費重量類型（1：實重，2：材積重）
			chargeIn.packageType = packageType;     // 物件種類 P02
			chargeIn.destination = destination;     // 目的地 US
			chargeIn.priceId = bankerOrder.priceId;   // 價格ID
			chargeIn.groupSeq = bankerOrder.groupSeq2;
			chargeIn.areaCode = bankerOrder.priceCountryAreaCode;    // 地區
			// One detail entry per package, from the in-stock values, which carry the price.com1
			// floor and the rounded-up dimensions.
			foreach (WL0105OrderPackageInfoVO orderPackageInfo in packageInfoList)
			{
				CalculatePriceInputDetail01VO info = new CalculatePriceInputDetail01VO();
				info.weight = Convert.ToDouble(orderPackageInfo.weightInstock);
				info.length = Convert.ToDouble(orderPackageInfo.lengthInstock);
				info.width = Convert.ToDouble(orderPackageInfo.widthInstock);
				info.height = Convert.ToDouble(orderPackageInfo.heightInstock);
				chargeIn.detail01.Add(info);
			}
			LgPriceBMC priceBMC = new LgPriceBMC();
			// Returns whatever calPriceChargeForGroup returns. instockOrder treats null as no
			// result.
			return priceBMC.calPriceChargeForGroup(chargeIn, price);
		}

		// 計算庄家出庫價格
		private CalPriceChargeOutVO calSaleChargeOutstock(LgBankerOrder bankerOrder, List<WL0105OrderPackageInfoVO> packageInfoList, string packageType, string destination, string calChargeWeightType, LgPrice price)
		{
			// Builds the same input as the in-stock case, but from the out-stock values and with
			// bankerOrder.priceVersion set. It reads groupSeq2 from the in-stock step, so it must
			// run after calSaleChargeInstock.
			CalPriceChargeInVO chargeIn = new CalPriceChargeInVO();
			chargeIn.calChargeWeightFlag = "2";     // 計費重量類型（1：實重，2：材積重）
			chargeIn.packageType = packageType;     // 物件種類 P02
			chargeIn.destination = destination;     // 目的地 US
			chargeIn.priceId = bankerOrder.priceId;   // 價格ID
			chargeIn.priceVersion = bankerOrder.priceVersion;   // 價格版本
			chargeIn.groupSeq = bankerOrder.groupSeq2;
			chargeIn.areaCode = bankerOrder.priceCountryAreaCode;    // 地區
			foreach (WL0105OrderPackageInfoVO orderPackageInfo in packageInfoList)
			{
				CalculatePriceInputDetail01VO info = new CalculatePriceInputDetail01VO();
				info.weight = Convert.ToDouble(orderPackageInfo.weightOutstock);
				info.length = Convert.ToDouble(orderPackageInfo.lengthOutstock);
				info.width = Convert.ToDouble(orderPackageInfo.widthOutstock);
				info.height = Convert.ToDouble(orderPackageInfo.heightOutstock);
				chargeIn.detail01.Add(info);
			}
			LgPriceBMC priceBMC = new LgPriceBMC();
			return priceBMC.calPriceChargeForGroup(chargeIn, price);
		}

		// 用來單重量重新計費
		private CalPriceChargeOutVO calSaleChargeInstockByOrderWeight(LgBankerOrder bankerOrder, double weight, string packageType, string destination, LgPrice price)
		{
			// Prices a single declared weight instead of per-package measurements. No detail
			// entries are added, and the weight goes in as chargeWeight text with flag "1".
			CalPriceChargeInVO chargeIn = new CalPriceChargeInVO();
			chargeIn.calChargeWeightFlag = "1";     // 計費重量類型（1：實重，2：材積重）
			chargeIn.packageType = packageType;     // 物件種類 P02
			chargeIn.destination = destination;     // 目的地 US
			chargeIn.priceId = bankerOrder.priceId;   // 價格ID
			chargeIn.groupSeq = bankerOrder.groupSeq2;// 客戶指定的一般費用等級 group seq
			chargeIn.areaCode = bankerOrder.priceCountryAreaCode;    // 地區
			chargeIn.chargeWeight = weight.ToString();
			LgPriceBMC priceBMC = new LgPriceBMC();
			return priceBMC.calPriceChargeForGroup(chargeIn, price);
		}

		//生成（入荷）帳單明細
		private List<LgBillDetail> createBillDetail(LgBankerOrder bankerOrder, LgOrderCharge orderCharge, LgPrice price)
		{
			// The returned list is never null. It is empty for charge types other than "0" and
			// when a freight line already exists.
			List<LgBillDetail> billDetailPackageInList = new List<LgBillDetail>();

			if (!("0".Equals(bankerOrder.chargeType))) return billDetailPackageInList;

			bool isExist = true;
			// An F01 line for the order whose status is not 'C98' means freight is already billed,
			// so nothing is built, and a repeated run does not add duplicate lines. COUNT(1)
			// always returns a value, so int.Parse gets a number. This check runs on its own
			// connection.
			String strSQLcnt = "SELECT COUNT(1) FROM LG_BILL_DETAIL WITH(NOLOCK) WHERE BANKER_ID = @bankerId AND ORDER_ID = @orderId AND PAY_STATUS <> 'C98' AND BILL_ITEM_TYPE = 'F01'";
			using (SqlConnection sqlConnectionOwner = new SqlConnection(AppConfig.connectionString))
			{
				sqlConnectionOwner.Open();
				using (SqlCommand sqlCommandOwner = new SqlCommand(strSQLcnt, sqlConnectionOwner))
				{
					addParameter(sqlCommandOwner, "@bankerId", bankerOrder.bankerId);
					addParameter(sqlCommandOwner, "@orderId", bankerOrder.orderId);
					isExist = int.Parse(sqlCommandOwner.ExecuteScalar().ToString()) > 0;
				}
			}

			if (isExist) return billDetailPackageInList;

			// The F01 freight line is always added, even when the confirm freight amount is zero.
			// It is the only line given a currency type here.
			LgBillDetail freightBillDetail = new LgBillDetail();
			freightBillDetail.init();
			freightBillDetail.userId = bankerOrder.userId;      // 對象客戶
			freightBillDetail.bankerId = bankerOrder.bankerId;   // 庄家編號
			freightBillDetail.orderId = bankerOrder.orderId;    // 關聯訂單
			freightBillDetail.priceId = bankerOrder.priceId; // 價格ID

			freightBillDetail.billItemType = "F01";  // 項目類別（F01：運費，F02：燃油特別附加費）
			freightBillDetail.currencyAmount = orderCharge.chargeFreightInstockConfirm;    // 交易金額
			freightBillDetail.billCurrencyAmount = orderCharge.chargeFreightInstockConfirm;// 帳單金額
			freightBillDetail.currencyType = "CNY";  // 幣種

			billDetailPackageInList.Add(freightBillDetail);

			// The F02 fuel line and the F03 line are each added only when their confirm amount is
			// nonzero. The F03 line also carries remark1 text.
			if (orderCharge.chargeFuelInstockConfirm != 0)
			{
				LgBillDetail billDetailTmp = new LgBillDetail();
				billDetailTmp.init();
				billDetailTmp.userId = bankerOrder.userId;      // 對象客戶
				billDetailTmp.bankerId = bankerOrder.bankerId;   // 庄家編號
				billDetailTmp.orderId = bankerOrder.orderId;    // 關聯訂單
				billDetailTmp.priceId = bankerOrder.priceId; // 價格ID

				billDetailTmp.billItemType = "F02";  // 項目類別（F01：運費，F02：燃油特別附加費）
				billDetailTmp.currencyAmount = orderCharge.chargeFuelInstockConfirm;    // 交易金額
				billDetailTmp.billCurrencyAmount = orderCharge.chargeFuelInstockConfirm;// 帳單金額

				billDetailPackageInList.Add(billDetailTmp);
			}

			if (orderCharge.chargeHandlingInstockConfirm != 0)
			{
				LgBillDetail billDetailTmp = new LgBillDetail();
				billDetailTmp.init();
				billDetailTmp.userId = bankerOrder.userId;      // 對象客戶
				billDetailTmp.bankerId = bankerOrder.bankerId;   // 庄家編號
				billDetailTmp.orderId = bankerOrder.orderId;    // 關聯訂單
				billDetailTmp.priceId = bankerOrder.priceId; // 價格ID

				billDetailTmp.billItemType = "F03";  // 項目類別（F01：運費，F02：燃油特別附加費）
				billDetailTmp.currencyAmount = orderCharge.chargeHandlingInstockConfirm;    // 交易金額
				billDetailTmp.billCurrencyAmount = orderCharge.chargeHandlingInstockConfirm;// 帳單金額
				billDetailTmp.remark1 = "特殊运费";
				billDetailPackageInList.Add(billDetailTmp);
			}

			// Overwrites the time set in instockOrder. The LG_ORDER_CHARGE update later writes
			// this value.
			orderCharge.timeInstockConfirm = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

			// 附加費
			double surcharge = calSurCharge(bankerOrder, orderCharge.chargeWeightInstock, price); // 使用入荷重量
			// The F07 line is added only for a positive surcharge. Surcharge levels or channels
			// without a rate in calSurCharge therefore add no line.
			if (surcharge > 0)
			{
				LgBillDetail billDetailTmp = new LgBillDetail();
				billDetailTmp.init();
				billDetailTmp.userId = bankerOrder.userId;      // 對象客戶
				billDetailTmp.bankerId = bankerOrder.bankerId;   // 庄家編號
				billDetailTmp.orderId = bankerOrder.orderId;    // 關聯訂單
				billDetailTmp.priceId = bankerOrder.priceId; // 價格ID

				billDetailTmp.billItemType = "F07";  // 項目類別
				billDetailTmp.currencyAmount = surcharge;    // 交易金額
				billDetailTmp.billCurrencyAmount = surcharge;// 帳單金額
				billDetailTmp.remark1 = " ";  // 項目別件

				billDetailPackageInList.Add(billDetailTmp);
			}

			return billDetailPackageInList;
		}

		/// <summary>
		/// Returns the surcharge as weight times a per-channel rate, raised to a minimum, then
		/// increased by the fuel rate from the price history and rounded to two decimals. It
		/// returns 0 for surchargeLevel "0" and for any level and channel pair that sets no rate
		/// below.
		/// </summary>
		private double calSurCharge(LgBankerOrder bankerOrder, double weight, LgPrice price)
		{
			double fuelRate = 0;
			string strSQL = "SELECT T1.RATE FROM LG_PRICE_FUEL_RATE_RULE_DETAIL T1 ";
			// Finds the fuel rate rule through the price history rows for this price id, groupSeq2
			// and priceVersion2. Only rules whose date range contains the current time, sent as
			// text, are kept.
			strSQL += "INNER JOIN (SELECT DISTINCT FUEL_RATE_SEQ FROM LG_PRICE_LEVEL_PRICE_GROUP_HISTORY WHERE PRICE_ID = @priceId AND GROUP_SEQ = @groupSeq AND PRICE_VERSION = @priceVersion) T2 ";
			strSQL += "ON(T1.RULE_SEQ = T2.FUEL_RATE_SEQ) ";
			strSQL += "WHERE T1.DATE_FROM <= @dateFrom AND T1.DATE_UTIL >= @dateUntil";

			using (SqlConnection sqlConnection = new SqlConnection(AppConfig.connectionString))
			{
				sqlConnection.Open();
				using (SqlCommand sqlCommand = new SqlCommand(strSQL, sqlConnection))
				{
					addParameter(sqlCommand, "@priceId", bankerOrder.priceId);
					addParameter(sqlCommand, "@groupSeq", bankerOrder.groupSeq2);
					addParameter(sqlCommand, "@priceVersion", bankerOrder.priceVersion2);
					addParameter(sqlCommand, "@dateFrom", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
					addParameter(sqlCommand, "@dateUntil", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
					// ExecuteScalar returns the first row's RATE or null, and a null or empty
					// value leaves fuelRate at 0. The lookup runs before the level check, so it
					// also runs when the level is "0".
					object rateObj = sqlCommand.ExecuteScalar();
					if (rateObj != null && !String.IsNullOrEmpty(rateObj.ToString()))
					{
						fuelRate = double.Parse(rateObj.ToString());
					}
				}
			}

			double surcharge = 0;

			double rate = 0;
			double minSurcharge = 0;
			if ("0".Equals(bankerOrder.surchargeLevel))
			{
				return surcharge;
			}
			else
			{
				// Level "1" sets a rate and minimum for each listed channelId, and level "2" sets
				// them for one channel only. An unmatched channel keeps rate 0 and minimum 0,
				// which gives a surcharge of 0.
				if ("1".Equals(bankerOrder.surchargeLevel))
				{
					if ("ups".Equals(price.channelId))
					{
						rate = 3.5;
						minSurcharge = 167;
					}
					if ("fed".Equals(price.channelId))
					{
						rate = 3.7;
						minSurcharge = 168;
					}
					if ("tnt".Equals(price.channelId))
					{
						rate = 2.1;
						minSurcharge = 52;
					}
					if ("dhl".Equals(price.channelId) || "dhl-p".Equals(price.channelId))
					{
						rate = 3.7;
						minSurcharge = 168;
					}
				}
				if ("2".Equals(bankerOrder.surchargeLevel))
				{
					if ("ups".Equals(price.channelId))
					{
						rate = 4;
						minSurcharge = 190;
					}
				}

				// With rate 3.5 and minimum 167, a weight of 20 gives 70, which is raised to 167;
				// a weight of 60 gives 210, which is kept. With fuelRate 0.1, these become 183.7
				// and 231.
				surcharge = weight * rate;
				if (surcharge < minSurcharge)
				{
					surcharge = minSurcharge;
				}

				return Math.Round(surcharge + surcharge * fuelRate, 2);
			}
		}
	}
}
