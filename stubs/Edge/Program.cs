// Stand-in for the host program (a CAD system, not rebuilt here), its design manager and its
// maintenance pack installer: Edge.exe, DesMgr.exe and MPInstaller.exe are built from this file.
// Each records in started.log, beside it, that it was started.
using System;
using System.IO;

class Program
{
    static void Main(string[] args)
    {
        string strLogFileNameWithPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "started.log");
        File.AppendAllText(strLogFileNameWithPath, AppDomain.CurrentDomain.FriendlyName + " started" + Environment.NewLine);
    }
}
