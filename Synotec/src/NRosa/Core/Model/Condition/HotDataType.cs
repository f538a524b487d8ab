/*
 * ImgDate 0, GeoPosition 1, GalleryMeta 2; ImgDate is the default.
 */
namespace NRosa.Core.Model.Condition
{
    public enum HotDataType
    {
        ImgDate,
        GeoPosition,
        GalleryMeta
    }
}
