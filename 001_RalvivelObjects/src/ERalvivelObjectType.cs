namespace Ralvivel.Objects
{
    /// <summary>
    /// Defines known types of objects that are returned from Ralvivel service
    /// </summary>
    public enum ERalvivelObjectType
    {
        /// <summary>
        ///     Ralvivel object type was not recognized
        /// </summary>
        Unknown = 0,

        /// <summary>
        ///     Represents an access token
        /// </summary>
        AcccessToken,

        /// <summary>
        ///     Represents an action. Returned inside lists should only refer to actions
        /// </summary>
        Action,

        /// <summary>
        ///     Represents a list of items
        /// </summary>
        Listing,

        /// <summary>
        ///     Contains subcategories (contained within a Listing)
        /// </summary>
        Directory,

        /// <summary>
        ///     Request for user input
        /// </summary>
        Form,

        /// <summary>
        ///     Contains an error description. Error
        /// </summary>
        Error,

        /// <summary>
        ///     Contains informational generic text to be presented to user. Returned in listings
        /// </summary>
        Message,

        /// <summary>
        ///     Contains proposals for values that can be selected by user. Returned in listings
        /// </summary>
        Filter,

        /// <summary>
        ///     Language tag
        /// </summary>
        Language,

        /// <summary>
        ///     Place in world map
        /// </summary>
        Place,

        /// <summary>
        ///     Audio album
        /// </summary>
        Album,

        /// <summary>
        ///     Artist of the media
        /// </summary>
        Artist,

        /// <summary>
        ///     Audio track
        /// </summary>
        Track,
        
        /// <summary>
        /// Radio stream description object
        /// </summary>
        Radio,
        
        /// <summary>
        /// Playlist of the music records
        /// </summary>
        Playlist,
        
        /// <summary>
        /// Linear program
        /// </summary>
        Program,
        
        /// <summary>
        /// Genre
        /// </summary>
        Genre,
        
        /// <summary>
        /// Radio network. Container with Place and Language tags
        /// </summary>
        Network,
    }
}
