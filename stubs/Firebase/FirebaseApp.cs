// Stand-in for the Firebase SDK's app core (Firebase.FirebaseApp): its dependencies are always there.
using System.Threading.Tasks;

namespace Firebase
{
	public enum DependencyStatus { Available }

	public sealed class FirebaseApp
	{
		private FirebaseApp()
		{
		}

		public static Task<DependencyStatus> CheckAndFixDependenciesAsync()
		{
			return Task.FromResult(DependencyStatus.Available);
		}
	}
}
