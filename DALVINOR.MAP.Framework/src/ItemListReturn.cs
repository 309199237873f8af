using System.Collections.Generic;

namespace DALVINOR.MAP.Framework
{
    /// <summary>
    /// 
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class ItemListReturn<T>
    {
        /// <summary>
        /// ErrorMessage of the ItemListReturn
        /// </summary>
        public string ErrorMessage
        {
            // Null when the call worked; callers should check this before reading ItemList.
            get; set;
        }

        /// <summary>
        /// ItemList of the ItemListReturn
        /// </summary>
        public List<T> ItemList
        {
            // Can be null or empty when ErrorMessage is set.
            get; set;
        }
    }
}
