/*
 * An immutable pair of release type and Version, with value equality and a compact display string.
 */
using System;

#pragma warning disable 1591

namespace Jalvanix.DexToNET
{
	public sealed class DexVersionInfo
	{
		private DexReleaseType _releaseType;
		private Version _version;

		public DexVersionInfo(DexReleaseType releaseType, Version version)	{
			if (version == null) {
				throw new ArgumentNullException("version");
			}
			_releaseType = releaseType;
			_version = version;
		}

		public DexReleaseType ReleaseType	{
			get { return _releaseType; }
		}

		public Version Version	{
			get { return _version; }
		}

		public override string ToString()	{
			string dexReleaseTypeLetter;
			switch (_releaseType) {
				case DexReleaseType.Alpha:
					dexReleaseTypeLetter = "a";
					break;
				case DexReleaseType.Beta:
					dexReleaseTypeLetter = "b";
					break;
				case DexReleaseType.Controlled:
					dexReleaseTypeLetter = "c";
					break;
				case DexReleaseType.General:
					dexReleaseTypeLetter = "g";
					break;
				case DexReleaseType.Maintenance:
					dexReleaseTypeLetter = "m";
					break;
				default:
					dexReleaseTypeLetter = ".";
					break;
			}
			// The format is major, two-digit minor, release letter, then three-digit build, so
			// General 8.0.100 gives 8.00g100. A Version without a build reports -1, which Math.Max
			// clamps to 000. An unlisted release type prints a dot in place of the letter.
			return Convert.ToString(_version.Major) + "." + Convert.ToString(_version.Minor).PadLeft(2, '0') + dexReleaseTypeLetter + Convert.ToString(Math.Max(_version.Build, 0)).PadLeft(3, '0');
		}

		/// <summary>
		/// Combines the same two fields that Equals compares, so equal instances produce equal
		/// hashes.
		/// </summary>
		public override int GetHashCode()	{
			return _version.GetHashCode() ^ (int) _releaseType;
		}

		public override bool Equals(object obj)	{
			if (obj is DexVersionInfo) {
				DexVersionInfo other = (DexVersionInfo) obj;
				return _releaseType == other._releaseType && _version.Equals(other._version);
			}	else {
				return false;
			}
		}

	}
}
#pragma warning restore 1591
