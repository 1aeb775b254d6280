/*
 * Works out shipping price charges for a channel price quote, split into freight, fuel, handling
 * and total. calChargeForBase can first turn per-item weight and dimensions into a chargeable
 * weight in memory through calculateChargeWeightNoDb. It then runs the query assembled by sqlStr
 * and reads the single cheapest row. The two methods depend on a flag: sqlStr accepts only
 * calChargeWeightFlag "1", so calChargeForBase switches "2" to "1" once the weight is computed,
 * and any other value makes the query build throw. Query results are placed in the instance field
 * dt before they are read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.Data;
using System.Data.SqlClient;
using LordaVio.vo;
using LordaVio.entity;



namespace LordaVio.bmc
{
    /// <summary>
    /// Each call to calChargeForBase replaces dt, so the result read afterwards comes from that
    /// call's query.
    /// </summary>
    class LgPriceChannelPriceBMC
    {
        private SqlConnection sqlConn = null;
        /// <summary>
        /// Filled by calChargeForBase and read after the connection has been disposed.
        /// </summary>
        private DataTable dt = null;
        /// <summary>
        /// Copied from AppConfig when the instance is created.
        /// </summary>
        private string connStr = AppConfig.connectionString;
        private string sql = string.Empty;

        public LgPriceChannelPriceBMC()
        {
        }

        /// <summary>
        /// 出荷价格计算－ＤＢ
        /// </summary>
        /// <param name="inVO">CalPriceChargeInVO</param>
        /// <param name="channelPrice">LgPriceChannelPrice</param>
        /// <returns>CalPriceChargeOutVO</returns>
         public CalPriceChargeOutVO calChargeForBase(CalPriceChargeInVO inVO, LgPriceChannelPrice channelPrice)
         {

             // 计算泡重的情况
            if ("2".Equals(inVO.calChargeWeightFlag))
            {

                // 计算泡重 开始

                // 计算泡重输入VO
                CalculateChargeWeightInputVO calWeightInputVO = new CalculateChargeWeightInputVO();
                // 泡重计算方式（一律采用运行单位对应的泡重计算方式）
                calWeightInputVO.ruleId = channelPrice.chargeWeightCalType;
                // 体积基数
                calWeightInputVO.volumeBase = channelPrice.volumeBase;
                
                //产品明细数据每个一次都加入明细列表
                foreach (CalculatePriceInputDetail01VO detail01VO in inVO.detail01)
                {
                    // Adds one entry per unit, so a count of 3 gives three identical entries, and
                    // a count of 0 or below adds none. This matters under rule CW02, which rounds
                    // each entry separately: three items of 1.2 each round to 1.5 apiece (4.5 in
                    // total), where a single 3.6 would round to 4.0.
                    for (int i = 0;i<detail01VO.count; i++)
                    {
                        CalculateChargeWeightInputDetail01VO detail = new CalculateChargeWeightInputDetail01VO();
                        detail.weight = detail01VO.weight;
                        detail.length = detail01VO.length;
                        detail.width = detail01VO.width;
                        detail.height = detail01VO.height;
                        calWeightInputVO.detail01.Add(detail);

                    }
                }
                // channelPrice is passed along because it supplies the fallback rule and volume
                // base, as well as the com5 discount that the default rule uses.
                CalculateChargeWeightOutputVO calWeightOutputVO = this.calculateChargeWeightNoDb(calWeightInputVO, channelPrice);                                  
                //訂正標志
                inVO.calChargeWeightFlag = "1";
                //把计算泡重后的值写入已有参数
                inVO.chargeWeight = calWeightOutputVO.totalChargeWeight.ToString();

            }
             //检查是否非ＵＳ
            if (!"US".Equals(inVO.destination))
            {
               // Clearing areaCode means sqlStr leaves out the area condition and the @areaCode
               // parameter is not added, so the query text and its parameters stay matched.
               inVO.areaCode=null;//如果是非ＵＳ，就将areaCode设为空  
            }
            CalPriceChargeOutVO outVO = null;
            using (SqlConnection sqlConn = new SqlConnection(this.connStr))
            {
                // sqlStr builds the statement text and throws here unless calChargeWeightFlag is
                // "1".
                using (SqlDataAdapter dataAdapter = new SqlDataAdapter(this.sqlStr(inVO), sqlConn))
                {
                    // Null inputs are sent as empty strings; chargeWeight goes in as text and the
                    // SQL casts it to DECIMAL(15,3).
                    dataAdapter.SelectCommand.Parameters.AddWithValue("@chargeWeight", inVO.chargeWeight ?? string.Empty);
                    dataAdapter.SelectCommand.Parameters.AddWithValue("@priceId", inVO.priceId ?? string.Empty);
                    dataAdapter.SelectCommand.Parameters.AddWithValue("@destination", inVO.destination ?? string.Empty);
                    // This test must stay identical to the one in sqlStr, so that @areaCode is
                    // added exactly when the statement refers to it.
                    if (!string.IsNullOrWhiteSpace(inVO.areaCode))
                    {
                        dataAdapter.SelectCommand.Parameters.AddWithValue("@areaCode", inVO.areaCode);
                    }
                    this.dt = new DataTable();
                    // Fill opens and closes the connection itself.
                    dataAdapter.Fill(this.dt);
                }
            }
            // The query returns at most one row, the lowest TOTAL_CHARGE; no row means no weight
            // band, destination or price matched.
            if (this.dt.Rows.Count == 0)
            {
                throw new Exception("示例物流信息：出荷价格计算无结果，请确认货件重量，目的地国家，是否超出报价范围。");
            }
            else {
                // DBNull.ToString() returns an empty string, so this detects a row whose four
                // charge columns are all NULL.
                if ("".Equals(this.dt.Rows[0][0].ToString()) && "".Equals(this.dt.Rows[0][1].ToString()) && "".Equals(this.dt.Rows[0][2].ToString()) && "".Equals(this.dt.Rows[0][3].ToString()))
                {
                    throw new Exception("价格取不到原因分析:出荷报价计算费用不存在！");
                }
                else
                {
                    outVO = new CalPriceChargeOutVO();
                    // Columns are read by position, following the SELECT order in sqlStr: freight,
                    // fuel, handling, total, charge weight.
                    outVO.freightCharge = Convert.ToDouble(this.dt.Rows[0][0]);//运费
                    outVO.fuelCharge = Convert.ToDouble(this.dt.Rows[0][1]);
                    outVO.handlingCharge = Convert.ToDouble(this.dt.Rows[0][2]);//操作费
                    outVO.totalCharge = Convert.ToDouble(this.dt.Rows[0][3]);//总计
                    // This is the weight the SQL actually used, that is, the input cast to three
                    // decimals.
                    outVO.chargeWeight = Convert.ToDouble(this.dt.Rows[0][4]);
                    return outVO;
                }
               
            }
        }


        /// <summary>
        /// 不进行ＤＢ处理，仅进行运算处理
        /// </summary>
        /// <param name="inputVO">CalculateChargeWeightInputVO</param>
        /// <param name="channelPrice">LgPriceChannelPrice</param>
        /// <returns>CalculateChargeWeightOutputVO</returns>
        public CalculateChargeWeightOutputVO calculateChargeWeightNoDb(CalculateChargeWeightInputVO inputVO, LgPriceChannelPrice channelPrice)
        {


            // 四舍五入计算泡重
            double chargeWeight = 0;//计费值
            double volumeWeight = 0;//体积
            double actualWeight = 0;//重量

            double totalChargeWeight = 0;//总计费值
            double totalVolumeWeight = 0;//总体积
            double totalActualWeight = 0;//总重量

            // The detail list is attached before the loops, so every branch adds its rows to the
            // object that gets returned.
            CalculateChargeWeightOutputVO outputVO = new CalculateChargeWeightOutputVO();
            List<CalculateChargeWeightOutputDetail01VO> detail01 = new List<CalculateChargeWeightOutputDetail01VO>();
            outputVO.detail01 = detail01;
           
            string ruleId = inputVO.ruleId;//方式
            double volumeBase = inputVO.volumeBase;//体积系数
            // When either value is missing, both are taken from channelPrice, the rule from
            // channelId, so channelPrice must not be null on this path.
            if (string.IsNullOrWhiteSpace(ruleId) || volumeBase == 0)
            {
                ruleId = channelPrice.channelId;
                volumeBase = channelPrice.volumeBase;
            }
            // 体积系数为0的时候，报错
            if (volumeBase == 0)
            {
                // Guards the division by volumeBase in every branch below.
                throw new Exception("示例物流信息：路线体积基数为0，运算失败！");
            }

            
        // CW02 charges each item at the larger of its volume weight and actual weight, rounded up
        // to the next 0.5. Example: 60×40×30 / 5000 = 14.4 against 10 actual gives 14.4, then
        // Ceiling(28.8) = 29, and 29 × 0.5 = 14.5.
        if ("CW02".Equals(ruleId))
            {
                foreach (CalculateChargeWeightInputDetail01VO detail01VO in inputVO.detail01)
                {
                    // 体积值计算检查
                    // 长，宽，高任一为0的时候，视为无体积出力
                    if (detail01VO.length != 0 && detail01VO.width != 0 && detail01VO.height != 0)
                    {
                        // A zero in any dimension gives a volume weight of 0, so that item is
                        // charged by its actual weight.
                        volumeWeight = detail01VO.length * detail01VO.width * detail01VO.height / volumeBase;
                    }
                    else
                    {
                        volumeWeight = 0;
                    }

                    actualWeight = detail01VO.weight;
                    totalVolumeWeight += volumeWeight;
                    totalActualWeight += actualWeight;
                    if (volumeWeight > actualWeight)
                    {
                        chargeWeight = volumeWeight;
                    }
                    else
                    {
                        chargeWeight = actualWeight;
                    }

                    // 按0.5向上取整

                    chargeWeight = Math.Round(Math.Ceiling(chargeWeight / 0.5) * 0.5, 1);


                    totalChargeWeight += chargeWeight;
                    //按明细生成返回
                    CalculateChargeWeightOutputDetail01VO detail = new CalculateChargeWeightOutputDetail01VO();
                    detail.volumeWeight = volumeWeight;//体积
                    detail.weight = actualWeight;//重量
                    detail.chargeWeight = chargeWeight;//计费重
                    outputVO.detail01.Add(detail);
                }
               
            }else if("CW03".Equals(ruleId))
            {
                // CW03 uses the same per-item maximum as CW02 but does no rounding.
                foreach (CalculateChargeWeightInputDetail01VO detail01VO in inputVO.detail01)
                {
                    // 体积值计算检查
                    // 长，宽，高任一为0的时候，视为无体积出力
                    if (detail01VO.length != 0 && detail01VO.width != 0 && detail01VO.height != 0)
                    {
                        volumeWeight = detail01VO.length * detail01VO.width * detail01VO.height / volumeBase;
                    }
                    else
                    {
                        volumeWeight = 0;
                    }

                    actualWeight = detail01VO.weight;
                    totalVolumeWeight += volumeWeight;
                    totalActualWeight += actualWeight;
                    if (volumeWeight > actualWeight)
                    {
                        chargeWeight = volumeWeight;
                    }
                    else
                    {
                        chargeWeight = actualWeight;
                    }

                    totalChargeWeight += chargeWeight;
                    //按明细生成返回
                    CalculateChargeWeightOutputDetail01VO detail = new CalculateChargeWeightOutputDetail01VO();
                    detail.volumeWeight = volumeWeight;//体积
                    detail.weight = actualWeight;//重量
                    detail.chargeWeight = chargeWeight;//计费重
                    outputVO.detail01.Add(detail);
                }


            }
            else
            {
                // Any other rule compares the summed volume against the summed actual weight for
                // the whole shipment, rather than item by item.
                foreach (CalculateChargeWeightInputDetail01VO detail01VO in inputVO.detail01)
                {
                    // 体积值计算检查
                    // 长，宽，高任一为0的时候，视为无体积出力
                    if (detail01VO.length != 0 && detail01VO.width != 0 && detail01VO.height != 0)
                    {
                        volumeWeight = detail01VO.length * detail01VO.width * detail01VO.height / volumeBase;
                    }
                    else
                    {
                        volumeWeight = 0;
                    }


                    actualWeight = detail01VO.weight;
                    CalculateChargeWeightOutputDetail01VO detail = new CalculateChargeWeightOutputDetail01VO();
                    detail.volumeWeight = volumeWeight;
                    detail.weight = detail01VO.weight;

                    outputVO.detail01.Add(detail);

                    totalVolumeWeight += volumeWeight;
                    totalActualWeight += detail01VO.weight;
                }

                // 体积和大于实际重量和的时候，按（体积和-实际重量和）*(1-com5)+实际重量和计费
                if (totalVolumeWeight > totalActualWeight)
                {
                    if (channelPrice!=null&&!string.IsNullOrWhiteSpace(channelPrice.com5))
                    {
                        totalChargeWeight =(totalVolumeWeight-totalActualWeight)*(1-Convert.ToDouble(channelPrice.com5))+totalActualWeight;
                    }
                    else
                    {
                        totalChargeWeight = totalVolumeWeight;
                    }
                    //设置计费重量
                    foreach (CalculateChargeWeightOutputDetail01VO detail01VO in outputVO.detail01)
                    {
                        detail01VO.chargeWeight = detail01VO.volumeWeight;
                    }

                }
                else
                {
                    // A tie goes to actual weight, and each item row gets its actual weight.
                    totalChargeWeight = totalActualWeight;
                    //设置合计的计费重量,按实际重量来
                    foreach (CalculateChargeWeightOutputDetail01VO detail01VO in outputVO.detail01)
                    {
                        detail01VO.chargeWeight = detail01VO.weight;
                    }

                }
            }
            // These totals are written the same way for every rule; the detail rows were filled
            // inside the branches.
            outputVO.totalActualWeight = totalActualWeight;
            outputVO.totalVolumeWeight = totalVolumeWeight;
            outputVO.totalChargeWeight = totalChargeWeight;

            return outputVO;


        }
        
        /// <summary>
        /// 拼装出荷价格计算SQL
        /// </summary>
        /// <param name="inputVO">CalPriceChargeInVO</param>
        /// <returns></returns>
        private string sqlStr(CalPriceChargeInVO inputVO)
        {

            // The inner T2 turns @chargeWeight into a row per matching price id. T1 picks the
            // price band that contains that weight, and T21 adds a handling charge. The outer
            // query then sums the three charges and keeps the cheapest row.
            StringBuilder sb = new StringBuilder();
            sb.Append("SELECT ");
            sb.Append("TOP(1) ");
            sb.Append("FREIGHT_CHARGE ");
            sb.Append(",FUEL_CHARGE ");
            sb.Append(",HANDLING_CHARGE ");
            sb.Append(",TOTAL_CHARGE ");
            sb.Append(",CHARGE_WEIGHT ");
            sb.Append("FROM( ");
            sb.Append("SELECT ");
            sb.Append("T22.FREIGHT_CHARGE ");
            sb.Append(",T22.FUEL_CHARGE ");
            sb.Append(",T22.HANDLING_CHARGE ");
            sb.Append(",(T22.FREIGHT_CHARGE+T22.FUEL_CHARGE+T22.HANDLING_CHARGE ) ");
            sb.Append("TOTAL_CHARGE ");
            sb.Append(",t22.CHARGE_WEIGHT ");
            sb.Append("FROM ");
            sb.Append("( ");
            sb.Append("SELECT ");
            // Under CAL_TYPE 'MU' the weight is rounded up to a whole unit and multiplied by the
            // rate, otherwise CHARGE is a flat amount. Example: weight 14.5 and rate 3 give 15 × 3
            // = 45.00.
            sb.Append("CAST((CASE WHEN T1.CAL_TYPE = 'MU' THEN CEILING(T2.CHARGE_WEIGHT) * T1.CHARGE ");
            sb.Append("ELSE ");
            sb.Append("T1.CHARGE END) AS DECIMAL(15,2)) FREIGHT_CHARGE ");
            // The fuel charge is the freight amount times FUEL_CHARGE_PROPORTION, so a proportion
            // of 0.1 on 45.00 gives 4.50.
            sb.Append(",CAST((CASE WHEN T1.CAL_TYPE = 'MU' THEN CEILING(T2.CHARGE_WEIGHT) ");
            sb.Append("* ");
            sb.Append("T1.CHARGE ");
            sb.Append("ELSE T1.CHARGE END) * (T1.FUEL_CHARGE_PROPORTION) AS DECIMAL(15,2)) ");
            sb.Append("FUEL_CHARGE ");
            // With no matching handling band the charge is 0, 'DR' means a flat charge, and any
            // other type multiplies the rate by DBO.LGCEILING of the weight and step.
            sb.Append(",CAST(CASE WHEN T21.CAL_TYPE ");
            sb.Append("IS ");
            sb.Append("NULL THEN 0 WHEN T21.CAL_TYPE ");
            sb.Append("= 'DR' THEN T21.CHARGE ELSE T21.CHARGE * ");
            sb.Append("DBO.LGCEILING(T2.CHARGE_WEIGHT,T1.STEP) END AS ");
            sb.Append("DECIMAL(15,2)) ");
            sb.Append("HANDLING_CHARGE ");
            sb.Append(",T2.CHARGE_WEIGHT ");
            sb.Append("FROM ");
            sb.Append("LG_VIEW_PRICE_CHANNEL_PRICE_BASE T1 INNER ");
            sb.Append("JOIN( ");
            // Only a precomputed charge weight is supported; calChargeForBase sets the flag to "1"
            // after computing it for flag "2".
            if (inputVO.calChargeWeightFlag == "1")
            {
                sb.Append("SELECT ");
                sb.Append("CAST(@chargeWeight AS DECIMAL(15,3)) AS CHARGE_WEIGHT ");
                sb.Append(",@chargeWeight VOLUME_WEIGHT ");
                sb.Append(",0 ");
                sb.Append("ACTUAL_WEIGHT ");
                sb.Append(",T201.PRICE_ID PRICE_ID ");
                sb.Append(",T201.BANKER_ID ");
                sb.Append("FROM LG_PRICE_CHANNEL_PRICE T201 ");
                sb.Append("WHERE T201.PRICE_ID = @priceId ");
            }
            else
            {
                throw new Exception("出荷报价SQL错误");
            }

            sb.Append(") T2 ON(T1.PRICE_ID = ");
            sb.Append("T2.PRICE_ID ");
            sb.Append("AND ");
            sb.Append("T1.DESTINATION_ID = @destination ");
            // 目的地为US时 需要添加地区代码查询条件
            if(!string.IsNullOrWhiteSpace(inputVO.areaCode))
            {
                sb.Append("AND T1.AREA_CODE = @areaCode ");
            }
            sb.Append("AND ");
            // Bands are open at the bottom and closed at the top, so a weight of 10 falls into
            // (5,10] and not into (10,20].
            sb.Append("T1.WEIGHT_FROM < ");
            sb.Append("T2.CHARGE_WEIGHT ");
            sb.Append("AND T2.CHARGE_WEIGHT <= ");
            sb.Append("T1.WEIGHT_UTIL ");
            sb.Append("AND ");
            sb.Append("T1.PRICE_ID=@priceId ");
            // The LEFT OUTER JOIN keeps freight rows that have no handling band, and the CASE
            // above turns those into a handling charge of 0.
            sb.Append(") LEFT OUTER ");
            sb.Append("JOIN ");
            sb.Append("LG_PRICE_CHANNEL_PRICE_LEVEL_CHARGE_BASE_OTHER T21 ");
            sb.Append("ON(T1.PRICE_ID = T21.PRICE_ID AND ");
            sb.Append("T1.PRICE_LEVEL = T21.PRICE_LEVEL AND T21.WEIGHT_UTIL >= ");
            sb.Append("T2.CHARGE_WEIGHT ");
            sb.Append("AND ");
            sb.Append("T21.WEIGHT_FROM < ");
            sb.Append("T2.CHARGE_WEIGHT )) ");
            //结算金额取最小值,
            sb.Append("T22) T100 ");
            // The default ascending order, together with TOP(1), returns the lowest total charge.
            sb.Append("ORDER BY T100.TOTAL_CHARGE ");

            return sb.ToString();
        }

    }
}
