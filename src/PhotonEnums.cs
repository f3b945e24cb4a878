/*
 * Enums and constants for Photon networking: the auth mode, cloud region codes and their bit
 * flags, and encryption parameter keys and modes. Also disconnect-cause codes, custom auth types,
 * connection states and event caching options. Explicit numbers fix each wire value, so members
 * that are out of order still keep their meaning.
 */
using System;

/// <summary>
/// Values are implicit: Auth 0, AuthOnce 1, AuthOnceWss 2.
/// </summary>
public enum AuthModeOption
{
    Auth,
    AuthOnce,
    AuthOnceWss
}

/// <summary>Wraps up expected Photon Cloud Regions to make them easier to use in code and inspector.</summary>
public enum CloudRegionCode
{
    /// <summary>
    /// eu to jp take 0 to 3. au = 5 sets the count for the rest, so usw is 6, sa 7, cae 8, kr 9 and
    /// in 10, and none = 4 takes the free slot.
    /// </summary>
    eu,
    us,
    asia,
    jp,
    au = 5,
    usw,
    sa,
    cae,
    kr,
    /// <summary>
    /// The @ prefix is needed because in is a C# keyword.
    /// </summary>
    @in,
    none = 4,
}

/// <summary>Flag values for the Cloud Regions, one bit per region.</summary>
[Flags]
public enum CloudRegionFlag
{
    /// <summary>
    /// Each region has its own bit, so regions combine with |; for example eu | jp is 1 | 8 = 9.
    /// The bit positions do not match the CloudRegionCode numbers; au is code 5 but bit 4.
    /// </summary>
    eu = 1 << 0,
    us = 1 << 1,
    asia = 1 << 2,
    jp = 1 << 3,
    au = 1 << 4,
    usw = 1 << 5,
    sa = 1 << 6,
    cae = 1 << 7,
    kr = 1 << 8,
    @in = 1 << 9
}


/// <summary>
/// Parameter codes for encryption data.
/// </summary>
public static class EncryptionDataParameters
{
    /// <summary>
    /// Byte keys for the encryption parameter data.
    /// </summary>
    public const byte Mode = 0;
    public const byte Secret1 = 1;
    public const byte Secret2 = 2;
}

/// <summary>
/// Settings for using Photon with or without encryption.
/// </summary>
public enum EncryptionMode
{
    /// <summary>Encryption of message payloads only.</summary>
    PayloadEncryption = 0,

    /// <summary>Datagram encryption of header and payload.</summary>
    DatagramEncryption = 10,
}

/// <summary>
/// Causes for a disconnect.
/// </summary>
public enum DisconnectCause
{
	/// <summary>(1023) disconnected due to an exception while trying to connect.</summary>
	ExceptionOnConnect = 1023,

	/// <summary>(1026) Disconnected due to an exception. </summary>
	Exception = 1026,

    /// <summary>(1039) The server receive loop finished with an exception.</summary>
    InternalReceiveException = 1039,

    /// <summary>(1040) The client disconnected in Client-ACK-Timeout (not receiving messages for too long).</summary>
    DisconnectByClientTimeout = 1040,

    /// <summary>(1041) Server notified the client about disconnecting due to a timeout.</summary>
    DisconnectByServerTimeout = 1041,

    /// <summary>(1042) Server disconnected the client due to a user limit.</summary>
    DisconnectByServerUserLimit = 1042,

    /// <summary>(1043) Server disconnected the client due to server logic.</summary>
    DisconnectByServerLogic = 1043,

    /// <summary>(1022) Some security exception happened. </summary>
    SecurityExceptionOnConnect = 1022,

    /// <summary>(32753) Authentication ticket expired.</summary>
    AuthenticationTicketExpired = 32753,

    /// <summary>(32767) Authentication failed due to invalid parameters.</summary>
    InvalidAuthentication = 32767,

    /// <summary>(32756) The server received a region not configured for this App.</summary>
    InvalidRegion = 32756,

    /// <summary>(32757) The CCU limit was reached.</summary>
    MaxCcuReached = 32757,
}

/// <summary>
/// Wraps up the custom auth types that Photon supports.
/// </summary>
public enum CustomAuthenticationType : byte
{
    /// <summary>
    /// The "Custom" auth type allows to build your own authentication webservice for Photon.
    /// </summary>
    Custom,

    /// <summary>
    /// The "Steam" auth type allows to authenticate users for Photon with their steam account.
    /// </summary>
    Steam,

    /// <summary>
    /// The "Facebook" auth type allows to authenticate users for Photon via Facebook.
    /// </summary>
    Facebook,

    /// <summary>
    /// The "Oculus" auth type allows to authenticate users for Photon with their Oculus account and userid.
    /// </summary>
    Oculus,

    /// <summary>
    /// The "PlayStation" auth type allows to authenticate users with their PSN account.
    /// </summary>
    PlayStation,

    /// <summary>
    /// The "Xbox" account allows you to authenticate users with their XBox account.
    /// </summary>
    Xbox,

    /// <summary>
    /// Disables custom authentication.
    /// </summary>
    None = byte.MaxValue,
}

/// <summary>
/// Implicit values from Disconnected = 0 up to InitializingApplication = 4.
/// </summary>
public enum ConnectionState
{
    Disconnected,
    Connecting,
    Connected,
    Disconnecting,
    InitializingApplication
}

/// <summary>
/// Stored as a byte. The values skip 8 and 9, and the slice options start at 10.
/// </summary>
public enum EventCaching : byte
{
    /// <summary>Do not cache the event while raising it.</summary>
    DoNotCache = 0,    

    /// <summary>
    /// Obsolete members still compile, but each use raises a compiler warning.
    /// </summary>
    [Obsolete("This no longer makes sense with the new style event caching. Use AddToRoomCache instead.")]
    MergeCache = 1,    

    [Obsolete("This no longer makes sense with the new style event caching. Use AddToRoomCache instead.")]
    ReplaceCache = 2,  

    [Obsolete("This no longer makes sense with the new style event caching. Use RemoveFromRoomCache instead.")]
    RemoveCache = 3,   

    /// <summary>Adds this event (and the content) to the RoomCache for players joining later on.</summary>
    AddToRoomCache = 4, 

    /// <summary>Merges this events keys and content into those already cached for the event code by this client.</summary>
    AddToRoomCacheGlobal = 5, 

    /// <summary>Remove this event (by content) from the RoomCache.</summary>
    RemoveFromRoomCache = 6,

    /// <summary>Removes events of the caller of Operaion RaiseEvent with the same eventCode.</summary>
    RemoveFromRoomCacheForActorsLeft = 7,    


    /// <summary>
    /// Increase the index by one to cache the event.
    /// </summary>
    SliceIncreaseIndex = 10,   

    /// <summary>
    /// Set the index to cache the event.
    /// </summary>
    SliceSetIndex = 11,  

    /// <summary>Clean the cache from all events with index lower than sent.</summary>
    SlicePurgeIndex = 12,  

    /// <summary>Clean the cache of events of index and lower.</summary>
    SlicePurgeUpToIndex = 13
}
