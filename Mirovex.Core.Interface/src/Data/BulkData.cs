/*
 * Declares an empty data class with only a parameterless constructor.
 */
namespace Mirovex.Core.Interface.Data
{
    public class BulkData
    {
        public BulkData()
		{
		}
    }
}
