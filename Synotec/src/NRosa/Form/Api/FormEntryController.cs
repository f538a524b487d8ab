namespace NRosa.Form.Api
{
    /// <summary>Holds the entry model; navigation and answers go through ODKCollect.Logic.FormController.</summary>
    public class FormEntryController
    {
        public FormEntryController(FormEntryModel model)
        {
            Model = model;
        }

        public FormEntryModel Model { get; }
    }
}
