/*
 * Thirty-three form design control kinds with implicit values 0 to 32, so inserting a member
 * renumbers every later one.
 */
namespace Synotec.Common.ServiceModel.Screens
{
    public enum FormDesignControlType
    {
        inputText, 
        inputNumeric, 
        inputDate, 
        inputMedia, 
        inputGalleryMedia, 
        inputLocation, 
        inputChoices, 
        inputHidden, 
        inputAutoNumber, 
        inputDataSource, 
        inputBarcode, 
        inputOcr, 
        inputQR, 
        inputNFC, 
        inputSketch,
        inputSignature,
        inputStep,
        inputAction, 
        inputFile,
        inputRest,
        /// <summary>
        /// Members from section (20) to titleBar (27) lack the input prefix; input kinds resume at
        /// inputTask (28).
        /// </summary>
        section, 
        group,
        tableWidget,
        tableSection,
        galleryWidget,
        gallerySection,
        endgroup, 
        titleBar,
        inputTask,
        inputChecklist,
        inputChecklistItem,
        inputGeolist,
        inputGeolistItem
    };
}
