/*
 * Extends the Android MvvmCross binding builder so a WebView can be bound through a "Url"
 * property. A custom factory is registered, and Url becomes the WebView's default binding name.
 * MvxWebViewUrlTargetBinding loads each string the binding sets into the WebView.
 */
using System;
using Android.Webkit;
using MvvmCross.Binding.Bindings.Target.Construction;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid;
using MvvmCross.Binding;
using MvvmCross.Binding.Droid.Target;
using MvvmCross.Platform.Platform;

namespace KazooAndroid
{
	public class AndroidBindingBuilder : MvxAndroidBindingBuilder
	{
		protected override void FillTargetFactories(IMvxTargetBindingFactoryRegistry registry)
		{
			base.FillTargetFactories(registry);

			// Each WebView bound on "Url" gets its own target binding built by this factory.
			registry.RegisterCustomBindingFactory<WebView>("Url", 
				webView => new MvxWebViewUrlTargetBinding(webView));
		}

		protected override void FillDefaultBindingNames(IMvxBindingNameRegistry registry)
		{
			base.FillDefaultBindingNames(registry);
			// With Url as the default name, a WebView binding that names no property binds to Url.
			registry.AddOrOverwrite(typeof(WebView), "Url");
		}
	}

	public class MvxWebViewUrlTargetBinding : MvxAndroidTargetBinding
	{
		protected WebView WebView
		{
			get { return Target as WebView; }
		}

		public MvxWebViewUrlTargetBinding(WebView target)
			: base(target)
		{
            // A null target is only traced, so the binding still exists but has nothing to load
            // into.
            if (target == null)
            {
                MvxBindingTrace.Trace(MvxTraceLevel.Error, "Error - WebView is null in MvxWebViewUrlTargetBinding");
                return;
            }
        }

		public override Type TargetType
		{
			// Declaring string as the target type makes the binding engine convert bound values to
			// string before SetValueImpl casts them.
			get { return typeof(string); }
		}

		protected override void SetValueImpl(object target, object toSet)
		{
			((WebView)target).LoadUrl((string)toSet);
		}
	}
}
