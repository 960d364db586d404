/*
 * Hands back a source's fetched photos, as Explore, Group and others return them.
 */
using FlickrNet;

namespace Renverio.FlickrWall.Interfaces
{
    interface IPhotos
    {
        PhotoCollection Photos { get; }
    }
}
