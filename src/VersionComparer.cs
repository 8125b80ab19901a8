using System;

[Id("3262")]
internal static class VersionComparer {
    /// <summary>
    /// Compare dot-separated package versions part by part.
    /// Parts that are not numbers count as 0; this function does not validate the input.
    /// </summary>
    /// <returns>-1, 0 or 1; int.MinValue if a version is missing.</returns>
    [MethodId("2136")]
    internal static int CompareVersions(string lhs, string rhs) {
        // Callers that only test the sign treat int.MinValue as "older".
        if (string.IsNullOrEmpty(lhs) || string.IsNullOrEmpty(rhs)) {
            return int.MinValue;
        }

        var lhs_arr = lhs.Split('.');
        var rhs_arr = rhs.Split('.');

        if (lhs_arr == null || lhs_arr.Length == 0 || rhs_arr == null || rhs_arr.Length == 0) {
            return int.MinValue;
        }

        {
            // The shorter version is padded with zeros, so "1.2" equals "1.2.0".
            int length = lhs_arr.Length > rhs_arr.Length ? lhs_arr.Length : rhs_arr.Length;
            var lhs_parts = new int[length];
            var rhs_parts = new int[length];
            int i, j, cmp;

            for (i = 0; i < lhs_arr.Length; ++i) {
                int val = 0;

                // A part that fails to parse stays 0, so "1.x" equals "1.0".
                int.TryParse(lhs_arr[i], out val);

                lhs_parts[i] = val;
            }

            for (j = 0; j < rhs_arr.Length; ++j) {
                int val = 0;

                int.TryParse(rhs_arr[j], out val);

                rhs_parts[j] = val;
            }

            cmp = 0;

            // Parts compare as numbers, so "1.10" is greater than "1.9".
            for (i = 0; i < length; ++i) {
                if (lhs_parts[i] < rhs_parts[i]) {
                    cmp = -1;

                    break;
                } else if (lhs_parts[i] > rhs_parts[i]) {
                    cmp = 1;

                    break;
                }
            }

            return cmp;
        }
    }
}
