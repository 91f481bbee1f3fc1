using System.Collections.Generic;

namespace Ralvivel.Objects
{
    /// <summary>
    /// Interface of the form RalvivelObject, called by the service when user's action is required.
    /// This element is rendered inside listings
    /// </summary>
    public interface IForm : IRalvivelObject
    {
        /// <summary>
        /// Form to submit to PostUrl with its field values. The buttons choose the action.
        /// </summary>
        string Title { get; }
        string PostUrl { get; }
        IEnumerable<IFormField> FormFields { get; }
        IEnumerable<IFormButton> FormButtons { get; }
    }
}
