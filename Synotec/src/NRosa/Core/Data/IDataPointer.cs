/*
 * Externalizable handle to data, readable as bytes or a MemoryStream, deletable, and with length
 * and display text.
 */
using NRosa.Core.Util.Externalizable;
using System;
using System.IO;

namespace NRosa.Core.Data
{
    public interface IDataPointer : Externalizable
    {
        String GetDisplayText();
        byte[] GetData();
        MemoryStream GetDataStream();
        Boolean DeleteData();
        long GetLength();
    }
}
