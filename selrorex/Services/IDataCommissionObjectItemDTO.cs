/*
 * Declares no members, so any class can implement it unchanged.
 */
namespace selrorex.Services
{
    public interface IDataCommissionObjectItemDTO
    {
    }
}
