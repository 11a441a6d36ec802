namespace FbLogin
{
    /// <summary>
    /// Result of a request to the Facebook-to-account mapper.
    /// </summary>
    public enum FbMapperError
    {
        NoError,
        NotFound,
        InternalError,
        FacebookTokenInvalid,
        MappingMissmatch,
        AuthenticationFailed,
        TormeraLoginAlreadyExist,
        EmailAlreadyExist,
        ServerError,
        UnknownError,
        ConnectionErr
    }
}
