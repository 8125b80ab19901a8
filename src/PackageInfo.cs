/*
 * Describes one manifest package: a folder relative to the application directory, an optional
 * required process and OS bitness, the files it contains, and its compatibility rules. The
 * constructor starts with an empty file list and an empty rule set.
 */
using System.Collections.Generic;

sealed class PackageInfo
{
    string directory;//dir
    /// <summary>
    /// Compared with 32 or 64 for the running process and OS; null means the package applies to
    /// either.
    /// </summary>
    int? processBits, osBits;//x86/x64
    List<OwnerInfo> files;//files
    CompatibilityRules systemRules;//verifys

    internal PackageInfo()
    {
        SetFiles(new List<OwnerInfo>());
        SetSystemRules(new CompatibilityRules());
    }

    internal string GetDirectory()
    {
        return directory;
    }

    internal void SetDirectory(string value)
    {
        directory = value;
    }

    internal int? GetProcessBits()
    {
        return processBits;
    }

    internal void SetProcessBits(int? value)
    {
        processBits = value;
    }

    internal int? GetOsBits()
    {
        return osBits;
    }

    internal void SetOsBits(int? value)
    {
        osBits = value;
    }

    internal List<OwnerInfo> GetFiles()
    {
        return files;
    }

    internal void SetFiles(List<OwnerInfo> value)
    {
        this.files = value;
    }

    public CompatibilityRules GetSystemRules()
    {
        return systemRules;
    }

    public void SetSystemRules(CompatibilityRules value)
    {
        this.systemRules = value;
    }
}
