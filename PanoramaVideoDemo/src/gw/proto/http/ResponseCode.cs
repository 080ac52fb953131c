namespace gw.proto.http
{
    /**
    * Enum to represent HTTP response code.
    */
    public enum ResponseCode
    {
        /// <summary>
        /// The standard HTTP status numbers; changing one breaks its match with what servers send.
        /// </summary>
        SwitchingProtocols = 101, // Success for WebSocket Upgrade
        OK = 200,
        MovedPermanently = 301,
        BadRequest = 400,
        NotFound = 404,
        MethodNotAllowed = 405,
        RequestTimeout = 408,
        LengthRequired = 411,
        EntityTooLarge = 413,
        ImATeaPot = 418,
        UpgradeRequired = 426,
        InternalServerError = 500,
        Unimplemented = 501,
    }
}
