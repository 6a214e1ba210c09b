/*
 * Lists social-network photo sources in a fixed order: Facebook, Picasa, Flickr, Instagram,
 * OneDrive, Twitter. A source is added only when IsSocialNetworkEnabled accepts its name, so with
 * none enabled the step offers no options. Each source pairs a button style key with a new
 * photo-source instance, and the constructor passes false to the base step.
 */
using System;
using ValnoRa.DiLand.OrderCreation.Navigation.PhotoSources;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class SelectSocialNetworkViewStep : SelectPhotoSourceViewStep
    {
        protected override void AddOptions(Action<Option> add)
        {
            if (IsSocialNetworkEnabled("Facebook"))
            {
                add(new Option("FacebookSocialNetworkPhotoSourceButtonStyle",
                    new FacebookSocialNetworkPhotoSource()));
            }

            if (IsSocialNetworkEnabled("Picasa"))
            {
                add(new Option("PicasaSocialNetworkPhotoSourceButtonStyle",
                    new PicasaSocialNetworkPhotoSource()));
            }

            if (IsSocialNetworkEnabled("Flickr"))
            {
                add(new Option("FlickrSocialNetworkPhotoSourceButtonStyle",
                    new FlickrSocialNetworkPhotoSource()));
            }

            if (IsSocialNetworkEnabled("Instagram"))
            {
                add(new Option("InstagramSocialNetworkPhotoSourceButtonStyle",
                    new InstagramSocialNetworkPhotoSource()));
            }

            // The enabling name is "OneDrive" while the button style and source class use "Live",
            // so changing one does not rename the other.
            if (IsSocialNetworkEnabled("OneDrive"))
            {
                add(new Option("LiveSocialNetworkPhotoSourceButtonStyle",
                    new LiveSocialNetworkPhotoSource()));
            }

            if (IsSocialNetworkEnabled("Twitter"))
            {
                add(new Option("TwitterSocialNetworkPhotoSourceButtonStyle",
                    new TwitterSocialNetworkPhotoSource()));
            }
        }

        public SelectSocialNetworkViewStep() : base(false) { }
    }
}
