// Stand-in for MvvmCross.Core.ViewModels.MvxViewModel (MvvmCross 5).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using MvvmCross.Core.Views;
using MvvmCross.Platform;

namespace MvvmCross.Core.ViewModels
{
    /// <summary>
    /// Base of the view models. Init(IMvxBundle) calls each public method named Init with the bundle's
    /// values bound by parameter name (text converted to the parameter's type, enums by name; a missing
    /// value gives the type's default). It keeps no state of its own to save or reload.
    /// </summary>
    public abstract class MvxViewModel : MvxNavigatingObject, IMvxViewModel
    {
        public void Init(IMvxBundle aParameters)
        {
            var methods = GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .Where(m => m.Name == "Init" && !m.GetParameters().Any(p => p.ParameterType == typeof(IMvxBundle)));
            foreach (var method in methods)
            {
                var args = method.GetParameters().Select(p => ParameterValue(p, aParameters.Data)).ToArray();
                method.Invoke(this, BindingFlags.DoNotWrapExceptions, null, args, null);
            }
        }

        public virtual void ReloadState(IMvxBundle aState)
        {
        }

        public virtual void Start()
        {
        }

        public virtual void SaveState(IMvxBundle aState)
        {
        }

        /// <summary>Asks the registered IMvxViewDispatcher to close the view model.</summary>
        protected bool Close(IMvxViewModel aViewModel)
        {
            return Mvx.Resolve<IMvxViewDispatcher>().Close(aViewModel);
        }

        private static object ParameterValue(ParameterInfo aParameter, IDictionary<string, string> aValues)
        {
            var type = aParameter.ParameterType;
            if (!aValues.TryGetValue(aParameter.Name, out var text) || text == null)
            {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsEnum ? Enum.Parse(type, text, true) : Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }
}
