/*
 * Carries a program name, a version and an argument array, and formats them into one command-line
 * string; name and version start as "~" until they are set.
 */
using System;

[Id("3948")]
sealed class LaunchInfo
{
    string programName, programVersion;
    string[] programArgs;

    internal LaunchInfo()
    {
        SetProgramName(@"~");
        SetProgramVersion(@"~");
    }

    internal string GetProgramName()
    {
        return programName;
    }

    internal void SetProgramName(string value)
    {
        programName = value;
    }

    internal string GetProgramVersion()
    {
        return programVersion;
    }

    internal void SetProgramVersion(string value)
    {
        programVersion = value;
    }

    internal string[] GetProgramArgs()
    {
        return programArgs;
    }

    internal void SetProgramArgs(string[] value)
    {
        programArgs = value;
    }

    /// <summary>
    /// Arguments are joined with commas, so name "App", version "1.2" and args {"a","b"} give "App
    /// '-1.2' a,b". With no args the result ends in a trailing space. Trim also strips commas at
    /// the outer ends of the first and last args themselves.
    /// </summary>
    internal string ToCommandLine()
    {
        string joined = string.Empty;

        if (GetProgramArgs() != null && GetProgramArgs().Length > 0)
        {
            foreach (string arg in GetProgramArgs())
            {
                joined += @"," + arg;
            }
            joined = joined.Trim(',');
        }

        return string.Format(@"{0} '-{1}' {2}", GetProgramName(), GetProgramVersion(), joined);
    }
}
