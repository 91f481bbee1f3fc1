// Stand-in for MvvmCross 5's Android setup (MvvmCross.Droid.Platform, .Platform.Droid, .Droid.Views):
// MvxAndroidSetup builds the app and registers the Android services, the views container, the loader,
// the presenter and the bindings; MvxSplashScreenActivity runs it and then shows the first view model.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using MvvmCross.Binding;
using MvvmCross.Binding.Bindings.Target.Construction;
using MvvmCross.Binding.Droid;
using MvvmCross.Binding.Droid.ResourceHelpers;
using MvvmCross.Core.ViewModels;
using MvvmCross.Core.Views;
using MvvmCross.Droid.Shared.Caching;
using MvvmCross.Droid.Shared.Presenter;
using MvvmCross.Droid.Views;
using MvvmCross.Platform;
using MvvmCross.Platform.Droid;
using MvvmCross.Platform.Droid.Platform;
using MvvmCross.Platform.Logging;
using MvvmCross.Platform.Platform;

namespace MvvmCross.Platform.Droid
{
    public interface IMvxAndroidGlobals
    {
        Context ApplicationContext { get; }
        string ExecutableNamespace { get; }
        Assembly ExecutableAssembly { get; }
    }
}

namespace MvvmCross.Platform.Droid.Platform
{
    /// <summary>The activity on top, the one the user sees.</summary>
    public interface IMvxAndroidCurrentTopActivity
    {
        Activity Activity { get; }
    }
}

namespace MvvmCross.Droid.Platform
{
    /// <summary>Turns an Android saved-state bundle into a view model's bundle.</summary>
    public interface IMvxSavedStateConverter
    {
        IMvxBundle Read(Bundle aBundle);
    }

    /// <summary>
    /// The app's setup: Initialize registers the Android globals, builds the app (CreateApp), then the
    /// views container, view model loader, presenter, view dispatcher and bindings, each through its
    /// overridable Create method.
    /// </summary>
    public abstract class MvxAndroidSetup : IMvxAndroidGlobals
    {
        protected MvxAndroidSetup(Context aApplicationContext)
        {
            ApplicationContext = aApplicationContext;
        }

        public Context ApplicationContext { get; }
        public string ExecutableNamespace => GetType().Namespace;
        public Assembly ExecutableAssembly => GetType().Assembly;

        public virtual void Initialize()
        {
            Mvx.RegisterSingleton<IMvxAndroidGlobals>(this);
            Mvx.RegisterSingleton<IMvxAndroidCurrentTopActivity>(new TopActivity());
            var logProvider = CreateLogProvider();
            if (logProvider != null)
            {
                Mvx.RegisterSingleton(logProvider);
            }
            Mvx.RegisterSingleton<IMvxMultipleViewModelCache>(new MvxMultipleViewModelCache());
            Mvx.RegisterSingleton<IMvxNavigationSerializer>(new NavigationSerializer());
            Mvx.RegisterSingleton<IMvxSavedStateConverter>(new SavedStateConverter());
            new MvxAndroidBindingResource();
            var views = new MvxViewsContainer(AndroidViewAssemblies.Append(ExecutableAssembly), GetViewModelAssemblies());
            Mvx.RegisterSingleton<IMvxViewsContainer>(views);
            Mvx.RegisterSingleton<IMvxViewFinder>(views);
            Android.Views.LayoutInflater.ViewAssemblies.AddRange(AndroidViewAssemblies);
            var bindingBuilder = CreateBindingBuilder();
            bindingBuilder.DoRegistration();
            FillTargetFactories(Mvx.Resolve<IMvxTargetBindingFactoryRegistry>());
            // the Messenger plugin, which MvvmCross loads before the app; main-thread deliveries go to the UI thread
            Mvx.RegisterSingleton<MvvmCross.Plugins.Messenger.IMvxMessenger>(new MvvmCross.Plugins.Messenger.MvxMessengerHub(
                a => { if (Looper.MyLooper() == Looper.MainLooper) a(); else new Handler(Looper.MainLooper).Post(a); }));
            Mvx.RegisterSingleton(CreateApp());
            Mvx.RegisterSingleton(CreateViewModelLoader(new LocatorCollection()));
            var presenter = CreateViewPresenter();
            if (!Mvx.CanResolve<IMvxAndroidViewPresenter>())
            {
                Mvx.RegisterSingleton(presenter);
            }
            Mvx.RegisterSingleton<IMvxViewDispatcher>(new ViewDispatcher(presenter));
        }

        protected abstract IMvxApplication CreateApp();
        protected virtual IMvxLogProvider CreateLogProvider() => null;
        protected virtual IMvxViewModelLoader CreateViewModelLoader(IMvxViewModelLocatorCollection aCollection) => new MvxDefaultViewModelLoader();
        protected virtual IMvxAndroidViewPresenter CreateViewPresenter() => new MvxFragmentsPresenter(AndroidViewAssemblies);
        protected virtual MvxBindingBuilder CreateBindingBuilder() => new MvxAndroidBindingBuilder();

        protected virtual void FillTargetFactories(IMvxTargetBindingFactoryRegistry aRegistry)
        {
        }

        protected virtual IEnumerable<Assembly> GetViewModelAssemblies() => new[] { ExecutableAssembly };

        protected virtual IEnumerable<Assembly> AndroidViewAssemblies => new[] { typeof(Android.Views.View).Assembly, typeof(MvvmCross.Binding.Droid.Views.MvxListView).Assembly, ExecutableAssembly };

        private class TopActivity : IMvxAndroidCurrentTopActivity
        {
            public Activity Activity => Activity.Running.LastOrDefault(a => !a.IsFinishing);
        }

        private class LocatorCollection : IMvxViewModelLocatorCollection
        {
        }

        private class NavigationSerializer : IMvxNavigationSerializer
        {
            public IMvxTextSerializer Serializer => Mvx.Resolve<IMvxJsonConverter>();
        }

        private class SavedStateConverter : IMvxSavedStateConverter
        {
            public IMvxBundle Read(Bundle aBundle) => aBundle == null ? null
                : new MvxBundle(aBundle.KeySet().Where(k => aBundle.GetString(k, null) != null).ToDictionary(k => k, k => aBundle.GetString(k)));
        }

        /// <summary>Passes view models' navigation to the presenter, on the UI thread.</summary>
        private class ViewDispatcher : IMvxViewDispatcher
        {
            private readonly IMvxAndroidViewPresenter iPresenter;

            public ViewDispatcher(IMvxAndroidViewPresenter aPresenter)
            {
                iPresenter = aPresenter;
            }

            public bool ShowViewModel(MvxViewModelRequest aRequest)
            {
                new Handler(Looper.MainLooper).Post(() => Mvx.Resolve<IMvxAndroidViewPresenter>().Show(aRequest));
                return true;
            }

            public bool Close(IMvxViewModel aViewModel)
            {
                new Handler(Looper.MainLooper).Post(() => Mvx.Resolve<IMvxAndroidViewPresenter>().Close(aViewModel));
                return true;
            }
        }
    }
}

namespace MvvmCross.Droid.Views
{
    /// <summary>
    /// The views of the app: each view class (activity, fragment or dialog fragment) named XView (or
    /// XActivity, XFragment) shows the view model class XViewModel.
    /// </summary>
    public class MvxViewsContainer : IMvxViewsContainer
    {
        private readonly Dictionary<Type, Type> iViews = new Dictionary<Type, Type>();
        private static Dictionary<string, Type> iViewModels;

        public MvxViewsContainer(IEnumerable<Assembly> aViewAssemblies, IEnumerable<Assembly> aViewModelAssemblies)
        {
            iViewModels = AppDomain.CurrentDomain.GetAssemblies().Concat(aViewModelAssemblies).Distinct().Where(a => !a.IsDynamic)
                .SelectMany(a => a.GetExportedTypes()).Where(t => typeof(IMvxViewModel).IsAssignableFrom(t) && !t.IsAbstract)
                .GroupBy(t => t.Name).ToDictionary(g => g.Key, g => g.First());
            foreach (var view in aViewAssemblies.Distinct().SelectMany(a => a.GetExportedTypes())
                .Where(t => !t.IsAbstract && typeof(IMvxView).IsAssignableFrom(t)))
            {
                var viewModel = ViewModelTypeOf(view);
                if (viewModel != null)
                {
                    iViews[viewModel] = view;
                }
            }
        }

        public static Type ViewModelTypeOf(Type aViewType)
        {
            var name = aViewType.Name;
            foreach (var suffix in new[] { "View", "Activity", "Fragment" })
            {
                if (name.EndsWith(suffix) && iViewModels != null && iViewModels.TryGetValue(name.Substring(0, name.Length - suffix.Length) + "ViewModel", out var type))
                {
                    return type;
                }
            }
            return null;
        }

        public void Add(Type aViewModelType, Type aViewType) => iViews[aViewModelType] = aViewType;
        public Type GetViewType(Type aViewModelType) => aViewModelType != null && iViews.TryGetValue(aViewModelType, out var type) ? type : null;
    }

    /// <summary>
    /// The launcher: shows its layout, runs the app's setup (the one MvxAndroidSetup class of its
    /// assembly, made with the application context) off the UI thread, then starts the app (IMvxAppStart).
    /// </summary>
    public class MvxSplashScreenActivity : MvvmCross.Droid.Support.V7.AppCompat.MvxAppCompatActivity
    {
        private static Task iStartup;
        private readonly int iResourceId;

        public MvxSplashScreenActivity(int aResourceId)
        {
            iResourceId = aResourceId;
        }

        /// <summary>The setup and start of the app, once a splash screen has begun them.</summary>
        public static Task Startup => iStartup;

        protected override void OnCreate(Bundle aBundle)
        {
            base.OnCreate(aBundle);
            SetContentView(iResourceId);
            if (iStartup == null)
            {
                var setupType = GetType().Assembly.GetTypes().Single(t => typeof(Platform.MvxAndroidSetup).IsAssignableFrom(t) && !t.IsAbstract);
                var context = ApplicationContext;
                iStartup = Task.Run(() => ((Platform.MvxAndroidSetup)Activator.CreateInstance(setupType, context)).Initialize())
                    .ContinueWith(t =>
                    {
                        t.GetAwaiter().GetResult();
                        Looper.OnUiThread(() => { Mvx.Resolve<IMvxAppStart>().Start(); return true; });
                    });
            }
        }
    }
}
