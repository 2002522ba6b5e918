// Stand-in for the service host's ML.Remoting assembly: only the plug-in interface that a
// remoted component (DBCore) implements. The host loads the component, calls Init with its
// configuration folder, publishes it over remoting and calls UnInit when it stops.
namespace ML.Remoting
{
    public interface IRemotingComponent
    {
        bool Init(string ConfigDir);

        void UnInit();
    }
}
