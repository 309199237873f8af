namespace DALVINOR.MAP.Framework
{
    /// <summary>
    /// 
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class ItemReturn<T>
    {
        /// <summary>
        /// ErrorMessage of the ItemReturn
        /// </summary>
        public string ErrorMessage
        {
            // Null on success; set when Item could not be produced.
            get; set;
        }

        /// <summary>
        /// Item of the ItemReturn
        /// </summary>
        public T Item
        {
            // Holds the default of T when the call failed.
            get; set;
        }
    }
}
