/*
 * Same members and values as FormDesignDataSourceBindType, but a separate type.
 */
namespace Synotec.Mobile.Workers
{
    public enum FormElementBindType
    {
        None,
        Upsert,
        Delete
    }
}
