// Stand-in for the host's settings wizard. Its settings file is HostSettings.xml, beside it.
// -S ... -T file: writes the host's settings file to that file.
// -C ... -T file: copies that file over the host's settings file.
// Each copy first writes the settings that it copies to the standard output.
using System;
using System.IO;

class Program
{
    static void Main(string[] args)
    {
        // The Dashboard starts it as folder + "\\SECopySettingsWizard.exe", so either separator ends its folder.
        string strFolder = Path.GetDirectoryName(typeof(Program).Assembly.Location.Replace('\\', '/'));
        string strSettingsFileNameWithPath = Path.Combine(strFolder, "HostSettings.xml");
        string strTransferFileNameWithPath = args[Array.IndexOf(args, "-T") + 1];
        if (Array.IndexOf(args, "-S") >= 0)
        {
            Console.Write(File.ReadAllText(strSettingsFileNameWithPath));
            File.Copy(strSettingsFileNameWithPath, strTransferFileNameWithPath, true);
        }
        else if (Array.IndexOf(args, "-C") >= 0)
        {
            Console.Write(File.ReadAllText(strTransferFileNameWithPath));
            File.Copy(strTransferFileNameWithPath, strSettingsFileNameWithPath, true);
        }
    }
}
