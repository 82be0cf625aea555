// Stand-in for Firebase Remote Config: there is nothing to fetch here.
using System.Threading.Tasks;

public class RemoteConfig
{
    public static RemoteConfig instance = new RemoteConfig();

    public Task FetchDataAsync()
    {
        UnityEngine.Debug.Log("Remote config fetched");
        return Task.CompletedTask;
    }
}
