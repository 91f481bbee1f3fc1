/*
 * Keeps a registry of cached fragment descriptions, keyed by tag, that the fragment-caching
 * activity consults when it shows and closes fragments. A tag can be registered only once; the
 * first registration wins. Lookups and Remove use the same dictionary, and Remove also evicts the
 * matching view model from the shared view-model cache. When the activity is recreated,
 * SaveFragmentCacheConfigurationState writes the entries as JSON, plus the popped-callback flag,
 * into the bundle. RestoreCacheConfiguration reads both back under the same two keys and replaces
 * the whole dictionary.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;

using Android.Graphics.Drawables;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;

using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Platform.Exceptions;
using MvvmCross.Platform.Platform;

using MvvmCross.Droid.Shared.Caching;
using Android.App;
using Android.Util;

using meldaTo;
using MvvmCross.Droid.Views;

#endregion

namespace KazooAndroid
{
    public class KazooFragmentCacheConfiguration : IFragmentCacheConfiguration
    {
        #region Properties
        private readonly ILog iLog;
        /// <summary>
        /// Maps each registered tag to its fragment info. It is not readonly because
        /// RestoreCacheConfiguration swaps in a freshly built dictionary.
        /// </summary>
        private Dictionary<string, IMvxCachedFragmentInfo> iLookup;

        public KazooFragmentCacheConfiguration(ILog aLog)
        {
            iLog = aLog;
            iLookup = new Dictionary<string, IMvxCachedFragmentInfo>();
            // The popped callback is on by default; a later restore can override it from the saved
            // bundle.
            EnableOnFragmentPoppedCallback = true;
            MvxCachedFragmentInfoFactory = new MvxCachedFragmentInfoFactory();
        }
        #endregion

        #region Public Methods
        public void Remove(string aTag)
        {
            IMvxCachedFragmentInfo info;

            // Unknown tags are ignored, so calling Remove twice for the same tag does nothing the
            // second time.
            if (TryGetValue(aTag, out info))
            {
                // Takes the view model cached under this view model type and tag out of the shared
                // cache, so a later show gets a different instance. The returned value is used
                // only to decide whether to log.
                var vm = Mvx.GetSingleton<IMvxMultipleViewModelCache>().GetAndClear(info.ViewModelType, info.Tag);

                if (vm != null)
                {
                    iLog.Write("KazooFragmentCacheConfiguration: Remove VM from cache: " + info.Tag);
                }
                iLog.Write("KazooFragmentCacheConfiguration: Remove Fragment Info from cache: " + info.Tag);

                // The entry is dropped last, because the log lines and the cache eviction above
                // still read from the looked-up info.
                iLookup.Remove(aTag);
            }
        }
        public bool EnableOnFragmentPoppedCallback { get; set; }
        public virtual MvxCachedFragmentInfoFactory MvxCachedFragmentInfoFactory { get; }
        /// <summary>
        /// Returns false and keeps the existing entry when the tag is already registered. This
        /// generic overload always registers with back-stack addition off.
        /// </summary>
        public bool RegisterFragmentToCache<TFragment, TViewModel>(string tag) where TFragment : IMvxFragmentView where TViewModel : IMvxViewModel
        {
            bool containsTag = iLookup.ContainsKey(tag);
            if (containsTag)
            {
                return false;
            }
            else
            {
                var fragmentInfo = MvxCachedFragmentInfoFactory.CreateFragmentInfo(tag, typeof(TFragment), typeof(TViewModel), true, false);
                iLookup.Add(tag, fragmentInfo);
                return true;
            }
        }
        /// <summary>
        /// Follows the same first-registration-wins rule as the generic overload, but lets the
        /// caller choose whether the fragment goes on the back stack.
        /// </summary>
        public bool RegisterFragmentToCache(string tag, Type fragmentType, Type viewModelType, bool addToBackStack = false)
        {
            bool containsTag = iLookup.ContainsKey(tag);
            if (containsTag)
            {
                return false;
            }
            else
            {
                var fragmentInfo = MvxCachedFragmentInfoFactory.CreateFragmentInfo(tag, fragmentType, viewModelType, true, addToBackStack);
                iLookup.Add(tag, fragmentInfo);
                return true;
            }
        }
        /// <summary>
        /// True as soon as at least one tag is registered, including entries restored from a
        /// bundle.
        /// </summary>
        public bool HasAnyFragmentsRegisteredToCache
        {
            get { return iLookup.Any(); }
        }
        public bool TryGetValue(string registeredFragmentTag, out IMvxCachedFragmentInfo cachedFragmentInfo)
        {
            return iLookup.TryGetValue(registeredFragmentTag, out cachedFragmentInfo);
        }
        /// <summary>
        /// A null bundle leaves the current state untouched. The flag is read before the fragment
        /// list, so a bundle that holds the flag but no list still restores the flag.
        /// </summary>
        public virtual void RestoreCacheConfiguration(Bundle savedInstanceState, IMvxJsonConverter serializer)
        {
            if (savedInstanceState == null)
            {
                return;
            }

            // Defaults to true when the key is absent, matching the constructor's default.
            EnableOnFragmentPoppedCallback = savedInstanceState.GetBoolean(kSavedFragmentCacheConfigurationEnabledFragmentPoppedCallbackState, true);

            string serializedInfo = savedInstanceState.GetString(kSavedFragmentCacheConfiguration, string.Empty);

            // A missing or empty list keeps whatever entries are already registered.
            if (string.IsNullOrEmpty(serializedInfo))
            {
                return;
            }

            Dictionary<string, SerializableMvxCachedFragmentInfo> serializableInfos = serializer.DeserializeObject<Dictionary<string, SerializableMvxCachedFragmentInfo>>(serializedInfo);

            // Replaces the dictionary rather than merging into it, so entries registered before
            // the restore are dropped.
            iLookup = serializableInfos.ToDictionary(
                x => x.Key,
                keyValuePair => MvxCachedFragmentInfoFactory.ConvertSerializableFragmentInfo(keyValuePair.Value));

        }
        /// <summary>
        /// A null bundle means nothing is saved. The keys written here must match the ones
        /// RestoreCacheConfiguration reads.
        /// </summary>
        public virtual void SaveFragmentCacheConfigurationState(Bundle outState, IMvxJsonConverter serializer)
        {
            if (outState == null)
            {
                return;
            }

            // Only a minimal, serializable description of each cached fragment is saved, not the fragment or view model instances.

            Dictionary<string, SerializableMvxCachedFragmentInfo> fragmentInfosToSave = CreateMvxCachedFragmentInfosToSave();

            string serializedFragments = serializer.SerializeObject(fragmentInfosToSave);

            outState.PutString(kSavedFragmentCacheConfiguration, serializedFragments);
            outState.PutBoolean(kSavedFragmentCacheConfigurationEnabledFragmentPoppedCallbackState, EnableOnFragmentPoppedCallback);
        }
        /// <summary>
        /// Runs each live entry through the factory to get its serializable form, keeping the tag
        /// as the key.
        /// </summary>
        private Dictionary<string, SerializableMvxCachedFragmentInfo> CreateMvxCachedFragmentInfosToSave()
        {
            return iLookup
                .ToDictionary(
                    x => x.Key,
                    keyValuePair => MvxCachedFragmentInfoFactory.GetSerializableFragmentInfo(keyValuePair.Value));
        }
        #endregion

        #region Privates
        /// <summary>
        /// Bundle keys shared by save and restore; renaming either makes state saved under the old
        /// key unreadable.
        /// </summary>
        private const string kSavedFragmentCacheConfiguration = "__mvxSavedFragmentCacheConfiguration";
        private const string kSavedFragmentCacheConfigurationEnabledFragmentPoppedCallbackState = "__mvxSavedFragmentCacheConfigurationEnabledFragmentPoppedCallbackState";
        #endregion
    }
}
