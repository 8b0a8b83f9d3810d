/*
 * Installs the embedded payload.zip for the current Windows user, or with --qa-test only extracts
 * it into a new folder. Main extracts into a uniquely named staging folder, checks for the
 * executable, swaps it in for any existing QA-app folder, and keeps the old folder as a backup
 * until the desktop shortcut exists.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
class Setup {
 const string Slug = "rd-france";
 const string Brand = "RD France";
 const string Exe = "TeltaNor.exe";

 static void Extract(string dir) {
  Directory.CreateDirectory(dir);
  // The trailing separator stops the prefix check from accepting a sibling folder such as "dir2"
  // when dir is "dir".
  string root = Path.GetFullPath(dir).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
  using (Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream("payload.zip"))
  using (ZipArchive z = new ZipArchive(s, ZipArchiveMode.Read))
   foreach (ZipArchiveEntry e in z.Entries) {
    string target = Path.GetFullPath(Path.Combine(dir, e.FullName.Replace('/', Path.DirectorySeparatorChar)));
    if (!target.StartsWith(root, StringComparison.OrdinalIgnoreCase)) throw new InvalidDataException("Unsafe path");
    // An entry with an empty Name is a directory entry. ExtractToFile is called with overwrite
    // false, so it throws if the file already exists.
    if (string.IsNullOrEmpty(e.Name)) Directory.CreateDirectory(target); else { Directory.CreateDirectory(Path.GetDirectoryName(target)); e.ExtractToFile(target, false); }
   }
 }

 static void Shortcut(string dir) {
  string desktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
  if (string.IsNullOrEmpty(desktop)) throw new IOException("Desktop unavailable");
  Directory.CreateDirectory(desktop);
  dynamic shell = Activator.CreateInstance(Type.GetTypeFromProgID("WScript.Shell"));
  dynamic lnk = shell.CreateShortcut(Path.Combine(desktop, "RD France GOLD (QA).lnk"));
  // The ",0" suffix selects the first icon in the executable.
  lnk.TargetPath = Path.Combine(dir, Exe); lnk.WorkingDirectory = dir; lnk.IconLocation = Path.Combine(dir, Exe) + ",0"; lnk.Description = "RD France GOLD - local QA; not a commercial license"; lnk.Save();
  Marshal.FinalReleaseComObject(lnk); Marshal.FinalReleaseComObject(shell);
 }

 [STAThread] static int Main(string[] args) {
  // Test mode needs exactly two arguments, and silent install needs exactly one.
  bool testMode = args.Length == 2 && args[0] == "--qa-test", silentInstall = args.Length == 1 && args[0] == "--install-qa";
  try {
   // Test mode refuses an existing target, so no older files are mixed in, and it creates no
   // shortcut.
   if (testMode) { if (Directory.Exists(args[1])) throw new IOException("Test target exists"); Extract(args[1]); return 0; }
   if (!silentInstall && MessageBox.Show("RD France GOLD - QA / TEST ONLY\nNo real client data. No purchase or commercial activation.\nInstall for this Windows user?", "RD France GOLD QA", MessageBoxButtons.OKCancel, MessageBoxIcon.Information) != DialogResult.OK) return 0;
   string parent = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "RD Soft", Slug); Directory.CreateDirectory(parent);
   string app = Path.Combine(parent, "QA-app"), stage = Path.Combine(parent, "QA-stage-" + Guid.NewGuid().ToString("N")), backup = Path.Combine(parent, "QA-backup-" + Guid.NewGuid().ToString("N"));
   Extract(stage); if (!File.Exists(Path.Combine(stage, Exe))) throw new IOException("Incomplete payload");
   bool had = Directory.Exists(app); if (had) Directory.Move(app, backup);
   try { Directory.Move(stage, app); Shortcut(app); }
   catch { if (Directory.Exists(app)) Directory.Move(app, stage); if (had) Directory.Move(backup, app); throw; }
   if (had) Directory.Delete(backup, true);
   if (!silentInstall) MessageBox.Show("RD France GOLD QA installed. Desktop shortcut created.", Brand, MessageBoxButtons.OK, MessageBoxIcon.Information);
   return 0;
  } catch (Exception x) { if (!silentInstall && !testMode) MessageBox.Show(x.Message, "RD France QA", MessageBoxButtons.OK, MessageBoxIcon.Error); return 1; }
 }
}
