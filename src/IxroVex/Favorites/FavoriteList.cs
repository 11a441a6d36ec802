/*
 * A named favorites list with a count and a selectable flag. Two lists are equal when their names
 * match without regard to case, and new lists start with a count of zero and are selectable.
 */
using System;
namespace IxroVex.Favorites
{
    public class FavoriteList: AutoRip.FavoriteListInterface, IEquatable<AutoRip.FavoriteListInterface>
    {
        private string name;

        public FavoriteList(string name)
        {
            this.name = name;
            this.FavoritesCount = 0;
            this.IsSelectable = true;
        }

        public string Name
        {
            get
            {
                return name;
            }
        }

        public int FavoritesCount 
        { 
            get; 
            set; 
        }

        public bool IsSelectable 
        { 
            get; 
            set; 
        }

        /// <summary>
        /// Compares names case-insensitively, so "Rock" equals "rock". A null argument throws
        /// instead of returning false.
        /// </summary>
        public virtual bool Equals(AutoRip.FavoriteListInterface obj)
        {
            if (obj == null)
            {
                throw new NullReferenceException();
            }

            if (String.Compare(this.Name, obj.Name, true) == 0)
            {
                return true;
            }
            
            return false;
        }

    }

}
