/*
 * Computes a group price quote for a shipment. calPriceChargeForGroup first derives a chargeable
 * weight from package dimensions through calculateChargeWeightNoDb when the caller has not
 * supplied one. It then reads the group's current price version and runs the query built by sqlStr
 * to get freight, handling, fuel and total charges. sqlStr accepts only calChargeWeightFlag "1",
 * which the first step sets for flags "0" and "2", so any other flag not already "1" ends in an
 * exception. Failures surface as plain Exceptions carrying Chinese messages.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.SqlClient;
using System.Data;
using com.daltario.util;
using LordaVio.entity;
using LordaVio.vo;

namespace LordaVio.bmc
{
    class LgPriceBMC
    {
        private SqlConnection sqlConn = null;

        /// <summary>
        /// Holds the latest pricing rows; each calPriceChargeForGroup call replaces it before
        /// reading it.
        /// </summary>
        private DataTable dt = null;

        /// <summary>
        /// Read from AppConfig when the instance is created.
        /// </summary>
        private string connStr = AppConfig.connectionString;

        private string sql = string.Empty;

        /// <summary>
        /// Changes inputVO in place: chargeWeight, calChargeWeightFlag and areaCode may be
        /// overwritten. The returned realPriceVersion comes from the database, not from
        /// inputVO.priceVersion.
        /// </summary>
        public CalPriceChargeOutVO calPriceChargeForGroup(CalPriceChargeInVO inputVO, LgPrice price)
        {
            // After this block the flag is "1", which is the only value sqlStr accepts.
            if ("0".Equals(inputVO.calChargeWeightFlag) || "2".Equals(inputVO.calChargeWeightFlag))
            {
                // 没传入精确的计费重，需要检查是否传入了货件重量尺寸明细
                if (inputVO.detail01 == null || inputVO.detail01.Count == 0)
                {
                    throw new Exception("示例物流信息：包裹重量尺寸数据缺失，请确认！");
                }

                // 计算计费重
                CalculateChargeWeightInputVO calWeightInputVO = new CalculateChargeWeightInputVO();
                // The price's own rule and volume base go in first; calculateChargeWeightNoDb
                // swaps both for price.channelId and price.volumeBase only if the rule is blank or
                // the base is zero.
                calWeightInputVO.ruleId = price.chargeWeightCalType;
                calWeightInputVO.volumeBase = price.volumeBase;
                foreach (CalculatePriceInputDetail01VO det in inputVO.detail01)
                {
                    // Each line becomes det.count identical pieces, so per-piece rules such as 0.5
                    // rounding and the over-length minimum apply to every piece; e.g. count 3 at 2
                    // kg gives three 2 kg pieces. A count of zero or less adds nothing.
                    for (int i = 0; i < det.count; i++)
                    {
                        CalculateChargeWeightInputDetail01VO detail = new CalculateChargeWeightInputDetail01VO();
                        detail.weight = det.weight;
                        detail.length = det.length;
                        detail.width = det.width;
                        detail.height = det.height;
                        calWeightInputVO.detail01.Add(detail); 
                    }
                }
                CalculateChargeWeightOutputVO outVO = calculateChargeWeightNoDb(calWeightInputVO, price);
                // Kept as a string and later sent as @chargeWeight, which the query casts to
                // DECIMAL(15,3).
                inputVO.chargeWeight = outVO.totalChargeWeight.ToString();
                inputVO.calChargeWeightFlag = "1";

            }

            // 数据校验，取得实际的Version号
            string version = inputVO.priceVersion;
            string realPriceVersion = string.Empty;
            StringBuilder sb = new StringBuilder();
            sb.Append("SELECT  ");
            sb.Append("  T1.PRICE_VERSION  ");
            sb.Append("FROM  ");
            sb.Append("  LG_PRICE_GROUP_PRICE T1  ");
            sb.Append("WHERE  ");
            sb.Append("  T1.PRICE_ID = @priceId  ");
            sb.Append("  AND T1.GROUP_SEQ = @groupSeq  ");
            using (SqlConnection conn = new SqlConnection(AppConfig.connectionString))
            {
                conn.Open();
                using (SqlCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = sb.ToString();
                    cmd.Parameters.AddWithValue("@priceId", Convert.ToString((object)inputVO.priceId));
                    cmd.Parameters.AddWithValue("@groupSeq", Convert.ToString(inputVO.groupSeq));
                    // ExecuteScalar gives the first column of the first row, or null when the
                    // price is not in the group.
                    object obj = cmd.ExecuteScalar();
                    if (obj != null)
                    {
                        realPriceVersion = obj.ToString().Trim();
                    }
                }
            }
            // 组中存在，报价存在于组下，但是组报价里没有报价
            if (string.IsNullOrEmpty(realPriceVersion))
            {
                throw new Exception("示例物流信息：客户所在组内，报价被移除，无法计算运费。");
            }
            // The database version replaces the incoming priceVersion in the result.
            version = realPriceVersion;

            // 业务逻辑以及计算
            if ("null".Equals(inputVO.areaCode) || !"US".Equals(inputVO.destination))
            {
                // Cleared for any destination other than US or for the literal text "null"; sqlStr
                // then leaves out the area filter.
                inputVO.areaCode = null;
            }

            CalPriceChargeOutVO outputVO = null;
            using (SqlConnection conn = new SqlConnection(connStr))
            using (SqlDataAdapter adap = new SqlDataAdapter(sqlStr(inputVO), conn))
            {
                adap.SelectCommand.Parameters.AddWithValue("@chargeWeight", Convert.ToString((object)inputVO.chargeWeight));
                adap.SelectCommand.Parameters.AddWithValue("@priceId", Convert.ToString((object)inputVO.priceId));
                adap.SelectCommand.Parameters.AddWithValue("@destination", Convert.ToString((object)inputVO.destination));
                // Convert.ToString of a null object gives an empty string, so the parameter is
                // still defined when the query does not use it.
                adap.SelectCommand.Parameters.AddWithValue("@areaCode", Convert.ToString((object)inputVO.areaCode));
                adap.SelectCommand.Parameters.AddWithValue("@packageType", Convert.ToString((object)inputVO.packageType));
                adap.SelectCommand.Parameters.AddWithValue("@groupSeq", Convert.ToString(inputVO.groupSeq));
                dt = new DataTable();
                adap.Fill(dt);
            }

            // The outer query aggregates with MAX and no GROUP BY, so it returns one row even when
            // nothing matches; that row holds NULLs and is caught by the next check.
            if (dt.Rows.Count == 0)
            {
                throw new Exception("示例物流信息：入荷价格计算无结果，请确认货件重量，目的地国家，是否超出报价范围。");
            }

            // Columns 0 to 3 are freight, handling, charge weight and fuel; a NULL becomes ""
            // through ToString.
            if ("".Equals(dt.Rows[0][0].ToString()) && "".Equals(dt.Rows[0][1].ToString()) &&
                   "".Equals(dt.Rows[0][2].ToString()) && "".Equals(dt.Rows[0][3].ToString()))
            {
                throw new Exception("价格取不到原因分析:入荷报价计算费用不存在！");
            }
            else
            {
                outputVO = new CalPriceChargeOutVO();
                outputVO.freightCharge = Convert.ToDouble(dt.Rows[0][0]);
                outputVO.handlingCharge = Convert.ToDouble(dt.Rows[0][1]);
                outputVO.chargeWeight = Convert.ToDouble(dt.Rows[0][2]);
                outputVO.fuelCharge = Convert.ToDouble(dt.Rows[0][3]);
                outputVO.totalCharge = Convert.ToDouble(dt.Rows[0][4]);
            }
            outputVO.realPriceVersion = version;
            return outputVO;
        }


        /// <summary>
        /// CW02 and CW03 decide the charge weight piece by piece, while every other rule id
        /// compares the summed volume and actual weights. Returns per-piece details plus totals,
        /// and leaves inputVO unchanged.
        /// </summary>
        public CalculateChargeWeightOutputVO calculateChargeWeightNoDb(
         CalculateChargeWeightInputVO inputVO, LgPrice price)
        {
            double tmp = 0d;
            double volumeWeight = 0d;
            double actualWeight = 0d;
            double totalChargeWeight = 0d;
            double totalVolumeWeight = 0d;
            double totalActualWeight = 0d;
            CalculateChargeWeightOutputVO outputVO = new CalculateChargeWeightOutputVO();
            // 输出列表
            List<CalculateChargeWeightOutputDetail01VO> details = new List<CalculateChargeWeightOutputDetail01VO>();
            outputVO.detail01 = details;

            // 取入参规则编号和体积基数
            string ruleId = inputVO.ruleId;
            double volumeBase = inputVO.volumeBase;

            // 如果入参的规则编号或者体积基数不正确，使用默认的规则和体积基数进行运算
            if (ruleId == null || "".Equals(ruleId.Trim()) || volumeBase == 0)
            {
                // Rule and base are replaced together, so a valid rule with a zero base also
                // switches to price.channelId as the rule.
                ruleId = price.channelId;
                volumeBase = price.volumeBase;
            }

            // Stops a division by zero below, which on doubles would give Infinity or NaN instead
            // of an error.
            if (volumeBase == 0)
            {
                throw new Exception("示例物流信息：路线体积基数为0，运算失败！");
            }
            // CW02: per piece, the larger of the volume weight and the over-length minimum is
            // compared with actual weight, and the winner is rounded up to a multiple of 0.5.
            if ("CW02".Equals(ruleId))
            {
                // 2012.6.21 解决UPS的锥形管跟长修正。
                foreach (CalculateChargeWeightInputDetail01VO det in inputVO.detail01)
                {
                    //设置初始值
                    double overLength = 0d;
                    // 和普通的运算一样得到体积重量
                    // 出现过长、过短的体积(0)封口体积报错的情况，当长宽高均不为0继续体积重量运算，为0取0
                    if (0 != det.length && 0 != det.width && 0 != det.height)
                    {
                        // e.g. 50 × 40 × 30 with base 5000 gives 12.
                        volumeWeight = det.length * det.width * det.height / volumeBase;
                    }
                    else
                    {
                        volumeWeight = 0;
                    }
                    // Called with 0, so the result is 40 when the girth falls in range and 0
                    // otherwise; the larger of it and the volume weight is kept.
                    overLength = upsChannelOverLengthMinWeight(overLength, det);
                    if (overLength > volumeWeight)
                    {
                        volumeWeight = overLength;
                    }
                    // 取实际重量是重量的值
                    actualWeight = det.weight;
                    // 把第个物品的体积重量和实际重量累计
                    totalVolumeWeight += volumeWeight;
                    // The larger weight is next rounded up to a multiple of 0.5: 3.2 → 6.4 →
                    // ceiling 7 → 3.5, while 3.5 stays 3.5; Math.Round to one decimal trims
                    // floating error from the multiply.
                    totalActualWeight += actualWeight;
                    // 取两个重量中的大值
                    if (volumeWeight > actualWeight)
                    {
                        tmp = volumeWeight;
                    }
                    else
                    {
                        tmp = actualWeight;
                    }

                    // 调整0.5的倍数
                    tmp = Math.Round(Math.Ceiling(tmp / 0.5) * 0.5, 1);

                    // 合计计费重
                    totalChargeWeight += tmp;

                    // 返回结果
                    CalculateChargeWeightOutputDetail01VO outDetail = new CalculateChargeWeightOutputDetail01VO();
                    outDetail.volumeWeight = volumeWeight;
                    outDetail.weight = actualWeight;
                    outDetail.chargeWeight = tmp;
                    outputVO.detail01.Add(outDetail);
                }
            }
            else if ("CW03".Equals(ruleId))
            {
                // 参与计算总体积重量的货件明细，长宽高有任意一个为零的话，不参与
                foreach (CalculateChargeWeightInputDetail01VO det in inputVO.detail01)
                {
                    // 和普通的运算一样得到体积重量
                    if (0 != det.length && 0 != det.width && 0 != det.height)
                    {
                        volumeWeight = det.length * det.width * det.height / volumeBase;

                    }
                    else
                    {
                        volumeWeight = 0;
                    }
                    // 取实际重量是重量的值
                    actualWeight = det.weight;
                    // 和实际重量进行比较，大值是计费重量
                    if (volumeWeight > actualWeight)
                    {
                        tmp = volumeWeight;
                    }
                    else
                    {
                        tmp = actualWeight;
                    }
                    // CW03 sums each piece's larger weight with no 0.5 rounding; e.g. pieces (vol
                    // 3, act 2) and (vol 1, act 4) give 3 + 4 = 7.
                    totalChargeWeight += tmp;


                    // 返回结果
                    CalculateChargeWeightOutputDetail01VO outDetail = new CalculateChargeWeightOutputDetail01VO();
                    outDetail.volumeWeight = volumeWeight;
                    outDetail.weight = actualWeight;
                    outDetail.chargeWeight = tmp;
                    outputVO.detail01.Add(outDetail);
                    totalVolumeWeight += volumeWeight;
                    totalActualWeight += actualWeight;
                }
            }
            else
            {
                // Default rule: details get volume and actual weight here, and their charge weight
                // is filled only after the totals are compared.
                foreach (CalculateChargeWeightInputDetail01VO det in inputVO.detail01)
                {
                    // 和普通的运算一样得到体积重量
                    if (0 != det.length && 0 != det.width && 0 != det.height)
                    {
                        volumeWeight = det.length * det.width * det.height / volumeBase;
                    }
                    else
                    {
                        volumeWeight = 0;
                    }
                    // 取实际重量是重量的值
                    actualWeight = det.weight;
                    // 返回结果
                    CalculateChargeWeightOutputDetail01VO outDetail = new CalculateChargeWeightOutputDetail01VO();
                    outDetail.volumeWeight = volumeWeight;
                    outDetail.weight = det.weight;
                    outputVO.detail01.Add(outDetail);
                    totalVolumeWeight += volumeWeight;
                    totalActualWeight += actualWeight;
                }
                // 合计计费重
                if (totalVolumeWeight > totalActualWeight)
                {
                    // Reached only when total volume weight is strictly greater; a tie goes to the
                    // actual-weight branch.
                    if (price.com2 != null && !"".Equals(price.com2.Trim()))
                    {
                        totalChargeWeight = (totalVolumeWeight - totalActualWeight) * (1 - Convert.ToDouble(price.com2)) + totalActualWeight;
                    }
                    else
                    {
                        totalChargeWeight = totalVolumeWeight;
                    }
                    // 体积重大当生效
                    foreach (CalculateChargeWeightOutputDetail01VO outDetail in details)
                    {
                        // details is the same list as outputVO.detail01, so this sets the output;
                        // every piece takes its volume weight even if its own actual weight is
                        // higher, because the choice was made on totals.
                        outDetail.chargeWeight = outDetail.volumeWeight;
                    }
                }
                else
                {
                    // e.g. pieces (vol 3, act 2) and (vol 1, act 4) total 4 against 6, so the
                    // charge weight is 6 and each piece reports its actual weight.
                    totalChargeWeight = totalActualWeight;
                    foreach (CalculateChargeWeightOutputDetail01VO outDetail in details)
                    {
                        outDetail.chargeWeight = outDetail.weight;
                    }
                }
            }

            // 返回结果
            outputVO.totalActualWeight = totalActualWeight;
            outputVO.totalVolumeWeight = totalVolumeWeight;
            outputVO.totalChargeWeight = totalChargeWeight;

            return outputVO;
        }


        /// <summary>
        /// Returns 40 when the longest side plus twice the other two sides lies strictly between
        /// 330 and 419, and otherwise returns the value passed in. Sides are truncated to int
        /// first, so 120.9 counts as 120.
        /// </summary>
        private double upsChannelOverLengthMinWeight(double unitOverLengthWeight, CalculateChargeWeightInputDetail01VO inDetail)
        {

            double length = inDetail.length;
            double width = inDetail.width;
            double height = inDetail.height;
            double overLength = 0;
            int[] arr = { (int)length, (int)width, (int)height };

            //冒泡排序 
            for (int i = 0; i < arr.Length; i++)
            {
                // The bound 2 - i gives passes over pairs (0,1),(1,2), then (0,1), then none,
                // which leaves the three values in ascending order.
                for (int j = 0; j < 2 - i; j++)
                {
                    if (arr[j] > arr[j + 1])
                    {
                        // Swaps the two values by addition and subtraction without a temporary
                        // variable.
                        arr[j] = arr[j] + arr[j + 1];
                        arr[j + 1] = arr[j] - arr[j + 1];
                        arr[j] = arr[j] - arr[j + 1];
                    }
                }
            }
            // The largest side becomes the length whatever order the sides came in.
            length = arr[2];    
            width = arr[1];
            height = arr[0];

            // e.g. 120, 60, 50 gives 120 + 120 + 100 = 340, which is in range, so 40 is returned;
            // 100, 50, 40 gives 280 and keeps the input.
            overLength = length + (width*2 + height*2);
            if (overLength > 330 && overLength < 419)
            {
                unitOverLengthWeight = 40;           
            }
            return unitOverLengthWeight;
        }

        /// <summary>
        /// Builds a three-level query: the inner level joins the group pricing view with a one-row
        /// derived table holding the charge weight, the middle level adds fuel and total, and the
        /// outer level takes MAX of each column, so several matching rows still yield one row.
        /// </summary>
        private string sqlStr(CalPriceChargeInVO inputVO)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("SELECT ");
            sb.Append("MAX(FREIGHT_CHARGE) FREIGHT_CHARGE ");
            sb.Append(",MAX(HANDLING_CHARGE) HANDLING_CHARGE ");
            sb.Append(",MAX(CHARGE_WEIGHT) CHARGE_WEIGHT ");
            sb.Append(",MAX(FUEL_CHARGE) FUEL_CHARGE ");
            sb.Append(",MAX(TOTAL_CHARGE) TOTAL_CHARGE ");
            sb.Append("FROM ");
            sb.Append("( ");
            sb.Append("SELECT ");
            sb.Append("T4.FREIGHT_CHARGE ");
            sb.Append(",T4.HANDLING_CHARGE ");
            sb.Append(",T4.CHARGE_WEIGHT ");
            // Fuel is proportion × freight and total is (1 + proportion) × freight + handling,
            // both rounded to 2 places; e.g. freight 100, proportion 0.15, handling 5 give 15.00
            // and 120.00.
            sb.Append(",CAST(ROUND(T4.FUEL_CHARGE_PROPORTION * T4.FREIGHT_CHARGE,2) AS DECIMAL(15,2)) ");
            sb.Append("FUEL_CHARGE ");
            sb.Append(",CAST(ROUND(((1 +T4.FUEL_CHARGE_PROPORTION) * FREIGHT_CHARGE ");
            sb.Append("+T4.HANDLING_CHARGE),2) AS DECIMAL(15,2)) ");
            sb.Append("TOTAL_CHARGE ");
            sb.Append("FROM ");
            sb.Append("( ");
            sb.Append("SELECT ");
            // 燃油附加费
            sb.Append("CAST(CASE WHEN ");
            // The fuel proportion applies only when CONSTANT_FUEL is '0'; otherwise it is 0.
            sb.Append("T1.CONSTANT_FUEL = '0' THEN ");
            sb.Append("T1.FUEL_CHARGE_PROPORTION ELSE '0' END AS ");
            sb.Append("DECIMAL(15,4)) ");
            sb.Append("FUEL_CHARGE_PROPORTION ");
            // 要考虑子母件的情况
            sb.Append(",CAST(CASE WHEN ");
            // For price type MU the freight is PRICE times LGCEILING of the charge weight and
            // STEP, and that same value is reported as the charge weight; other types take PRICE
            // as a flat freight and report the weight unchanged.
            sb.Append("T1.PRICE_TYPE = ");
            sb.Append("'MU' THEN ");
            sb.Append("T1.PRICE ");
            sb.Append("* ");
            sb.Append("DBO.LGCEILING(T2.CHARGE_WEIGHT,T1.STEP) ");
            sb.Append("ELSE ");
            sb.Append("T1.PRICE ");
            sb.Append("END AS ");
            sb.Append("DECIMAL(15,2)) ");
            sb.Append("FREIGHT_CHARGE ");

            // 计费重
            sb.Append(",CASE WHEN ");
            sb.Append("T1.PRICE_TYPE = ");
            sb.Append("'MU' ");
            sb.Append("THEN ");
            sb.Append("DBO.LGCEILING(T2.CHARGE_WEIGHT,T1.STEP) ");
            sb.Append("ELSE ");
            sb.Append("T2.CHARGE_WEIGHT ");
            sb.Append("END ");
            sb.Append("CHARGE_WEIGHT ");
            // 处理费
            sb.Append(",CASE WHEN T21.CAL_TYPE IS NULL THEN 0 ");
            // No matching handling row gives 0, type DR gives a flat CHARGE, and any other type
            // multiplies CHARGE by the same LGCEILING weight.
            sb.Append("WHEN T21.CAL_TYPE ");
            sb.Append("= 'DR' THEN T21.CHARGE ELSE ");
            sb.Append("T21.CHARGE * ");
            sb.Append("DBO.LGCEILING(T2.CHARGE_WEIGHT,T1.STEP) END HANDLING_CHARGE ");
            sb.Append("FROM ");
            sb.Append("LG_VIEW_PRICE_GROUP T1 INNER ");
            sb.Append("JOIN( ");
            // 需要传入计费重
            if (inputVO.calChargeWeightFlag == "1")
            {
                sb.Append("SELECT ");
                // The derived table carries the caller's charge weight and price id as a single
                // row for the join.
                sb.Append("CAST(@chargeWeight AS DECIMAL(15,3)) CHARGE_WEIGHT ");
                sb.Append(",@priceId PRICE_ID, ");
                sb.Append("'0' VOLUME_WEIGHT, ");
                sb.Append("'0' ");
                sb.Append("ACTUAL_WEIGHT ");
            }
            else
            {
                // Any flag other than "1" fails here.
                throw new Exception("入荷报价SQL错误");
            }
            sb.Append(") T2 ON(T1.PRICE_ID = ");
            sb.Append("T2.PRICE_ID ");
            sb.Append("AND ");
            sb.Append("T1.DESTINATION_ID = @destination ");
            // The area filter is added only for a non-empty area code, so the @areaCode parameter
            // can stay bound but unused.
            if (!string.IsNullOrEmpty(inputVO.areaCode))
            {
                sb.Append("AND T1.AREA_CODE = @areaCode ");
            }
            sb.Append("AND T1.PACKAGE_TYPE=@packageType ");
            sb.Append("AND ");
            // Weight bands are open at the bottom and closed at the top: with bands (0, 0.5] and
            // (0.5, 1], a weight of 0.5 falls only in the first.
            sb.Append("T1.ACOUNT_MIN < ");
            sb.Append("T2.CHARGE_WEIGHT ");
            sb.Append("AND T2.CHARGE_WEIGHT <= ");
            sb.Append("T1.ACOUNT_MAX ");
            sb.Append("AND " + "T1.GROUP_SEQ=@groupSeq " + ") ");

            sb.Append("LEFT OUTER ");
            sb.Append("JOIN LG_VIEW_CHANNEL_INFO T5 ON (T5.CHANNEL_ID = T1.CHANNEL_ID) ");
            sb.Append("LEFT OUTER ");
            sb.Append("JOIN ");
            sb.Append("LG_PRICE_LEVEL_CHARGE_OTHER_GROUP T21 ");
            sb.Append("ON(T1.PRICE_ID = ");
            sb.Append("T21.PRICE_ID AND T1.PRICE_LEVEL = T21.PRICE_LEVEL AND ");
            // Handling bands use the same open-bottom, closed-top rule and must also match price
            // level and group sequence.
            sb.Append("T21.WEIGHT_TO ");
            sb.Append(">= ");
            sb.Append("T2.CHARGE_WEIGHT ");
            sb.Append("AND ");
            sb.Append("T21.WEIGHT_FROM < ");
            sb.Append("T2.CHARGE_WEIGHT AND T21.GROUP_SEQ = T1.GROUP_SEQ) ");

            sb.Append(") T4) T100 ");
            return sb.ToString();
        }
    }
}
