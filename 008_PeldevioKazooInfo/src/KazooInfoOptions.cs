/*
 * Holds the two sources KazooInfo delegates to, each settable through a property or a chainable
 * With method. Reading a source before it is set throws. Setting one to null also throws, so a
 * stored source is never null once assigned.
 */
using System;

namespace Peldevio.Kazoo.Info
{
    public class KazooInfoOptions
    {
        private IArtistBiographySource iArtistBioSource;
        private IRelatedImagesSource iRelatedImagesSource;

        public IArtistBiographySource ArtistBiographySource
        {
            get
            {
                // Reading before assignment throws NullReferenceException with a message naming
                // the missing source, instead of returning null.
                if(iArtistBioSource == null)
                {
                    throw new NullReferenceException("ArtistBiographySource has not been set");
                }
                return iArtistBioSource;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("Can't set ArtistBiographySource to null");
                }
                iArtistBioSource = value;
            }
        }

        public IRelatedImagesSource RelatedImagesSource
        {
            get
            {
                if (iRelatedImagesSource == null)
                {
                    throw new NullReferenceException("RelatedImagesSource has not been set");
                }
                return iRelatedImagesSource;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("Can't set RelatedImagesSource to null");
                }
                iRelatedImagesSource = value;
            }
        }

        /// <summary>
        /// Returns the same instance so calls chain, as in new
        /// KazooInfoOptions().WithArtistBiographySource(a).WithRelatedImagesSource(b); a null
        /// argument throws from the setter.
        /// </summary>
        public KazooInfoOptions WithArtistBiographySource(IArtistBiographySource aSource)
        {
            ArtistBiographySource = aSource;
            return this;
        }

        public KazooInfoOptions WithRelatedImagesSource(IRelatedImagesSource aSource)
        {
            RelatedImagesSource = aSource;
            return this;
        }
    }
}
