/*
 * Exposes the build's source-control details (branch, commit hash, tag, commit count and version
 * parts) as compile-time constants nested under ThisAssembly.Git.
 */
using System.Diagnostics.CodeAnalysis;

internal class ThisAssembly
{
	public class Git
	{
		public const bool IsDirty = false;
		/// <summary>
		/// Text form of IsDirty, which must be kept matching the bool above.
		/// </summary>
		public const string IsDirtyString = "false";
		public const string Branch = "release-4.5.0-rc2";
		public const string Commit = "109b1d4a3";
		public const string Sha = "109b1d4a3edfc2dad8a63c54c6c80b41d9f48f6b";
		/// <summary>
		/// Commit count is held as a string, like every value here except IsDirty.
		/// </summary>
		public const string Commits = "143";
		public const string Tag = "release-4.5.0-rc2";
		public const string BaseTag = "release-4.5.0-rc2";
			
		public class BaseVersion
		{
			public const string Major = "4";
			public const string Minor = "5";
			public const string Patch = "0";
		}
		
		public class SemVer
		{
			public const string Major = "4";
			public const string Minor = "5";
			/// <summary>
			/// This Patch equals the Commits count, while BaseVersion.Patch stays 0.
			/// </summary>
			public const string Patch = "143";
			public const string Label = "";
			public const string DashLabel = "";
			public const string Source = "File";
		}
	}

}
