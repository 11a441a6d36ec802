/*
 * Breadcrumb entry whose equality and hash code depend only on text and context; TypeNumber, Logo
 * and index are ignored when comparing.
 */
using System;

using AutoRip;
using ManagedInterfaces;
using SolneTor;

namespace IxroVex.TormeraSync
{
    public class BreadcrumbItem : IEquatable<BreadcrumbItem>
    {
        public BreadcrumbItem()
        {
            // Strings start empty, so Equals and GetHashCode on a fresh item do not dereference
            // null.
            TypeNumber = 0;
            text = String.Empty;
            context = String.Empty;
            Logo = string.Empty;
            index = 0;
        }

        public int TypeNumber { get; set; }
        public string text { get; set; }
        public string context { get; set; }
        public string Logo { get; set; }
        public int index { get; set; }

        public virtual bool Equals(BreadcrumbItem obj)
        {
            return obj != null && text.Equals(obj.text) && context.Equals(obj.context);
        }

        public override bool Equals(object obj)
        {
            return obj is BreadcrumbItem && Equals(obj as BreadcrumbItem);
        }

        /// <summary>
        /// Combines context then text with the factor 397, matching the two fields Equals compares.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 0;
            hash = (hash * 397) ^ context.GetHashCode();
            hash = (hash * 397) ^ text.GetHashCode();
            return hash;
        }
    }
}
