/*
 * Holds three lists of version rules (equal, less-than and greater-than) and tests them against
 * the running OS version and the Internet Explorer version read from the registry.
 * MatchesCurrentSystem walks the equal list first, then less-than, then greater-than, and stops at
 * the first rule that matches, so all the lists together act as one OR condition. The constructor
 * gives each list its own empty instance. The setters may later swap in other lists or null;
 * MatchesCurrentSystem skips a null list, but ClearRules calls Clear on all three and so needs
 * each to be non-null.
 */
using System;
using System.Collections.Generic;

sealed class CompatibilityRules
{
    /// <summary>
    /// Each list holds rules of one comparison kind, and a rule's own kind decides whether it is
    /// compared with the OS version or with the IE version.
    /// </summary>
    List<VersionRule> equalRules, lessThanRules, greaterThanRules;

    internal CompatibilityRules()
    {
        SetEqualRules(new List<VersionRule>());
        SetLessThanRules(new List<VersionRule>());
        SetGreaterThanRules(new List<VersionRule>());
    }

    internal List<VersionRule> GetEqualRules()
    {
        return equalRules;
    }

    internal void SetEqualRules(List<VersionRule> rules)
    {
        equalRules = rules;
    }

    internal List<VersionRule> GetLessThanRules()
    {
        return lessThanRules;
    }

    internal void SetLessThanRules(List<VersionRule> rules)
    {
        lessThanRules = rules;
    }

    internal List<VersionRule> GetGreaterThanRules()
    {
        return greaterThanRules;
    }

    internal void SetGreaterThanRules(List<VersionRule> rules)
    {
        greaterThanRules = rules;
    }

    /// <summary>
    /// Empties the lists in place, so any other holder of the same list instances sees them emptied
    /// too.
    /// </summary>
    internal void ClearRules()
    {
        GetEqualRules().Clear();
        GetLessThanRules().Clear();
        GetGreaterThanRules().Clear();
    }

    /// <summary>
    /// Returns true as soon as any rule matches. An exception, for example from a version string
    /// that cannot be compared, is swallowed. In that case the method returns the value of matched
    /// at that point, which is false unless a rule had already matched.
    /// </summary>
    internal bool MatchesCurrentSystem()
    {
        bool matched = false;

        try
        {
            //判断系统版本
            string osVersion = System.Environment.OSVersion.Version.ToString();

            //判断IE版本
            string ieVersion = null;
            try
            {
                // Registry.GetValue returns the given default when the value name is missing and
                // null when the key itself is missing. RegistryHelper.GetString gets null as its
                // own fallback.
                ieVersion = RegistryHelper.GetString(Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Internet Explorer", @"Version", @"7.0.5730.11"), (string)null) ;
            }
            catch { }
            // This single fallback covers a missing key, a failed read and an empty value, so
            // ieVersion is never null or empty below.
            if (string.IsNullOrEmpty(ieVersion)) { ieVersion = @"7.0.5730.11"; }

            if (GetEqualRules() != null && GetEqualRules().Count > 0)
            {
                foreach (VersionRule rule in GetEqualRules())
                {
                    // Rules whose kind is neither OS nor IE are ignored in every list.
                    if (rule.GetKind() == RuleKind.OsVersion)
                    {
                        // The result is tested for exactly 0 here and for exactly -1 and 1 in the
                        // later lists, so CompareVersions must return those three values and not
                        // just any signed number.
                        if (VersionComparer.CompareVersions(osVersion, rule.GetVersion()) == 0)
                        {
                            matched = true;
                            break;
                        }
                    }
                    else if (rule.GetKind() == RuleKind.IeVersion)
                    {
                        if (VersionComparer.CompareVersions(ieVersion, rule.GetVersion()) == 0)
                        {
                            matched = true;
                            break;
                        }
                    }
                }
            }

            // Reached only when no equal rule matched. The current version is passed first, so -1
            // means it is lower than the rule's version.
            if (matched == false && GetLessThanRules() != null && GetLessThanRules().Count > 0)
            {
                foreach (VersionRule rule in GetLessThanRules())
                {
                    if (rule.GetKind() == RuleKind.OsVersion)
                    {
                        if (VersionComparer.CompareVersions(osVersion, rule.GetVersion()) == -1)
                        {
                            matched = true;
                            break;
                        }
                    }
                    else if (rule.GetKind() == RuleKind.IeVersion)
                    {
                        if (VersionComparer.CompareVersions(ieVersion, rule.GetVersion()) == -1)
                        {
                            matched = true;
                            break;
                        }
                    }
                }
            }

            // Last chance to match. Here 1 means the current OS or IE version is higher than the
            // rule's.
            if (matched == false && GetGreaterThanRules() != null && GetGreaterThanRules().Count > 0)
            {
                foreach (VersionRule rule in GetGreaterThanRules())
                {
                    if (rule.GetKind() == RuleKind.OsVersion)
                    {
                        if (VersionComparer.CompareVersions(osVersion, rule.GetVersion()) == 1)
                        {
                            matched = true;
                            break;
                        }
                    }
                    else if (rule.GetKind() == RuleKind.IeVersion)
                    {
                        if (VersionComparer.CompareVersions(ieVersion, rule.GetVersion()) == 1)
                        {
                            matched = true;
                            break;
                        }
                    }
                }
            }
        }
        catch { }

        return matched;
    }
}
