namespace Synotec.Common
{
    /// <summary>
    /// One question or group of a form as the server lists it (elements.jsv).
    /// </summary>
    public class FormElement
    {
        public string DataName { get; set; }
        public FormElementType ElementType { get; set; }
    }
}
