// Stand-in for Windows' COM activation and its WScript.Shell object, for builds off Windows (Mono has
// no COM). In the global namespace, Type and Marshal are found before System's for the names in Setup.
using System.IO;

static class Type {
 public static System.Type GetTypeFromProgID(string progID) { return progID == "WScript.Shell" ? typeof(WshShell) : null; }
}

static class Marshal {
 public static int FinalReleaseComObject(object o) { return 0; }
}

class WshShell {
 public WshShortcut CreateShortcut(string path) { return new WshShortcut { FullName = path }; }
}

// Save writes plain text, one line a value, not the binary .lnk format.
class WshShortcut {
 public string FullName { get; set; }
 public string TargetPath { get; set; }
 public string WorkingDirectory { get; set; }
 public string IconLocation { get; set; }
 public string Description { get; set; }
 public void Save() { File.WriteAllLines(FullName, new[] { TargetPath, WorkingDirectory, IconLocation, Description }); }
}
