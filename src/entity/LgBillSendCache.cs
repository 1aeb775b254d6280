/*
 * Pairs a banker id and user id with a payWay, as public fields.
 */
namespace LordaVio.entity
{
    internal class LgBillSendCache
    {
       public string bankerId;
       public string userId;
       public string payWay;
    }
}
