using System;

namespace Kazoo.Core.Models
{
    // wraps the Type.GetType functionality for increased testability
    class ViewModelTypeMapping : IViewModelTypeMapping
    {
        /// <summary>
        /// Returns null when the name cannot be resolved, as Type.GetType does.
        /// </summary>
        public Type GetType(string aTypeName)
        {
            return Type.GetType(aTypeName);
        }
    }

}
