/*
 * Describes one entry of the history toolbar: whether it shows a right arrow (on by default) and
 * the navigation item it points to. IsCountryItem is true only when that item exists and its
 * navigation type is country.
 */
using System.Windows;
using System.Windows.Controls;
using ManagedInterfaces;

namespace IxroVex.AutoRipContext
{
    public class HistoryToolbarItem : BindableObject
    {
        public HistoryToolbarItem()
        {
            HasRightArrow = true;
        }

        public bool HasRightArrow { get; set; }
        public RTListLabelItem NavigationDetail { get; set; }
        public bool IsCountryItem
        {
            get
            {
                if (NavigationDetail != null && 
                    NavigationDetail.NavType == eRadioViewNavigationType.country)
                    return true;
                return false;
            }
        }
    }
}
