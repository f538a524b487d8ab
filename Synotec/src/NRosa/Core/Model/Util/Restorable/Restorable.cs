using NRosa.Core.Model.Instance;
using System;

namespace NRosa.Core.Model.Util.Restorable
{
    /// <summary>
    /// An object that can save its data into a form instance and reload it from one. The type
    /// string from GetRestorableType is its key, so it must be unique. TemplateData builds the
    /// empty skeleton that ImportData later reads back.
    /// </summary>
    public interface Restorable
    {
        /// <returns> The namespaced name of a data model. This has to be unique, so you must be sure that you reserve a
        /// unique string for your application. Pass this primary key back to GetModel</returns>
        String GetRestorableType();

        /// <returns> a serializeable description of the current model's data's values </returns>
        FormInstance ExportData();

        /// <summary> Templates a structure with the same namespaced tags and structure as this restorable,
        /// but whose data is uninitialized or set to "empty" defaults, such as blank strings or 0, etc.
        /// </summary>
        void TemplateData(FormInstance dm, TreeReference parentRef);

        /// <summary>
        /// Should set this object's data members to the data values in the
        /// parsed fresh instance generated from the preloaded skeleton
        /// </summary>
        /// <param name="dm"></param>
        void ImportData(FormInstance dm);
    }
}
