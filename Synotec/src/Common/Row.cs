/*
 * List types whose data contract names serialise rows as Rows and Row elements holding Val items,
 * with no namespace.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Synotec.Common
{
    [CollectionDataContract(Name = "Rows", ItemName = "Row", Namespace = "")]
    public class Rows : List<Row>
    {
    }

    [CollectionDataContract(Name = "Row", ItemName = "Val", Namespace = "")]
    public class Row : List<string>
    {
    }
}
