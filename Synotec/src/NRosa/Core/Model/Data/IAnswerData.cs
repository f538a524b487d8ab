using NRosa.Core.Util.Externalizable;
using NRosa.Xpath.Expressions;
using System;

namespace NRosa.Core.Model.Data
{
    /// <summary>
    /// A typed answer value. Uncast and Cast convert it to and from a plain form for storage.
    /// </summary>
    public interface IAnswerData : Externalizable
    {
        Object Value { get; set; }
        /// <summary>
        /// The value shown to the user, which may differ from what UnPack returns.
        /// </summary>
        String GetDisplayText();

        /// <summary>
        /// Get the primitive value contained by this answer
        /// </summary>
        /// <returns>The Object value of the primitive data type, i.e. a string, character, integer, or double</returns>
        Object UnPack();

        /**
	     * @return A deep copy of the answer object.
	     */
        IAnswerData Clone();

        /// <summary>
        /// Returns the answer as untyped data. Cast on a matching answer type rebuilds a typed
        /// answer from it.
        /// </summary>
        UncastData Uncast();
        /// <summary>
		/// rebuilds typed data objects from Uncast data. 
		/// </summary>
		/// <param name="data">the reciever for the uncast data </param>
		/// <returns>Fully cast data answer</returns>
		IAnswerData Cast(UncastData data);

    }
}
