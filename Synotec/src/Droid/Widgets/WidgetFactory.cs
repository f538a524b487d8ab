/*
 * Chooses the Android widget for a question view model by testing its runtime type against each
 * known view-model type in turn and constructing the matching widget with the activity. Date, time
 * and date-time view models all map to DateTimeWidget, and choice view models map to one of three
 * widgets depending on their display flags. A REST view model gets no widget and yields null, so
 * callers must accept a null result. Any type with no mapping throws NotImplementedException
 * naming that type.
 */
using Android.App;
using Synotec.Droid.Views;
using Synotec.Mobile.ViewModels.FormWidgets;
using System;

namespace Synotec.Droid.Widgets
{
    public static class WidgetFactory
    {
        /// <summary>
        /// The tests run in the order written and the first match returns, so a view model deriving
        /// from two listed types gets the widget of the earlier test; a null viewModel fails every
        /// test and then throws NullReferenceException at GetType.
        /// </summary>
        public static IQuestionWidget CreateWidgetFromPrompt(QuestionWidgetVM viewModel, Activity context)
        {
            if (viewModel is ActionWidgetVM)
            {
                return new ActionWidget(context, viewModel as ActionWidgetVM);
            }
            if (viewModel is AudioWidgetVM)
            {
                return new AudioWidget(context, viewModel as AudioWidgetVM);
            }
            if (viewModel is ChoicesSuperWidgetVM)
            {
                var vm = viewModel as ChoicesSuperWidgetVM;
                // The spinner flag wins over the others; for example, with DisplayAsSpinner and
                // DisplayHorizontal both true the result is SpinnerWidget. ListWidget needs both
                // DisplayHorizontal and DisplayAsChoices, and any other combination gives
                // AutoCompleteWidget.
                if (vm.DisplayAsSpinner)
                {
                    return new SpinnerWidget(context, vm);
                }
                else if (vm.DisplayHorizontal && vm.DisplayAsChoices)
                {
                    return new ListWidget(context, vm);
                }
                else
                {
                    return new AutoCompleteWidget(context, vm);
                }
            }
            if (viewModel is BarcodeCaptureWidgetVM)
            {
                return new BarcodeCaptureWidget(context, viewModel as BarcodeCaptureWidgetVM);
            }
            if (viewModel is BarcodeInlineWidgetVM)
            {
                return new BarcodeInlineWidget(context, viewModel as BarcodeInlineWidgetVM);
            }
            if (viewModel is DateWidgetVM)
            {
                return new DateTimeWidget(context, viewModel as DateWidgetVM);
            }
            if (viewModel is TimeWidgetVM)
            {
                return new DateTimeWidget(context, viewModel as TimeWidgetVM);
            }
            if (viewModel is DateTimeWidgetVM)
            {
                return new DateTimeWidget(context, viewModel as DateTimeWidgetVM);
            }
            if (viewModel is DecimalWidgetVM)
            {
                return new DecimalWidget(context, viewModel as DecimalWidgetVM);
            }
            if (viewModel is GeoPointWidgetVM)
            {
                return new GeoPointWidget(context, viewModel as GeoPointWidgetVM);
            }
            if (viewModel is ImageWidgetVM)
            {
                return new ImageWidget(context, viewModel as ImageWidgetVM);
            }
            if (viewModel is GalleryWidgetVM)
            {
                return new GalleryWidget(context, viewModel as GalleryWidgetVM);
            }
            if (viewModel is GalleryMediaWidgetVM)
            {
                return new GalleryMediaWidget(context, viewModel as GalleryMediaWidgetVM);
            }
            if (viewModel is IntegerWidgetVM)
            {
                return new IntegerWidget(context, viewModel as IntegerWidgetVM);
            }
            if (viewModel is NFCWidgetVM)
            {
                return new NFCWidget(context, viewModel as NFCWidgetVM);
            }
            if (viewModel is SectionWidgetVM)
            {
                return new SectionWidget(context, viewModel as SectionWidgetVM);
            }
            if (viewModel is SignatureWidgetVM)
            {
                return new SignatureWidget(context, viewModel as SignatureWidgetVM);
            }
            if (viewModel is SketchWidgetVM)
            {
                return new SketchWidget(context, viewModel as SketchWidgetVM);
            }
            if (viewModel is StepWidgetVM)
            {
                return new StepWidget(context, viewModel as StepWidgetVM);
            }
            if (viewModel is StringWidgetVM)
            {
                // StringWidget is generic; here it is closed over StringWidgetVM itself, so any
                // view model deriving from StringWidgetVM that reaches this test gets the plain
                // text widget.
                return new StringWidget<StringWidgetVM>(context, viewModel as StringWidgetVM);
            }
            
            if (viewModel is TableSectionWidgetVM)
            {
                return new TableSectionWidget(context, viewModel as TableSectionWidgetVM);
            }
            if (viewModel is VideoWidgetVM)
            {
                return new VideoWidget(context, viewModel as VideoWidgetVM);
            }
            if (viewModel is FileWidgetVM)
            {
                return new FileWidget(context, viewModel as FileWidgetVM);
            }
            if (viewModel is RestWidgetVM)
            {
                // REST view models produce no view; the caller receives null rather than an
                // exception.
                return null;
            }
            if (viewModel is OCRWidgetVM)
            {
                return new OCRWidget(context, viewModel as OCRWidgetVM);
            }

            // The message ends with the runtime type's full name, so the log shows exactly which
            // view model has no widget.
            throw new NotImplementedException("ViewModel type has no widget implemented: " + viewModel.GetType());
        }
    }
}
