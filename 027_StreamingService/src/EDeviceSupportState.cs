namespace StreamingService
{
    /// <summary>
    /// Reports whether the current room and device can run the service.
    /// </summary>
    public enum EDeviceSupportState
    {
        NoRoom,                // no rooms have sender available; therefore disabled as no source
        NoSource,
        NoFirmwareSupport,     // sender exists, but not firmware or software support
        NotAssociated,         // device has no room
        Available              // sender exists in room with firmware or software support
    }
}
