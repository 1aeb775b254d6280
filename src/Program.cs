/*
 * Turns a command line into one service call. run picks weigh, stockout or closebatch by the first
 * argument and an exact argument count, loads every row that service needs through the DAOs, and
 * hands them over. Main maps the outcome to an exit code: 0 when a command ran, 2 after the usage
 * text, 1 for any exception.
 */
using System;
using System.Collections.Generic;
using LordaVio.dao;
using LordaVio.entity;
using LordaVio.service;

namespace LordaVio
{
    /// <summary>
    /// The station's start: runs the one command given on the command line for AppConfig's banker,
    /// station and operator. The services print their own progress.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            try
            {
                // Tests call run directly, so they see its exceptions rather than the exit code 1.
                return run(args);
            }
            catch (Exception e)
            {
                // Only the message is printed, not the stack trace.
                Console.Error.WriteLine(e.Message);
                return 1;
            }
        }

        internal static int run(string[] args)
        {
            // With no arguments the command is empty and matches nothing, so the usage text
            // follows.
            string command = args.Length > 0 ? args[0] : string.Empty;
            if (command == "weigh" && args.Length == 7)
            {
                // weigh ORDER_ID TRACKING_NUMBER WEIGHT LENGTH WIDTH HEIGHT
                LgBankerOrder bankerOrder = LgBankerOrderDao.selectByOrderId(AppConfig.bankerId, args[1]);
                // The banker order above is loaded first because its userId, priceId and
                // priceIdChannel key the user and both prices; this order's receiveUserSeq keys
                // the receiver.
                LgOrder order = LgOrderDao.selectByOrderId(args[1]);
                List<LgOrderPackage> orderPackageList = LgOrderPackageDao.selectByOrderId(args[1]);
                // The parcel being weighed is picked from the order's parcels by the tracking
                // number in args[2]; the whole list and the parcels' charge rows go along as well.
                new WL0105Service().stockOrderFromService(args[3], args[4], args[5], args[6], "2",
                    LgBankerUserDao.selectByUserId(AppConfig.bankerId, bankerOrder.userId), bankerOrder, order,
                    LgOrderChargeDao.selectByOrderId(AppConfig.bankerId, args[1]), LgPriceDao.selectByPriceId(bankerOrder.priceId),
                    LgPriceChannelPriceDao.selectByPriceId(bankerOrder.priceIdChannel), SendReceiveUserDao.selectByUserSeq(order.receiveUserSeq),
                    orderPackageList.Find(p => p.trackingNumber == args[2]), orderPackageList,
                    LgOrderPackageChargeDao.selectByOrderId(AppConfig.bankerId, args[1]));
                return 0;
            }
            if (command == "stockout" && args.Length == 4)
            {
                // stockout BATCH_ID PRICE_IDS ORDER_ID, PRICE_IDS being the routes the operator selected
                LgBankerOrder bankerOrder = LgBankerOrderDao.selectByOrderId(AppConfig.bankerId, args[3]);
                // PRICE_IDS is split on commas: "A,B" becomes the list A, B, and a value without
                // commas becomes a one-item list.
                new WL0107Service().stockOrderFromService(args[1], new List<string>(args[2].Split(',')),
                    LgBankerUserDao.selectByUserId(AppConfig.bankerId, bankerOrder.userId), bankerOrder, LgOrderDao.selectByOrderId(args[3]),
                    LgOrderChargeDao.selectByOrderId(AppConfig.bankerId, args[3]), LgPriceChannelPriceDao.selectByPriceId(bankerOrder.priceIdChannel));
                return 0;
            }
            if (command == "closebatch" && args.Length == 2)
            {
                new WL0107Service().closeBatch(args[1]);
                return 0;
            }
            // A known command with the wrong number of arguments also lands here.
            Console.Error.WriteLine("usage: LordaVio.exe weigh ORDER_ID TRACKING_NUMBER WEIGHT LENGTH WIDTH HEIGHT");
            Console.Error.WriteLine("       LordaVio.exe stockout BATCH_ID PRICE_IDS ORDER_ID");
            Console.Error.WriteLine("       LordaVio.exe closebatch BATCH_ID");
            return 2;
        }
    }
}
