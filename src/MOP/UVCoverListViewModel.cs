/*
 * Extends UVListViewModel by passing the view type to its base, and adds a bindable placeholder
 * album cover that raises change notification when it is replaced.
 */
using System.Windows;
using ManagedInterfaces;

using System.Windows.Media.Imaging;

namespace MOP
{
    public class UVCoverListViewModel : UVListViewModel 
    {
        public UVCoverListViewModel(EMoView viewType)
            : base(viewType)
        {
        }

        private BitmapImage defaultAlbumCover;
        public BitmapImage DefaultAlbumCover
        {
            get
            {
                return defaultAlbumCover;
            }
            set
            {
                SetAndNotify(ref defaultAlbumCover, value, () => DefaultAlbumCover);
            }
        }
    }
}
