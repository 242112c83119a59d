// Stand-in for Windows Script Host's WshShell COM class (IWshRuntimeLibrary.WshShell), which does
// not exist off Windows: the shortcut it saves is a plain text file holding the target, the
// arguments and the description, not a Windows .lnk.
using System.IO;

namespace IWshRuntimeLibrary
{
    public class WshShell
    {
        public object CreateShortcut(string pathLink)
        {
            return new WshShortcut(pathLink);
        }
    }

    internal class WshShortcut : IWshShortcut
    {
        public WshShortcut(string fullName)
        {
            FullName = fullName;
        }

        public string FullName { get; }
        public string Arguments { get; set; }
        public string Description { get; set; }
        public string TargetPath { get; set; }

        public void Save()
        {
            File.WriteAllLines(FullName, new[] { "TargetPath=" + TargetPath, "Arguments=" + Arguments, "Description=" + Description });
        }
    }
}
