// Stand-in for the Unity engine: ResourceRequest, an asynchronous load of an asset from Resources.
namespace UnityEngine {

    public class ResourceRequest : AsyncOperation {
        internal Object loaded;

        public Object asset => loaded;
    }
}
