/// <summary>
/// Two static classes hold the same identifier, title, version and build tag as compile-time
/// constants, which callers read without creating any object.
/// </summary>
internal static class ModIdentity
{
    internal const string Guid = "belbevan.ui";
    internal const string Name = "Belbevan UI Components";
    internal const string Version = "1.0.0";
    internal const string BuildFingerprint = "release";
}

/// <summary>
/// Each value here matches ModIdentity, so changing one class without the other leaves the two
/// disagreeing.
/// </summary>
internal static class ModInfo
{
    internal const string Guid = "belbevan.ui";
    internal const string Name = "Belbevan UI Components";
    internal const string Version = "1.0.0";
    internal const string BuildFingerprint = "release";
}
