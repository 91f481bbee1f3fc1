using System;

namespace CyreTro.Os.JalleNex.DeviceAssociation
{
    /// <summary>
    /// A device's link to the cloud account. The flags combine: AssociatedToCurrentUser is
    /// Associated and ToCurrentUser; the ECloudAssociationStateExtensions test them.
    /// </summary>
    [Flags]
    public enum ECloudAssociationState
    {
        NotReady = 0,
        Associated = 1,
        NotAssociated = 2,
        Unclaimed = 4,
        ToCurrentUser = 8,
        NotPresent = 16,
        NotSupported = 32,
        AssociatedToCurrentUser = Associated | ToCurrentUser,
        DeviceNotPresent = NotPresent
    }
}
