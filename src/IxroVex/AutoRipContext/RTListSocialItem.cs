/*
 * Represents one social-radio entry in a recording list, holding a radio name, an artist/title
 * string, a download percentage and an integer id, with fixed states: not navigable, not wish
 * hunting, always downloading and recorded. Setters call Notify only when the value actually
 * changes, so bound views get no redundant events. Equality and hashing both use Id with the
 * inherited Name.
 */
using ManagedInterfaces;
using System;
using System.ComponentModel;

namespace IxroVex.AutoRipContext
{
    public class RTListSocialItem : RTListItem, IEquatable<RTListSocialItem>
    {

        #region private members

        protected string _socialRadioName;
        protected string _artistTitle;
        protected int _downloadedPercent;
        /// <summary>
        /// Starts at -1, but the constructor always overwrites it with the id it is given.
        /// </summary>
        protected int _id = -1;

        #endregion

        #region constructor methods

        public RTListSocialItem(string radioName, string artistTitle, int id)
        {
            _socialRadioName = radioName;
            _artistTitle = artistTitle;
            _downloadedPercent = 0;
            _id = id;
        }

        #endregion

        public override bool IsNavigable
        {
            get { return false; }
        }




        public bool IsActive
        {
            // Mirrors IsDownloading, which this type fixes at true, so every social item reports
            // itself active.
            get { return IsDownloading; }
        }

        public override bool IsWishHunting
        {
            get { return false; }
        }

        public override bool IsDownloading
        {
            get { return true; }
        }

        public string DisplayName
        {
            get { return _socialRadioName; }
            set
            {
                if (_socialRadioName != value)
                {
                    _socialRadioName = value;
                    Notify("DisplayName");
                }
            }
        }



        public string ArtistTitle
        {
            get { return _artistTitle; }
            set
            {
                if (_artistTitle != value)
                {
                    _artistTitle = value;
                    Notify("ArtistTitle");
                }
            }
        }


        public int DownloadedPercent
        {
            get { return _downloadedPercent; }
            set
            {
                if (_downloadedPercent != value)
                {
                    _downloadedPercent = value;
                    Notify("DownloadedPercent");
                    // DownloadPercentText is computed from this value, so its change is announced
                    // too; for 42 the text reads (42%).
                    Notify("DownloadPercentText");
                }
            }
        }

        public string DownloadPercentText
        {
            get { return string.Format("({0}%)", this.DownloadedPercent); }
        }

        #region Overrides

        public AutoRip.RecordingStateType RecordingState
        {

            get
            {
                return AutoRip.RecordingStateType.RECORDED;
            }

        }

        #endregion

        #region IEquatable

        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public override bool Equals(object obj)
        {
            // The type test keeps null and other types out before the typed overload runs.
            return obj is RTListSocialItem && Equals((RTListSocialItem)obj);
        }

        public bool Equals(RTListSocialItem other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Both Id and the inherited Name must match; GetHashCode combines the same two values,
            // so equal items hash alike.
            return Id == other.Id && Name == other.Name;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                int result = 0;
                // Because result starts at 0, this step yields just Name's hash; the next
                // multiplies that by 397 and XORs in Id, wrapping on overflow inside unchecked.
                result = (result * 397) ^ Name.GetHashCode();
                result = (result * 397) ^ Id;
                return result;
            }
        }
        #endregion
    }
}
