/*
 * Text fields describing a product: Udn, room, name, model, product id, MAC address, image and
 * software version.
 */
using CyreTro.Os;

namespace teldaBex
{
    public interface IProductInformation
    {
        string Udn { get; }

        string Room { get; }

        string Name { get; }

        string Model { get; }

        string ProductId { get; }

        string MacAddress { get; }

        string ProductImage { get; }

        string SoftwareVersion { get; }
    }
}
