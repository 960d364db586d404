/*
 * Exposes the id of one photo, as OnePhoto parses it from an address.
 */
namespace Renverio.FlickrWall.Interfaces
{
    interface IPhotoInfo
    {
        string PhotoId { get; }
    }
}
