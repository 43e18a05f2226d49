/*
 * Holds one shared constant: the data format name for thumbnail drag data.
 */
namespace RenvaRen.Data
{
	public class Defines
    {
		public const string ThumbnailDragDataFormatString = "PhotoData";
    }
}
