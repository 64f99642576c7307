/*
 * Loads a JSON string map from LatestVersion.json next to the assembly when constructed.
 * GetLatestVersion scans subfolders of the LatestVersionPath entry for names like tool_version and
 * returns the highest version it parses, or 0.0 when none is found. IsLatestVersion maps that 0.0
 * to FailedToCheck and otherwise compares it with the caller's version. A marker file per tool
 * under the user's application-data folder holds one dismissed version string, written by
 * DoNotShowAgain and matched by IsDoNotShowAgain.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace VersionChecker {
  public class VersionCheckerService : IVersionCheckerService {
    private const string PathConfigFileName = "LatestVersion.json";

    /// <summary>
    /// Must contain the keys DoNotShowAgainFile and LatestVersionPath; a missing key makes the
    /// indexer throw KeyNotFoundException in the methods that read it.
    /// </summary>
    public readonly Dictionary<string, string> PathConfigFileDictionary;

    public VersionCheckerService() {
      // A missing config file throws here, and a JSON literal null deserializes to null, which is
      // rejected below.
      var versionCheckConfigContent = File.ReadAllText(
        Path.Combine(
          Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? string.Empty,
          PathConfigFileName));

      PathConfigFileDictionary = JsonSerializer.Deserialize<Dictionary<string, string>>(versionCheckConfigContent);
      if (PathConfigFileDictionary == null) {
        throw new Exception("Version check config file missing");
      }
    }

    public bool IsDoNotShowAgain(string version, string toolName) {
      // The path is ApplicationData/toolName/marker file; DoNotShowAgain builds the same path, so
      // the two must stay in step.
      var doNotShowAgainFilePath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), toolName,
        PathConfigFileDictionary["DoNotShowAgainFile"]);

      if (!File.Exists(doNotShowAgainFilePath)) {
        return false;
      }

      var doNotShowAgainText = File.ReadAllText(doNotShowAgainFilePath);

      // Exact, case-sensitive match, so a saved 2.1 does not suppress 2.1.0.
      return doNotShowAgainText == version;
    }

    public void DoNotShowAgain(string version, string toolName) {
      var doNotShowAgainFilePath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), toolName,
        PathConfigFileDictionary["DoNotShowAgainFile"]);

      if (!Directory.Exists(Path.GetDirectoryName(doNotShowAgainFilePath))) {
        Directory.CreateDirectory(Path.GetDirectoryName(doNotShowAgainFilePath));
      }

      File.WriteAllText(doNotShowAgainFilePath, version);
    }

    public CheckerStatusEnum IsLatestVersion(Version currentVersion, string toolName = "UtilityPackage_") {
      var latestVersion = this.GetLatestVersion(toolName);
      return latestVersion == Version.Parse("0.0")
        ? CheckerStatusEnum.FailedToCheck
        : CompareVersionsObjects(currentVersion, latestVersion);
    }

    public Version GetLatestVersion(string toolName = "UtilityPackage_") {
      var latestVersion = "0.0";
      var latestVersionNum = Version.Parse(latestVersion);

      if (!Directory.Exists(PathConfigFileDictionary["LatestVersionPath"])) {
        return latestVersionNum;
      }

      string[] directories = Directory.GetDirectories(PathConfigFileDictionary["LatestVersionPath"]);

      if (!directories.Any()) {
        return latestVersionNum;
      }

      foreach (string dir in directories) {
        string dirName = Path.GetFileName(dir);

        // Substring match, so any folder containing toolName anywhere in its name is considered.
        if (!dirName.Contains(toolName)) {
          continue;
        }

        // Only the second underscore-separated part is read: UtilityPackage_2.3.1 yields 2.3.1,
        // while My_UtilityPackage_2.0 yields UtilityPackage and fails TryParse.
        string[] dirNameParts = dirName.Split(new string[] {"_"}, StringSplitOptions.RemoveEmptyEntries);

        if (dirNameParts.Length <= 1) {
          continue;
        }

        latestVersion = dirNameParts[1];
        if (!Version.TryParse(latestVersion, out var dirVersionNum)) {
          continue;
        }

        // Version ordering treats unset components as lower, so 2.3 is less than 2.3.0.
        if (dirVersionNum > latestVersionNum) {
          latestVersionNum = dirVersionNum;
        }
      }

      return latestVersionNum;
    }

    public CheckerStatusEnum CompareVersionsStrings(string currentVersion, string latestVersion) {
      if (string.IsNullOrEmpty(currentVersion) || string.IsNullOrEmpty(latestVersion)) {
        return CheckerStatusEnum.FailedToCheck;
      }

      if (Version.TryParse(currentVersion, out var currentVersionNum) &&
          Version.TryParse(latestVersion, out var latestVersionNum)) {
        return CompareVersionsObjects(currentVersionNum, latestVersionNum);
      }

      // Ordinal text comparison when either string is not a version; equal strings count as Latest.
      if (string.CompareOrdinal(currentVersion, latestVersion) >= 0) {
        return CheckerStatusEnum.Latest;
      }

      return CheckerStatusEnum.UpdateAvailable;
    }

    public CheckerStatusEnum CompareVersionsObjects(Version currentVersion, Version latestVersion) {
      // Equal versions and a newer current version both give Latest.
      if (latestVersion > currentVersion) {
        return CheckerStatusEnum.UpdateAvailable;
      }

      return CheckerStatusEnum.Latest;
    }
  }
}
