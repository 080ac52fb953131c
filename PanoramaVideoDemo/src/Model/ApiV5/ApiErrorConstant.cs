namespace PanoramaVideoDemo.Model.ApiV5
{
    public static class ApiErrorConstant
    {
        /// <summary>
        /// Expiry as reported by the API, not the app's own error code 120.
        /// </summary>
        public const int Api_Expire = 911;
    }//End of class
}
