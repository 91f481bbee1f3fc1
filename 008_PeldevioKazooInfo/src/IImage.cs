/*
 * Exposes an image address as a Uri, whatever format a source stores it in.
 */
using System;

namespace Peldevio.Kazoo.Info
{
    public interface IImage
    {
        Uri Uri { get; }
    }
}
