/*
 * Looks up an order's operation-type codes in two tracking-detail tables and turns certain code
 * pairs into a blocking message. errorCheck runs one UNION ALL query, keeps codes containing
 * "TSA", then tests three pairs in a fixed order, so the first pair found with its first code but
 * not its partner decides the message. An empty string means no such pair was found.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using com.daltario.util;

namespace LordaVio.bmc
{
    class LgOrderTrackBMC
    {
        /// <summary>
        /// Pairs are tested as TSA01 without TSA02, then TSA03 without TSA04, then TSA05 without
        /// TSA06; e.g. codes TSA01, TSA02, TSA03 skip the first pair and return the
        /// weight-difference message.
        /// </summary>
        public string errorCheck(string orderId, string bankerId)
        {
            DataTable dataTable = null;
            string sql = string.Empty;
            string message = string.Empty;
            List<string> operationTypes = new List<string>();
            // UNION ALL keeps duplicate rows from both tables, which does no harm because only the
            // presence of a code is tested.
            sql = "SELECT OPERATION_TYPE FROM LG_ORDER_TRACK_DETAIL " +
                    " WHERE BANKER_ID = @bankerId AND ORDER_ID = @orderId";
            sql += " UNION ALL ";
            sql += "SELECT OPERATION_TYPE FROM LG_ORDER_TRACK_DETAIL_NEW " +
                   " WHERE BANKER_ID = @bankerId AND ORDER_ID = @orderId";
            using (SqlConnection conn = new SqlConnection(AppConfig.connectionString))
            using (SqlDataAdapter adapter = new SqlDataAdapter(sql, conn))
            {
                // Null ids are sent as empty strings, so they match only rows whose ids are empty.
                adapter.SelectCommand.Parameters.AddWithValue("@bankerId", bankerId ?? string.Empty);
                adapter.SelectCommand.Parameters.AddWithValue("@orderId", orderId ?? string.Empty);
                dataTable = new DataTable();
                adapter.Fill(dataTable);
            }
            if(dataTable.Rows.Count>0)
            {
                foreach (DataRow row in dataTable.Rows)
                {
                    string operationType = row[0].ToString();
                    // Contains is a substring test, but the pair checks below use exact list
                    // matches, so only codes equal to a listed value count.
                    if(operationType.Contains("TSA"))
                    {
                        operationTypes.Add(operationType);
                    }
                }
                if (operationTypes.Contains("TSA01") && !operationTypes.Contains("TSA02"))
                {
                    return "示例物流信息：客户已申请扣货！";
                }
                if (operationTypes.Contains("TSA03") && !operationTypes.Contains("TSA04"))
                {
                    return "示例物流信息：该货件存在重量差异，请先解决！";
                }
                if (operationTypes.Contains("TSA05") && !operationTypes.Contains("TSA06"))
                {
                    return "示例物流信息：该货件存在仓库异常，请先解决!";
                }
            }
            // Returned empty when no rows come back or no pair matches.
            return message;
        }
    }
}
