namespace gw.proto.http
{
    //Inspired from Chromium - net/websockets/websocket_frame.h, WebSocketProtocol.cpp | kCloseCode
    /// <summary>
    /// Reference to WS_STATUS
    /// https://datatracker.ietf.org/doc/draft-ietf-hybi-thewebsocketprotocol/
    /// </summary>
    public enum WebSocketStatus
    {
        /// <summary>
        /// Not a valid close code; 0 stands for no status.
        /// </summary>
        None = 0,

        //Regular Closure
        NormalClosure = 1000,
        GoingAway = 1001,

        //Abnormal Closure
        ProtocolError = 1002,
        PolicyViolation = 1008,
        PayloadTooLarge = 1009,
        InternalError = 1011
    }
}
