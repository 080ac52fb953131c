namespace PanoramaVideoDemo.Utility
{
    /// <summary>
    /// Extension forms of AppUtility helpers.
    /// </summary>
    public static class AppUtilityExtension
    {
        public static T JObjectToObject<T>(this object source)
        {
            return AppUtility.JObjectToObject<T>(source);
        }
    }
}
