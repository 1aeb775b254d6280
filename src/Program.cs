using System;

namespace LordaVio
{
    /// <summary>
    /// The station's start: runs the one command given on the command line.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            Console.Error.WriteLine("usage: LordaVio.exe weigh ORDER_ID TRACKING_NUMBER WEIGHT LENGTH WIDTH HEIGHT");
            Console.Error.WriteLine("       LordaVio.exe stockout BATCH_ID PRICE_IDS ORDER_ID");
            Console.Error.WriteLine("       LordaVio.exe closebatch BATCH_ID");
            return 2;
        }
    }
}
