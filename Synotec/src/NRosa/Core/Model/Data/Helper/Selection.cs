/*
 * Holds one selected choice, either attached to a SelectChoice or restored from its stored value
 * alone.
 */
using System;
using NRosa.Core.Model;

namespace NRosa.Core.Model.Data.Helper
{
    /// <summary>
    /// One selected choice. A restored selection knows only its value until AttachChoice.
    /// </summary>
    public class Selection
    {
        public SelectChoice choice;
        private string _value;

        public Selection() { }

        public Selection(SelectChoice choice)
        {
            AttachChoice(choice);
        }

        public Selection(string value)
        {
            _value = value;
        }

        /// <summary>
        /// An attached choice takes precedence over the stored string.
        /// </summary>
        public string GetValue() => choice != null ? choice.Value() : _value;

        public void AttachChoice(SelectChoice choice)
        {
            this.choice = choice;
            _value = choice?.Value();
        }

        /// <summary>
        /// The clone shares the same SelectChoice object rather than copying it.
        /// </summary>
        public Selection Clone() => new Selection(_value) { choice = choice };
    }
}
