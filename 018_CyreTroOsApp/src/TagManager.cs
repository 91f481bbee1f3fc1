/*
 * Owns every tag realm and two lookups: registered tags by numeric id, and realm objects by
 * TagRealm value. The constructor builds each realm with the manager itself as initialiser, gives
 * the Global realm to the realms that take it, and then fills the realm lookup. Callers then find
 * tags by id, and realms by enum value or typed property.
 */
using System;
using System.Collections.Generic;

namespace CyreTro.Os.App
{
    public class TagManager : ITagManager, ITagManagerInitialiser
    {
        public TagManager()
        {
            // Created before any realm, because each realm constructor receives this object and
            // may register tags through it.
            tags = new Dictionary<uint, ITag>();

            System = new TagRealmSystem(this);
            // Global is assigned here, before the four realms below that take it as a constructor
            // argument.
            Global = new TagRealmGlobal(this);
            Audio = new TagRealmAudio(this, Global);
            Video = new TagRealmVideo(this, Global);
            Image = new TagRealmImage(this, Global);
            Playlist = new TagRealmPlaylist(this, Global);
            Container = new TagRealmContainer(this);
            Radio = new TagRealmRadio(this);
            Browse = new TagRealmBrowse(this);
            Pins = new TagRealmPins(this);

            // Init Realm Dictionary

            realms = new Dictionary<TagRealm, ITagRealm>();
            // Filled only after all realms are built, so the realm indexer cannot be used from
            // inside a realm constructor; Add throws if a TagRealm key repeats.
            realms.Add(TagRealm.System, System);
            realms.Add(TagRealm.Global, Global);
            realms.Add(TagRealm.Audio, Audio);
            realms.Add(TagRealm.Video, Video);
            realms.Add(TagRealm.Image, Image);
            realms.Add(TagRealm.Playlist, Playlist);
            realms.Add(TagRealm.Container, Container);
            realms.Add(TagRealm.Radio, Radio);
            realms.Add(TagRealm.Browse, Browse);
            realms.Add(TagRealm.Pins, Pins);
        }

        private void Add(Dictionary<string, ITag> aRealm, ITag aTag)
        {
            tags.Add(aTag.Id, aTag);
            aRealm.Add(aTag.Name, aTag);
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException if a tag with the same Id is already present, so
        /// ids must be unique across all realms.
        /// </summary>
        public void Add(ITag aTag)
        {
            tags.Add(aTag.Id, aTag);
        }

        /// <summary>
        /// A fixed bound of 49; no realm shown here uses an id at or below it.
        /// </summary>
        public uint MaxSystemTagId
        {
            get
            {
                // Max system tag id
                return 49;
            }
        }

        /// <summary>
        /// Throws KeyNotFoundException for an id that was never added; HasTagWithId tests for an id
        /// without throwing.
        /// </summary>
        public ITag this[uint id]
        {
            get
            {
                return tags[id];
            }
        }

        public ITagRealm this[TagRealm realmRequested]
        {
            get
            {
                return realms[realmRequested];
            }
        }

        public bool HasTagWithId(uint tagId)
        {
            if (tags.ContainsKey(tagId))
            {
                return true;
            }
            else
            {
                return false;
            }
        }


        public ITagRealmSystem System { get; private set; }

        public ITagRealmGlobal Global { get; private set; }

        public ITagRealmAudio Audio { get; private set; }

        public ITagRealmVideo Video { get; private set; }

        public ITagRealmImage Image { get; private set; }

        public ITagRealmPlaylist Playlist { get; private set; }

        public ITagRealmContainer Container { get; private set; }

        public ITagRealmRadio Radio { get; private set; }

        public ITagRealmBrowse Browse { get; private set; }

        public ITagRealmPins Pins { get; private set; }


        private readonly Dictionary<UInt32, ITag> tags;
        private readonly Dictionary<TagRealm, ITagRealm> realms;
    }
}
