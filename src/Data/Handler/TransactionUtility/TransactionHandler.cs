/*
 * Declares an empty transaction handler interface and a class implementing it, with no members.
 */
namespace RENVILIN.Data.Handler.TransactionUtility
{
    public interface ITransactionHandler
    {
    }

    public class TransactionHandler : ITransactionHandler
    {
    }
}
