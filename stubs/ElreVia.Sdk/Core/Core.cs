// Stand-in for the host IDE's core services: not the real one. It holds only the members the Trace
// plug-in calls.
using System;

namespace PELTELOR.ElreVia.Core
{
	public interface IProfileInformation
	{
		string ProfileName { get; }
	}

	/// <summary>
	/// The active profile handed to [InjectActiveProfile] properties. The host start may set
	/// DefaultProfileName before the first injection.
	/// </summary>
	public class ProfileInformation : IProfileInformation
	{
		public static string DefaultProfileName { get; set; } = "Default";

		public ProfileInformation() : this(DefaultProfileName)
		{
		}

		public ProfileInformation(string stProfileName)
		{
			ProfileName = stProfileName;
		}

		public string ProfileName { get; }
	}

	/// <summary>Progress indicator of a lengthy operation; Finish ends it.</summary>
	public interface IProgressCallback
	{
		void Finish();
	}

	/// <summary>The callback of one lengthy operation; the first Finish runs the action given.</summary>
	public class ProgressCallback : IProgressCallback
	{
		private Action _onFinish;
		private int _nFinished;

		public ProgressCallback() : this(null)
		{
		}

		public ProgressCallback(Action onFinish)
		{
			_onFinish = onFinish;
		}

		public bool Finished
		{
			get { return System.Threading.Volatile.Read(ref _nFinished) != 0; }
		}

		public void Finish()
		{
			if (System.Threading.Interlocked.Exchange(ref _nFinished, 1) == 0)
			{
				_onFinish?.Invoke();
				_onFinish = null;
			}
		}
	}

	public interface ICompilerVersionManager7
	{
		bool CompilerVersionGreaterEq(int nMajor, int nMinor, int nServicePack, int nPatch);

		/// <summary>Maps an internal compiler version to its display text, e.g. "V3.5 SP18".</summary>
		string MapFromInternalToOEMTextSave(Version version);
	}

	/// <summary>
	/// Compares with the compiler version of the project, which the host sets (by default the
	/// newest version the plug-in knows of, 3.5.19.0).
	/// </summary>
	public class CompilerVersionManager : ICompilerVersionManager7
	{
		public CompilerVersionManager() : this(new Version(3, 5, 19, 0))
		{
		}

		public CompilerVersionManager(Version compilerVersion)
		{
			CompilerVersion = compilerVersion;
		}

		public Version CompilerVersion { get; set; }

		public bool CompilerVersionGreaterEq(int nMajor, int nMinor, int nServicePack, int nPatch)
		{
			return CompilerVersion >= new Version(nMajor, nMinor, nServicePack, nPatch);
		}

		/// <summary>"V3.5 SP18", with " Patch n" when the revision is not 0.</summary>
		public string MapFromInternalToOEMTextSave(Version version)
		{
			if (version == null)
			{
				return string.Empty;
			}
			string stText = string.Format("V{0}.{1}", version.Major, version.Minor);
			if (version.Build > 0)
			{
				stText += " SP" + version.Build;
			}
			if (version.Revision > 0)
			{
				stText += " Patch " + version.Revision;
			}
			return stText;
		}
	}

	/// <summary>Thrown when the user cancels an operation the host asked about.</summary>
	public class CancelledByUserException : Exception
	{
		public CancelledByUserException() : base("The operation was cancelled by the user.")
		{
		}

		public CancelledByUserException(string stMessage) : base(stMessage)
		{
		}
	}
}
