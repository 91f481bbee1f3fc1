// Stand-in for the smaller portable MvvmCross 5 types 007 uses: logging, MvxException, colours and
// visibility with their converters, MvxSingleton, trace levels, the application, navigation serializer,
// views container and property injector interfaces.
using System;
using System.Globalization;
using MvvmCross.Platform.Converters;
using MvvmCross.Platform.Platform;
using MvvmCross.Platform.UI;

namespace MvvmCross.Platform.Logging
{
    public enum MvxLogLevel
    {
        Trace,
        Debug,
        Info,
        Warn,
        Error,
        Fatal,
    }

    public interface IMvxLog
    {
        bool Log(MvxLogLevel aLogLevel, Func<string> aMessageFunc, Exception aException = null, params object[] aFormatParameters);
    }

    public interface IMvxLogProvider
    {
        IMvxLog GetLogFor(string aName);
        IMvxLog GetLogFor<T>();
        IDisposable OpenMappedContext(string aKey, string aValue);
        IDisposable OpenNestedContext(string aMessage);
    }
}

namespace MvvmCross.Platform.Exceptions
{
    public class MvxException : Exception
    {
        public MvxException(string aMessage, params object[] aArgs) : base(aArgs.Length == 0 ? aMessage : string.Format(aMessage, aArgs))
        {
        }
    }
}

namespace MvvmCross.Platform.Platform
{
    public enum MvxTraceLevel
    {
        Diagnostic,
        Warning,
        Error,
    }
}

namespace MvvmCross.Platform.Core
{
    /// <summary>A class with one instance, reachable through Instance once it is made.</summary>
    public abstract class MvxSingleton<TInterface> where TInterface : class
    {
        protected MvxSingleton()
        {
            Instance = this as TInterface;
        }

        public static TInterface Instance { get; private set; }
    }
}

namespace MvvmCross.Platform.UI
{
    public struct MvxColor
    {
        public MvxColor(int aArgb)
        {
            ARGB = aArgb;
        }

        public MvxColor(int aRed, int aGreen, int aBlue, int aAlpha = 255)
        {
            ARGB = aAlpha << 24 | aRed << 16 | aGreen << 8 | aBlue;
        }

        public int ARGB { get; }
    }

    public enum MvxVisibility
    {
        Visible,
        Collapsed,
        Hidden,
    }
}

namespace MvvmCross.Plugins.Color
{
    /// <summary>Converts a bound value to an MvxColor (the Android bindings turn it into an Android colour).</summary>
    public abstract class MvxColorValueConverter<T> : MvxValueConverter<T, MvxColor>
    {
        protected override MvxColor Convert(T aValue, Type aTargetType, object aParameter, CultureInfo aCulture) => Convert(aValue, aParameter, aCulture);

        protected abstract MvxColor Convert(T aValue, object aParameter, CultureInfo aCulture);
    }
}

namespace MvvmCross.Plugins.Visibility
{
    /// <summary>Converts a bound value to an MvxVisibility (the Android bindings turn it into ViewStates).</summary>
    public abstract class MvxBaseVisibilityValueConverter<T> : MvxValueConverter<T, MvxVisibility>
    {
        protected override MvxVisibility Convert(T aValue, Type aTargetType, object aParameter, CultureInfo aCulture) => Convert(aValue, aParameter, aCulture);

        protected abstract MvxVisibility Convert(T aValue, object aParameter, CultureInfo aCulture);
    }
}

namespace MvvmCross.Platform.IoC
{
    /// <summary>Fills an object's interface-typed properties from the IoC container.</summary>
    public class MvxPropertyInjector
    {
        public void Inject(object aTarget)
        {
            foreach (var property in aTarget.GetType().GetProperties())
            {
                if (property.CanWrite && property.PropertyType.IsInterface && property.GetValue(aTarget) == null)
                {
                    var resolve = typeof(Mvx).GetMethod(nameof(Mvx.TryResolve)).MakeGenericMethod(property.PropertyType);
                    var args = new object[] { null };
                    if ((bool)resolve.Invoke(null, args))
                    {
                        property.SetValue(aTarget, args[0]);
                    }
                }
            }
        }
    }
}

namespace MvvmCross.Core.ViewModels
{
    /// <summary>The app object, as the host's setup makes it.</summary>
    public interface IMvxApplication
    {
    }

    /// <summary>The view model locators the loader uses.</summary>
    public interface IMvxViewModelLocatorCollection
    {
    }

    /// <summary>The serializer of view model requests (for saved state).</summary>
    public interface IMvxNavigationSerializer
    {
        IMvxTextSerializer Serializer { get; }
    }
}

namespace MvvmCross.Core.Views
{
    /// <summary>A view showing a view model.</summary>
    public interface IMvxView
    {
        MvvmCross.Core.ViewModels.IMvxViewModel ViewModel { get; set; }
    }

    /// <summary>The views of the app by view model type.</summary>
    public interface IMvxViewsContainer : IMvxViewFinder
    {
        void Add(Type aViewModelType, Type aViewType);
    }
}
