/*
 * Internal lookup that maps a type name string to a System.Type.
 */
namespace Kazoo.Core.Models
{
    interface IViewModelTypeMapping
    {
        System.Type GetType(string aTypeName);
    }
}
