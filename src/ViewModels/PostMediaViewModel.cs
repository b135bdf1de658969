/*
 * Describes one media item of a post, either held locally as bytes or referenced by MediaPath. A
 * new instance gets a fresh ImageId and is flagged as new and local. StorageFileName joins that id
 * and Extension exactly as stored, so an Extension of ".jpg" gives the Guid text followed by
 * ".jpg".
 */
using Prism.Mvvm;
using System;
using System.IO;
using Victoria.DelegateApp.Portable.Infrastructure.Enums;
using Xamarin.Forms;

namespace Victoria.DelegateApp.Portable.ViewModels
{
    public class PostMediaViewModel : BindableBase
    {
        private string mediaPath;
        private bool isLocal;

        public int Id { get; set; }
        public Guid ImageId { get; set; }
        public int PostId { get; set; }
        public StorageContainerType Type { get; set; }
        public bool IsNew { get; set; }
        public bool IsDeleted { get; set; }
        public bool IsModified { get; set; }
        public string Extension { get; set; }
        public string MediaPath { get => mediaPath; set => SetProperty(ref mediaPath, value); }
        public bool IsImage => Type == StorageContainerType.Images;
        public bool IsLocal { get => isLocal; set => SetProperty(ref isLocal, value); }

        public ImageSource ImageSource { get {

                if (!IsLocal)
                {
                    return null;
                }
                else
                    return ImageSource.FromStream(() => new MemoryStream(MediaData));
            }
        }

        public byte[] MediaData { get; set; }
        public string StorageFileName => ImageId.ToString() + Extension;

        public PostMediaViewModel(int postId)
        {
            ImageId = Guid.NewGuid();
            PostId = postId;
            IsNew = true;
            IsLocal = true;
        }

        /// <summary>
        /// Shallow copy: the clone and the original share the same MediaData array.
        /// </summary>
        public PostMediaViewModel Clone() => (PostMediaViewModel)MemberwiseClone();
    }
}
