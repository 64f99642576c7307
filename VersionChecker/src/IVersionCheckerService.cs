/*
 * Contract for finding the newest published version of a named tool and comparing a version
 * against it.
 */
using System;

namespace VersionChecker {
  public interface IVersionCheckerService {
    CheckerStatusEnum IsLatestVersion(Version currentVersion, string toolName = "UtilityPackage_");
    Version GetLatestVersion(string toolName = "UtilityPackage_");
  }
}
