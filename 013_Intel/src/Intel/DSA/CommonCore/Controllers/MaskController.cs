/*
 * Turns space-separated dotted version strings into int arrays for comparison, or into display
 * strings with some parts hidden. A mask is a string of "O" (kept) and "X" (hidden) parts
 * separated by dots. Each mask is rewritten into a regular expression whose named groups
 * "notMasked" and "mask" capture the digit runs in matching positions. The static wrappers report
 * failures through an ILogging. They return an empty array, or the input unchanged, instead of
 * throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Intel.DSA.CommonCore.Interfaces;

namespace Intel.DSA.CommonCore.Controllers
{
  public class MaskController
  {
    /// <summary>
    /// A mask needs both O and X, at least one dot, no leading, trailing or doubled characters, and
    /// the O parts in one run. For example, "O.O.X" is valid, but "O.X.O" gives two matches of
    /// O(\.O)* and is rejected.
    /// </summary>
    internal bool IsValidMask(string mask)
    {
      if (string.IsNullOrWhiteSpace(mask))
        return false;
      if (mask.StartsWith(".") || mask.EndsWith("."))
        return false;
      if (!(mask.Contains('O') && mask.Contains('X')) || !mask.Contains('.'))
        return false;
      //must contain only 'O', 'X' and '.' - nothing else
      if (mask.Replace("O", "").Replace("X", "").Replace(".", "").Length > 0)
        return false;
      if (mask.Contains("OO") || mask.Contains("..") || mask.Contains("XX"))
        return false;
      if (Regex.Matches(mask, @"O(\.O)*").Count != 1)
        return false;
      return true;
    }

    /// <summary>
    /// At least one space-delimited token must be digits joined by dots. For example, "ver 10.2"
    /// passes, but "v10.2" fails because the digits do not follow a start or a space.
    /// </summary>
    internal bool IsValidInput(string input)
    {
      if (input == null)
        return false;
      if (!Regex.IsMatch(input, @"(?:^| )[\d]+(?:\.[\d]+)*(?: |$)"))
        return false;
      return true;
    }

    public static int[] ApplyComparisonMask(Version versionNoMask, string versionDetectionMask) => ApplyComparisonMask(versionNoMask, versionDetectionMask, Global.Logging);

    public static int[] ApplyComparisonMask(string versionNoMask, string versionDetectionMask) => ApplyComparisonMask(versionNoMask, versionDetectionMask, Global.Logging);

    public static string ApplyDisplayMask(string versionNoMask, string versionDisplayMask) => ApplyDisplayMask(versionNoMask, versionDisplayMask, Global.Logging);

    public static int[] ApplyComparisonMask(Version versionNoMask, string versionDetectionMask, ILogging logging)
    {
      return ApplyComparisonMask(versionNoMask.ToString(), versionDetectionMask, logging);
    }

    public static int[] ApplyComparisonMask(string versionNoMask, string versionDetectionMask, ILogging logging)
    {
      if (versionNoMask == null)
        return new int[0];
      bool overrideValidMaskCheck = false;

      if (versionDetectionMask == null)
      {
        // try to auto-generate the mask from the input
        var maskGenerator = new MaskController();
        // With no mask, the first valid token sets the length. For example, "10.2.3" gives
        // "O.O.O". Such a mask has no X, so IsValidMask would reject it, and the override flag is
        // set to skip that check.
        foreach (var input in versionNoMask.Split(' '))
        {
          if (!maskGenerator.IsValidInput(input))
            continue;

          versionDetectionMask = input.Split('.').Aggregate(new StringBuilder(), (sb, element) => sb.Append("O."),
            sb => sb.Remove(sb.Length - 1, 1).ToString());
          overrideValidMaskCheck = true;
          break;
        }
        if (versionDetectionMask == null)
          return new int[0];
      }

      try
      {
        var maskController = new MaskController();
        // A null result, from invalid input or mask, is logged, and the caller gets an empty
        // array.
        var result = maskController.ApplyMaskForComparison(versionNoMask, versionDetectionMask, overrideValidMaskCheck);
        if (result != null)
          return result;

        logging.TraceError("Failed to apply comparison mask " + versionDetectionMask + " to " + versionNoMask, typeof(MaskController), nameof(ApplyComparisonMask));
      }
      catch (Exception ex)
      {
        logging.TraceError("Failed to apply comparison mask " + versionDetectionMask + " to " + versionNoMask, ex, typeof(MaskController), nameof(ApplyComparisonMask));
      }

      return new int[0];
    }

    public int[] ApplyMaskForComparison(string input, string mask, bool overrideValidMaskCheck = false)
    {
      if (!IsValidInput(input))
        return null;

      // allow for one full match - support the mask generator functionality
      if (!overrideValidMaskCheck && !IsValidMask(mask))
        return null;

      // convert from O.O.O to (?<notMasked>O).(?<notMasked>O).(?<notMasked>O)
      string regex = ConvertOToRegex(mask);

      // convert from (?<notMasked>O).(?<notMasked>O).(?<notMasked>O) to (?:^| )(?<notMasked>[\d]+)\.(?<notMasked>[\d]+)\.(?<notMasked>[\d]+)(?:$| )
      regex = ConvertMaskCharsToRegex(regex);

      // apply mask
      var matches = Regex.Matches(input, regex);
      if (matches.Count < 1)
        return input.Split('.').Select(o => Convert.ToInt32(o)).ToArray();

      // Only the first match is used, so later versions in the input are ignored.
      return matches[0].Groups["notMasked"].Captures.Cast<Capture>().Select(o => Convert.ToInt32(o.Value)).ToArray();
    }

    /// <summary>
    /// A null mask, invalid input or mask, or an exception all return the input unchanged; the last
    /// two are also logged.
    /// </summary>
    public static string ApplyDisplayMask(string versionNoMask, string versionDisplayMask, ILogging logging)
    {
      if (versionNoMask == null) return null;

      try
      {
        if (versionDisplayMask != null)
        {
          var maskController = new MaskController();
          var result = maskController.ApplyMaskForDisplay(versionNoMask, versionDisplayMask, "x");
          if (result != null)
            return result;

          logging.TraceError("Failed to apply display mask " + versionDisplayMask + " to " + versionNoMask, typeof(MaskController), nameof(ApplyDisplayMask));
        }
      }
      catch (Exception ex)
      {
        logging.TraceError("Failed to apply display mask " + versionDisplayMask + " to " + versionNoMask, ex, typeof(MaskController), nameof(ApplyDisplayMask));
      }

      return versionNoMask;
    }

    public string ApplyMaskForDisplay(string input, string mask, string replacement = "x")
    {
      if (!IsValidInput(input))
        return null;

      if (!IsValidMask(mask))
        return null;

      // add a named group called "mask":
      // - convert from .X to (.)(?<mask>X)
      // - convert X at the beginning to (?<mask>X) since the starting "." won't exist at that point 
      string regex = mask.Replace(".X", @"(.)(?<mask>X)");
      if (regex.StartsWith("X"))
        regex = "(?<mask>X)" + regex.Substring(1);

      // convert from O.O.O to (?<notMasked>O).(?<notMasked>O).(?<notMasked>O)
      regex = ConvertOToRegex(regex);

      // convert from (?<notMasked>O)(.)(?<mask>X) to (?:^| )(?<notMasked>[\d]+)(\.)(?<mask>[\d]+)(?:$| )
      regex = ConvertMaskCharsToRegex(regex);

      // find matches
      var matches = Regex.Matches(input, regex);
      if (matches.Count < 1)
        return input;

      var rx = new Regex(regex);
      // The count is the number of X characters in the mask. ReplaceNamedGroup builds each
      // replacement text.
      return rx.Replace(input, match => ReplaceNamedGroup(input, "mask", replacement, match), mask.Length - mask.Replace("X", "").Length);
    }

    private static string ConvertOToRegex(string mask)
    {
      // convert from O.O.O to (?<notMasked>O).(?<notMasked>O).(?<notMasked>O)
      return mask.Replace("O", @"(?<notMasked>O)");
    }

    private static string ConvertMaskCharsToRegex(string mask)
    {
      // replace O and X with digit patterns, escape the dots and anchor on start/end or a space
      mask = mask.Replace("O", @"[\d]+").Replace(".", @"\.").Replace("X", @"[\d]+");
      return "(?:^| )" + mask + "(?:$| )";
    }

    /// <summary>
    /// Works on a copy of the whole input and replaces captures from right to left, so indexes
    /// still to be used do not shift. It then trims the copy to the match span, adjusted for the
    /// change in length. For example, "10.20.300" with "O.X.X" and "x": 300 changes the length from
    /// 9 to 7, 20 changes it to 6, and the result is "10.x.x".
    /// </summary>
    private static string ReplaceNamedGroup(string input, string groupName, string replacement, Match match)
    {
      var replaceBuilder = new StringBuilder(input);
      var initialMatchIndex = match.Index;
      var matchLength = match.Length;
      var captures = match.Groups[groupName].Captures.OfType<Capture>().OrderByDescending(c => c.Index);
      foreach (var capture in captures)
      {
        // Update match length
        matchLength += replacement.Length - capture.Length;
        // The order of these two is intentional.  We want to first remove the text, then add the replacement text.
        replaceBuilder.Remove(capture.Index, capture.Length);
        replaceBuilder.Insert(capture.Index, replacement);
      }
      var finalMatchIndex = initialMatchIndex + matchLength;
      replaceBuilder.Remove(finalMatchIndex, replaceBuilder.Length - finalMatchIndex);
      replaceBuilder.Remove(0, initialMatchIndex);
      string retVal = replaceBuilder.ToString();
      return retVal;
    }
  }
}
