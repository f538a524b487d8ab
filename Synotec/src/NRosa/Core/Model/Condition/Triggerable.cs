/*
 * Defines an expression that is evaluated once per context and whose result is written to each of
 * its target nodes. Apply evaluates with Eval, turns each target into concrete node references for
 * the evaluation context, and passes each one to the abstract Apply overload. BindCondition turns
 * a boolean result into a node's relevant, enabled or required flag, and Recalculate hands the raw
 * result to FormDef.SetCalculatedValue. Equality rests on the expression text and the context
 * reference, so the targets play no part in it.
 */
using System;
using System.Collections.Generic;
using NRosa.Core.Model.Instance;
using NRosa.Xpath;

namespace NRosa.Core.Model.Condition
{
    /// <summary>
    /// An expression whose result is applied to target nodes, re-run when a node it reads
    /// changes. Subclassed by the app (ColumnTriggerable, ExternalCondition).
    /// </summary>
    public abstract class Triggerable
    {
        protected XPathConditional expr;
        protected TreeReference contextRef;
        /// <summary>
        /// Duplicates and nulls are kept out by AddTarget, which checks with TreeReference's own
        /// equality.
        /// </summary>
        internal readonly List<TreeReference> Targets = new List<TreeReference>();

        protected Triggerable(XPathConditional expr, TreeReference contextRef)
        {
            this.expr = expr;
            this.contextRef = contextRef;
        }

        internal TreeReference ContextRef => contextRef;

        internal XPathConditional Expression => expr;

        public void AddTarget(TreeReference target)
        {
            if (target != null && !Targets.Contains(target))
                Targets.Add(target);
        }

        /// <summary>False when applying this triggerable must not re-run the ones depending on its targets.</summary>
        public virtual bool CanCascade() => true;

        protected internal abstract object Eval(FormInstance instance, EvaluationContext ec);

        protected internal abstract void Apply(TreeReference refvar, object result, FormInstance instance, FormDef f);

        /// <summary>Evaluates once in evalContext and applies the result to each target in that context.</summary>
        public virtual void Apply(FormInstance instance, EvaluationContext evalContext, FormDef f)
        {
            // The expression runs once per call and is not rerun for each target, so every target
            // gets the same result.
            var result = Eval(instance, evalContext);
            foreach (var target in Targets)
            {
                // A target that cannot be made relative to the context node is used as it stands.
                var r = target.Contextualize(evalContext.ContextRef) ?? target;
                // A single reference can expand to several nodes, and each of them receives the
                // result.
                foreach (var concrete in instance.ExpandReference(r))
                    Apply(concrete, result, instance, f);
            }
        }

        public override bool Equals(object o)
        {
            // Expressions compare by their text, so two conditionals parsed from the same string
            // are treated as equal.
            return o is Triggerable t && Equals(expr?.ToString(), t.expr?.ToString()) && Equals(contextRef, t.contextRef);
        }

        /// <summary>
        /// Only the expression text is hashed, which agrees with Equals because objects that are
        /// equal have the same text.
        /// </summary>
        public override int GetHashCode() => expr?.ToString()?.GetHashCode() ?? 0;
    }

    /// <summary>A relevant, readonly or required condition of a bind.</summary>
    internal class BindCondition : Triggerable
    {
        internal enum Kind { Relevant, ReadOnly, Required }

        private readonly Kind _kind;

        public BindCondition(XPathConditional expr, TreeReference contextRef, Kind kind) : base(expr, contextRef)
        {
            _kind = kind;
        }

        protected internal override object Eval(FormInstance instance, EvaluationContext ec) => expr.Eval(instance, ec);

        protected internal override void Apply(TreeReference refvar, object result, FormInstance instance, FormDef f)
        {
            var element = instance.ResolveReference(refvar);
            if (element == null)
                return;
            // The cast throws if the expression gives anything other than a bool.
            bool b = (bool)result;
            switch (_kind)
            {
                case Kind.Relevant: element.SetRelevant(b); break;
                // Readonly is the inverse of enabled, so a true result disables the element.
                case Kind.ReadOnly: element.SetEnabled(!b); break;
                default: element.SetRequired(b); break;
            }
        }

        public override bool Equals(object o) => o is BindCondition c && c._kind == _kind && base.Equals(o);

        /// <summary>
        /// The kind separates hashes of the same expression: if the base hash is h, Relevant gives
        /// h*3 and ReadOnly gives h*3+1.
        /// </summary>
        public override int GetHashCode() => base.GetHashCode() * 3 + (int)_kind;
    }

    /// <summary>A calculate of a bind: the result, cast to the target's type, becomes its value.</summary>
    internal class Recalculate : Triggerable
    {
        public Recalculate(XPathConditional expr, TreeReference contextRef) : base(expr, contextRef) { }

        /// <summary>
        /// EvalRaw keeps the unconverted result, and SetCalculatedValue turns it into the target's
        /// value.
        /// </summary>
        protected internal override object Eval(FormInstance instance, EvaluationContext ec) => expr.EvalRaw(instance, ec);

        protected internal override void Apply(TreeReference refvar, object result, FormInstance instance, FormDef f)
        {
            var element = instance.ResolveReference(refvar);
            if (element != null)
                f.SetCalculatedValue(element, result);
        }

        public override bool Equals(object o) => o is Recalculate && base.Equals(o);

        /// <summary>
        /// The factor 5 keeps its hash apart from a BindCondition with the same expression text.
        /// </summary>
        public override int GetHashCode() => base.GetHashCode() * 5;
    }
}
