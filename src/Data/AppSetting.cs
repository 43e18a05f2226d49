/*
 * Holds the thumbnail size chosen for each of three image areas; the constructor sets Medium,
 * Small and Medium as defaults.
 */
namespace RenvaRen.Data
{
    class AppSetting
    {
        public eThumbnailSize ThumbnailImageSize { get; set; }

        public eThumbnailSize SelectImageSize { get; set; }

        public eThumbnailSize OrderWindowImageSize { get; set; }

        public AppSetting()
		{
			this.ThumbnailImageSize = eThumbnailSize.Medium;
			this.SelectImageSize = eThumbnailSize.Small;
			this.OrderWindowImageSize = eThumbnailSize.Medium;
        }
    }
}
