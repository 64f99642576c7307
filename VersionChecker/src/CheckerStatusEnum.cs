/*
 * Possible results of a version check; FailedToCheck is the only negative value.
 */
namespace VersionChecker {
  public enum CheckerStatusEnum {
    FailedToCheck = -1,
    LatestEq = 0,
    Latest = 1,
    UpdateAvailable = 2
  }
}
