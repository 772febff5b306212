namespace CalraRen.Chat.Proto
{
    /// <summary>
    /// Why the server refused a sign-in step.
    /// </summary>
    public enum LoginErrorType
    {
        Unknown,
        AccessTokenExpired
    }
}
