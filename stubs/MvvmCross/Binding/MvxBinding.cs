// Stand-in for MvvmCross.Binding (MvvmCross 5, portable): binding contexts, one binding between a source
// path on the data context and a target property, target bindings and their registry, fluent bindings,
// the binding builder and the value converter lookup by name.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Windows.Input;
using MvvmCross.Binding.Binders;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Bindings;
using MvvmCross.Binding.Bindings.Target;
using MvvmCross.Binding.Bindings.Target.Construction;
using MvvmCross.Binding.ValueConverters;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Platform.Converters;
using MvvmCross.Platform.Platform;

namespace MvvmCross.Binding
{
    public enum MvxBindingMode
    {
        Default,
        TwoWay,
        OneWay,
        OneTime,
        OneWayToSource,
    }

    public static class MvxBindingTrace
    {
        public static void Trace(MvxTraceLevel aLevel, string aMessage, params object[] aArgs) =>
            Console.Error.WriteLine("MvxBind " + aLevel + ": " + (aArgs.Length == 0 ? aMessage : string.Format(aMessage, aArgs)));
    }

    /// <summary>Sets up binding: the target binding factories and default binding names, registered in Mvx.</summary>
    public class MvxBindingBuilder
    {
        public void DoRegistration()
        {
            var factories = new MvxTargetBindingFactoryRegistry();
            FillTargetFactories(factories);
            Mvx.RegisterSingleton<IMvxTargetBindingFactoryRegistry>(factories);
            var names = new MvxBindingNameRegistry();
            FillDefaultBindingNames(names);
            Mvx.RegisterSingleton<IMvxBindingNameRegistry>(names);
        }

        protected virtual void FillTargetFactories(IMvxTargetBindingFactoryRegistry aRegistry)
        {
        }

        protected virtual void FillDefaultBindingNames(IMvxBindingNameRegistry aRegistry)
        {
        }
    }

    /// <summary>Finds value converters by name: "X" is the loaded class XValueConverter (or XConverter).</summary>
    public static class MvxValueConverterLookup
    {
        private static readonly Dictionary<string, IMvxValueConverter> iConverters = new Dictionary<string, IMvxValueConverter>();

        public static IMvxValueConverter Find(string aName)
        {
            lock (iConverters)
            {
                if (!iConverters.TryGetValue(aName, out var converter))
                {
                    var type = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).SelectMany(a => a.GetExportedTypes())
                        .FirstOrDefault(t => typeof(IMvxValueConverter).IsAssignableFrom(t) && !t.IsAbstract
                            && (t.Name == aName + "ValueConverter" || t.Name == aName + "Converter"))
                        ?? throw new ArgumentException("No value converter " + aName);
                    iConverters[aName] = converter = (IMvxValueConverter)Activator.CreateInstance(type);
                }
                return converter;
            }
        }
    }
}

namespace MvvmCross.Binding.Attributes
{
    /// <summary>Marks a view property to be set to null when its bindings are cleared.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class MvxSetToNullAfterBindingAttribute : Attribute
    {
    }
}

namespace MvvmCross.Binding.Binders
{
    /// <summary>The property a binding with no target name binds, by view type (nearest base type wins).</summary>
    public class MvxBindingNameRegistry : IMvxBindingNameRegistry
    {
        private readonly Dictionary<Type, string> iNames = new Dictionary<Type, string>();

        public void AddOrOverwrite(Type aType, string aName) => iNames[aType] = aName;

        public bool TryDefaultBindingName(Type aType, out string aName)
        {
            for (var type = aType; type != null; type = type.BaseType)
            {
                if (iNames.TryGetValue(type, out aName))
                {
                    return true;
                }
            }
            aName = null;
            return false;
        }
    }
}

namespace MvvmCross.Binding.Bindings.Target
{
    public class MvxTargetChangedEventArgs : EventArgs
    {
        public MvxTargetChangedEventArgs(object aValue)
        {
            Value = aValue;
        }

        public object Value { get; }
    }

    /// <summary>The view side of a binding: sets a view's value, and (two-way) tells when the user changed it.</summary>
    public interface IMvxTargetBinding : IDisposable
    {
        Type TargetType { get; }
        MvxBindingMode DefaultMode { get; }
        void SetValue(object aValue);
        void SubscribeToEvents();
        event EventHandler<MvxTargetChangedEventArgs> ValueChanged;
    }

    public abstract class MvxTargetBinding : IMvxTargetBinding
    {
        protected MvxTargetBinding(object aTarget)
        {
            Target = aTarget;
        }

        protected object Target { get; private set; }
        public abstract Type TargetType { get; }
        public virtual MvxBindingMode DefaultMode => MvxBindingMode.OneWay;
        public event EventHandler<MvxTargetChangedEventArgs> ValueChanged;

        public abstract void SetValue(object aValue);

        public virtual void SubscribeToEvents()
        {
        }

        protected void FireValueChanged(object aNewValue) => ValueChanged?.Invoke(this, new MvxTargetChangedEventArgs(aNewValue));

        public void Dispose()
        {
            Dispose(true);
            Target = null;
        }

        protected virtual void Dispose(bool aIsDisposing)
        {
        }
    }

    /// <summary>A target binding that converts the value to the target's type, then sets it through SetValueImpl.</summary>
    public abstract class MvxConvertingTargetBinding : MvxTargetBinding
    {
        protected MvxConvertingTargetBinding(object aTarget) : base(aTarget)
        {
        }

        public override void SetValue(object aValue)
        {
            if (Target != null)
            {
                SetValueImpl(Target, MakeSafeValue(aValue));
            }
        }

        protected virtual object MakeSafeValue(object aValue)
        {
            var type = Nullable.GetUnderlyingType(TargetType) ?? TargetType;
            if (aValue == null)
            {
                return TargetType.IsValueType ? Activator.CreateInstance(TargetType) : null;
            }
            if (type.IsInstanceOfType(aValue))
            {
                return aValue;
            }
            if (type == typeof(string))
            {
                return Convert.ToString(aValue, CultureInfo.CurrentCulture);
            }
            if (aValue is IConvertible && (type.IsPrimitive || type == typeof(decimal)))
            {
                return Convert.ChangeType(aValue, type, CultureInfo.CurrentCulture);
            }
            return aValue;
        }

        protected abstract void SetValueImpl(object aTarget, object aValue);
    }

    /// <summary>Binds a public property by reflection (one-way).</summary>
    public class MvxPropertyInfoTargetBinding : MvxConvertingTargetBinding
    {
        private readonly PropertyInfo iProperty;

        public MvxPropertyInfoTargetBinding(object aTarget, PropertyInfo aProperty) : base(aTarget)
        {
            iProperty = aProperty;
        }

        public override Type TargetType => iProperty.PropertyType;
        protected override void SetValueImpl(object aTarget, object aValue) => iProperty.SetValue(aTarget, aValue);
    }
}

namespace MvvmCross.Binding.Bindings.Target.Construction
{
    public interface IMvxTargetBindingFactoryRegistry
    {
        void RegisterFactory(Type aTargetType, string aName, Func<object, IMvxTargetBinding> aFactory);
        bool TryCreateBinding(object aTarget, string aName, out IMvxTargetBinding aBinding);
    }

    public static class MvxTargetBindingFactoryRegistryExtensions
    {
        public static void RegisterCustomBindingFactory<TTarget>(this IMvxTargetBindingFactoryRegistry aRegistry, string aName, Func<TTarget, IMvxTargetBinding> aFactory) where TTarget : class =>
            aRegistry.RegisterFactory(typeof(TTarget), aName, t => aFactory((TTarget)t));
    }

    /// <summary>
    /// Target binding factories by view type and property name (nearest base type wins); a name with no
    /// factory binds the public property of that name one-way.
    /// </summary>
    public class MvxTargetBindingFactoryRegistry : IMvxTargetBindingFactoryRegistry
    {
        private readonly Dictionary<(Type, string), Func<object, IMvxTargetBinding>> iFactories = new Dictionary<(Type, string), Func<object, IMvxTargetBinding>>();

        public void RegisterFactory(Type aTargetType, string aName, Func<object, IMvxTargetBinding> aFactory) => iFactories[(aTargetType, aName)] = aFactory;

        public bool TryCreateBinding(object aTarget, string aName, out IMvxTargetBinding aBinding)
        {
            for (var type = aTarget.GetType(); type != null; type = type.BaseType)
            {
                if (iFactories.TryGetValue((type, aName), out var factory))
                {
                    aBinding = factory(aTarget);
                    return true;
                }
            }
            var property = aTarget.GetType().GetProperty(aName, BindingFlags.Public | BindingFlags.Instance);
            aBinding = property?.CanWrite == true ? new MvxPropertyInfoTargetBinding(aTarget, property) : null;
            return aBinding != null;
        }
    }
}

namespace MvvmCross.Binding.Bindings
{
    /// <summary>What a binding binds: the target property, the source path, the converter and the mode.</summary>
    public class MvxBindingDescription
    {
        public string TargetName { get; set; }
        public string SourcePath { get; set; }
        public IMvxValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        public MvxBindingMode Mode { get; set; }

        /// <summary>
        /// Reads MvxBind text: "Target Path[, Converter=Name][, ConverterParameter=Value][, CommandParameter=Value]
        /// [, Mode=TwoWay]; ...". A missing path binds the data context itself. Parameter values are read as
        /// MvvmCross reads them (see Literal); CommandParameter, as in MvvmCross, becomes the converter that
        /// wraps the bound command so it runs with that value.
        /// </summary>
        public static IEnumerable<MvxBindingDescription> Parse(string aText)
        {
            foreach (var clause in SplitOutsideQuotes(aText, ';').Select(c => c.Trim()).Where(c => c.Length > 0))
            {
                var parts = SplitOutsideQuotes(clause, ',').Select(p => p.Trim()).ToArray();
                var head = parts[0].Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
                var description = new MvxBindingDescription { TargetName = head[0], SourcePath = head.Length > 1 ? head[1].Trim() : "" };
                foreach (var option in parts.Skip(1).Select(p => p.Split(new[] { '=' }, 2)))
                {
                    var value = option[1].Trim();
                    switch (option[0].Trim())
                    {
                        case "Converter": description.Converter = MvxValueConverterLookup.Find(value.Trim('\'')); break;
                        case "ConverterParameter": description.ConverterParameter = Literal(value); break;
                        case "CommandParameter":
                            description.Converter = new MvxCommandParameterValueConverter();
                            description.ConverterParameter = Literal(value);
                            break;
                        case "Mode": description.Mode = (MvxBindingMode)Enum.Parse(typeof(MvxBindingMode), value.Trim('\'')); break;
                    }
                }
                yield return description;
            }
        }

        /// <summary>
        /// A parameter value as MvvmCross's binding parser reads it: quoted text ('x' or "x") is a string,
        /// true and false a bool, null is null, a number a long (a double when it has a point); other
        /// text stays a string.
        /// </summary>
        private static object Literal(string aText)
        {
            if (aText.Length >= 2 && (aText[0] == '\'' || aText[0] == '"') && aText[aText.Length - 1] == aText[0])
            {
                return aText.Substring(1, aText.Length - 2);
            }
            if (aText == "true" || aText == "false")
            {
                return aText == "true";
            }
            if (aText == "null")
            {
                return null;
            }
            if (aText.Length > 0 && (char.IsDigit(aText[0]) || aText[0] == '-'))
            {
                return aText.Contains('.') ? double.Parse(aText, CultureInfo.InvariantCulture) : (object)long.Parse(aText, CultureInfo.InvariantCulture);
            }
            return aText;
        }

        /// <summary>The pieces of aText between separators that stand outside quotes.</summary>
        private static IEnumerable<string> SplitOutsideQuotes(string aText, char aSeparator)
        {
            var start = 0;
            var quote = '\0';
            for (var i = 0; i < aText.Length; i++)
            {
                if (quote != '\0')
                {
                    quote = aText[i] == quote ? '\0' : quote;
                }
                else if (aText[i] == '\'' || aText[i] == '"')
                {
                    quote = aText[i];
                }
                else if (aText[i] == aSeparator)
                {
                    yield return aText.Substring(start, i - start);
                    start = i + 1;
                }
            }
            yield return aText.Substring(start);
        }
    }

    /// <summary>
    /// One binding: follows a dotted source path from the data context (re-reading it when any object on
    /// the path raises PropertyChanged), sets the converted value on the target, and in two-way mode writes
    /// the target's changes back to the source.
    /// </summary>
    public class MvxFullBinding : IDisposable
    {
        private readonly MvxBindingDescription iDescription;
        private readonly IMvxTargetBinding iTarget;
        private readonly List<INotifyPropertyChanged> iObserved = new List<INotifyPropertyChanged>();
        private object iDataContext;
        private bool iUpdatingTarget;

        public MvxFullBinding(object aTarget, MvxBindingDescription aDescription)
        {
            iDescription = aDescription;
            var registry = Mvx.TryResolve<IMvxTargetBindingFactoryRegistry>(out var r) ? r : new MvxTargetBindingFactoryRegistry();
            var name = aDescription.TargetName;
            if (string.IsNullOrEmpty(name) && Mvx.TryResolve<IMvxBindingNameRegistry>(out var names))
            {
                names.TryDefaultBindingName(aTarget.GetType(), out name);
            }
            if (!registry.TryCreateBinding(aTarget, name, out iTarget))
            {
                throw new ArgumentException("No target binding " + name + " on " + aTarget.GetType().Name);
            }
            var mode = aDescription.Mode == MvxBindingMode.Default ? iTarget.DefaultMode : aDescription.Mode;
            if (mode == MvxBindingMode.TwoWay || mode == MvxBindingMode.OneWayToSource)
            {
                iTarget.SubscribeToEvents();
                iTarget.ValueChanged += TargetValueChanged;
            }
        }

        public object DataContext
        {
            get => iDataContext;
            set
            {
                iDataContext = value;
                UpdateTarget();
            }
        }

        private string[] Path => iDescription.SourcePath == "" || iDescription.SourcePath == "." ? new string[0] : iDescription.SourcePath.Split('.');

        private void UpdateTarget()
        {
            Unobserve();
            object value = iDataContext;
            bool unset = false;
            foreach (var name in Path)
            {
                if (value == null)
                {
                    break;
                }
                Observe(value);
                try
                {
                    value = value.GetType().GetProperty(name)?.GetValue(value);
                }
                catch (TargetInvocationException e)
                {
                    // as MvvmCross's source binding: a getter that throws leaves the value unset, so the
                    // target gets its default, unconverted
                    MvxBindingTrace.Trace(MvxTraceLevel.Warning, "{0} threw {1}", name, e.InnerException?.Message);
                    value = null;
                    unset = true;
                    break;
                }
            }
            if (iDescription.Mode == MvxBindingMode.OneWayToSource)
            {
                return;
            }
            var converter = iDescription.Converter;
            if (converter != null && !unset)
            {
                value = converter.Convert(value, iTarget.TargetType, iDescription.ConverterParameter, CultureInfo.CurrentUICulture);
            }
            iUpdatingTarget = true;
            try
            {
                iTarget.SetValue(value);
            }
            finally
            {
                iUpdatingTarget = false;
            }
        }

        private void Observe(object aSource)
        {
            if (aSource is INotifyPropertyChanged notifying)
            {
                notifying.PropertyChanged += SourcePropertyChanged;
                iObserved.Add(notifying);
            }
        }

        private void Unobserve()
        {
            iObserved.ForEach(o => o.PropertyChanged -= SourcePropertyChanged);
            iObserved.Clear();
        }

        private void SourcePropertyChanged(object aSender, PropertyChangedEventArgs aArgs)
        {
            var index = iObserved.IndexOf(aSender as INotifyPropertyChanged);
            if (string.IsNullOrEmpty(aArgs.PropertyName) || index >= 0 && index < Path.Length && aArgs.PropertyName == Path[index])
            {
                UpdateTarget();
            }
        }

        private void TargetValueChanged(object aSender, MvxTargetChangedEventArgs aArgs)
        {
            if (iUpdatingTarget || Path.Length == 0)
            {
                return;
            }
            object source = iDataContext;
            foreach (var name in Path.Take(Path.Length - 1))
            {
                source = source?.GetType().GetProperty(name)?.GetValue(source);
            }
            var property = source?.GetType().GetProperty(Path.Last());
            if (property == null || !property.CanWrite)
            {
                return;
            }
            var value = iDescription.Converter != null
                ? iDescription.Converter.ConvertBack(aArgs.Value, property.PropertyType, iDescription.ConverterParameter, CultureInfo.CurrentUICulture)
                : aArgs.Value;
            property.SetValue(source, value is IConvertible && !property.PropertyType.IsInstanceOfType(value) && property.PropertyType != typeof(object)
                ? Convert.ChangeType(value, Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType, CultureInfo.CurrentCulture)
                : value);
        }

        public void Dispose()
        {
            Unobserve();
            iTarget.ValueChanged -= TargetValueChanged;
            iTarget.Dispose();
        }
    }
}

namespace MvvmCross.Binding.ValueConverters
{
    /// <summary>The converter a CommandParameter makes: the bound command, wrapped to run with the parameter.</summary>
    public class MvxCommandParameterValueConverter : MvxValueConverter<ICommand, ICommand>
    {
        protected override ICommand Convert(ICommand aValue, Type aTargetType, object aParameter, CultureInfo aCulture) =>
            aValue == null ? null : new MvxWrappingCommand(aValue, aParameter);
    }
}

namespace MvvmCross.Binding.BindingContext
{
    public interface IMvxBindingNameRegistry
    {
        void AddOrOverwrite(Type aType, string aName);
        bool TryDefaultBindingName(Type aType, out string aName);
    }

    public interface IMvxDataConsumer
    {
        object DataContext { get; set; }
    }

    /// <summary>A data context and the bindings that follow it.</summary>
    public interface IMvxBindingContext : IMvxDataConsumer
    {
        event EventHandler DataContextChanged;
        void RegisterBinding(object aTarget, IDisposable aBinding);
        void ClearAllBindings();
    }

    public interface IMvxBindingContextOwner
    {
        IMvxBindingContext BindingContext { get; set; }
    }

    /// <summary>Holds the data context; setting it re-binds every registered binding to it.</summary>
    public class MvxBindingContext : IMvxBindingContext, IDisposable
    {
        private readonly List<IDisposable> iBindings = new List<IDisposable>();
        private object iDataContext;

        public MvxBindingContext(object aDataContext = null)
        {
            iDataContext = aDataContext;
        }

        public event EventHandler DataContextChanged;

        public object DataContext
        {
            get => iDataContext;
            set
            {
                if (iDataContext == value)
                {
                    return;
                }
                iDataContext = value;
                foreach (var binding in iBindings.OfType<MvxFullBinding>())
                {
                    binding.DataContext = value;
                }
                DataContextChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public IReadOnlyList<IDisposable> Bindings => iBindings;

        public void RegisterBinding(object aTarget, IDisposable aBinding)
        {
            iBindings.Add(aBinding);
            if (aBinding is MvxFullBinding full)
            {
                full.DataContext = iDataContext;
            }
        }

        public void ClearAllBindings()
        {
            iBindings.ForEach(b => b.Dispose());
            iBindings.Clear();
        }

        public void Dispose() => ClearAllBindings();
    }

    /// <summary>The binding context that an old MvvmCross used for bindings made off the UI thread; here a plain one.</summary>
    public class MvxTaskBasedBindingContext : MvxBindingContext
    {
    }

    public static class MvxBindingContextOwnerExtensions
    {
        /// <summary>A fluent binding whose target is the owner itself.</summary>
        public static MvxFluentBindingDescription<IMvxBindingContextOwner> CreateBinding(this IMvxBindingContextOwner aOwner) =>
            new MvxFluentBindingDescription<IMvxBindingContextOwner>(aOwner, aOwner);

        public static MvxFluentBindingDescription<TTarget> CreateBinding<TTarget>(this IMvxBindingContextOwner aOwner, TTarget aTarget) where TTarget : class =>
            new MvxFluentBindingDescription<TTarget>(aOwner, aTarget);
    }

    /// <summary>A binding built in code: For names the target property, To the source path; Apply binds it.</summary>
    public class MvxFluentBindingDescription<TTarget> where TTarget : class
    {
        private readonly IMvxBindingContextOwner iOwner;
        private readonly TTarget iTarget;
        private readonly MvxBindingDescription iDescription = new MvxBindingDescription { SourcePath = "" };

        public MvxFluentBindingDescription(IMvxBindingContextOwner aOwner, TTarget aTarget)
        {
            iOwner = aOwner;
            iTarget = aTarget;
        }

        public MvxFluentBindingDescription<TTarget> For(string aTargetName) { iDescription.TargetName = aTargetName; return this; }
        public MvxFluentBindingDescription<TTarget> To(string aSourcePath) { iDescription.SourcePath = aSourcePath; return this; }
        public MvxFluentBindingDescription<TTarget> To<TSource>(Expression<Func<TSource, object>> aSourceProperty) => To(PathOf(aSourceProperty.Body));
        public MvxFluentBindingDescription<TTarget> WithConversion(string aConverterName, object aParameter = null) => WithConversion(MvxValueConverterLookup.Find(aConverterName), aParameter);
        public MvxFluentBindingDescription<TTarget> WithConversion(IMvxValueConverter aConverter, object aParameter = null) { iDescription.Converter = aConverter; iDescription.ConverterParameter = aParameter; return this; }
        public MvxFluentBindingDescription<TTarget> Mode(MvxBindingMode aMode) { iDescription.Mode = aMode; return this; }
        public MvxFluentBindingDescription<TTarget> TwoWay() => Mode(MvxBindingMode.TwoWay);
        public MvxFluentBindingDescription<TTarget> OneWay() => Mode(MvxBindingMode.OneWay);

        public void Apply() => iOwner.BindingContext.RegisterBinding(iTarget, new MvxFullBinding(iTarget, iDescription));

        private static string PathOf(Expression aExpression)
        {
            var names = new List<string>();
            for (var e = aExpression is UnaryExpression u ? u.Operand : aExpression; e is MemberExpression m; e = m.Expression)
            {
                names.Insert(0, m.Member.Name);
            }
            return string.Join(".", names);
        }
    }
}
