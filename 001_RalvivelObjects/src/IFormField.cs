using System.Collections.Generic;

namespace Ralvivel.Objects
{
    /// <summary>
    /// Single field description of the object form field. Used for rendering user input elements
    /// 
    /// The object can be rendered as a text field (or smart textfield) when the user can enter
    /// plaintext into it. The optional tilte of the field is displayed above the textfield.
    /// 
    /// The Text can be marked as some special field type which can command smart textfield to validate
    /// data before sending. 
    /// 
    /// The object can also be rendered as a special text field for entering passwords, where the user
    /// input is not displayed as visible.
    /// 
    /// The object can be rendered as a text field which is not displayed in the UI, but even so must be
    /// sent to the service API.
    /// 
    /// The optional description of the field can be rendered as a short label below the main widget.
    /// </summary>
    public interface IFormField
    {
        /// <summary>
        /// ParameterId is the name under which the value is submitted. Hidden fields are submitted
        /// too. Options maps selectable values to labels for Select fields.
        /// </summary>
        string ParameterId { get; }
        EFormFieldType Type { get; }
        string Title { get; }
        string Description { get; }
        string PrefillValue { get; }
        bool Required { get; }
        IReadOnlyDictionary<string, string> Options { get; }
    }
}
