/*
 * Declares a single menu template with value zero.
 */
namespace PanoramaVideoDemo.Model
{
    public enum MenuTemplate
    {
        /// <summary>
        /// The @ prefix lets the keyword default serve as a name.
        /// </summary>
        @default = 0
    }
}
