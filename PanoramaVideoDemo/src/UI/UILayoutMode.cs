namespace PanoramaVideoDemo.UI
{
    public enum UILayoutMode
    {
        /// <summary>
        /// No explicit numbers, so reordering changes the stored values.
        /// </summary>
        Grid,
        Horizontal,
        Vertical
    }//End of class
}
