using System;
using System.IO;

/// <summary>
/// When this build of the app was made: the last write time of its assembly file.
/// </summary>
public static class BuildDate {

    public static DateTime Date() {
        return File.GetLastWriteTime(typeof(BuildDate).Assembly.Location);
    }
}
