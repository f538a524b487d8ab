/*
 * Inherits IsWaitingForData and adds a crop flag, a parent FormPR, a title and a string data
 * setter.
 */
namespace Synotec.Mobile.Presenters.FormWidgets
{
    public interface IBinaryWidgetPR : IGetsExternalData
    {
        bool HasCropped { get; set; }
        FormPR Parent { get; }
        string GetTitle();
        void SetBinaryData(string result);
    }
}
