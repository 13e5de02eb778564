/*
 * An interface with no members; implementing it requires nothing.
 */
namespace selrorex.Services
{
    public interface IDataCommissionObjectItem
    {
    }
}
