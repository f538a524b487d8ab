/*
 * Declares three small types used on form pages. The first is a triggerable that evaluates an
 * XPath condition and runs a callback only when its boolean result changes. The second records a
 * failed validation with its form index, question text and message. The third describes a table's
 * current row, with paging arithmetic and a display caption.
 */
using System;
using NRosa.Core.Model;
using Synotec.Mobile.UI;
using NRosa.Xpath;
using NRosa.Core.Model.Condition;
using NRosa.Core.Model.Instance;
using NRosa.Core.Model.Trace;
using NRosa.Core.Reference;
using NRosa;
using Synotec.Common;
using Synotec.Mobile.Models;
using Synotec.Common.ServiceModel.Mobile;
using Synotec.Common.ServiceModel.Screens;
using Synotec.Common.ServiceModel.Screens.ValueDerk;
using Synotec.Common.Utils;
using Synotec.Misc.ImageKit;
using Synotec.Mobile.Abstraction;
using Java.Util;
using SQLite;
using NRosa.Core.Model.Utils;

namespace Synotec.Mobile.Presenters
{
    internal class ExternalCondition : Triggerable
    {
        private bool Result { get; set; }
        private Action Action { get; set; }

        public ExternalCondition(XPathConditional expr, TreeReference contextRef, Action action) : base(expr, contextRef)
        {
            Action = action;
        }

        /// <summary>
        /// Returning false keeps this condition from cascading into other triggerables; its only
        /// effect is the callback.
        /// </summary>
        public override bool CanCascade()
        {
            return false;
        }

        protected internal override object Eval(FormInstance instance, EvaluationContext evalContext)
        {
            return expr.Eval(instance, evalContext);
        }

        /// <summary>
        /// The result is cast to bool, so the expression must yield a boolean. Result starts false,
        /// so a first evaluation to false does not run Action. After that, Action runs only on a
        /// change, for example false to true, and not on every re-evaluation.
        /// </summary>
        protected internal override void Apply(TreeReference refvar, object result, FormInstance instance, FormDef f)
        {
            var a = (bool)result;

            if (Result == a) return;

            Result = a;

            if (Action != null) Action();
        }

        public override void Apply(FormInstance instance, EvaluationContext evalContext, FormDef f)
        {
            // Passes a null target reference because this Apply writes nothing into the instance;
            // it only tracks Result.
            Apply(null, Eval(instance, evalContext), instance, f);
        }

        public override bool Equals(object o)
        {
            return (o is ExternalCondition) && base.Equals(o);
        }
    }

    public class ValidationFail
    {
        public FormIndex Index { get; set; }
        public string QuestionText { get; set; }
        public string ErrorMessage { get; set; }
    }

    public class TableInfo
    {
        public FormIndex Widget { get; set; }
        public FormIndex TableStart { get; set; }
        public string TableTitle { get; set; }
        public int RowCount { get; set; }
        public int TotalRowCount { get; set; }

        public int PageSize { get; set; }
        public int RowIdx { get; set; }
        public int RowIndexOnPage
        {
            // Example: PageSize 10 and RowIdx 23 give 3. A PageSize of 0 or less means no paging,
            // so RowIdx is returned unchanged.
            get { return PageSize > 0 ? RowIdx % PageSize : RowIdx; }
        }

        public string Caption
        {
            get
            {
                var title = TableTitle ?? string.Empty;
                // RowIdx is zero-based. Title "Items", RowIdx 3 and TotalRowCount 3 give "Items -
                // " plus the upper-cased New string. RowIdx 1 of 3 gives "Items (2/3)".
                return (RowIdx + 1 > TotalRowCount) ? title + " - " + AppStrings.Current.New.ToUpper() : string.Format("{0} ({1}/{2})", title, RowIdx + 1, TotalRowCount);
            }
        }
    }
}
