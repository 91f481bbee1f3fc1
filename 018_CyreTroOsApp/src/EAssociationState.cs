namespace CyreTro.Os.App
{
    /// <summary>
    /// A device's association with a cloud account; the names are the strings the Cloud service
    /// reports as its AssociationStatus.
    /// </summary>
    public enum EAssociationState
    {
        NotReady,
        NotAssociated,
        Associating,
        Associated,
        Unclaimed
    }
}
