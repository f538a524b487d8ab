/*
 * Declares the enumerations used by form code: built-in entry and screen fields, element bind and
 * value types, entry output formats and device platforms. Members take implicit values from zero
 * in declaration order. Inserting or reordering a member therefore renumbers every member after it
 * and changes the meaning of any value already stored as a number.
 */
namespace Synotec.Common
{
    public enum FormEntryBuiltIn
    {
        COMPLETELAT,
        COMPLETELON,
        COMPLETEMAP,
        ENTRYID,
        ENTRYGUID,
        ENTRYGUIDFULL,
        STARTTIME,
        STARTTIMEUTC,
        COMPLETETIME,
        COMPLETETIMEUTC,
        RECEIVEDTIME,
        RECEIVEDTIMEUTC,
        ITEMNO,
    }

    public enum FormScreenBuiltIn
    {
        FORMGUID,
        FORMGUIDFULL,
        FORMVERSION,
        FORMTITLE,
        FORMEXTERNALID,
    }

    /// <summary>
    /// An unset binding defaults to None, the zero value.
    /// </summary>
    public enum FormElementBindType
    {
        None,
        Upsert,
        Delete,
    }

    public enum FormElementType
    {
        Text,
        Integer,
        Decimal,
        Date,
        Time,
        DateTime,
        SelectOne,
        SelectMulti,
        Boolean,
        GeoPoint,
        Barcode,
        Image,
        Video,
        Audio,
        RepeatGroup,
        Group,
        Hidden,
        Step,
        Action,
        Nfc,
        Internal,
        File,
        Rest,
        FormTask,
        Long,
    }

    public enum FormEntryFormat
    {
        Raw,
        Rich,
        Flat
    }

    public enum DeviceOS
    {
        Android,
        IOS,
        Windows,
        Web
    }
}
